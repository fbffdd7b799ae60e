namespace acad_bimtools.Cadastre.Objects
{
    using System.IO;

    /// <summary>
    /// An "image" element; its href names a file that the package puts beside the SVG (the files folder).
    /// </summary>
    public class SvgImage : Placed
    {
        public string ImageFile => Href ?? XlinkHref;

        public string ImageFilePath => System.IO.Path.Combine(Settings.Instance.FilesDir, ImageFile ?? "");

        public bool ImageFilePathExists => !string.IsNullOrEmpty(ImageFile) && File.Exists(ImageFilePath);
    }
}
