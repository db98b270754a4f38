namespace OneNoteNativeConnector
{
    using System;
    using Microsoft.Win32;

    /// <summary>
    /// Finds which release of an Office component is registered, from the CurVer key of its ProgID.
    /// </summary>
    static class OfficeVersionDetector
    {
        /// <summary>
        /// Returns the release year of the registered component, such as "2010" for
        /// OneNote.Application.14, or null when the component is not registered.
        /// </summary>
        /// <param name="component">The Office component.</param>
        /// <returns>The release year, or null.</returns>
        public static string GetOfficeVersion(OfficeComponent component)
        {
            string progId = component + ".Application";
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(progId + "\\CurVer"))
            {
                string curVer = key == null ? null : key.GetValue(null) as string;
                if (curVer == null)
                    return null;

                switch (curVer.Substring(curVer.LastIndexOf('.') + 1))
                {
                    case "12":
                        return "2007";
                    case "14":
                        return "2010";
                    case "15":
                        return "2013";
                    case "16":
                        return "2016";
                    default:
                        return null;
                }
            }
        }
    }
}
