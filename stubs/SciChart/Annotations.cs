// Stand-in for the commercial chart library: holds what the program reads back, draws nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.Visuals.Axes;

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public abstract class AnnotationBase : Control
    {
        public bool IsEditable { get; set; }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }

    public class AnnotationCollection : ObservableCollection<AnnotationBase>
    {
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
        /// <summary>
        /// X position (read back through Convert.ToDouble).
        /// </summary>
        public object X1 { get; set; }
    }

    public class HorizontalLineAnnotation : AnnotationBase
    {
        public HorizontalLineAnnotation()
        {
            YAxisId = NumericAxis.DefaultAxisId;
        }

        /// <summary>
        /// Y position on the axis YAxisId (read back through Convert.ToDouble).
        /// </summary>
        public object Y1 { get; set; }
        public string YAxisId { get; set; }
    }
}
