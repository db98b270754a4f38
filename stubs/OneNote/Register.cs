// Stand-in for OneNote 2010's setup: running this exe registers the OneNote stand-in the way
// that setup does, so that the connector's OfficeVersionDetector finds OneNote 2010.
namespace Microsoft.Office.Interop.OneNote
{
    using System;
    using Microsoft.Win32;

    static class Register
    {
        static void Main()
        {
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("OneNote.Application\\CurVer"))
            {
                key.SetValue(null, "OneNote.Application.14");
            }
            Console.WriteLine("OneNote.Application registered as OneNote.Application.14");
        }
    }
}
