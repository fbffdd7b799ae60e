// Stands in for the CAD host's application object: the start, clean-up and customization-mode hooks Module1 calls (nothing to do here).
namespace NordaRia.ApplicationServices
{
public partial class Application
{
	internal static void Initialize() { }
	internal static void CleanUp() { }
	internal static void OnCustomizationModeChange(bool entering) { }
}
}
