namespace OneNoteNativeConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A model class of OneNote Page.
    /// </summary>
    public class Page
    {
        private string objectId;

        private string title;

        private string xmlns;

        /// <summary>
        /// Style of the note page.
        /// </summary>
        public string Style
        {
            get { return style; }
            set { style = value; }
        }

        /// <summary>
        /// The X (horizontal) offset.
        /// </summary>
        public int X { get; set; }

        /// <summary>
        /// The Y (vertical) offset.
        /// </summary>
        public int Y { get; set; }


        /// <summary>
        /// Returns if the page was written in the note document.
        /// </summary>
        public bool IsWritten
        {
            get { return isWritten; }
            set { isWritten = value; }
        }

        /// <summary>
        /// Background image.
        /// </summary>
        public NotebookImage Background
        {
            get { return background; }
            set { background = value; }
        }

        /// <summary>
        /// Audio recordings.
        /// </summary>
        public List<Audio> Audio
        {
            get { return audio; }
            set { audio = value; }
        }

        /// <summary>
        /// Notes.
        /// </summary>
        public List<Note> Notes
        {
            get { return notes; }
            set { notes = value; }
        }

        /// <summary>
        /// Descriptive links.
        /// </summary>
        public List<FileLink> Links
        {
            get { return links; }
            set { links = value; }
        }

        private string style;
        private bool isWritten = false;
        /// <summary>
        /// {0} takes the namespace and {1} the page ID. UpdatePageContent needs that namespace on
        /// the root element.
        /// </summary>
        private string header = "<?xml version=\"1.0\"?><one:Page xmlns:one=\"{0}\" ID=\"{1}\">";
        private string footer = "</one:Page>";
        private NotebookImage background;
        private List<Audio> audio;
        private List<Note> notes;
        private List<FileLink> links;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="x">X (horizontal) offset.</param>
        /// <param name="y">Y (vertical) offset.</param>
        /// <param name="title">The title of note page.</param>
        /// <param name="objectId">The object ID of the page notedocument.</param>
        /// <param name="xmlns">The XML schema definition.</param>
        public Page(int x, int y, string title, string objectId, string xmlns)
        {
            this.X = x;
            this.Y = y;
            this.title = title;
            this.objectId = objectId;
            this.xmlns = xmlns;

            // The lists start empty so ToXmlString can iterate them without checks.
            this.Audio = new List<Audio>();
            this.Notes = new List<Note>();
            this.Links = new List<FileLink>();
        }

        /// <summary>
        /// Returns the XML string representation of note page.
        /// </summary>
        /// <param name="includeNotes">Whether include notes in the generated result.</param>
        /// <returns>An XML string.</returns>
        public string ToXmlString(bool includeNotes)
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(String.Format(this.header, this.xmlns, this.objectId));
            // The title and background go only into the first output. Later calls add only items
            // not yet written, under the same page ID.
            if (!this.isWritten)
            {
                builder.Append(string.Format("<one:Title><one:OE><one:T><![CDATA[{0}]]></one:T></one:OE></one:Title>", this.title.Replace("]]>", "]]]]><![CDATA[>")));
                if (background != null && !background.IsWritten)
                {
                    builder.Append(background.ToXmlString());
                }
            }

            // i counts every link, written or not, so a link keeps its slot across calls. Links
            // sit at x=36 and stack 100 apart from Y, so with Y=50 the third link is at y=250.
            for (int i = 0; i < this.Links.Count; i++)
            {
                FileLink link = this.Links[i];
                if (!link.IsWritten)
                {
                    builder.Append("<one:Outline>");
                    builder.Append(String.Format("<one:Position x=\"{0}\" y=\"{1}\" />", 36, Y + (i * 100)));
                    builder.Append("<one:Size width=\"256\" height=\"86\" />");
                    builder.Append("<one:OEChildren>");
                    builder.Append("<one:OE>");
                    builder.Append(link.ToXmlString());
                    builder.Append("</one:OE>");
                    builder.Append("</one:OEChildren>");
                    builder.Append("</one:Outline>");
                }
            }

            for (int i = 0; i < this.Audio.Count; i++)
            {
                // Layout per five per line.
                int row = Convert.ToInt32(Math.Truncate(i * 0.2));
                // i*0.2 truncated equals i/5. Columns are 110 apart and rows 100, offset by X and
                // Y. For i=7 that gives row 1, x=220 and y=100. Written recordings keep their
                // slot.
                int x = (i - (row * 5)) * 110;
                int y = row * 100;

                Audio aud = this.Audio[i];
                if (!aud.IsWritten)
                {
                    builder.Append("<one:Outline>");
                    builder.Append(String.Format("<one:Position x=\"{0}\" y=\"{1}\" />", this.X + x, this.Y + y));
                    builder.Append("<one:Size width=\"256\" height=\"86\" />");
                    builder.Append("<one:OEChildren>");
                    builder.Append("<one:OE>");
                    builder.Append(aud.ToXmlString());
                    builder.Append("</one:OE>");
                    builder.Append("</one:OEChildren>");
                    builder.Append("</one:Outline>");
                }
            }

            // When includeNotes is false, notes stay unwritten, so a later call with true still
            // emits them.
            if (includeNotes)
            {
                foreach (Note n in this.Notes)
                {
                    if (!n.IsWritten)
                        builder.Append(n.ToXmlString());
                }
            }

            builder.Append(this.footer);

            // This is set even when nothing new was added. Title and background are then skipped
            // until IsWritten is set back to false.
            this.isWritten = true;

            return builder.ToString();
        }

        /// <summary>
        /// Returns the XML string representation of note page.
        /// </summary>
        /// <param name="content">The content of the page.</param>
        /// <returns>An XML string.</returns>
        public string ToXmlString(string content)
        {
            // Wraps the supplied content in the page element unchanged and leaves every written
            // flag as it is.
            StringBuilder builder = new StringBuilder();

            builder.Append(String.Format(this.header, this.xmlns, this.objectId));
            builder.Append(content);
            builder.Append(this.footer);

            return builder.ToString();
        }
    }
}
