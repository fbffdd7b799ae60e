using acad_bimtools.Common.Controls;
using MelroBex;
using NordaRia.ApplicationServices;

namespace acad_bimtools.Common.Generator
{
    /// <summary>
    /// Base interface is IGenerator, that has function Generate.
    /// This function contains all of the logic behind generating
    /// AutoCAD drawing files.
    /// </summary>
    interface IGenerator
    {
        void Generate(Document targetDoc, TalriTor.Common.ProgressForm pf, Point2D transformPoint);
        void ShowMessage(Document targetDoc);
    }
}
