// Stand-in for the CAD host (not rebuilt): jigs that drag an entity to a point read from the host's input.
using NordaRia.DatabaseServices;
using NordaRia.Geometry;

namespace NordaRia.EditorInput
{
    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = -1
    }

    public enum UserInputControls
    {
        /// <summary>
        /// This is the only flag the stub defines; the host's UserInputControls has many more.
        /// </summary>
        NoZeroResponseAccepted = 2
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);

        protected internal abstract bool Update();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
            Entity = entity;
        }

        protected Entity Entity { get; }
    }

    public sealed class JigPromptPointOptions : PromptOptions
    {
        public JigPromptPointOptions(string message) : base(message)
        {
        }

        public Point3d BasePoint { get; set; }

        public UserInputControls UserInputControls { get; set; }
    }

    public sealed class JigPrompts
    {
        internal JigPrompts()
        {
        }

        /// <summary>Status of the last point acquired.</summary>
        internal PromptStatus Status { get; private set; } = PromptStatus.Cancel;

        public PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            PromptPointResult result = Editor.AskPoint(options);
            Status = result.Status;
            return result;
        }
    }
}
