using Newtonsoft.Json.Linq;

namespace MelroBex
{
    // The project settings the catalogue page reads and writes (stored by the host in its drawing).
    public abstract class ProjectSettings
    {
        public abstract bool GetCoordinateSystemOffset(out TPoint3D offset);
        public abstract void ReadSystemProperties(JsonCompletedCallback callback);
        public abstract void WriteSystemProperties(JObject properties, IntCompletedCallback callback);
    }
}
