/*
 * Geometry and parsing helpers used by drawing code: converting float points to pixel points,
 * finding where two lines cross, taking bounding boxes, and reading and writing points as
 * separator-joined attribute text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

namespace ScenseBase
{
    public static class CalTool
    {
        public static List<Point> PointHToPoint(List<PointH> pts)
        {
            // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return pts.Select(p => new Point((int)Math.Round(p.X), (int)Math.Round(p.Y))).ToList();
        }

        public static bool Get2LineCrossPt(PointH a1, PointH a2, PointH b1, PointH b2, bool extend, ref PointH cross)
        {
            float ax = a2.X - a1.X, ay = a2.Y - a1.Y, bx = b2.X - b1.X, by = b2.Y - b1.Y;
            // d is the cross product of the two directions. It is zero for parallel, collinear or
            // zero-length lines, and in that case cross is left untouched.
            float d = ax * by - ay * bx;
            if (d == 0)
            {
                return false;
            }
            // t and u give the crossing's position along a and along b. For a from (0,0) to (10,0)
            // and b from (5,-5) to (5,5), d = 100 and t = u = 0.5, giving (5,0).
            float t = ((b1.X - a1.X) * by - (b1.Y - a1.Y) * bx) / d;
            float u = ((b1.X - a1.X) * ay - (b1.Y - a1.Y) * ax) / d;
            // Without extend, the crossing must lie within both segments, including their end
            // points.
            if (!extend && (t < 0 || t > 1 || u < 0 || u > 1))
            {
                return false;
            }
            cross = new PointH(a1.X + t * ax, a1.Y + t * ay);
            return true;
        }
    }

    public static class cal
    {
        public static RectangleF getBoundRect(PointH[] pts)
        {
            // Min throws on an empty array, so at least one point is required.
            return RectangleF.FromLTRB(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Max(p => p.X), pts.Max(p => p.Y));
        }
    }

    public static class PointTool
    {
        public static PointH getPoint(string attr, XmlElement e, char sep)
        {
            string[] xy = e.GetAttribute(attr).Split(sep);
            float x, y;
            // A missing attribute reads as empty text and splits into a single part, so it gives
            // (0,0), as does any bad number; parts after the second are ignored.
            if (xy.Length < 2 || !float.TryParse(xy[0], out x) || !float.TryParse(xy[1], out y))
            {
                return new PointH();
            }
            return new PointH(x, y);
        }

        public static string getPoint(PointH p, char sep)
        {
            // Numbers are read and written with the current culture, so a round trip needs the
            // same culture at both ends.
            return p.X.ToString() + sep + p.Y;
        }
    }
}
