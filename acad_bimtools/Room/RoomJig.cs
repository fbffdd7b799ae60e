/*
 * Drags a block reference with the cursor: the editor calls Sampler to read a point and Update to
 * move the block and rebuild its attributes there. Positions are held in UCS coordinates and
 * turned into world coordinates on each update. The caller's map from attributes to definitions
 * lets each attribute be reset from its definition while keeping its field or its text.
 */
using System.Collections.Generic;
using System.ComponentModel.Design;

using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;
using NordaRia.Colors;
using NordaRia.GraphicsInterface;
using MelroBex;

namespace acad_bimtools.Room
{
    public class RoomJig : EntityJig
    {
        /// <summary>
        /// pos is kept in these UCS coordinates and is moved into world coordinates by this matrix
        /// on every Update.
        /// </summary>
        private Matrix3d ucs;
        private Point3d pos;
        /// <summary>
        /// Maps each attribute reference of the dragged block to its definition; Update looks up
        /// every attribute here, so an attribute without an entry throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ObjectId, ObjectId> atts;
        private Transaction tx;

        public RoomJig(Matrix3d ucs, Transaction tx,
            BlockReference br,
            Dictionary<ObjectId, ObjectId> atts) : base(br)
        {
            this.ucs = ucs;
            pos = br.Position;
            this.atts = atts;
            this.tx = tx;
        }

        protected override bool Update()
        {
            BlockReference br = Entity as BlockReference;
            br.Position = pos.TransformBy(ucs);
            if (br.AttributeCollection.Count > 0)
            {
                foreach (ObjectId id in br.AttributeCollection)
                {
                    AttributeReference ar
                        = tx.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    if (ar != null)
                    {
                        // The text and any field are captured before SetAttributeFromBlock copies
                        // the definition's values over the attribute, and they are restored
                        // afterwards.
                        string text = ar.TextString;
                        Field field = null;
                        if (ar.HasFields)
                        {
                            field = tx.GetObject(ar.GetField(), OpenMode.ForRead) as Field;
                        }
                        ar.UpgradeOpen();
                        ObjectId adId = atts[ar.ObjectId];
                        AttributeDefinition ad
                            = tx.GetObject(adId, OpenMode.ForRead) as AttributeDefinition;
                        ar.SetAttributeFromBlock(ad, br.BlockTransform);
                        // Definition position plus block position: a definition at (0,-600) in a
                        // block at (1000,2000) lands at (1000,1400).
                        ar.Position = ad.Position + br.Position.GetAsVector();
                        ar.AdjustAlignment(br.Database);
                        if (field != null)
                        {
                            // A new field built from the old field code is evaluated and attached
                            // in place of the captured one.
                            Field nField
                                = new Field(field.GetFieldCode());
                            nField.Evaluate();
                            ar.SetField(nField);
                        }
                        else
                        {
                            ar.TextString = text;
                        }
                    }
                }
            }
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions opts
                = new JigPromptPointOptions("\n" + LocalizationManager.GetString("PromptInsertPoint"));
            opts.BasePoint = Point3d.Origin;
            opts.UserInputControls = UserInputControls.NoZeroResponseAccepted;
            PromptPointResult ppr = prompts.AcquirePoint(opts);
            if (ppr.Status != PromptStatus.OK)
            {
                return SamplerStatus.Cancel;
            }
            // Cursor points arrive in world coordinates and are stored in UCS; an unchanged point
            // returns NoChange, so Update is not called for it.
            Point3d pt = ppr.Value.TransformBy(ucs.Inverse());
            if (pos == pt)
            {
                return SamplerStatus.NoChange;
            }
            else
            {
                pos = pt;
                return SamplerStatus.OK;
            }
        }

        public PromptStatus Run(Document doc)
        {
            // Without a document there is no editor to drag with, so Error is returned.
            if (doc == null)
            {
                return PromptStatus.Error;
            }

            return doc.Editor.Drag(this).Status;
        }
    }
}
