// Stand-in for the Tablet PC ink library Microsoft.Ink, which no package registry serves.
// It holds only what the connector's Note class calls: strokes made from points, their drawing
// attributes, and Save, which writes the strokes in a plain text encoding of its own (not the
// Ink Serialized Format): one line a stroke, "color width fitToCurve|x,y x,y ...".
namespace Microsoft.Ink
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Text;

    public enum PersistenceFormat
    {
        InkSerializedFormat,
        Base64InkSerializedFormat,
    }

    public class DrawingAttributes
    {
        public Color Color { get; set; }

        public float Width { get; set; }

        public bool FitToCurve { get; set; }
    }

    public class Stroke
    {
        private Point[] points;

        private DrawingAttributes drawingAttributes = new DrawingAttributes();

        public Stroke(Point[] points)
        {
            this.points = (Point[])points.Clone();
        }

        public DrawingAttributes DrawingAttributes
        {
            get { return drawingAttributes; }
        }

        internal string Serialize()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat(CultureInfo.InvariantCulture, "{0} {1} {2}|", ColorTranslator.ToHtml(drawingAttributes.Color), drawingAttributes.Width, drawingAttributes.FitToCurve);
            for (int i = 0; i < points.Length; i++)
            {
                builder.AppendFormat(i == 0 ? "{0},{1}" : " {0},{1}", points[i].X, points[i].Y);
            }
            return builder.ToString();
        }
    }

    public class Ink
    {
        private List<Stroke> strokes = new List<Stroke>();

        public List<Stroke> Strokes
        {
            get { return strokes; }
        }

        public Stroke CreateStroke(Point[] points)
        {
            Stroke stroke = new Stroke(points);
            strokes.Add(stroke);
            return stroke;
        }

        public byte[] Save(PersistenceFormat format)
        {
            StringBuilder builder = new StringBuilder();
            foreach (Stroke stroke in strokes)
            {
                builder.Append(stroke.Serialize()).Append('\n');
            }
            byte[] bytes = Encoding.UTF8.GetBytes(builder.ToString());
            if (format == PersistenceFormat.Base64InkSerializedFormat)
            {
                return Encoding.ASCII.GetBytes(Convert.ToBase64String(bytes));
            }
            return bytes;
        }
    }
}
