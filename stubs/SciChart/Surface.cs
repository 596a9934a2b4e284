// Stand-in for the commercial chart library: holds what the program reads back, draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.Visuals
{
    /// <summary>
    /// The chart. Axes set to AutoRange.Always follow the data extents of their series whenever
    /// the data changes (deferred while SuspendUpdates is held).
    /// </summary>
    public class SciChartSurface : Control
    {
        private readonly ObservableCollection<IRenderableSeries> _renderableSeries = new ObservableCollection<IRenderableSeries>();
        private readonly ObservableCollection<IRenderableSeries> _selectedRenderableSeries = new ObservableCollection<IRenderableSeries>();
        private readonly AxisCollection _yAxes = new AxisCollection();
        private readonly AnnotationCollection _annotations = new AnnotationCollection();
        private IAxis _xAxis;
        private ChartModifierBase _chartModifier;
        private int _suspendCount;

        public SciChartSurface()
        {
            _renderableSeries.CollectionChanged += RenderableSeries_CollectionChanged;
            _yAxes.CollectionChanged += YAxes_CollectionChanged;
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries
        {
            get { return _renderableSeries; }
        }

        public ObservableCollection<IRenderableSeries> SelectedRenderableSeries
        {
            get { return _selectedRenderableSeries; }
        }

        public AxisCollection YAxes
        {
            get { return _yAxes; }
        }

        public AnnotationCollection Annotations
        {
            get { return _annotations; }
        }

        public IAxis XAxis
        {
            get { return _xAxis; }
            set
            {
                _xAxis = value;
                Attach(value);
            }
        }

        public ChartModifierBase ChartModifier
        {
            get { return _chartModifier; }
            set
            {
                if (_chartModifier != null) _chartModifier.ParentSurface = null;
                _chartModifier = value;
                if (value != null) value.ParentSurface = this;
            }
        }

        /// <summary>
        /// Fits every axis to its data at once; the duration is ignored.
        /// </summary>
        public void AnimateZoomExtents(TimeSpan duration)
        {
            foreach (IAxis axis in AllAxes())
            {
                Fit(axis);
            }
        }

        public IDisposable SuspendUpdates()
        {
            _suspendCount++;
            return new UpdateSuspender(this);
        }

        internal void OnDataChanged()
        {
            if (_suspendCount > 0) return;
            foreach (IAxis axis in AllAxes())
            {
                // Only AutoRange.Always axes are refitted here, so an axis set to AutoRange.Once
                // is never fitted automatically in this stub (only AnimateZoomExtents fits it),
                // unlike the library, which fits such an axis once when it is first drawn.
                if (axis.AutoRange == AutoRange.Always) Fit(axis);
            }
        }

        internal void Fit(IAxis axis)
        {
            DoubleRange range = GetDataRange(axis);
            if (range != null) axis.VisibleRange = range;
        }

        /// <summary>
        /// Data extents of the series on an axis: every series for the X axis, the series with a
        /// matching YAxisId for a Y axis. null while there is no data. Only double data is read.
        /// </summary>
        internal DoubleRange GetDataRange(IAxis axis)
        {
            bool isX = axis == _xAxis;
            double min = double.MaxValue, max = double.MinValue;
            foreach (IRenderableSeries series in _renderableSeries)
            {
                if (series.DataSeries == null || (!isX && series.YAxisId != axis.Id)) continue;
                IEnumerable<double> values = (isX ? series.DataSeries.XValues : series.DataSeries.YValues) as IEnumerable<double>;
                if (values == null) continue;
                foreach (double v in values)
                {
                    if (v < min) min = v;
                    if (v > max) max = v;
                }
            }
            return min <= max ? new DoubleRange(min, max) : null;
        }

        private IEnumerable<IAxis> AllAxes()
        {
            if (_xAxis != null) yield return _xAxis;
            foreach (IAxis axis in _yAxes) yield return axis;
        }

        private void Attach(IAxis axis)
        {
            NumericAxis numeric = axis as NumericAxis;
            if (numeric != null) numeric.Surface = this;
        }

        private void YAxes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null) return;
            foreach (IAxis axis in e.NewItems) Attach(axis);
        }

        private void RenderableSeries_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object series in e.OldItems)
                {
                    FastLineRenderableSeries line = series as FastLineRenderableSeries;
                    if (line != null) line.Surface = null;
                }
            }
            if (e.NewItems != null)
            {
                foreach (object series in e.NewItems)
                {
                    FastLineRenderableSeries line = series as FastLineRenderableSeries;
                    if (line != null) line.Surface = this;
                }
            }
            OnDataChanged();
        }

        private sealed class UpdateSuspender : IDisposable
        {
            private SciChartSurface _surface;

            public UpdateSuspender(SciChartSurface surface)
            {
                _surface = surface;
            }

            public void Dispose()
            {
                if (_surface == null) return;
                _surface._suspendCount--;
                _surface.OnDataChanged();
                _surface = null;
            }
        }
    }

    /// <summary>
    /// The overview strip under a chart: only the two bound properties.
    /// </summary>
    public class SciChartOverview : Control
    {
        public static readonly DependencyProperty ParentSurfaceProperty =
            DependencyProperty.Register("ParentSurface", typeof(SciChartSurface), typeof(SciChartOverview));

        public static readonly DependencyProperty SelectedRangeProperty =
            DependencyProperty.Register("SelectedRange", typeof(IRange), typeof(SciChartOverview));

        public SciChartSurface ParentSurface
        {
            get { return (SciChartSurface)GetValue(ParentSurfaceProperty); }
            set { SetValue(ParentSurfaceProperty, value); }
        }

        public IRange SelectedRange
        {
            get { return (IRange)GetValue(SelectedRangeProperty); }
            set { SetValue(SelectedRangeProperty, value); }
        }
    }
}
