/*
 * Gathers the pen strokes of a page that fall outside every recorded session and session
 * annotation, converting each stroke's points to scaled coordinates. A stroke is kept only when
 * its timestamp lies in none of the inclusive sessionstart to sessionend ranges of either list.
 * The resulting point arrays are exposed through Strokes in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

namespace OneNoteNativeConnector
{
    class NonSession
    {
        public List<Point[]> Strokes
        {
            get { return _strokes; }
        }
        private List<Point[]> _strokes = new List<Point[]>();

        /// <summary>
        /// The children of aStrokes are stroke elements, each with a timestamp attribute and point
        /// children carrying x and y. Each node in aSessions and aSessionAnnots needs sessionstart
        /// and sessionend attributes, or parsing throws.
        /// </summary>
        public NonSession(XmlNodeList aSessions, XmlNodeList aSessionAnnots, XmlNode aStrokes)
        {
            XmlNodeList strokes = aStrokes.ChildNodes;
            for (int i = 0; i < strokes.Count; i++)
            {
                Int64 timestamp = Int64.Parse(strokes[i].Attributes["timestamp"].Value);
                bool found = false;
                for (int j = 0; j < aSessions.Count; j++)
                {
                    Int64 sessionstart = Int64.Parse(aSessions[j].Attributes["sessionstart"].Value);
                    Int64 sessionend = Int64.Parse(aSessions[j].Attributes["sessionend"].Value);
                    if (timestamp >= sessionstart && timestamp <= sessionend)
                    {
                        found = true;
                        break;
                    }
                }
                // Both bounds are inclusive, so a stroke at exactly sessionend counts as inside
                // and is skipped. Example: with a session from 100 to 200, a stroke at 200 is
                // dropped, and one at 201 is kept unless an annotation range covers it.
                if (found)
                    continue;

                for (int j = 0; j < aSessionAnnots.Count; j++)
                {
                    Int64 sessionstart = Int64.Parse(aSessionAnnots[j].Attributes["sessionstart"].Value);
                    Int64 sessionend = Int64.Parse(aSessionAnnots[j].Attributes["sessionend"].Value);
                    if (timestamp >= sessionstart && timestamp <= sessionend)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                    continue;

                XmlNodeList pointNodes = strokes[i].ChildNodes;
                Point[] points = new Point[pointNodes.Count];
                for (int j = 0; j < pointNodes.Count; j++)
                {
                    points[j] = new Point(int.Parse(pointNodes[j].Attributes["x"].Value), int.Parse(pointNodes[j].Attributes["y"].Value));
                    // Scale by 30/8 = 3.75 and truncate toward zero: x 8 becomes 30, and x 3
                    // becomes 11 (11.25 truncated).
                    points[j].X = (int)(points[j].X * 30f / 8f);
                    points[j].Y = (int)(points[j].Y * 30f / 8f);
                }
                _strokes.Add(points);
            }
        }
    }
}
