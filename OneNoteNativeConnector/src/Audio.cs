namespace OneNoteNativeConnector
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Web;

    /// <summary>
    /// A custom model class of audio recording.
    /// </summary>
    public class Audio
    {
        private string filePath;

        private string name;

        private string mediaReference;

        /// <summary>
        /// Returns whether the audio recording was written into a note document.
        /// </summary>
        public bool IsWritten
        {
            get { return isWritten; }
        }

        /// <summary>
        /// Returns the name of the audio recording.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Media reference of this audio recording object.
        /// </summary>
        public string MediaReference
        {
            get { return mediaReference; }
            // Note writes this value as mediaID, and it is never set inside this class.
            set { mediaReference = value; }
        }

        private bool isWritten = false;

        /// <summary>
        /// {0} takes the file path and {1} the display name, both HTML-attribute encoded.
        /// </summary>
        private string header = "<one:InsertedFile pathSource=\"{0}\" preferredName=\"{1}\">";
        private string footer = "</one:InsertedFile>";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="aPath">Path of the audio file.</param>
        /// <param name="aName">The name of the audio file.</param>
        public Audio(string aPath, string aName)
        {
            this.filePath = aPath;
            this.name = aName;
        }

        /// <summary>
        /// Returns the XML string representation of audio recording object.
        /// </summary>
        /// <returns>An XML string.</returns>
        public string ToXmlString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(String.Format(this.header, HttpUtility.HtmlAttributeEncode(this.filePath), HttpUtility.HtmlAttributeEncode(this.name)));
            builder.Append(this.footer);
            // Page skips recordings whose flag is set, so each is inserted once. A second call
            // here still returns the XML.
            this.isWritten = true;

            return builder.ToString();
        }
    }
}
