// Stands in for the CAD host's managed services that Module1 only holds or starts: publisher, .NET loader, user configuration.
namespace NordaRia.Publishing
{
public sealed class Publisher { }
}

namespace NordaRia.ApplicationServices
{
public sealed class UserConfigurationManager { }

/// <summary>Loads the host's managed modules; Module1 starts and stops it with the host module.</summary>
internal static class DotNetLoader
{
	internal static bool IsInitialized { get; private set; }
	internal static void Initialize() { IsInitialized = true; }
	internal static void Terminate() { IsInitialized = false; }
}
}
