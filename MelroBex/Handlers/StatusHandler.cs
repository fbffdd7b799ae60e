using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers
{
    // What the catalogue page learns from /status; the Addon keeps Busy and LastError.
    public class StatusHandler
    {
        public bool Busy { get; internal set; }
        public string LastError { get; internal set; } = "";

        public virtual JObject GetStatus() => new JObject { ["busy"] = Busy, ["lastError"] = LastError };
    }
}
