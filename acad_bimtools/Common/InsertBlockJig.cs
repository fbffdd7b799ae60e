/*
 * Lets the user drag a block definition into place and returns the picked point without adding
 * anything to the drawing. DragMe makes a throwaway BlockReference at the origin, wraps it in the
 * private Jig and runs the editor's drag. Sampler stores each acquired point, and Update moves the
 * reference there. After the drag, the reference's Position is the last sampled point.
 */
namespace acad_bimtools.Common
{
    using MelroBex;
    using NordaRia.ApplicationServices;
    using NordaRia.DatabaseServices;
    using NordaRia.EditorInput;
    using NordaRia.Geometry;

    /// <summary>
    /// Drags a temporary reference of a block under the cursor; DragMe gives the picked (world)
    /// point and the prompt result. The caller adds the real reference.
    /// </summary>
    public class InsertBlockJig
    {
        public PromptResult DragMe(ObjectId blockId, out Point3d position)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The reference is never appended to a database, so disposing it leaves the drawing
            // unchanged.
            using (BlockReference br = new BlockReference(Point3d.Origin, blockId))
            {
                PromptResult pr = doc.Editor.Drag(new Jig(br));
                // On cancel this is the last sampled point or the origin, so callers check
                // pr.Status first.
                position = br.Position;
                return pr;
            }
        }

        private class Jig : EntityJig
        {
            private Point3d pos = Point3d.Origin;

            public Jig(BlockReference br)
                : base(br)
            {
            }

            protected override bool Update()
            {
                ((BlockReference)Entity).Position = pos;
                return true;
            }

            protected override SamplerStatus Sampler(JigPrompts prompts)
            {
                var jppo = new JigPromptPointOptions("\n" + LocalizationManager.GetString("PromptInsertPoint") + ":");
                jppo.BasePoint = Point3d.Origin;
                jppo.UserInputControls = UserInputControls.NoZeroResponseAccepted;

                PromptPointResult ppr = prompts.AcquirePoint(jppo);
                if (ppr.Status != PromptStatus.OK)
                {
                    return SamplerStatus.Cancel;
                }

                // NoChange for an unchanged point skips Update and a redraw.
                if (this.pos == ppr.Value)
                {
                    return SamplerStatus.NoChange;
                }

                this.pos = ppr.Value;
                return SamplerStatus.OK;
            }
        }
    }
}
