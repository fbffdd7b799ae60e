// Stands in for the CAD host's application object: the start, clean-up and customization-mode hooks Module1 calls.
namespace NordaRia.ApplicationServices
{
public partial class Application
{
	internal static bool IsInitialized { get; private set; }
	internal static bool InCustomizationMode { get; private set; }
	internal static void Initialize() { IsInitialized = true; }
	internal static void CleanUp() { IsInitialized = false; }
	internal static void OnCustomizationModeChange(bool entering) { InCustomizationMode = entering; }
}
}
