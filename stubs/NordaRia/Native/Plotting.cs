// Stands in for the CAD host's plot reactor events (NordaRia.PlottingServices) that Module1 raises from native plot notifications.
using System;
using NordaRia.Runtime;

namespace NordaRia.PlottingServices
{
// The values come from the native plot notifications as they are.
public enum PlotType { }
public enum SheetCancelStatus { }
public enum PlotCancelStatus { }

public sealed class PlotInfo : DisposableWrapper
{
	internal PlotInfo(IntPtr unmanagedObject, bool autoDelete) : base(unmanagedObject, autoDelete) { }
	protected override void DeleteUnmanagedObject() { }
}
public sealed class PlotPageInfo : DisposableWrapper
{
	internal PlotPageInfo(IntPtr unmanagedObject, bool autoDelete) : base(unmanagedObject, autoDelete) { }
	protected override void DeleteUnmanagedObject() { }
}
public sealed class PlotProgress : DisposableWrapper
{
	internal PlotProgress(IntPtr unmanagedObject, bool autoDelete) : base(unmanagedObject, autoDelete) { }
	protected override void DeleteUnmanagedObject() { }
}

public sealed class BeginPlotEventArgs : EventArgs
{
	internal BeginPlotEventArgs(PlotProgress plotProgress, PlotType plotType) { }
}
public sealed class BeginDocumentEventArgs : EventArgs
{
	internal BeginDocumentEventArgs(PlotInfo plotInfo, string documentName, int copies, bool plotToFile, string fileName) { }
}
public sealed class BeginPageEventArgs : EventArgs
{
	internal BeginPageEventArgs(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage) { }
}
public sealed class EndPageEventArgs : EventArgs
{
	internal EndPageEventArgs(SheetCancelStatus status) { }
}
public sealed class EndDocumentEventArgs : EventArgs
{
	internal EndDocumentEventArgs(PlotCancelStatus status) { }
}
public sealed class EndPlotEventArgs : EventArgs
{
	internal EndPlotEventArgs(PlotCancelStatus status) { }
}

/// <summary>Plot events: Module1 raises them from the native plot notifications; nothing listens, so raising does nothing.</summary>
public sealed class PlotReactorManager
{
	internal void raise_BeginPlot(object sender, BeginPlotEventArgs e) { }
	internal void raise_BeginDocument(object sender, BeginDocumentEventArgs e) { }
	internal void raise_BeginPage(object sender, BeginPageEventArgs e) { }
	internal void raise_EndPage(object sender, EndPageEventArgs e) { }
	internal void raise_EndDocument(object sender, EndDocumentEventArgs e) { }
	internal void raise_EndPlot(object sender, EndPlotEventArgs e) { }
	internal void raise_PlotCancelled(object sender, EventArgs e) { }
	internal void raise_PageCancelled(object sender, EventArgs e) { }
}
}
