// Stand-in for LiveChartsCore.SkiaSharpView.WPF.CartesianChart (the WPF package is not served by NuGet here): holds its
// series, axes and options, draws nothing.
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;

namespace LiveChartsCore.SkiaSharpView.WPF;

public class CartesianChart : Chart
{
    public IEnumerable<ISeries> Series { get; set; } = [];

    public IEnumerable<ICartesianAxis> XAxes { get; set; } = [];

    public IEnumerable<ICartesianAxis> YAxes { get; set; } = [];

    public ZoomAndPanMode ZoomMode { get; set; }

    public FindingStrategy FindingStrategy { get; set; }
}
