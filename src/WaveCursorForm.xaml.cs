/*
 * Sets up a window whose grid lists one cursor row for the X (time) axis and one for each of the
 * four Y axes. It also lets the user switch between vertical and horizontal cursors and fix the
 * vertical cursor spacing. The rows and both switches are kept in static fields of SliceGrid, so
 * they outlast the window. OnChangeSlice tells subscribers that the cursor mode changed or that
 * the window closed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.ChartModifiers;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.Annotations;
using BeldeRio.Properties;

namespace BeldeRio
{
    /// <summary>
    /// WaveCursorForm.xaml 的交互逻辑
    /// </summary>
    public partial class WaveCursorForm : Window
    {
        public delegate void ChangeSlice();
        /// <summary>
        /// Raised after either radio button is checked and when the window closes, so subscribers
        /// can redraw the cursors.
        /// </summary>
        public event ChangeSlice OnChangeSlice;

        /// <summary>
        /// Bound to DgVertical in InitializeDgVertical; it stays null when there is no X data.
        /// </summary>
        public ObservableCollection<WaveCursorPara> sliceParas;

        public WaveCursorForm()
        {
            InitializeComponent();
            InitializeDgVertical();

            Closed += WaveCursorForm_Closed;
            OnSetLanguage();
        }

        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("WaveCursorForm.WaveCursorForm");//"局部放大";
            LanguageHelper.SetLanguage(this.GridCursorSlice.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        void InitializeDgVertical()
        {
            // Without X data nothing is built, so sliceParas stays null and the grid gets no data
            // context.
            if (WaveHelper.listX.Count <= 0) return;
            var seriesInfo = WaveHelper.verticalSliceModifier.SeriesData.SeriesInfo;

            // Only the time row gets a starting value, taken from the first slice line's X1; the Y
            // rows carry just their axis titles.
            SliceGrid.cursorTime = new WaveCursorPara()
            {
                axisName = WaveHelper.axisX.AxisTitle,
                a = Convert.ToDouble(WaveHelper.slice1.X1)
            };
            SliceGrid.cursorY1 = new WaveCursorPara()
            {
                axisName = WaveHelper.axisY1.AxisTitle
            };
            SliceGrid.cursorY2 = new WaveCursorPara()
            {
                axisName = WaveHelper.axisY2.AxisTitle
            };
            SliceGrid.cursorY3 = new WaveCursorPara()
            {
                axisName = WaveHelper.axisY3.AxisTitle
            };
            SliceGrid.cursorY4 = new WaveCursorPara()
            {
                axisName = WaveHelper.axisY4.AxisTitle
            };

            // This order sets the grid's rows: time first, then Y1 to Y4.
            sliceParas = new ObservableCollection<WaveCursorPara>()
            {
                SliceGrid.cursorTime,
                SliceGrid.cursorY1,
                SliceGrid.cursorY2,
                SliceGrid.cursorY3,
                SliceGrid.cursorY4
            };

            DgVertical.DataContext = sliceParas;
        }

        void WaveCursorForm_Closed(object sender, EventArgs e)
        {
            Hide();
            OnChangeSlice();
        }

        private void rbHorizon_Checked(object sender, RoutedEventArgs e)
        {
            SliceGrid.IsVerticalSelected = false;
            if (OnChangeSlice != null) OnChangeSlice();
            // DgVertical and cbIsSpaceFixed are checked for null because this handler can run
            // while InitializeComponent is still loading the XAML, before those fields are
            // assigned.
            if (DgVertical != null)
            {
                // Columns 4 to 6 are shown only for vertical cursors; the indices follow the
                // column order of DgVertical.
                DgVertical.Columns[4].Visibility = System.Windows.Visibility.Hidden;
                DgVertical.Columns[5].Visibility = System.Windows.Visibility.Hidden;
                DgVertical.Columns[6].Visibility = System.Windows.Visibility.Hidden;
            }
            // Switching mode in either direction clears the fixed-spacing option.
            if (cbIsSpaceFixed != null)
                cbIsSpaceFixed.IsChecked = false;
        }

        private void rbVertical_Checked(object sender, RoutedEventArgs e)
        {
            SliceGrid.IsVerticalSelected = true;
            if (OnChangeSlice != null) OnChangeSlice();
            if (DgVertical != null)
            {
                DgVertical.Columns[4].Visibility = System.Windows.Visibility.Visible;
                DgVertical.Columns[5].Visibility = System.Windows.Visibility.Visible;
                DgVertical.Columns[6].Visibility = System.Windows.Visibility.Visible;
            }
            if (cbIsSpaceFixed != null)
                cbIsSpaceFixed.IsChecked = false;
        }

        private void SpaceFixed_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; only true turns fixed spacing on, while false or null
            // turns it off.
            if (cbIsSpaceFixed.IsChecked == true)
            {
                SliceGrid.IsSpaceFixed = true;
            }
            else SliceGrid.IsSpaceFixed = false;
        }
    }

    /// <summary>
    /// Static cursor state shared across the process: the five grid rows and the two mode switches,
    /// written by WaveCursorForm and kept after the window is hidden.
    /// </summary>
    public class SliceGrid
    {
        public static WaveCursorPara cursorTime;
        public static WaveCursorPara cursorY1;
        public static WaveCursorPara cursorY2;
        public static WaveCursorPara cursorY3;
        public static WaveCursorPara cursorY4;
        public static Boolean IsSpaceFixed = false;//竖直标尺光标间隔是否固定
        public static Boolean IsVerticalSelected = false;//竖直标尺还是水平标尺
    }
}
