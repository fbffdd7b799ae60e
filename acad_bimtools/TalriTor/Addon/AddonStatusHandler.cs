namespace TalriTor.Addon
{
    /// <summary>
    /// Status the catalogue page reads from the plug-in's addon: the framework's busy flag and last
    /// error, with nothing added.
    /// </summary>
    internal class AddonStatusHandler : MelroBex.Handlers.StatusHandler
    {
    }
}
