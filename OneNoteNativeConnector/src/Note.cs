namespace OneNoteNativeConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Drawing;
    using Microsoft.Ink;

    /// <summary>
    /// A model class of OneNote Note.
    /// </summary>
    public class Note
    {
        private Ink ink;

        private long audioIndex;

        /// <summary>
        /// Returns whether the note was written in a note document.
        /// </summary>
        public bool IsWritten
        {
            get { return isWritten; }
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
        /// The type of page.
        /// </summary>
        public NoteType Type
        {
            get { return type; }
        }

        private bool isWritten = false;

        private NoteType type;
        private String header = "<one:InkDrawing isUnclassified=\"true\">";
        private String footer = "</one:InkDrawing>";

        private Audio audio = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="xOffset">The X (horizontal) offset.</param>
        /// <param name="yOffset">The Y (vertical) offset.</param>
        /// <param name="strokes">The ink strokes to create.</param>
        /// <param name="linkedAudio">The audio recording.</param>
        /// <param name="audioIndex">The time of moment of linked audio.</param>
        /// <param name="type">The page type.</param>
        public Note(int xOffset, int yOffset, List<Point[]> strokes, Audio linkedAudio, long audioIndex, NoteType type)
        {
            // Stores the strokes as ink and shifts the offset by the smallest stroke coordinates.
            // It then colours every stroke by page type.
            this.X = xOffset;
            this.Y = yOffset;

            this.ink = new Ink();
            this.type = type;

            // Both minima start at int.MaxValue so the first point always lowers them. X and Y are
            // tracked separately and may come from different points.
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            for (int i = 0; i < strokes.Count; i++)
            {
                for (int j = 0; j < strokes[i].Length; j++)
                {
                    if (strokes[i][j].X < minX)
                    {
                        minX = strokes[i][j].X;
                    }
                    if (strokes[i][j].Y < minY)
                    {
                        minY = strokes[i][j].Y;
                    }
                }
                this.ink.CreateStroke(strokes[i]);
            }

            // Convert from hiMetric to GDI+ points.
            this.X += (int)((minX * 72.0f) / 2540.0f);
            // 2540 HIMETRIC units make one inch, which is 72 points. A minimum of 5080 adds 144,
            // and the cast truncates toward zero.
            this.Y += (int)((minY * 72.0f) / 2540.0f);

            // Adjust according to session or non-session page.
            Color pageColor = Color.Black;
            // Any other value leaves the black default.
            switch (type)
            {
                case NoteType.NonSession:
                    pageColor = Color.Black;
                    break;
                case NoteType.Session:
                    pageColor = Color.DarkGreen;
                    break;
                case NoteType.SessionAnnotation:
                    pageColor = Color.DarkBlue;
                    break;
            }

            // Width is in HIMETRIC, so 32 is 0.32 mm. FitToCurve smooths the rendered stroke.
            foreach (Stroke strk in this.ink.Strokes)
            {
                strk.DrawingAttributes.Color = pageColor;
                strk.DrawingAttributes.Width = 32;
                strk.DrawingAttributes.FitToCurve = true;
            }

            // audioIndex is written only when linkedAudio is not null.
            this.audio = linkedAudio;
            this.audioIndex = audioIndex;
        }

        /// <summary>
        /// Returns the XML string representation of the note object.
        /// </summary>
        /// <returns>An XML string.</returns>
        public string ToXmlString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append(this.header);

            // z=1 places ink above the background image, which is written with z=0.
            builder.Append(String.Format("<one:Position x=\"{0}\" y=\"{1}\" z=\"1\" />", this.X, this.Y));
            // The audio's MediaReference becomes mediaID. If it is still null, String.Format
            // writes an empty attribute.
            if (this.audio != null)
            {
                builder.Append(String.Format("<one:MediaIndex timeIndex=\"{0}\">", audioIndex));
                builder.Append(String.Format("<one:MediaReference mediaID=\"{0}\" />", this.audio.MediaReference));
                builder.Append("</one:MediaIndex>");
            }

            byte[] bits = this.ink.Save(PersistenceFormat.InkSerializedFormat);
            String base64Data = System.Convert.ToBase64String(bits);

            builder.Append(String.Format("<one:Data>{0}</one:Data>", base64Data));

            builder.Append(this.footer);

            // Page checks this flag to emit each note once. Calling this method again still
            // returns the full XML.
            this.isWritten = true;

            return builder.ToString();
        }
    }
}
