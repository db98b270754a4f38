using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    public class ConnectorTests
    {
        private const string Exe = "OneNoteNativeConnector.exe";
        private const string Success = "<connectorcomm><response result=\"success\"></response></connectorcomm>";
        private const string Failure = "<connectorcomm><response result=\"failure\"></response></connectorcomm>";
        private static readonly XNamespace one = "http://schemas.microsoft.com/office/onenote/2010/onenote";

        /// <summary>Registers the OneNote stand-in, as its README step does, and starts the connector.</summary>
        private static HelperProcess StartRegistered(TestHome home)
        {
            HelperProcess.Run("OneNote.exe", home);
            return new HelperProcess(Exe, home);
        }

        private static string SetDocument(string iml, string format, params string[] files)
        {
            return "<connectorcomm><request><setdocument><iml>" + iml + "</iml>"
                + string.Concat(files.Select(f => "<file>" + f.Replace("&", "&amp;") + "</file>"))
                + "</setdocument></request><connectoroptions><notebook>Pen</notebook><format>" + format + "</format></connectoroptions></connectorcomm>";
        }

        private static XElement[] Pages(TestHome home, string section)
        {
            return XDocument.Load(Path.Combine(home.Home, "OneNote Notebooks", "Pen", section + ".one")).Root.Elements(one + "Page").ToArray();
        }

        private static string Write(TestHome home, string name, string content)
        {
            string path = Path.Combine(home.Root, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void StartWithoutOneNoteRepliesNotInstalled()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = new HelperProcess(Exe, home))
            {
                Assert.Equal("<connectorcomm><response result=\"failure\"><error>OneNote is not installed.</error></response></connectorcomm>", connector.Read());
            }
        }

        [Fact]
        public void StartWithRegisteredOneNoteAnswersRequests()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = StartRegistered(home))
            {
                connector.Send("<connectorcomm><request><updatedocument><file>a.iml</file><identifier>X</identifier></updatedocument></request></connectorcomm>");
                Assert.Equal("<connectorcomm><response result=\"success\"><identifier>X</identifier></response></connectorcomm>", connector.Read());
            }
        }

        [Fact]
        public void SetDocumentPdfFilesEachPageIntoANewSection()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = StartRegistered(home))
            {
                Write(home, "one.png", "first background");
                Write(home, "two.png", "second background");
                string extra = Write(home, "extra.txt", "extra file");
                string iml = Write(home, "Bob's notes.iml", "<iml><document pageoffset=\"10\"><userdata><resources>"
                    + "<imageresource rid=\"r1\"><imagedata>file:///one.png</imagedata></imageresource>"
                    + "<imageresource rid=\"r2\"><imagedata>file:///two.png</imagedata></imageresource></resources>"
                    + "<page pagenum=\"1\" imagerid=\"r1\"><content><strokes><stroke><point x=\"10\" y=\"20\"/><point x=\"30\" y=\"40\"/></stroke></strokes></content></page>"
                    + "<page pagenum=\"2\" imagerid=\"r2\"><content><strokes/></content></page>"
                    + "</userdata></document></iml>");

                connector.Send(SetDocument(iml, "pdf", extra));
                Assert.Equal(Success, connector.Read());
                connector.Send(SetDocument(iml, "epdf", extra));
                Assert.Equal(Success, connector.Read());

                XElement[] pages = Pages(home, "Bob's notes");
                Assert.Equal(new[] { "Page 11", "Page 12" }, pages.Select(p => (string)p.Attribute("name")));
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("second background")), pages[1].Element(one + "Image").Element(one + "Data").Value);
                foreach (XElement page in pages)
                {
                    XElement link = page.Descendants(one + "InsertedFile").Single();
                    Assert.Equal(extra, (string)link.Attribute("pathSource"));
                    Assert.Equal("extra file", File.ReadAllText((string)link.Attribute("pathCache")));
                }
                string ink = pages[0].Element(one + "InkDrawing").Element(one + "Data").Value;
                Assert.Contains("37,75 112,150", Encoding.UTF8.GetString(Convert.FromBase64String(ink)));
                Assert.Equal(2, Pages(home, "Bob's notes (1)").Length);
            }
        }

        [Fact]
        public void SetDocumentPngMakesOnePagePerFile()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = StartRegistered(home))
            {
                string iml = Write(home, "scan.iml", "<iml><document pageoffset=\"0\"/></iml>");
                string first = Write(home, "front.png", "front");
                string second = Write(home, "back.png", "back");

                connector.Send(SetDocument(iml, "png", first, second));
                Assert.Equal(Success, connector.Read());

                XElement[] pages = Pages(home, "scan");
                Assert.Equal(new[] { "Page front", "Page back" }, pages.Select(p => (string)p.Attribute("name")));
                Assert.Equal(Convert.ToBase64String(Encoding.UTF8.GetBytes("back")), pages[1].Element(one + "Image").Element(one + "Data").Value);
            }
        }

        [Fact]
        public void SetDocumentM4aPutsEveryAudioFileOnOnePage()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = StartRegistered(home))
            {
                string iml = Write(home, "talk.iml", "<iml><document pageoffset=\"0\"/></iml>");
                string first = Write(home, "Q&A.m4a", "questions");
                string second = Write(home, "talk.m4a", "talk");

                connector.Send(SetDocument(iml, "m4a", first, second));
                Assert.Equal(Success, connector.Read());

                XElement page = Pages(home, "talk").Single();
                Assert.Equal("Audio Files", (string)page.Attribute("name"));
                Assert.Equal(new[] { first, second }, page.Descendants(one + "InsertedFile").Select(f => (string)f.Attribute("pathSource")));
            }
        }

        [Fact]
        public void GetDocumentRepliesWithTheCurrentIml()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = StartRegistered(home))
            {
                string notebookId = HelperProcess.Run("Tests.exe", home, "Pen", Write(home, "doc 1.iml", "first"), Write(home, "Bob's doc 2.iml", "second"));

                connector.Send("<connectorcomm><request><getdocument><identifier>" + notebookId + "</identifier></getdocument></request></connectorcomm>");
                string reply = connector.Read();
                Assert.StartsWith("<connectorcomm><response result=\"success\"><file>", reply);
                Assert.Equal("second", File.ReadAllText(XElement.Parse(reply).Element("response").Element("file").Value));
                connector.Send("<connectorcomm><request><getdocument><identifier>{00000000-0000-0000-0000-000000000000}</identifier></getdocument></request></connectorcomm>");
                Assert.Equal(Failure, connector.Read());
                connector.Send("<connectorcomm><request><updatedocument><file>a.iml</file><identifier>X</identifier></updatedocument></request></connectorcomm>");
                Assert.Equal("<connectorcomm><response result=\"success\"><identifier>X</identifier></response></connectorcomm>", connector.Read());
            }
        }

        [Fact]
        public void SetDocumentFailuresAreRepliedAndTheLoopGoesOn()
        {
            using (TestHome home = new TestHome())
            using (HelperProcess connector = StartRegistered(home))
            {
                string iml = Write(home, "doc.iml", "<iml><document pageoffset=\"0\"/></iml>");

                connector.Send(SetDocument(Path.Combine(home.Root, "missing.iml"), "pdf"));
                Assert.Equal(Failure, connector.Read());
                connector.Send(SetDocument(iml, "doc"));
                Assert.Equal(Failure, connector.Read());
                connector.Send("<connectorcomm><request><setdocument><iml>" + iml + "</iml></setdocument></request></connectorcomm>");
                Assert.Contains("<response result=\"failure\"><error><message>Object reference not set to an instance of an object", connector.Read());
                connector.Send("<connectorcomm><request><updatedocument><file>a.iml</file><identifier>Y</identifier></updatedocument></request></connectorcomm>");
                Assert.Equal("<connectorcomm><response result=\"success\"><identifier>Y</identifier></response></connectorcomm>", connector.Read());
            }
        }
    }
}
