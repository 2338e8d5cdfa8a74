// Stand-in for LiveChartsCore.SkiaSharpView.WPF.Chart (the WPF package is not served by NuGet here). The real control
// runs the LiveCharts engine and draws with SkiaSharp; this one holds the options it is given and draws nothing, so no
// point is ever measured and hit tests find none.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.Motion;
using LiveChartsCore.Painting;
using LiveChartsCore.VisualElements;

namespace LiveChartsCore.SkiaSharpView.WPF;

public abstract class Chart : Control, IChartView
{
    public TimeSpan AnimationsSpeed { get; set; }

    public LegendPosition LegendPosition { get; set; }

    public TooltipPosition TooltipPosition { get; set; }

    public Paint? LegendTextPaint { get; set; }

    public Paint? TooltipTextPaint { get; set; }

    public Paint? TooltipBackgroundPaint { get; set; }

    /// <summary>Runs on a left or right press over the chart with a <see cref="PointerCommandArgs"/>.</summary>
    public ICommand? PointerPressedCommand { get; set; }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        var position = e.GetPosition(this);
        var args = new PointerCommandArgs(this, new LvcPointD(position.X, position.Y), e);
        if (PointerPressedCommand?.CanExecute(args) == true)
            PointerPressedCommand.Execute(args);
    }

    /// <summary>Nothing is measured, so no point lies under any position.</summary>
    public IEnumerable<ChartPoint> GetPointsAt(LvcPointD point, FindingStrategy strategy = FindingStrategy.Automatic,
        FindPointFor findPointFor = FindPointFor.HoverEvent) => [];

    // The rest of IChartView, which this program does not use: the options are kept, the engine and canvas do not exist.
    global::LiveChartsCore.Chart IChartView.CoreChart => throw new NotSupportedException("The chart stand-in has no LiveCharts engine.");
    CoreMotionCanvas IChartView.CoreCanvas => throw new NotSupportedException("The chart stand-in has no canvas.");
    bool IChartView.DesignerMode => DesignerProperties.GetIsInDesignMode(this);
    LvcColor IChartView.BackColor { get; set; }
    LvcSize IChartView.ControlSize => new((float)ActualWidth, (float)ActualHeight);
    Margin? IChartView.DrawMargin { get; set; }
    Func<float, float>? IChartView.EasingFunction { get; set; }
    TimeSpan IChartView.UpdaterThrottler { get; set; }
    Paint? IChartView.LegendBackgroundPaint { get; set; }
    double IChartView.LegendTextSize { get; set; }
    double IChartView.TooltipTextSize { get; set; }
    bool IChartView.AutoUpdateEnabled { get; set; } = true;
    VisualElement? IChartView.Title { get; set; }
    IChartLegend? IChartView.Legend { get; set; }
    IChartTooltip? IChartView.Tooltip { get; set; }
    IEnumerable<ChartElement> IChartView.VisualElements { get; set; } = [];
    object IChartView.SyncContext { get; set; } = new();
    event ChartPointsHandler? IChartView.DataPointerDown { add { } remove { } }
    event ChartPointHoverHandler? IChartView.HoveredPointsChanged { add { } remove { } }
    event ChartPointHandler? IChartView.ChartPointPointerDown { add { } remove { } }
    event ChartEventHandler? IChartView.Measuring { add { } remove { } }
    event ChartEventHandler? IChartView.UpdateStarted { add { } remove { } }
    event ChartEventHandler? IChartView.UpdateFinished { add { } remove { } }
    event VisualElementsHandler? IChartView.VisualElementsPointerDown { add { } remove { } }
    IEnumerable<IChartElement> IChartView.GetVisualsAt(LvcPointD point) => [];
    void IChartView.OnDataPointerDown(IEnumerable<ChartPoint> points, LvcPoint pointer) { }
    void IChartView.OnHoveredPointsChanged(IEnumerable<ChartPoint>? newItems, IEnumerable<ChartPoint>? oldItems) { }
    void IChartView.OnVisualElementPointerDown(IEnumerable<IInteractable> visualElements, LvcPoint pointer) { }
    void IChartView.InvokeOnUIThread(Action action) => Dispatcher.Invoke(action);
    void IChartView.Invalidate() => InvalidateVisual();
}
