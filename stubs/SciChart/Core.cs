// Stand-in for the commercial chart library: holds what the program reads back, draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using Abt.Controls.SciChart.Visuals.Axes;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.RenderableSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.Visuals.Annotations")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "Abt.Controls.SciChart.ChartModifiers")]

namespace Abt.Controls.SciChart
{
    /// <summary>
    /// An axis range. The callers read Min, Max and Diff through Convert.ToDouble.
    /// </summary>
    public interface IRange
    {
        IComparable Min { get; }
        IComparable Max { get; }
        IComparable Diff { get; }
        IRange SetMinMax(double min, double max);
    }

    public class DoubleRange : IRange
    {
        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
        public double Diff
        {
            get { return Max - Min; }
        }

        IComparable IRange.Min { get { return Min; } }
        IComparable IRange.Max { get { return Max; } }
        IComparable IRange.Diff { get { return Diff; } }

        /// <summary>
        /// Changes this range in place.
        /// </summary>
        public IRange SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }
    }

    public class RenderPassInfo
    {
    }

    /// <summary>
    /// Works out new axis ranges. The base result is always a fresh DoubleRange: the data extents
    /// of the series on that axis, or a copy of the current range while there is no data.
    /// </summary>
    public class DefaultViewportManager
    {
        protected virtual IRange OnCalculateNewXRange(IAxis xAxis)
        {
            return CalculateRange(xAxis);
        }

        protected virtual IRange OnCalculateNewYRange(IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            return CalculateRange(yAxis);
        }

        private static DoubleRange CalculateRange(IAxis axis)
        {
            NumericAxis numeric = axis as NumericAxis;
            DoubleRange range = numeric != null && numeric.Surface != null ? numeric.Surface.GetDataRange(axis) : null;
            return range ?? new DoubleRange(Convert.ToDouble(axis.VisibleRange.Min), Convert.ToDouble(axis.VisibleRange.Max));
        }
    }

    /// <summary>
    /// One entry per vertical line per series of the surface. The program only counts them.
    /// </summary>
    public class SeriesInfo
    {
    }

    /// <summary>
    /// What a VerticalSliceModifier reports.
    /// </summary>
    public class ChartDataObject
    {
        private readonly ObservableCollection<SeriesInfo> _seriesInfo = new ObservableCollection<SeriesInfo>();

        public ObservableCollection<SeriesInfo> SeriesInfo
        {
            get { return _seriesInfo; }
        }
    }
}
