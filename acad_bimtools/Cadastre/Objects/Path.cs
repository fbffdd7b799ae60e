/*
 * Reads an SVG path's d attribute into sub-paths of PathSegment vertices, where a segment may
 * carry an arc bulge. GetSubPaths parses once on first use and caches the result, so changing Data
 * afterwards does not reparse. Each sub-path is itself a Path whose subPaths list holds only
 * itself, which lets GetSegments and Closed work on it directly. Parse walks the string with
 * SkipSeparators, Number and Flag, which all advance a shared index. Relative commands add the
 * current point, and arcs become bulges through GetBulge; malformed data throws FormatException
 * out of GetSubPaths.
 */
namespace acad_bimtools.Cadastre.Objects
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// A "path" element. Its data (M, L, H, V, A, Z, absolute and relative; circular arcs, radius rx)
    /// splits at each move into sub-paths, which keep the path's id.
    /// </summary>
    public class Path
    {
        /// <summary>
        /// Null until the first GetSubPaths call; Parse sets it to a one-element list holding the
        /// sub-path itself.
        /// </summary>
        private List<Path> subPaths;
        /// <summary>
        /// Vertices in order: the first has no arc, and an arc on a later entry describes the curve
        /// from the previous vertex to that one.
        /// </summary>
        private readonly List<PathSegment> segments = new List<PathSegment>();
        /// <summary>
        /// Only Z sets this, and only on a sub-path, never on the Path read from XML.
        /// </summary>
        private bool closed;

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("d")]
        public string Data { get; set; }

        /// <summary>Whether the (last) sub-path ends with Z.</summary>
        public bool Closed => GetSubPaths().LastOrDefault()?.closed ?? false;

        public IEnumerable<Path> GetSubPaths()
        {
            if (subPaths == null)
            {
                subPaths = Parse();
            }
            return subPaths;
        }

        /// <summary>
        /// On a sub-path this yields just its own segments, because its subPaths holds only itself.
        /// </summary>
        public IEnumerable<PathSegment> GetSegments() => GetSubPaths().SelectMany(p => p.segments);

        private List<Path> Parse()
        {
            var result = new List<Path>();
            // Null data parses to an empty list instead of throwing.
            string d = Data ?? "";
            Path current = null;
            double x = 0, y = 0, startX = 0, startY = 0;
            char cmd = ' ';
            int i = 0;
            // Each pass reads one command's arguments; cmd persists between passes, so "L 1 2 3 4"
            // draws two lines.
            while (SkipSeparators(d, ref i))
            {
                // Any other letter becomes the command, so an unsupported letter reaches the
                // default case and throws.
                if (char.IsLetter(d[i]) && d[i] != 'e' && d[i] != 'E')
                {
                    cmd = d[i++];
                }
                else if (cmd == 'M' || cmd == 'm')
                {
                    cmd = cmd == 'M' ? 'L' : 'l'; // coordinate pairs after a move are lines
                }
                else if (cmd == ' ' || cmd == 'Z' || cmd == 'z')
                {
                    // A number before any command, or after Z, has no command to repeat.
                    throw new FormatException("Path data: number without a command at " + i);
                }

                // Lowercase commands offset from the current point: at (10,5), "l 2 3" ends at
                // (12,8) while "L 2 3" ends at (2,3).
                double ox = char.IsLower(cmd) ? x : 0, oy = char.IsLower(cmd) ? y : 0;
                // H and V change only one coordinate, so the other keeps the current value.
                double nx = x, ny = y;
                ArcParams arc = null;
                switch (char.ToUpperInvariant(cmd))
                {
                    case 'M':
                        // A move opens a new sub-path whose first vertex has no arc and records
                        // the start point that Z returns to.
                        x = startX = ox + Number(d, ref i);
                        y = startY = oy + Number(d, ref i);
                        current = new Path { Id = Id };
                        current.subPaths = new List<Path> { current };
                        current.segments.Add(new PathSegment(new Point(x, y), null));
                        result.Add(current);
                        // continue skips the shared append below, since the vertex is already
                        // added.
                        continue;
                    case 'Z':
                        if (current != null)
                        {
                            var s = current.segments;
                            var last = s[s.Count - 1].Coords;
                            // Only a straight last segment ending exactly on the start is dropped;
                            // an arc back to the start keeps its vertex so its bulge survives.
                            // E.g. "M0 0 L10 0 L10 10 L0 0 Z" leaves three vertices.
                            if (s.Count > 1 && !s[s.Count - 1].IsArc && last.X == startX && last.Y == startY)
                            {
                                s.RemoveAt(s.Count - 1); // the closing vertex repeats the start
                            }
                            current.closed = true;
                        }
                        // Clearing current makes a following drawing command open a new sub-path
                        // at the start point.
                        current = null;
                        x = startX;
                        y = startY;
                        continue;
                    case 'L':
                        nx = ox + Number(d, ref i);
                        ny = oy + Number(d, ref i);
                        break;
                    case 'H':
                        nx = ox + Number(d, ref i);
                        break;
                    case 'V':
                        ny = oy + Number(d, ref i);
                        break;
                    case 'A':
                        // Only rx becomes the radius; ry only has to be nonzero.
                        double rx = Math.Abs(Number(d, ref i)), ry = Math.Abs(Number(d, ref i));
                        Number(d, ref i); // x-axis rotation: no matter for a circle
                        bool large = Flag(d, ref i), sweep = Flag(d, ref i);
                        nx = ox + Number(d, ref i);
                        ny = oy + Number(d, ref i);
                        if (nx == x && ny == y)
                        {
                            continue; // an arc to its own start is left out
                        }
                        // With a zero radius, arc stays null and the segment is drawn straight.
                        if (rx > 0 && ry > 0)
                        {
                            arc = new ArcParams(GetBulge(x, y, nx, ny, rx, large, sweep));
                        }
                        break;
                    default:
                        throw new FormatException("Path data: unsupported command " + cmd);
                }

                if (current == null) // drawing after Z goes on from the sub-path's start
                {
                    current = new Path { Id = Id };
                    current.subPaths = new List<Path> { current };
                    current.segments.Add(new PathSegment(new Point(x, y), null));
                    result.Add(current);
                }
                // The arc, if any, is stored on the end vertex.
                current.segments.Add(new PathSegment(new Point(nx, ny), arc));
                x = nx;
                y = ny;
            }
            return result;
        }

        internal static double GetBulge(double x1, double y1, double x2, double y2, double r, bool large, bool sweep)
        {
            // Chord (0,0)–(2,0) with r=1: half=1, angle=2·asin(1)=π, bulge=tan(π/4)=1, a
            // semicircle; with r=2 the angle is π/3 and the bulge about 0.268, or about 3.73 when
            // large.
            double half = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1)) / 2;
            r = Math.Max(r, half); // a radius too small for the chord is enlarged (SVG rule)
            double angle = 2 * Math.Asin(half / r);
            if (large)
            {
                angle = 2 * Math.PI - angle;
            }
            // The bulge is the tangent of a quarter of the included angle, and sweep sets its
            // sign.
            return (sweep ? 1 : -1) * Math.Tan(angle / 4);
        }

        private static bool SkipSeparators(string d, ref int i)
        {
            while (i < d.Length && (char.IsWhiteSpace(d[i]) || d[i] == ','))
            {
                i++;
            }
            // False at the end of the string, which ends the parse loop.
            return i < d.Length;
        }

        private static bool Flag(string d, ref int i)
        {
            // A flag is one character, so flags written together still split: in "A5 5 0 11 8 8",
            // large and sweep are both true and the end is (8,8).
            if (!SkipSeparators(d, ref i) || (d[i] != '0' && d[i] != '1'))
            {
                throw new FormatException("Path data: arc flag expected at " + i);
            }
            return d[i++] == '1';
        }

        private static double Number(string d, ref int i)
        {
            // Reads an optional sign, digits with at most one dot, and an optional exponent; a
            // second dot ends the number, so "1.5.5" reads as 1.5 then .5.
            SkipSeparators(d, ref i);
            int start = i;
            if (i < d.Length && (d[i] == '-' || d[i] == '+'))
            {
                i++;
            }
            bool dot = false;
            while (i < d.Length && (char.IsDigit(d[i]) || (d[i] == '.' && !dot)))
            {
                dot |= d[i++] == '.';
            }
            if (i < d.Length && (d[i] == 'e' || d[i] == 'E'))
            {
                i++;
                if (i < d.Length && (d[i] == '-' || d[i] == '+'))
                {
                    i++;
                }
                while (i < d.Length && char.IsDigit(d[i]))
                {
                    i++;
                }
            }
            // An empty or sign-only slice, as when a command lacks arguments, makes double.Parse
            // throw FormatException.
            return double.Parse(d.Substring(start, i - start), CultureInfo.InvariantCulture);
        }
    }
}
