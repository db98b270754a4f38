/*
 * Extracts one recording session from a page: its time range, the pen strokes drawn during it and
 * the audio resources that overlap it. The constructor does all the work. It reads sessionstart,
 * sessionend and audiotime from the session node, then filters the page's strokes and resources by
 * that range. Strokes and StrokeTimes are parallel lists with one entry per kept stroke, as are
 * AudioPaths and AudioNames per kept audio resource.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;

namespace OneNoteNativeConnector
{
    class Session
    {
        private int _pageNum = 0;
        private long _audioStart = 0;
        private long _audioEnd = 0;
        private long _sessionStart = 0;
        private long _sessionEnd = 0;

        public List<Point[]> Strokes
        {
            get { return _strokes; }
        }
        private List<Point[]> _strokes = new List<Point[]>();

        public List<long> StrokeTimes
        {
            get { return _strokeTimes; }
        }
        private List<long> _strokeTimes = new List<long>();

        public List<string> AudioPaths
        {
            get { return _audioPaths; }
        }
        private List<string> _audioPaths = new List<string>();

        public List<string> AudioNames
        {
            get { return _audioNames; }
        }
        private List<string> _audioNames = new List<string>();

        public Session(XmlNode aSession, XmlNode aStrokes, XmlNode aResources, int aPageNum)
        {
            _pageNum = aPageNum;
            _sessionStart = Int64.Parse(aSession.Attributes["sessionstart"].Value);
            _sessionEnd = Int64.Parse(aSession.Attributes["sessionend"].Value);
            _audioStart = Int64.Parse(aSession.Attributes["audiotime"].Value);
            // Audio lasts as long as the session, starting at audiotime. Example: start 1000, end
            // 5000 and audiotime 200 give an audio end of 4200.
            _audioEnd = _audioStart + (_sessionEnd - _sessionStart);

            XmlNodeList strokeNodes = aStrokes.ChildNodes;
            for (int i = 0; i < strokeNodes.Count; i++)
            {
                Int64 timestamp = Int64.Parse(strokeNodes[i].Attributes["timestamp"].Value);
                // The range is inclusive, and strokes outside it are skipped; NonSession keeps
                // exactly the strokes that lie outside every range.
                if (timestamp < _sessionStart || timestamp > _sessionEnd)
                    continue;

                XmlNodeList pointNodes = strokeNodes[i].ChildNodes;
                Point[] points = new Point[pointNodes.Count];
                for (int j = 0; j < pointNodes.Count; j++)
                {
                    points[j] = new Point(int.Parse(pointNodes[j].Attributes["x"].Value), int.Parse(pointNodes[j].Attributes["y"].Value));
                    // Same 30/8 scaling with truncation as NonSession.
                    points[j].X = (int)(points[j].X * 30f / 8f);
                    points[j].Y = (int)(points[j].Y * 30f / 8f);
                }
                _strokes.Add(points);
                // Stored relative to the session start: a stroke at 3000 in a session starting at
                // 1000 records 2000.
                _strokeTimes.Add(timestamp - _sessionStart);
            }
            XmlNodeList resourceNodes = aResources.ChildNodes;
            for (int i = 0; i < resourceNodes.Count; i++)
            {
                // Only audioresource children are considered; other resource types are skipped.
                if (!resourceNodes[i].Name.Equals("audioresource"))
                    continue;

                Int64 timestamp = Int64.Parse(resourceNodes[i].Attributes["timestamp"].Value);
                Int64 endTimestamp = timestamp + Int64.Parse(resourceNodes[i].Attributes["duration"].Value);
                // An audio resource is kept when its start or its end lies in the session.
                // Example: with a session from 1000 to 5000, audio at 500 lasting 1000 ends at
                // 1500 and is kept. A recording that starts before and ends after the session has
                // neither point inside and is skipped.
                if ((timestamp < _sessionStart || timestamp > _sessionEnd) &&
                    (endTimestamp < _sessionStart || endTimestamp > _sessionEnd))
                    continue;

                _audioPaths.Add(resourceNodes[i]["audiodata"].InnerXml.Substring("file:///".Length));
                _audioNames.Add(resourceNodes[i].Attributes["displayname"].Value);
            }
        }

    }
}
