namespace acad_bimtools.Cadastre.Objects
{
    /// <summary>
    /// One vertex of a path: its end point and, for an arc from the previous vertex, the bulge.
    /// </summary>
    public class PathSegment
    {
        public Point Coords { get; }
        public ArcParams ArcParams { get; }
        public bool IsArc => ArcParams != null;

        public PathSegment(Point coords, ArcParams arcParams)
        {
            Coords = coords;
            ArcParams = arcParams;
        }
    }

    public class ArcParams
    {
        /// <summary>tan(sweep angle / 4); positive counter-clockwise (sweep-flag 1) in the y-up drawing.</summary>
        public double Bulge { get; }

        public ArcParams(double bulge)
        {
            Bulge = bulge;
        }
    }
}
