// Stands in for the CAD host's managed services that Module1 only holds or starts: publisher, .NET loader, user configuration.
namespace NordaRia.Publishing
{
public sealed class Publisher { }
}

namespace NordaRia.ApplicationServices
{
public sealed class UserConfigurationManager { }

/// <summary>The host's loader of managed modules; Module1 starts and stops it with the host module, which does nothing here.</summary>
internal static class DotNetLoader
{
	internal static void Initialize() { }
	internal static void Terminate() { }
}
}
