/*
 * Drags a block reference in the current UCS and keeps its attribute references matched to their
 * definitions on every frame. Sampler turns each cursor point into UCS-local coordinates and
 * reports NoChange when the point has not moved. Update moves the block back into world space and
 * reapplies each attribute from its definition, keeping the old text or re-evaluating its field.
 * Run starts the drag through the editor. The caller owns tx, which must stay open for the whole
 * drag, and atts must hold an entry for every attribute reference of the block.
 */
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelroBex;

namespace acad_bimtools.Room
{
    public class RoomJig : EntityJig
    {
        private Matrix3d ucs;
        private Point3d pos;
        /// <summary>
        /// Keyed by attribute reference id; Update looks up every attribute, so a missing key
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ObjectId, ObjectId> atts; // atts source <-> target
        private Transaction tx;

        public RoomJig(Matrix3d ucs, Transaction tx, BlockReference br, Dictionary<ObjectId,ObjectId> atts) : base(br)
        {
            this.ucs = ucs;
            pos = br.Position;
            this.atts = atts;
            this.tx = tx;
        }

        protected override bool Update()
        {
            // update position of block
            BlockReference br = Entity as BlockReference;
            // pos holds UCS coordinates (Sampler applies the inverse), so it is mapped back to
            // world space for each frame.
            br.Position = pos.TransformBy(ucs);

            // update of data in attributes (blockreference)
            if (br.AttributeCollection.Count > 0)
            {
                foreach (ObjectId id in br.AttributeCollection)
                {
                    AttributeReference ar = tx.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    if (ar != null)
                    {
                        // Text and field are captured before the attribute is reapplied from its
                        // definition and restored afterwards.
                        string text = ar.TextString;
                        Field field = null;
                        if (ar.HasFields)
                            field = tx.GetObject(ar.GetField(), OpenMode.ForRead) as Field;
                        // update attref values
                        ar.UpgradeOpen();
                        // get master attdef with data and apply block transformation
                        ObjectId key = atts[ar.ObjectId];
                        AttributeDefinition attRefDef = tx.GetObject(key, OpenMode.ForRead) as AttributeDefinition; // AttributeDefinition also from BlockDefinition!!
                        ar.SetAttributeFromBlock(attRefDef, br.BlockTransform);
                        // The definition's position is used as an offset from the block origin,
                        // e.g. a definition at (10,5,0) on a block at (100,200,0) gives
                        // (110,205,0).
                        ar.Position = attRefDef.Position + br.Position.GetAsVector();
                        // Recomputes the alignment point after the move so justified text stays in
                        // place.
                        ar.AdjustAlignment(br.Database);
                        // evaluate fields
                        if (field != null)
                        {
                            // A new field is built from the old field's code and evaluated, so the
                            // shown value is recomputed at the new position.
                            Field fieldNew = new Field(field.GetFieldCode());
                            fieldNew.Evaluate();
                            ar.SetField(fieldNew);
                        }
                        else
                            ar.TextString = text;
                    }
                }
            }
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions opts = new JigPromptPointOptions("\n" + LocalizationManager.GetString("PromptInsertPoint", '\n'));
            opts.BasePoint = Point3d.Origin; // indicativni body
            opts.UserInputControls = UserInputControls.NoZeroResponseAccepted; // Disables zero value input in dynamic input;
            PromptPointResult ppr = prompts.AcquirePoint(opts);
            if (ppr.Status != PromptStatus.OK)
                return SamplerStatus.Cancel;

            // test position according transformd point
            Point3d pt = ppr.Value.TransformBy(ucs.Inverse());
            // Returning NoChange for an unchanged point spares Update a redraw.
            if (pos == pt)
                return SamplerStatus.NoChange;
            else
                pos = pt;

            return SamplerStatus.OK;
        }

        public PromptStatus Run(Document doc)
        {
            if (doc == null)
                return PromptStatus.Error;
            // Drag alternates Sampler and Update until the user accepts or cancels; a null
            // document returns Error without dragging.
            return doc.Editor.Drag(this).Status;
        }
    }
}
