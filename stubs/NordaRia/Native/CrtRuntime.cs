// Stands in for the C++/CLI runtime (CRT implementation details) of the host's native side.
using System;

namespace CrtImplementationDetails
{
internal struct LanguageSupport { }
internal enum Progress { NotStarted, Started, Finished }
internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }
internal sealed class ThisModule { }
internal class ModuleLoadException : Exception
{
	public ModuleLoadException(string message) : base(message) { }
	public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
}
internal sealed class ModuleLoadExceptionHandlerException : ModuleLoadException
{
	public Exception NestedException { get; }
	public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) { NestedException = nestedException; }
}
internal sealed class ModuleUninitializer
{
	internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
	/// <summary>
	/// Handlers run in registration order here; the C++/CLI runtime's ModuleUninitializer runs its
	/// registered handlers in reverse.
	/// </summary>
	internal void AddHandler(EventHandler handler)
	{
		AppDomain.CurrentDomain.DomainUnload += handler;
		AppDomain.CurrentDomain.ProcessExit += handler;
	}
}
}
