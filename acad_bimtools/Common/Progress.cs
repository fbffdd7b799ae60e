/*
 * Declares the kinds of extracted content handled and the handler delegate for extracted-file
 * events.
 */
namespace acad_bimtools.Common
{
    public enum AppToolType
    {
        Cadastre, /// Cadastre.svg
        Vfk,
        Detail, /// xml-dwg
        Sandwich,
        Update
    }

    public delegate void ExtractedFileHandler(object sender, ExtractedFileArg e);
}
