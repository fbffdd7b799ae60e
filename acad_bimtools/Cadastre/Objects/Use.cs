namespace acad_bimtools.Cadastre.Objects
{
    /// <summary>
    /// A "use" element: a reference to the symbol "#id" (href or xlink:href) at x,y moved by its translate.
    /// </summary>
    public class Use : Placed
    {
        public string GetSymbolId() => (Href ?? XlinkHref ?? "").TrimStart('#');

        public Point GetPosition()
        {
            var t = GetTranslation() ?? new Point(0, 0);
            return new Point(t.X + X, t.Y + Y);
        }
    }
}
