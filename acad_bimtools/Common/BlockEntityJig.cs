/*
 * Drags a block reference to an insertion point the user picks, keeping its attributes placed as
 * it moves. Sampler turns each picked point into coordinates local to the ucs matrix and stores
 * them in pos. Update maps pos back through ucs onto the reference and re-applies each attribute
 * from the definition it maps to in atts. Run starts the drag in the active document. The
 * transaction passed in must stay open throughout, since Update opens attributes through it.
 */
namespace acad_bimtools.Common
{
    using System.Collections.Generic;
    using MelroBex;
    using NordaRia.ApplicationServices;
    using NordaRia.DatabaseServices;
    using NordaRia.EditorInput;
    using NordaRia.Geometry;

    public class BlockEntityJig : EntityJig
    {
        private Matrix3d ucs;

        private Point3d pos;

        /// <summary>
        /// Maps each attribute reference id of the dragged block to its attribute definition id; a
        /// reference with no entry makes Update throw.
        /// </summary>
        private Dictionary<ObjectId, ObjectId> atts;

        private Transaction tx;

        public BlockEntityJig(Matrix3d ucs, Transaction tx, BlockReference br, Dictionary<ObjectId, ObjectId> atts)
          : base(br)
        {
            this.ucs = ucs;
            this.pos = br.Position;
            this.atts = atts;
            this.tx = tx;
        }

        protected override bool Update()
        {
            BlockReference br = (BlockReference)Entity;

            br.Visible = true;
            br.Position = pos.TransformBy(this.ucs);

            if (br.AttributeCollection.Count > 0)
            {
                foreach (ObjectId id in br.AttributeCollection)
                {
                    AttributeReference attr = tx.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    if (attr != null)
                    {
                        attr.UpgradeOpen();

                        var sourceId = this.atts[attr.ObjectId];
                        AttributeDefinition source = (AttributeDefinition)tx.GetObject(sourceId, OpenMode.ForRead);
                        source.UpgradeOpen();

                        // The reference's current text is copied onto the definition first, so
                        // re-applying the definition by the block transform keeps that text.
                        source.TextString = attr.TextString;
                        attr.SetAttributeFromBlock(source, br.BlockTransform);
                        attr.AdjustAlignment(br.Database);
                    }
                }
            }
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            var jppo = new JigPromptPointOptions($"\n{LocalizationManager.GetString("PromptInsertPoint", '\n')}:");
            jppo.BasePoint = Point3d.Origin;
            jppo.UserInputControls = UserInputControls.NoZeroResponseAccepted;

            PromptPointResult ppr = prompts.AcquirePoint(jppo);
            if (ppr.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            Point3d ptTmp = ppr.Value.TransformBy(ucs.Inverse());

            // Returning NoChange for the same point tells the drag that nothing moved.
            if (this.pos == ptTmp)
            {
                return SamplerStatus.NoChange;
            }
            else
            {
                this.pos = ptTmp;
                return SamplerStatus.OK;
            }
        }

        public PromptStatus Run()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Without an active document the drag is skipped and Error is returned.
            if (doc == null)
                return PromptStatus.Error;

            return doc.Editor.Drag(this).Status;
        }
    }
}
