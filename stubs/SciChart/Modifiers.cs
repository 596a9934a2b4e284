// Stand-in for the commercial chart library: holds what the program reads back, draws nothing.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace Abt.Controls.SciChart.ChartModifiers
{
    /// <summary>
    /// Mouse behaviour of a surface. The program only switches IsEnabled.
    /// </summary>
    public abstract class ChartModifierBase : FrameworkElement
    {
        private SciChartSurface _parentSurface;

        /// <summary>
        /// Set by the surface (and passed on by ModifierGroup).
        /// </summary>
        internal virtual SciChartSurface ParentSurface
        {
            get { return _parentSurface; }
            set { _parentSurface = value; }
        }
    }

    [ContentProperty("ChildModifiers")]
    public class ModifierGroup : ChartModifierBase
    {
        private readonly ObservableCollection<ChartModifierBase> _childModifiers = new ObservableCollection<ChartModifierBase>();

        public ModifierGroup()
        {
            _childModifiers.CollectionChanged += ChildModifiers_CollectionChanged;
        }

        public ObservableCollection<ChartModifierBase> ChildModifiers
        {
            get { return _childModifiers; }
        }

        internal override SciChartSurface ParentSurface
        {
            get { return base.ParentSurface; }
            set
            {
                base.ParentSurface = value;
                foreach (ChartModifierBase child in _childModifiers) child.ParentSurface = value;
            }
        }

        private void ChildModifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null) return;
            foreach (ChartModifierBase child in e.NewItems) child.ParentSurface = ParentSurface;
        }
    }

    public class VerticalSliceModifier : ChartModifierBase
    {
        private readonly ObservableCollection<VerticalLineAnnotation> _verticalLines = new ObservableCollection<VerticalLineAnnotation>();
        private readonly ChartDataObject _seriesData = new ChartDataObject();

        public ObservableCollection<VerticalLineAnnotation> VerticalLines
        {
            get { return _verticalLines; }
        }

        /// <summary>
        /// Rebuilt on each read: one SeriesInfo per vertical line per series of the parent surface.
        /// </summary>
        public ChartDataObject SeriesData
        {
            get
            {
                _seriesData.SeriesInfo.Clear();
                if (ParentSurface != null)
                {
                    foreach (VerticalLineAnnotation line in _verticalLines)
                    {
                        foreach (IRenderableSeries series in ParentSurface.RenderableSeries)
                        {
                            // Each SeriesInfo added here is empty, because this stub reads no
                            // values from the series, unlike the library, which fills each one
                            // with the value of that series where the line crosses it.
                            _seriesData.SeriesInfo.Add(new SeriesInfo());
                        }
                    }
                }
                return _seriesData;
            }
        }
    }

    /// <summary>
    /// These modifiers have empty bodies, so in this stub they react to no mouse input, unlike the
    /// library's zoom, pan, rollover, cursor and selection behaviours.
    /// </summary>
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
    }

    public class ZoomPanModifier : ChartModifierBase
    {
    }

    public class MouseWheelZoomModifier : ChartModifierBase
    {
    }

    public class RolloverModifier : ChartModifierBase
    {
    }

    public class CursorModifier : ChartModifierBase
    {
    }

    public class SeriesSelectionModifier : ChartModifierBase
    {
    }
}
