/*
 * Supplies chart axis ranges. X comes unchanged from the default manager, while a Y axis set to
 * AutoRange.Always only ever widens, because each new range is merged with the last one returned.
 */
using System.Linq;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
namespace BeldeRio
{
    public class ViewportManager : DefaultViewportManager
    {
        /// <summary>
        /// Range returned by the previous Y calculation; null until the first one.
        /// </summary>
        private DoubleRange _lastYRange;
        protected override IRange OnCalculateNewXRange(Abt.Controls.SciChart.Visuals.Axes.IAxis xAxis)
        {
            IRange newXRange = base.OnCalculateNewXRange(xAxis);

            return newXRange;
        }

        protected override IRange OnCalculateNewYRange(Abt.Controls.SciChart.Visuals.Axes.IAxis yAxis, RenderPassInfo renderPassInfo)
        {
            DoubleRange newYRange = (DoubleRange)base.OnCalculateNewYRange(yAxis, renderPassInfo);
            if (_lastYRange == null)
            {
                _lastYRange = newYRange;
                return newYRange;
            }

            // With a last range of [0, 10] and a computed [2, 8], the result stays [0, 10]; a
            // computed [-1, 12] is taken as is. Axes not set to Always get the computed range
            // unchanged.
            if (newYRange.Max < _lastYRange.Max && yAxis.AutoRange == Abt.Controls.SciChart.Visuals.Axes.AutoRange.Always)
            {
                newYRange.Max = _lastYRange.Max;
            }

            if (newYRange.Min > _lastYRange.Min && yAxis.AutoRange == Abt.Controls.SciChart.Visuals.Axes.AutoRange.Always)
            {
                newYRange.Min = _lastYRange.Min;
            }

            // Stored even when no merge happened, so after a switch to Always the axis widens from
            // the latest range.
            _lastYRange = newYRange;
            return newYRange;
        }
    }
}
