/*
 * Implements an interactive drag that moves a block reference to the point the user picks while
 * keeping its attributes in step. Sampler turns each cursor point into UCS-local coordinates.
 * Update maps that position back through the UCS matrix and refreshes each attribute from its
 * definition. The caller's transaction must stay open for the whole drag, because Update opens
 * objects through it.
 */
using System.Collections.Generic;
using MelroBex;
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;

namespace acad_bimtools.Common
{
    public class BlockEntityJig : EntityJig
    {
        private Matrix3d ucs;
        private Point3d pos;
        /// <summary>
        /// Maps each attribute reference id of the block reference to the attribute definition it
        /// was made from. Update looks up every attribute on the reference here, so a missing key
        /// throws.
        /// </summary>
        private Dictionary<ObjectId, ObjectId> atts;
        private Transaction tx;
        public BlockEntityJig(Matrix3d ucs, Transaction tx, BlockReference br, Dictionary<ObjectId, ObjectId> atts) : base(br)
        {
            this.ucs = ucs;
            // Starts from the reference's current position, so the first sample at that same point
            // yields NoChange.
            this.pos = br.Position;
            this.atts = atts;
            this.tx = tx;
        }
        protected override bool Update()
        {
            BlockReference br = (BlockReference)Entity;
            br.Visible = true;
            br.Position = pos.TransformBy(ucs);

            if (br.AttributeCollection.Count > 0)
            {
                // Copies the reference's current text into the definition before
                // SetAttributeFromBlock, so re-applying the definition at the new block transform
                // keeps the text and moves only the geometry.
                foreach (ObjectId attId in br.AttributeCollection)
                {
                    AttributeReference att = tx.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                    if (att != null)
                    {
                        att.UpgradeOpen();
                        ObjectId id = atts[att.ObjectId];
                        AttributeDefinition attdef = (AttributeDefinition)tx.GetObject(id, OpenMode.ForRead);
                        attdef.UpgradeOpen();

                        attdef.TextString = att.TextString;
                        att.SetAttributeFromBlock(attdef, br.BlockTransform);
                        att.AdjustAlignment(br.Database);
                    }
                }
            }
            return true;
        }
        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jp = new JigPromptPointOptions("\n" + LocalizationManager.GetString("PromptInsertPoint", '\n') + ":");
            jp.BasePoint = Point3d.Origin;
            jp.UserInputControls = UserInputControls.NoZeroResponseAccepted;

            PromptPointResult ppr = prompts.AcquirePoint(jp);
            if (ppr.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;
            // Stores the point in UCS-local form, which Update converts back with the forward
            // matrix.
            Point3d pntTmp = ppr.Value.TransformBy(ucs.Inverse());
            // Returning NoChange when the cursor has not moved skips a needless Update and redraw.
            if (pos == pntTmp)
            {
                return SamplerStatus.NoChange;
            }
            else
            {
                pos = pntTmp;
                return SamplerStatus.OK;
            }
        }
        public PromptStatus Run()
        {
            // Returns Error when no document is active instead of starting the drag.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return PromptStatus.Error;

            return doc.Editor.Drag(this).Status;
        }
    }
}
