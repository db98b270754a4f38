namespace OneNoteNativeConnector
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// A model class of image on notebook document.
    /// </summary>
    public class NotebookImage
    {
        private string extension;
        private int x;
        private int y;
        private String base64Data;

        /// <summary>
        /// Whether the NotebookImage object has written.
        /// </summary>
        public bool IsWritten
        {
            get { return isWritten; }
        }

        private bool isWritten = false;
        private String header = "<one:Image format=\"{0}\" backgroundImage=\"true\">";
        private String footer = "</one:Image>";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aFilePath">The image file to load.</param>
        /// <param name="aX">The X (horizontal) offset.</param>
        /// <param name="aY">The Y (vertical) offset.</param>
        public NotebookImage(string aFilePath, int aX, int aY)
        {
            this.x = aX;
            this.y = aY;
            this.extension = "png";

            // The whole file is read here. A missing or unreadable file throws from the
            // constructor, and later changes to the file are not seen.
            this.base64Data = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(aFilePath));
        }

        /// <summary>
        /// Returns the XML string representation of NotebookImage.
        /// </summary>
        /// <returns>An XML string.</returns>
        public string ToXmlString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(string.Format(this.header, this.extension));

            // z=0 keeps the background below the ink notes, which use z=1.
            builder.Append(string.Format("<one:Position x=\"{0}\" y=\"{1}\" z=\"0\" />", this.x, this.y));
            builder.Append(string.Format("<one:Data>{0}</one:Data>", this.base64Data));

            builder.Append(this.footer);

            // Page checks this flag, so the image is embedded only once.
            this.isWritten = true;

            return builder.ToString();
        }
    }
}
