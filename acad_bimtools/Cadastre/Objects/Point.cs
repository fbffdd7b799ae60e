namespace acad_bimtools.Cadastre.Objects
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A point in SVG coordinates, which the map takes as drawing coordinates (y up).
    /// </summary>
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }

        public Point() { }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        internal static double[] ParseNumbers(string text)
        {
            var parts = text.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return Array.ConvertAll(parts, p => double.Parse(p, CultureInfo.InvariantCulture));
        }
    }
}
