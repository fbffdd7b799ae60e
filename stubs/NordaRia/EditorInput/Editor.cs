// Stand-in for the CAD host (not rebuilt): the drawing's command line editor, answered from the host's input.
using System;
using System.Globalization;
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.Geometry;
using NordaRia.Internal;

namespace NordaRia.EditorInput
{
    public sealed partial class Editor
    {
        private readonly Document document;

        internal Editor(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Always the identity matrix in this stub, whatever user coordinate system the drawing
        /// has; the host's editor returns the current one.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        public void WriteMessage(string message, params object[] parameter)
        {
            HostConsole.Write(parameter == null || parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>Runs a command now; the other parameters answer its prompts.</summary>
        public void Command(params object[] parameter)
        {
            if (parameter.Length == 0)
                return;
            string[] rest = Array.ConvertAll(parameter, p => Convert.ToString(p, CultureInfo.InvariantCulture));
            for (int i = rest.Length - 1; i > 0; i--)
                HostConsole.QueueLine(rest[i], true);
            HostConsole.RunCommand(rest[0]);
        }

        /// <summary>Prints the prompt and reads the answer: null for *Cancel* or the end of the input.</summary>
        internal static string Ask(PromptOptions options)
        {
            HostConsole.Write(options.FormatPrompt());
            string line = HostConsole.ReadLine();
            return line == null || line.Trim().Equals("*Cancel*", StringComparison.OrdinalIgnoreCase) ? null : line.Trim();
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            string line = Ask(options);
            if (line == null)
                return new PromptResult(PromptStatus.Cancel, null);
            if (!options.AllowSpaces && line.IndexOf(' ') >= 0)
                line = line.Substring(0, line.IndexOf(' '));
            if (line.Length == 0)
                return options.UseDefaultValue ? new PromptResult(PromptStatus.OK, options.DefaultValue) : new PromptResult(PromptStatus.None, "");
            return new PromptResult(PromptStatus.OK, line);
        }

        public PromptPointResult GetPoint(string message)
        {
            return AskPoint(new PromptPointOptions(message));
        }

        internal static PromptPointResult AskPoint(PromptOptions options)
        {
            while (true)
            {
                string line = Ask(options);
                if (line == null)
                    return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                if (line.Length == 0)
                    return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                Point3d point;
                if (TryParsePoint(line, out point))
                    return new PromptPointResult(PromptStatus.OK, point);
                HostConsole.Write("Invalid point: type x,y or x,y,z.\n");
            }
        }

        internal static bool TryParsePoint(string text, out Point3d point)
        {
            string[] parts = text.Split(',');
            double[] v = new double[3];
            point = Point3d.Origin;
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        /// <summary>An entity is picked by typing its handle (hex).</summary>
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            Database db = document.Database;
            while (true)
            {
                string line = Ask(options);
                if (line == null)
                    return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null);
                if (line.Length == 0)
                    return new PromptEntityResult(PromptStatus.None, ObjectId.Null);
                long value;
                Entity entity = null;
                ObjectId id = ObjectId.Null;
                if (long.TryParse(line, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
                {
                    try
                    {
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            id = db.GetObjectId(false, new Handle(value), 0);
                            entity = id.IsErased ? null : tr.GetObject(id, OpenMode.ForRead) as Entity;
                            tr.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        entity = null;
                    }
                }
                if (entity == null)
                    HostConsole.Write("*Invalid selection*: type the entity's handle.\n");
                else if (!options.Allows(entity.GetType()))
                    HostConsole.Write((options.RejectMessage ?? "\nEntity of a wrong type.").TrimStart('\n') + "\n");
                else
                    return new PromptEntityResult(PromptStatus.OK, id);
            }
        }

        /// <summary>Reads a point for the jig: its Sampler acquires it, Update applies it.</summary>
        public PromptResult Drag(Jig jig)
        {
            JigPrompts prompts = new JigPrompts();
            // Sampler and Update each run only once here, on a single typed point; the host's
            // editor calls them again and again while the cursor moves.
            SamplerStatus status = jig.Sampler(prompts);
            if (prompts.Status != PromptStatus.OK)
                return new PromptResult(prompts.Status, null);
            if (status == SamplerStatus.Cancel)
                return new PromptResult(PromptStatus.Cancel, null);
            jig.Update();
            return new PromptResult(PromptStatus.OK, null);
        }
    }
}
