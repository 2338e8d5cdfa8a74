// Stand-in for LiveChartsCore.SkiaSharpView.WPF.PieChart (the WPF package is not served by NuGet here): holds its series
// and options, draws nothing.
namespace LiveChartsCore.SkiaSharpView.WPF;

public class PieChart : Chart
{
    public IEnumerable<ISeries> Series { get; set; } = [];

    /// <summary>Degrees the first slice starts from.</summary>
    public double InitialRotation { get; set; }
}
