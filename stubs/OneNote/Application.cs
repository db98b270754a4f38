// Stand-in for OneNote 2010's COM server "OneNote.Application", a Windows host program that
// these machines lack. Mono has no COM: the connector creates this class through its ProgId.
// It keeps notebooks as the folders in "OneNote Notebooks" in the user's Documents folder, and
// each section as a .one file in its notebook's folder holding the section's pages as XML in the
// OneNote 2010 schema. It has only the members that the connector's jobs call. The connector
// passes its own enums, which Mono's InvokeMember won't convert, so those parameters are objects.
namespace Microsoft.Office.Interop.OneNote
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    using System.Xml.Linq;

    [ProgId("OneNote.Application")]
    public class Application
    {
        private static readonly XNamespace one = "http://schemas.microsoft.com/office/onenote/2010/onenote";

        // The values of the host's SpecialLocation, HierarchyScope and CreateFileType used here.
        private const int slDefaultNotebookFolder = 2;
        private const int hsSelf = 0;
        private const int hsChildren = 1;
        private const int cftNotebook = 1;
        private const int cftSection = 3;

        // The host's error codes.
        private const int MALFORMED_XML_ERROR = unchecked((int)0x80042000);
        private const int SECTION_DOES_NOT_EXIST_ERROR = unchecked((int)0x80042004);
        private const int PAGE_DOES_NOT_EXIST_ERROR = unchecked((int)0x80042005);
        private const int OBJECT_DOES_NOT_EXIST = unchecked((int)0x80042014);

        private static string NotebookFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "OneNote Notebooks"); }
        }

        /// <summary>
        /// Where the copies of inserted files are kept.
        /// </summary>
        private static string CacheFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneNote", "cache"); }
        }

        public void GetSpecialLocation(object slToGet, out string pbstrSpecialLocationPath)
        {
            if (Convert.ToInt32(slToGet) != slDefaultNotebookFolder)
                throw new NotSupportedException("Only slDefaultNotebookFolder is known to the stand-in.");
            pbstrSpecialLocationPath = NotebookFolder;
        }

        public void OpenHierarchy(string bstrPath, string bstrRelativeToObjectID, out string pbstrObjectID, object cftIfNotExist)
        {
            string path = Path.GetFullPath(bstrPath);
            int create = Convert.ToInt32(cftIfNotExist);
            if (create == cftNotebook)
            {
                Directory.CreateDirectory(path);
            }
            else if (create == cftSection && !File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                new XElement(one + "Section", new XAttribute(XNamespace.Xmlns + "one", one)).Save(path);
            }
            else if (!Directory.Exists(path) && !File.Exists(path))
            {
                throw new COMException("The object does not exist.", OBJECT_DOES_NOT_EXIST);
            }
            pbstrObjectID = IdOf(path);
        }

        public void GetHierarchy(string bstrStartNodeID, object hsScope, out string pbstrHierarchyXmlOut)
        {
            XElement root = Hierarchy();
            XElement start = String.IsNullOrEmpty(bstrStartNodeID) ? root : Find(root, bstrStartNodeID, OBJECT_DOES_NOT_EXIST);
            int scope = Convert.ToInt32(hsScope);
            int startLevel = start.Ancestors().Count();
            // Levels: Notebooks 0, Notebook 1, Section 2, Page 3; hsNotebooks (2) to hsPages (4)
            // reach down to the level one below their value.
            int deepest = scope == hsSelf ? startLevel : scope == hsChildren ? startLevel + 1 : Math.Max(startLevel, scope - 1);
            start.Descendants().Where(e => e.Ancestors().Count() > deepest).Remove();
            pbstrHierarchyXmlOut = start.ToString();
        }

        public void CreateNewPage(string bstrSectionID, out string pbstrPageID, object npsNewPageStyle)
        {
            string path = (string)Find(Hierarchy(), bstrSectionID, SECTION_DOES_NOT_EXIST_ERROR).Attribute("path");
            XDocument section = XDocument.Load(path);
            pbstrPageID = Guid.NewGuid().ToString("B").ToUpperInvariant();
            section.Root.Add(new XElement(one + "Page", new XAttribute("ID", pbstrPageID), new XAttribute("name", "")));
            section.Save(path);
        }

        public void UpdatePageContent(string bstrPageChangesXmlIn, DateTime dateExpectedLastModified)
        {
            XElement changes;
            try
            {
                changes = XDocument.Parse(bstrPageChangesXmlIn).Root;
            }
            catch (XmlException e)
            {
                throw new COMException(e.Message, MALFORMED_XML_ERROR);
            }
            string path;
            XElement page = LoadPage((string)changes.Attribute("ID"), out path);

            foreach (XElement file in changes.Descendants(one + "InsertedFile"))
            {
                string source = (string)file.Attribute("pathSource");
                string cache = Path.Combine(CacheFolder, Guid.NewGuid().ToString("N"), Path.GetFileName(source));
                Directory.CreateDirectory(Path.GetDirectoryName(cache));
                File.Copy(source, cache);
                file.SetAttributeValue("pathCache", cache);
            }
            XElement title = changes.Element(one + "Title");
            if (title != null)
            {
                page.Elements(one + "Title").Remove();
                page.SetAttributeValue("name", title.Value);
            }
            page.Add(changes.Elements());
            page.Document.Save(path);
        }

        public void GetPageContent(string bstrPageID, out string pbstrPageXmlOut, object pageInfoToExport)
        {
            string path;
            pbstrPageXmlOut = LoadPage(bstrPageID, out path).ToString();
        }

        /// <summary>
        /// Loads the section file that holds the page and returns the page's element in it.
        /// </summary>
        private static XElement LoadPage(string pageId, out string sectionPath)
        {
            sectionPath = (string)Find(Hierarchy(), pageId, PAGE_DOES_NOT_EXIST_ERROR).Parent.Attribute("path");
            return XDocument.Load(sectionPath).Root.Elements(one + "Page").First(p => (string)p.Attribute("ID") == pageId);
        }

        /// <summary>
        /// The whole hierarchy, notebooks down to pages, read from the notebook folder.
        /// </summary>
        private static XElement Hierarchy()
        {
            XElement notebooks = new XElement(one + "Notebooks", new XAttribute(XNamespace.Xmlns + "one", one));
            if (!Directory.Exists(NotebookFolder))
                return notebooks;
            foreach (string folder in Directory.GetDirectories(NotebookFolder).OrderBy(f => f))
            {
                XElement notebook = Node("Notebook", folder, Path.GetFileName(folder));
                foreach (string file in Directory.GetFiles(folder, "*.one").OrderBy(f => f))
                {
                    XElement section = Node("Section", file, Path.GetFileNameWithoutExtension(file));
                    foreach (XElement page in XDocument.Load(file).Root.Elements(one + "Page"))
                        section.Add(new XElement(one + "Page", page.Attribute("ID"), page.Attribute("name")));
                    notebook.Add(section);
                }
                notebooks.Add(notebook);
            }
            return notebooks;
        }

        private static XElement Node(string kind, string path, string name)
        {
            return new XElement(one + kind, new XAttribute("name", name), new XAttribute("ID", IdOf(path)), new XAttribute("path", path));
        }

        private static XElement Find(XElement hierarchy, string id, int error)
        {
            XElement found = hierarchy.Descendants().FirstOrDefault(e => (string)e.Attribute("ID") == id);
            if (found == null)
                throw new COMException("No object has the ID " + id + ".", error);
            return found;
        }

        /// <summary>
        /// A notebook's or section's ID, the same for its path every time.
        /// </summary>
        private static string IdOf(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFullPath(path)))).ToString("B").ToUpperInvariant();
            }
        }
    }
}
