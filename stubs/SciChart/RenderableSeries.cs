// Stand-in for the commercial chart library: holds what the program reads back, draws nothing.
using System;
using System.Windows;
using System.Windows.Media;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Abt.Controls.SciChart.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }
        Color SeriesColor { get; set; }
        string YAxisId { get; set; }
    }

    public class FastLineRenderableSeries : FrameworkElement, IRenderableSeries
    {
        private IDataSeries _dataSeries;

        /// <summary>
        /// The surface that holds this series, set by the surface.
        /// </summary>
        internal SciChartSurface Surface;

        public FastLineRenderableSeries()
        {
            YAxisId = NumericAxis.DefaultAxisId;
        }

        public IDataSeries DataSeries
        {
            get { return _dataSeries; }
            set
            {
                IDataChangeSource old = _dataSeries as IDataChangeSource;
                if (old != null) old.DataChanged -= DataSeries_DataChanged;
                _dataSeries = value;
                IDataChangeSource source = value as IDataChangeSource;
                if (source != null) source.DataChanged += DataSeries_DataChanged;
                DataSeries_DataChanged(this, EventArgs.Empty);
            }
        }

        public Color SeriesColor { get; set; }
        public int StrokeThickness { get; set; }
        public string YAxisId { get; set; }

        private void DataSeries_DataChanged(object sender, EventArgs e)
        {
            if (Surface != null) Surface.OnDataChanged();
        }
    }
}
