/*
 * Drives the OneNote COM API to turn a document's exported files into OneNote pages and to read
 * back a stored document reference. The static constructor detects the OneNote version once and
 * builds the XML namespace that every hierarchy and page query uses, so all methods depend on it.
 * SyncDocument finds or creates the target notebook and creates a uniquely named section. It then
 * writes pages by format: one per page element for pdf, one per image for png, or a single audio
 * page for m4a. The lookup helpers query GetHierarchy output with XPath, and COM failures are
 * passed through Errors.GetError and rethrown.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using Microsoft.Office.Interop.OneNote;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace OneNoteNativeConnector
{
    class OneNoteConnector
    {
        /// <summary>
        /// Set only by the static constructor. XPath queries on hierarchy XML match only if this
        /// equals the namespace OneNote actually emits.
        /// </summary>
        private static string ONENOTE_NAMESPACE;
        /// <summary>
        /// Page content origin shared by every Page and background image, 108 by 72.
        /// </summary>
        private static int xOffset = 432 / 4;
        private static int yOffset = 288 / 4;
        /// <summary>
        /// Passed to every Page.ToXmlString(bool) call in SyncDocument.
        /// </summary>
        private static bool includeNotes = true;
        private static string versionYear;
        
        static OneNoteConnector()
        {
            // The detected year also decides what CheckForOneNote returns; a year of 2010, for
            // example, puts 2010 into the namespace path.
            versionYear = OfficeVersionDetector.GetOfficeVersion(OfficeComponent.OneNote);
            
            ONENOTE_NAMESPACE = String.Format("http://schemas.microsoft.com/office/onenote/{0}/onenote",versionYear);
        }
        
        public static bool CheckForOneNote()
        {
            bool oneNoteInstalled = false;
            // Only the years 2007 and 2010 count as installed. Any other value from the detector
            // returns false.
            switch (versionYear)
            {
                case "2007":
                case "2010":
                    oneNoteInstalled = true;
                    break;
            }
            
            return oneNoteInstalled;
        }

        public static bool SyncDocument(string imlFilePath, List<string> files, string notebookName, string format)
        {
            // A missing file is reported as a plain false, not an exception.
            if (!File.Exists(imlFilePath))
                return false;

            string imlName = new FileInfo(imlFilePath).Name;
            // The directory part is everything before the first occurrence of the file name, and
            // the next step drops the last four characters as the extension. Example:
            // C:\docs\Lecture.iml gives pageDir C:\docs\ and imlName Lecture.
            string pageDir = imlFilePath.Substring(0, imlFilePath.IndexOf(imlName));
            imlName = imlName.Substring(0, imlName.Length - ".iml".Length);
            XmlTextReader reader = new XmlTextReader(File.Open(imlFilePath, FileMode.Open));
            // With no resolver, loading does not fetch external entities or DTDs. The finally
            // block closes the reader, and with it the file stream, even if Load throws.
            reader.XmlResolver = null;
            XmlDocument doc = new XmlDocument();
            try { doc.Load(reader); }
            finally { reader.Close(); }

            XmlNode docNode = doc["iml"]["document"];
            // pageoffset is added to each page's pagenum to form the page title.
            int offset = Convert.ToInt32(docNode.Attributes["pageoffset"].Value);

            OneNote oneNote = new OneNote();
            string sectionId = string.Empty;
            Notebook notebook = null;

            string sectionNameWithCopyNumber = String.Empty;
            // When no notebook with this name is found, one is created under the default notebook
            // folder.
            notebook = FindNotebook(notebookName, oneNote);
            if (notebook == null)
                notebook = CreateNotebook(notebookName, oneNote);
            sectionId = FindSectionId(notebook.Id, imlName, oneNote);
            // Picks the first free section name: Lecture, then Lecture (1), Lecture (2) and so on,
            // until FindSectionId returns no match.
            int sectionCopyNumber = 0;
            sectionNameWithCopyNumber = imlName;
            while (!String.IsNullOrEmpty(sectionId)) // while a section with the same name exists
            {
                sectionCopyNumber++;
                sectionNameWithCopyNumber = imlName + " (" + sectionCopyNumber + ")";
                sectionId = FindSectionId(notebook.Id, sectionNameWithCopyNumber, oneNote);
            }
            string path = System.IO.Path.Combine(notebook.Path, sectionNameWithCopyNumber+".one");
            // Opening a .one path that does not exist with cftSection creates the section file and
            // writes its ID into sectionId, replacing the null left by the search loop.
            oneNote.OpenHierarchy(path , null, out sectionId, CreateFileType.cftSection);

            // Any format other than the three handled here returns false, after the section has
            // already been created.
            if (format == "epdf" || format == "pdf")
            {
                XmlNode resources = doc["iml"]["document"]["userdata"]["resources"];
                XmlNodeList pageNodes = doc["iml"]["document"]["userdata"].GetElementsByTagName("page");
                for (int i = 0; i < pageNodes.Count; i++)
                {
                    string strPageNum = pageNodes[i].Attributes["pagenum"].Value;
                    int iPageNum = Convert.ToInt32(strPageNum);
                    // Example: pagenum 0 with pageoffset 1 gives the title Page 1.
                    strPageNum = (iPageNum + offset).ToString();
                    Page pg = null;
                    string pageId = string.Empty;
                    string pgCont = string.Empty;
                    // Each page is created blank with a title, built in memory, then filled in one
                    // UpdatePageContent call.
                    try { oneNote.CreateNewPage(sectionId, out pageId, NewPageStyle.npsBlankPageWithTitle); }
                    catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
                    pg = new Page(xOffset, yOffset, "Page " + strPageNum, pageId, ONENOTE_NAMESPACE);

                    string imageId = pageNodes[i].Attributes["imagerid"].Value;
                    string imagePath = System.IO.Path.Combine(pageDir, resources.SelectSingleNode(String.Format("//imageresource[@rid='{0}']/imagedata", imageId)).InnerXml.Substring("file:///".Length));
                    pg.Background = new NotebookImage(imagePath, xOffset, yOffset);

                    // Every file in the request is linked on every page.
                    foreach (string file in files)
                    {
                        string fileName = new FileInfo(file).Name;
                        pg.Links.Add(new FileLink(file, fileName));
                    }

                    List<Point[]> strokePoints = new List<Point[]>();
                    // Strokes come from this page's content, scaled by 30/8 as in NonSession and
                    // Session, and are added as one NonSession note with no audio and a zero time.
                    XmlNodeList strokeList = pageNodes[i]["content"]["strokes"].GetElementsByTagName("stroke");
                    foreach (XmlNode stroke in strokeList)
                    {
                        XmlNodeList pointList = stroke.ChildNodes;
                        Point[] points = new Point[pointList.Count];
                        for (int j = 0; j < pointList.Count; j++)
                        {
                            points[j] = new Point(int.Parse(pointList[j].Attributes["x"].Value), int.Parse(pointList[j].Attributes["y"].Value));
                            points[j].X = (int)(points[j].X * 30f / 8f);
                            points[j].Y = (int)(points[j].Y * 30f / 8f);
                        }
                        strokePoints.Add(points);
                    }
                    pg.Notes.Add(new Note(xOffset, yOffset, strokePoints, null, 0L, NoteType.NonSession));
                    pgCont = pg.ToXmlString(includeNotes);
                    try { oneNote.UpdatePageContent(pgCont, DateTime.MinValue); }
                    catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
                }
            }
            else if (format == "png")
            {
                foreach (string file in files)
                {
                    Page pg = null;
                    string pageId = string.Empty;
                    string pgCont = string.Empty;
                    try { oneNote.CreateNewPage(sectionId, out pageId, NewPageStyle.npsBlankPageWithTitle); }
                    catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
                    string fileName = new FileInfo(file).Name;
                    // The title uses the file name without its last four characters, so slide3.png
                    // becomes Page slide3.
                    fileName = fileName.Substring(0, fileName.Length - ".png".Length);
                    pg = new Page(xOffset, yOffset, "Page " + fileName, pageId, ONENOTE_NAMESPACE);
                    // The background origin is read back from the page, which was built with the
                    // same offsets.
                    pg.Background = new NotebookImage(file, pg.X, pg.Y);
                    pgCont = pg.ToXmlString(includeNotes);
                    try { oneNote.UpdatePageContent(pgCont, DateTime.MinValue); }
                    catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
                }
            }
            else if (format == "m4a")
            {
                // All audio files go onto a single page titled Audio Files, each added under its
                // file name.
                Page pg = null;
                string pageId = string.Empty;
                string pgCont = string.Empty;
                try { oneNote.CreateNewPage(sectionId, out pageId, NewPageStyle.npsBlankPageWithTitle); }
                catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
                pg = new Page(xOffset, yOffset, "Audio Files", pageId, ONENOTE_NAMESPACE);
                foreach (string file in files)
                {
                    string fileName = new FileInfo(file).Name;
                    pg.Audio.Add(new Audio(file, fileName));
                }
                pgCont = pg.ToXmlString(includeNotes);
                try { oneNote.UpdatePageContent(pgCont, DateTime.MinValue); }
                catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Creates a new OneNote instance on each call. Returns the cached path of the current
        /// .iml, or null when none is recorded.
        /// </summary>
        public static string GetDocumentIml(string documentId)
        {
            string ret = null;
            try
            {
                OneNote oneNote = new OneNote();
                ret = FindDocumentIml(documentId, oneNote);
            }
            catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
            return ret;
        }

        private static Notebook CreateNotebook(string notebookName, OneNote oneNote)
        {
            string notebookId = null;
            string defaultNB = string.Empty;
            // The notebook folder is placed under OneNote's default notebook folder. The directory
            // is created first so that OpenHierarchy can open it as a notebook.
            oneNote.GetSpecialLocation(SpecialLocation.slDefaultNotebookFolder, out defaultNB);
            string path = System.IO.Path.Combine(defaultNB, notebookName);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            try
            {
                // cftNotebook opens or creates a notebook at path and returns its ID.
                oneNote.OpenHierarchy(path, null, out notebookId, CreateFileType.cftNotebook);                
            }
            catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }

            return new Notebook(notebookName, notebookId, path);
        }

        /// <summary>
        /// Adds a newer .iml to the page named documentName and returns the incremented sync count.
        /// It reads the page's CurrentIml and SyncCount meta tags, places the new inserted file 100
        /// below the current one, and rewrites both metas to point at it.
        /// </summary>
        public static int UpdateNotebook(string documentName, string notebookId, string imlPath, OneNote oneNote)
        {
            int syncCount;
            try
            {
                string xml = string.Empty;
                oneNote.GetHierarchy(notebookId, HierarchyScope.hsPages, out xml);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("one", ONENOTE_NAMESPACE);
                // documentName is quoted with XPathLiteral so quotes in the name stay inside the
                // literal. The first matching page's ID is used.
                string pageId = doc.SelectSingleNode(String.Format("//one:Page[@name={0}]/@ID", XPathLiteral(documentName)), nsmgr).Value;

                Page pg = new Page(xOffset, yOffset, documentName, pageId, ONENOTE_NAMESPACE);

                string xmlPageContent = string.Empty;
                oneNote.GetPageContent(pageId, out xmlPageContent, PageInfo.piBinaryDataSelection);
                XmlDocument pageDoc = new XmlDocument();
                pageDoc.LoadXml(xmlPageContent);
                // Finds the inserted file whose preferredName equals the CurrentIml meta content
                // and reads its vertical position.
                string oldIml = pageDoc.SelectSingleNode("//one:InsertedFile[@preferredName = //one:Meta[@name='CurrentIml']/@content]/one:Position/@y", nsmgr).Value;
                // Example: a previous y of 250.5 becomes 350 after adding 100 and truncating.
                int y = (int)(Convert.ToDouble(oldIml) + 100);
                string sCount = pageDoc.SelectSingleNode("//one:Meta[@name='SyncCount']/@content", nsmgr).Value;
                // Example: a SyncCount of 2 becomes 3, so the new file's preferred name, and the
                // new CurrentIml, is documentName followed by " 3.iml".
                int count = (Convert.ToInt32(sCount) + 1);
                syncCount = count;

                // Names and paths are attribute-encoded because they are spliced into raw XML. The
                // count is an integer and is inserted as is.
                string metaTags = String.Format(@"<one:Meta name=""CurrentIml"" content=""{0}"" /><one:Meta name=""SyncCount"" content=""{1}"" />", HttpUtility.HtmlAttributeEncode(documentName + " " + count.ToString() + ".iml"), count);
                string fileTags = String.Format(@"<one:InsertedFile pathSource=""{0}"" preferredName=""{1}""><one:Position x=""468"" y=""{2}""/></one:InsertedFile>", HttpUtility.HtmlAttributeEncode(imlPath), HttpUtility.HtmlAttributeEncode(documentName + " " + count.ToString() + ".iml"), y);
                string tags = String.Format("{0}{1}", metaTags, fileTags);

                // The meta and inserted-file tags are passed to Page.ToXmlString to build the page
                // update sent to OneNote.
                string pgCont = pg.ToXmlString(tags);
                oneNote.UpdatePageContent(pgCont, DateTime.MinValue);
            }
            catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
            return syncCount;
        }

        /// <summary>
        /// Searches only the notebook level of the hierarchy for a notebook with this exact name.
        /// Returns its name, ID and folder path, or null when none matches.
        /// </summary>
        private static Notebook FindNotebook(string notebookName, OneNote oneNote)
        {
            Notebook ret = null;
            try
            {
                string xml;
                oneNote.GetHierarchy(null, HierarchyScope.hsNotebooks, out xml);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("one", ONENOTE_NAMESPACE);
                XmlNode node = doc.SelectSingleNode(String.Format("//one:Notebook[@name=\"{0}\"]", notebookName), nsmgr);
                if (node != null)
                {
                    ret = new Notebook(notebookName, node.Attributes["ID"].Value, node.Attributes["path"].Value);
                }
            }
            catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
            return ret;
        }

        /// <summary>
        /// Returns the ID of the first section with this name anywhere under the notebook, or null.
        /// SyncDocument's naming loop stops on that null.
        /// </summary>
        private static string FindSectionId(string notebookId, string sectionName, OneNote oneNote)
        {
            string ret = null;
            try
            {
                string xml = string.Empty;
                oneNote.GetHierarchy(notebookId, HierarchyScope.hsSections, out xml);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("one", ONENOTE_NAMESPACE);
                // The name is matched with exact, case-sensitive string equality.
                XmlNode node = doc.SelectSingleNode(String.Format("//one:Section[@name=\"{0}\"]", sectionName), nsmgr);
                if (node != null)
                {
                    ret = node.Attributes["ID"].Value;
                }
            }
            catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
            return ret;
        }

        /// <summary>
        /// Searches the full page hierarchy for the first page of a fixed-named section inside the
        /// notebook with the given ID. It follows that page's CurrentIml meta to the inserted file
        /// with the same preferred name and returns its pathCache attribute. If any step finds
        /// nothing, the result stays null.
        /// </summary>
        private static string FindDocumentIml(string notebookId, OneNote oneNote)
        {
            string ret = null;
            try
            {
                string xml = string.Empty;
                oneNote.GetHierarchy(null, HierarchyScope.hsPages, out xml);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);                
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                nsmgr.AddNamespace("one", ONENOTE_NAMESPACE);
                XmlNode node = doc.SelectSingleNode(String.Format("//one:Notebook[@ID=\"{0}\"]/one:Section[@name='Quabenor Data']/one:Page", notebookId), nsmgr);
                if (node != null)
                {
                    string id = node.Attributes["ID"].Value;
                    string xmlPageContent = string.Empty;
                    oneNote.GetPageContent(id, out xmlPageContent, PageInfo.piBinaryDataSelection);
                    XmlDocument pageDoc = new XmlDocument();
                    pageDoc.LoadXml(xmlPageContent);                    
                    XmlNode curImlName = pageDoc.SelectSingleNode("//one:Meta[@name='CurrentIml']", nsmgr);
                    if (curImlName != null)
                    {
                        string name = curImlName.Attributes["content"].Value;
                        // The meta content is quoted with XPathLiteral because file names may
                        // contain quotes.
                        XmlNode curIml = pageDoc.SelectSingleNode(String.Format("//one:InsertedFile[@preferredName={0}]", XPathLiteral(name)), nsmgr);
                        if (curIml != null)
                        {
                            ret = curIml.Attributes["pathCache"].Value;
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException e) { throw Errors.GetError(e); }
            return ret;
        }

        /// <summary>
        /// Quotes a value as an XPath string literal. XPath has no escape, so a value that holds
        /// both quote characters is joined from pieces with concat().
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // Example: a'b"c becomes concat('a', "'", 'b"c'), with each apostrophe emitted as its
            // own double-quoted piece.
            return "concat('" + value.Replace("'", "', \"'\", '") + "')";
        }
    }
}
