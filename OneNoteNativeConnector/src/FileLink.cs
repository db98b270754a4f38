/*
 * Represents a file to attach to a OneNote page, rendering it as a one:InsertedFile XML element
 * and recording once it has been rendered.
 */
using System;
using System.Text;
using System.Web;
using System.Drawing.Imaging;

namespace OneNoteNativeConnector
{
    public class FileLink
    {
        private string filePath;
        private string name;
        public string Name
        {
            get { return name; }
        }
        private bool isWritten = false;
        public bool IsWritten
        {
            get { return isWritten; }
        }
        /// <summary>
        /// Composite-format template: {0} takes the attribute-encoded file path and {1} the encoded
        /// display name, and footer closes the element with no child content.
        /// </summary>
        private string header = "<one:InsertedFile pathSource=\"{0}\" preferredName=\"{1}\">";
        private string footer = "</one:InsertedFile>";

        public FileLink(string aPath, string aName)
        {
            filePath = aPath;
            name = aName;
        }

        public string ToXmlString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(String.Format(header, HttpUtility.HtmlAttributeEncode(filePath), HttpUtility.HtmlAttributeEncode(name)));
            sb.Append(footer);
            // Set on every call, so IsWritten only tells whether the link has been rendered at
            // least once, not how many times.
            isWritten = true;
            return sb.ToString();
        }
    }
}
