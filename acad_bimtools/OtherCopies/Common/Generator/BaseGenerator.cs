/*
 * Common base for generators: it holds a layer manager, a style manager and the extracted file
 * arguments. Generate and ShowMessage are empty virtual methods for subclasses to override.
 * Callers can pass their own managers or let the constructor create new ones.
 */
namespace acad_bimtools.Common.Generator
{
    using TalriTor.Common;
    using MelroBex;
    using NordaRia.ApplicationServices;
    using NordaRia.Colors;
    using NordaRia.DatabaseServices;
    using NordaRia.Geometry;

    public abstract class BaseGenerator : IGenerator
    {
        #region Members

        protected LayerManager layerManager;

        protected StyleManager styleManager;

        protected ExtractedFileArg fileArgs;
        #endregion Members

        #region Ctors

        public BaseGenerator(LayerManager layerManager, StyleManager styleManager, ExtractedFileArg fileArgs)
        {
            this.layerManager = layerManager;
            this.styleManager = styleManager;
            this.fileArgs = fileArgs;
        }

        public BaseGenerator(ExtractedFileArg fileArgs)
        {
            this.layerManager = new LayerManager();
            this.styleManager = new StyleManager();
            this.fileArgs = fileArgs;
        }

        /// <summary>
        /// This constructor leaves fileArgs null, so subclasses that read fileArgs need one of the
        /// other two constructors.
        /// </summary>
        public BaseGenerator()
        {
            this.layerManager = new LayerManager();
            this.styleManager = new StyleManager();
        }
        #endregion Ctors

        public virtual void Generate(Document targetDoc, ProgressForm pf, Point2D transformPoint)
        {
        }

        public virtual void ShowMessage(Document targetDoc)
        {
        }

        public ObjectId CreateLayer(Document doc, string name, Color color, LineWeight lineWeight)
        {
            // Both trailing flags are always passed as false here.
            return layerManager.CreateLayer(doc, name, color, lineWeight, false, false);
        }
    }
}
