/*
 * Plain value types: a 2D point whose text uses the invariant culture, so it reads "1.5,2" in any
 * locale; a 3D point; and a version printed as major.minor.build, e.g. "2.1.7".
 */
using System.Globalization;

namespace MelroBex
{
    public struct Point2D
    {
        public double X;
        public double Y;

        // the form of a .transform file: "x,y"
        public override string ToString() => X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
    }

    public struct TPoint3D
    {
        public double X;
        public double Y;
        public double Z;
    }

    public struct BTVersion
    {
        public int major;
        public int minor;
        public int build;

        public override string ToString() => major + "." + minor + "." + build;
    }
}
