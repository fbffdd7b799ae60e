/*
 * Serves as the shared base for generators that draw content into a document. Each instance holds
 * a layer manager, a style manager and the file arguments describing what to generate. Subclasses
 * implement Generate. ShowMessage is an optional hook that does nothing here. CreateLayer simply
 * forwards to the layer manager.
 */
using acad_bimtools.Common;
using TalriTor.Common;
using MelroBex;
using NordaRia.ApplicationServices;
using NordaRia.Colors;
using NordaRia.DatabaseServices;

namespace acad_bimtools.Common.Generator
{
    public abstract class BaseGenerator : IGenerator
    {
        protected LayerManager layerManager;
        protected StyleManager styleManager;
        protected ExtractedFileArg fileArgs;
        /// <summary>
        /// Takes managers from the caller, so several generators can share the same layer and style
        /// state.
        /// </summary>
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
        /// Leaves fileArgs null, so a subclass built this way must not read it.
        /// </summary>
        public BaseGenerator()
        {
            this.layerManager = new LayerManager();
            this.styleManager = new StyleManager();
        }

        public abstract void Generate(Document targetDoc, ProgressForm pf, Point2D transformPoint);

        public virtual void ShowMessage(Document targetDoc)
        {

        }

        public ObjectId CreateLayer(Document doc, string name, Color color, LineWeight lineWeight)
        {
            return layerManager.CreateLayer(doc, name, color, lineWeight);
        }
    }
}
