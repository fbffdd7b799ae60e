/*
 * Adds attribute definitions to block definitions and places block references interactively.
 * CreateAttribute builds a middle-centered, position-locked, preset attribute definition from a
 * BlockAttribute and appends it to a block definition. JigBlockWithAttributes works inside the
 * caller's transaction, which it never commits. It adds a reference to the block in the current
 * space and scales it. It then copies every non-constant attribute definition into an attribute
 * reference. Finally it hands the reference and a reference-to-definition id map to a
 * BlockEntityJig for placement. It returns false when the block is null or the jig ends without
 * OK.
 */
using System;
using System.Collections.Generic;
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;
using Exception = System.Exception;

namespace acad_bimtools.Utils
{
    public class BlockManager
    {
        private const string annoScalesDict = "ACDB_ANNOTATIONSCALES";

        public void CreateAttribute(BlockTableRecord blokDef, Point3d alignmentPoint, BlockAttribute blockAttr, ObjectId layerId, ObjectId textStyleId)
        {
            using (AttributeDefinition attDef = new AttributeDefinition())
            {
                attDef.Justify = AttachmentPoint.MiddleCenter;
                attDef.LockPositionInBlock = true;
                attDef.Verifiable = false;
                attDef.Preset = true;
                attDef.Invisible = blockAttr.IsHidden;
                // The two flags are independent: IsHidden sets the standard invisible mode, while
                // AbsolutelyHidden turns off visibility altogether.
                attDef.Visible = !blockAttr.AbsolutelyHidden;

                if (layerId != ObjectId.Null)
                {
                    attDef.LayerId = layerId;
                }

                if(textStyleId != ObjectId.Null)
                {
                    attDef.TextStyleId = textStyleId;
                }

                attDef.AlignmentPoint = alignmentPoint;
                // With MiddleCenter justification the alignment point is the one that places the
                // text; Position gets the same point as well.
                attDef.Position = alignmentPoint;
                attDef.Prompt = blockAttr.Prompt;
                attDef.Tag = blockAttr.Tag;
                attDef.TextString = blockAttr.Text;
                attDef.Height = blockAttr.TextHeight;
                // An unset width factor of 0 becomes 1, the normal width, so a default
                // BlockAttribute does not yield zero-width text.
                attDef.WidthFactor = blockAttr.WidthFactor == 0 ? 1 : blockAttr.WidthFactor;

                blokDef.AppendEntity(attDef);
            }
        }

        public bool JigBlockWithAttributes(BlockTableRecord btr, Transaction tx, Document doc, ObjectId textStyleId)
        {
            if (btr != null)
            {
                using (var currentSpace = tx.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord)
                {
                    var br = new BlockReference(new Point3d(), btr.ObjectId);
                    // The reference starts at the origin of world coordinates; applying the
                    // current UCS matrix moves and rotates it into the user's coordinate system
                    // before the jig moves it.
                    br.TransformBy(doc.Editor.CurrentUserCoordinateSystem);
                    currentSpace.AppendEntity(br);
                    tx.AddNewlyCreatedDBObject(br, true);

                    // Annotative blocks take the current annotation scale as their context. Other
                    // blocks get the same factor on all three axes from the reference's unit
                    // factor, e.g. 1 when the block and drawing units match.
                    if (btr.Annotative == AnnotativeStates.True)
                    {
                        var contextCollection = doc.Database.ObjectContextManager.GetContextCollection(annoScalesDict);
                        br.AddContext(contextCollection.CurrentContext);
                    }
                    else
                    {
                        br.ScaleFactors = new Scale3d(br.UnitFactor);
                    }

                    // Maps each new attribute reference id to the id of its source definition, so
                    // the jig can relate the references back to their definitions.
                    var refIdToDef = new Dictionary<ObjectId, ObjectId>();

                    if (btr.HasAttributeDefinitions)
                    {
                        foreach (ObjectId id in btr)
                        {
                            var attDef = tx.GetObject(id, OpenMode.ForRead) as AttributeDefinition;

                            // Constant definitions are skipped, because constant attributes get no
                            // attribute reference.
                            if (attDef != null && !attDef.Constant)
                            {
                                var attRef = new AttributeReference();
                                // Copies the definition's properties and places the attribute by
                                // the reference's block transform, so it follows the UCS move
                                // above.
                                attRef.SetAttributeFromBlock(attDef, br.BlockTransform);
                                attRef.TextString = attDef.TextString;
                                if (textStyleId != ObjectId.Null)
                                {
                                    attRef.TextStyleId = textStyleId;
                                }
                                var attRefId = br.AttributeCollection.AppendAttribute(attRef);
                                tx.AddNewlyCreatedDBObject(attRef, true);
                                refIdToDef.Add(attRefId, attDef.ObjectId);
                            }
                        }
                    }

                    var jig = new Common.BlockEntityJig(doc.Editor.CurrentUserCoordinateSystem, tx, br, refIdToDef);

                    // The reference and its attributes are already in the current space at this
                    // point; a false return leaves them in the caller's transaction.
                    if (jig.Run() != PromptStatus.OK)
                        return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
