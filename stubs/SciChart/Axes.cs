// Stand-in for the commercial chart library: holds what the program reads back, draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Abt.Controls.SciChart.Visuals;

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public enum AutoRange
    {
        Never,
        Always
    }

    public enum AxisAlignment
    {
        Left,
        Right
    }

    public interface IAxis
    {
        string Id { get; set; }
        string AxisTitle { get; set; }
        AutoRange AutoRange { get; set; }
        IRange VisibleRange { get; set; }
        Visibility Visibility { get; set; }
    }

    public class AxisCollection : ObservableCollection<IAxis>
    {
    }

    public class NumericAxis : Control, IAxis
    {
        /// <summary>
        /// Id and YAxisId both default to this, so a single Y axis takes every series.
        /// </summary>
        internal const string DefaultAxisId = "DefaultAxisId";

        public static readonly DependencyProperty VisibleRangeProperty =
            DependencyProperty.Register("VisibleRange", typeof(IRange), typeof(NumericAxis));

        private AutoRange _autoRange;

        /// <summary>
        /// The surface that holds this axis, set by the surface.
        /// </summary>
        internal SciChartSurface Surface;

        public NumericAxis()
        {
            Id = DefaultAxisId;
            // 每个轴自己的范围对象（SetMinMax 原地修改）
            VisibleRange = new DoubleRange(0, 10);
        }

        public IRange VisibleRange
        {
            get { return (IRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }

        /// <summary>
        /// Always fits the range to the data now and on every data change.
        /// </summary>
        public AutoRange AutoRange
        {
            get { return _autoRange; }
            set
            {
                _autoRange = value;
                if (value == AutoRange.Always && Surface != null) Surface.Fit(this);
            }
        }

        public string Id { get; set; }
        public string AxisTitle { get; set; }
        public AxisAlignment AxisAlignment { get; set; }
        public Brush TickTextBrush { get; set; }
        public Color AxisBandsFill { get; set; }

        /// <summary>
        /// Major tick spacing: a tenth of the visible range.
        /// </summary>
        public double MajorDelta
        {
            get { return Convert.ToDouble(VisibleRange.Diff) / 10; }
        }
    }
}
