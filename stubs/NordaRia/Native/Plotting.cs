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
	internal BeginPlotEventArgs(PlotProgress plotProgress, PlotType plotType) { PlotProgress = plotProgress; PlotType = plotType; }
	public PlotProgress PlotProgress { get; }
	public PlotType PlotType { get; }
}
public sealed class BeginDocumentEventArgs : EventArgs
{
	internal BeginDocumentEventArgs(PlotInfo plotInfo, string documentName, int copies, bool plotToFile, string fileName)
	{
		PlotInfo = plotInfo; DocumentName = documentName; Copies = copies; PlotToFile = plotToFile; FileName = fileName;
	}
	public PlotInfo PlotInfo { get; }
	public string DocumentName { get; }
	public int Copies { get; }
	public bool PlotToFile { get; }
	public string FileName { get; }
}
public sealed class BeginPageEventArgs : EventArgs
{
	internal BeginPageEventArgs(PlotPageInfo pageInfo, PlotInfo plotInfo, bool lastPage) { PlotPageInfo = pageInfo; PlotInfo = plotInfo; LastPage = lastPage; }
	public PlotPageInfo PlotPageInfo { get; }
	public PlotInfo PlotInfo { get; }
	public bool LastPage { get; }
}
public sealed class EndPageEventArgs : EventArgs
{
	internal EndPageEventArgs(SheetCancelStatus status) { Status = status; }
	public SheetCancelStatus Status { get; }
}
public sealed class EndDocumentEventArgs : EventArgs
{
	internal EndDocumentEventArgs(PlotCancelStatus status) { Status = status; }
	public PlotCancelStatus Status { get; }
}
public sealed class EndPlotEventArgs : EventArgs
{
	internal EndPlotEventArgs(PlotCancelStatus status) { Status = status; }
	public PlotCancelStatus Status { get; }
}

/// <summary>Plot events: Module1 makes a new manager per notification, so the handlers are kept per host.</summary>
public sealed class PlotReactorManager
{
	private static EventHandler<BeginPlotEventArgs> beginPlot;
	private static EventHandler<BeginDocumentEventArgs> beginDocument;
	private static EventHandler<BeginPageEventArgs> beginPage;
	private static EventHandler<EndPageEventArgs> endPage;
	private static EventHandler<EndDocumentEventArgs> endDocument;
	private static EventHandler<EndPlotEventArgs> endPlot;
	private static EventHandler plotCancelled, pageCancelled;

	public event EventHandler<BeginPlotEventArgs> BeginPlot { add { beginPlot += value; } remove { beginPlot -= value; } }
	public event EventHandler<BeginDocumentEventArgs> BeginDocument { add { beginDocument += value; } remove { beginDocument -= value; } }
	public event EventHandler<BeginPageEventArgs> BeginPage { add { beginPage += value; } remove { beginPage -= value; } }
	public event EventHandler<EndPageEventArgs> EndPage { add { endPage += value; } remove { endPage -= value; } }
	public event EventHandler<EndDocumentEventArgs> EndDocument { add { endDocument += value; } remove { endDocument -= value; } }
	public event EventHandler<EndPlotEventArgs> EndPlot { add { endPlot += value; } remove { endPlot -= value; } }
	public event EventHandler PlotCancelled { add { plotCancelled += value; } remove { plotCancelled -= value; } }
	public event EventHandler PageCancelled { add { pageCancelled += value; } remove { pageCancelled -= value; } }

	internal void raise_BeginPlot(object sender, BeginPlotEventArgs e) { beginPlot?.Invoke(sender, e); }
	internal void raise_BeginDocument(object sender, BeginDocumentEventArgs e) { beginDocument?.Invoke(sender, e); }
	internal void raise_BeginPage(object sender, BeginPageEventArgs e) { beginPage?.Invoke(sender, e); }
	internal void raise_EndPage(object sender, EndPageEventArgs e) { endPage?.Invoke(sender, e); }
	internal void raise_EndDocument(object sender, EndDocumentEventArgs e) { endDocument?.Invoke(sender, e); }
	internal void raise_EndPlot(object sender, EndPlotEventArgs e) { endPlot?.Invoke(sender, e); }
	internal void raise_PlotCancelled(object sender, EventArgs e) { plotCancelled?.Invoke(sender, e); }
	internal void raise_PageCancelled(object sender, EventArgs e) { pageCancelled?.Invoke(sender, e); }
}
}
