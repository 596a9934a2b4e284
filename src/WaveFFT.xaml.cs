/*
 * A WPF window that shows the spectrum of a span of the four wave channels. It copies the samples
 * between the two wave-window slice cursors from the static WaveHelper lists into FFTHelper's raw
 * lists, and runs FFT_Cal.trans on each visible channel. It then appends the results to
 * FFTHelper's four shared data series, which the chart's renderable series display. State lives in
 * the static WaveHelper and FFTHelper classes, so closing the window clears FFTHelper's spectrum
 * lists, unhooks the shared long-click timer and raises fftClose. Toolbar buttons toggle chart
 * modifiers in exclusive pairs, and holding an arrow image nudges the selected series' Y axis on
 * each timer tick.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

namespace BeldeRio
{
    public partial class WaveFFT : Window
    {
        /// <summary>
        /// Signature of the fftClose event, which takes no arguments.
        /// </summary>
        public delegate void FFTClose();

        /// <summary>
        /// Raised at the end of WaveFFT_Closed with no null check, so a handler must be attached
        /// before the window is closed.
        /// </summary>
        public event FFTClose fftClose;

        /// <summary>
        /// The arrow image being held. LongClickTimer_Tick compares it with UpMove and DownMove to
        /// choose a direction. It starts as a fresh Image so both comparisons are false before any
        /// press.
        /// </summary>
        private Image longClickedButton = new Image();

        public WaveFFT()
        {
            InitializeComponent();
            OnSetLanguage();
            // InitializeSeries runs before CreateDataSetAndSeries. OnGetFFT therefore reads Y-axis
            // visibility as set by the XAML, not the forced Visible applied later, and it fills
            // FFTHelper's series before they are bound to the renderable series.
            InitializeSeries();
            CreateDataSetAndSeries();
            Closed += new EventHandler(WaveFFT_Closed);
            // The timer lives on FFTHelper and is shared, so the handler is removed again when the
            // window closes. A 20 ms interval gives about fifty axis steps per second while a
            // button is held.
            FFTHelper.LongClickTimer.Interval = TimeSpan.FromMilliseconds(20d);
            FFTHelper.LongClickTimer.Tick += new EventHandler(LongClickTimer_Tick);
            // Zoom to extents is deferred to Loaded, after the constructor has filled the series.
            this.Loaded += new RoutedEventHandler(WaveFFT_Loaded);
        }

        private void WaveFFT_Loaded(object sender, RoutedEventArgs e)
        {
            ZoomToExtents_Click(null, null);
        }

        public void OnSetLanguage()
        {
            // Passes the declaring type's name as the key, together with gridFFT's children, so
            // LanguageHelper can apply this window's texts.
            LanguageHelper.SetLanguage(gridFFT.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        private void WaveFFT_Closed(object sender, EventArgs e)
        {
            // The spectrum lists are static and outlive the window. Removing the handler with a
            // new delegate works because delegates with the same target and method compare equal.
            FFTHelper.listX.Clear();
            FFTHelper.listY1.Clear();
            FFTHelper.listY2.Clear();
            FFTHelper.listY3.Clear();
            FFTHelper.listY4.Clear();
            FFTHelper.LongClickTimer.Tick -= new EventHandler(LongClickTimer_Tick);
            fftClose();
        }

        private void CreateDataSetAndSeries()
        {
            // The Show/hide checkbox handlers reach the chart through FFTHelper.sciChart and do
            // nothing while it is null.
            FFTHelper.sciChart = sciChart;

            // With AutoRange off, ranges change only through zoom to extents, the chart modifiers
            // or ShiftAxis.
            axisX.AutoRange = AutoRange.Never;
            axisY1.AutoRange = AutoRange.Never;
            axisY2.AutoRange = AutoRange.Never;
            axisY3.AutoRange = AutoRange.Never;
            axisY4.AutoRange = AutoRange.Never;

            RenderableSeries1.StrokeThickness = 1;
            RenderableSeries2.StrokeThickness = 1;
            RenderableSeries3.StrokeThickness = 1;
            RenderableSeries4.StrokeThickness = 1;

            RenderableSeries1.DataSeries = FFTHelper.series1;
            RenderableSeries2.DataSeries = FFTHelper.series2;
            RenderableSeries3.DataSeries = FFTHelper.series3;
            RenderableSeries4.DataSeries = FFTHelper.series4;

            // Colours come from the wave window's axes so each channel keeps its colour. The cast
            // below requires those border brushes to be SolidColorBrush.
            ShowSeries1.Foreground = WaveHelper.axisY1.BorderBrush;
            ShowSeries2.Foreground = WaveHelper.axisY2.BorderBrush;
            ShowSeries3.Foreground = WaveHelper.axisY3.BorderBrush;
            ShowSeries4.Foreground = WaveHelper.axisY4.BorderBrush;

            RenderableSeries1.SeriesColor = (WaveHelper.axisY1.BorderBrush as SolidColorBrush).Color;
            RenderableSeries2.SeriesColor = (WaveHelper.axisY2.BorderBrush as SolidColorBrush).Color;
            RenderableSeries3.SeriesColor = (WaveHelper.axisY3.BorderBrush as SolidColorBrush).Color;
            RenderableSeries4.SeriesColor = (WaveHelper.axisY4.BorderBrush as SolidColorBrush).Color;

            axisY1.BorderBrush = WaveHelper.axisY1.BorderBrush;
            axisY2.BorderBrush = WaveHelper.axisY2.BorderBrush;
            axisY3.BorderBrush = WaveHelper.axisY3.BorderBrush;
            axisY4.BorderBrush = WaveHelper.axisY4.BorderBrush;

            axisY1.TickTextBrush = WaveHelper.axisY1.BorderBrush;
            axisY2.TickTextBrush = WaveHelper.axisY2.BorderBrush;
            axisY3.TickTextBrush = WaveHelper.axisY3.BorderBrush;
            axisY4.TickTextBrush = WaveHelper.axisY4.BorderBrush;

            axisY1.Visibility = Visibility.Visible;
            axisY2.Visibility = Visibility.Visible;
            axisY3.Visibility = Visibility.Visible;
            axisY4.Visibility = Visibility.Visible;

            // The axes were all made visible above, but the checkboxes mirror the wave window's
            // axis visibility.
            ShowSeries1.IsChecked = WaveHelper.axisY1.Visibility == Visibility.Visible;
            ShowSeries2.IsChecked = WaveHelper.axisY2.Visibility == Visibility.Visible;
            ShowSeries3.IsChecked = WaveHelper.axisY3.Visibility == Visibility.Visible;
            ShowSeries4.IsChecked = WaveHelper.axisY4.Visibility == Visibility.Visible;

            axisX.AxisTitle = MsgTip.Frequent;
            axisY1.AxisTitle = MsgTip.Amptitude;
            axisY2.AxisTitle = MsgTip.Amptitude;
            axisY3.AxisTitle = MsgTip.Amptitude;
            axisY4.AxisTitle = MsgTip.Amptitude;

            // The frequency cursor stays hidden until waveCursor_Click shows it.
            slice1.Hide();
        }

        /// <summary>
        /// Bounds may arrive in either order and are swapped: x1 = 5, x2 = 2 selects [2, 5], with
        /// both ends inclusive. The loop stops at the first X above x2, which relies on
        /// WaveHelper.listX ascending. An exception, such as a Y list shorter than listX, is logged
        /// and leaves the raw lists partly filled.
        /// </summary>
        public void GetRawList(double x1, double x2)
        {
            if (x1 > x2)
            {
                double temp = x1;
                x1 = x2;
                x2 = temp;
            }
            try
            {
                FFTHelper.rawX.Clear();
                FFTHelper.rawY1.Clear();
                FFTHelper.rawY2.Clear();
                FFTHelper.rawY3.Clear();
                FFTHelper.rawY4.Clear();
                if (WaveHelper.listX.Count > 0)
                {
                    for (int i = 0; i < WaveHelper.listX.Count; i++)
                    {
                        if (WaveHelper.listX[i] > x2)
                        {
                            break;
                        }
                        if (WaveHelper.listX[i] >= x1 && WaveHelper.listX[i] <= x2)
                        {
                            FFTHelper.rawX.Add(WaveHelper.listX[i]);
                            FFTHelper.rawY1.Add(WaveHelper.listY1[i]);
                            FFTHelper.rawY2.Add(WaveHelper.listY2[i]);
                            FFTHelper.rawY3.Add(WaveHelper.listY3[i]);
                            FFTHelper.rawY4.Add(WaveHelper.listY4[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("GetRawList: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Replaces WaveHelper.listX with 0..1023 and listY1 with 1024 sine samples of amplitude
        /// 50. Only these two lists are cleared, so listY2 to listY4 keep their previous contents.
        /// </summary>
        public void test()
        {
            WaveHelper.listX.Clear();
            WaveHelper.listY1.Clear();
            for (int i = 0; i < 1024; i++)
            {
                WaveHelper.listX.Add((double)i);
                WaveHelper.listY1.Add(Math.Sin(0.6283185307179586 * i) * 50d * 1d);
            }
        }

        /// <summary>
        /// Clears all four series, then transforms each visible channel in order. A failed check
        /// returns at once, so later channels stay empty too. For example, if channel 2 is visible
        /// and rawY2's count differs from rawX's, channels 2, 3 and 4 show nothing. Channel 1 only
        /// requires both lists to be non-empty.
        /// </summary>
        public void OnGetFFT()
        {
            try
            {
                FFTHelper.series1.Clear();
                FFTHelper.series2.Clear();
                FFTHelper.series3.Clear();
                FFTHelper.series4.Clear();

                if (axisY1.Visibility == Visibility.Visible)
                {
                    if (FFTHelper.rawX.Count == 0 || FFTHelper.rawY1.Count == 0)
                    {
                        return;
                    }
                    // trans fills the out lists. Each call replaces FFTHelper.listX, so after this
                    // method it holds the axis from the last channel transformed.
                    FFT_Cal.trans(FFTHelper.freq, FFTHelper.rawX, FFTHelper.rawY1, out FFTHelper.listX, out FFTHelper.listY1);
                    FFTHelper.series1.Append(FFTHelper.listX, FFTHelper.listY1);
                }
                if (axisY2.Visibility == Visibility.Visible)
                {
                    if (FFTHelper.rawX.Count == 0 || FFTHelper.rawY2.Count == 0 || FFTHelper.rawY2.Count != FFTHelper.rawX.Count)
                    {
                        return;
                    }
                    FFT_Cal.trans(FFTHelper.freq, FFTHelper.rawX, FFTHelper.rawY2, out FFTHelper.listX, out FFTHelper.listY2);
                    FFTHelper.series2.Append(FFTHelper.listX, FFTHelper.listY2);
                }
                if (axisY3.Visibility == Visibility.Visible)
                {
                    if (FFTHelper.rawY3.Count == 0 || FFTHelper.rawX.Count == 0 || FFTHelper.rawY3.Count != FFTHelper.rawX.Count)
                    {
                        return;
                    }
                    FFT_Cal.trans(FFTHelper.freq, FFTHelper.rawX, FFTHelper.rawY3, out FFTHelper.listX, out FFTHelper.listY3);
                    FFTHelper.series3.Append(FFTHelper.listX, FFTHelper.listY3);
                }
                if (axisY4.Visibility == Visibility.Visible)
                {
                    if (FFTHelper.rawY4.Count == 0 || FFTHelper.rawX.Count == 0 || FFTHelper.rawY4.Count != FFTHelper.rawX.Count)
                    {
                        return;
                    }
                    FFT_Cal.trans(FFTHelper.freq, FFTHelper.rawX, FFTHelper.rawY4, out FFTHelper.listX, out FFTHelper.listY4);
                    FFTHelper.series4.Append(FFTHelper.listX, FFTHelper.listY4);
                }
            }
            catch (Exception ex)
            {
                // Log entries from this method carry the CreateDataSetAndSeries label.
                Ini.WriteLog("CreateDataSetAndSeries: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        public void InitializeSeries()
        {
            // The span is bounded by the X1 positions of the wave window's two slices. GetRawList
            // orders them.
            GetRawList(Convert.ToDouble(WaveHelper.slice1.X1), Convert.ToDouble(WaveHelper.slice2.X1));
            OnGetFFT();
        }

        /// <summary>
        /// Stops the timer and detaches itself, so handlers do not pile up on an image that is
        /// pressed repeatedly. Mouse up reaches here too, so leaving or releasing the image ends
        /// the nudging.
        /// </summary>
        private void UpMove_MouseLeave(object sender, MouseEventArgs e)
        {
            FFTHelper.LongClickTimer.IsEnabled = false;
            longClickedButton.MouseLeave -= new MouseEventHandler(UpMove_MouseLeave);
        }

        /// <summary>
        /// Starting the shared timer makes LongClickTimer_Tick run every 20 ms until mouse up or
        /// leave.
        /// </summary>
        private void UpDownMove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            longClickedButton = sender as Image;
            longClickedButton.MouseLeave += new MouseEventHandler(UpMove_MouseLeave);
            FFTHelper.LongClickTimer.IsEnabled = true;
        }

        private void UpDownMove_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The handler ignores its arguments, so nulls are enough here.
            UpMove_MouseLeave(null, null);
        }

        private void LongClickTimer_Tick(object sender, EventArgs e)
        {
            int selectedIndex = 0;
            // The selected series is matched by reference against the first four renderable
            // series. When nothing is selected, or nothing matches, the index stays 0 and axisY1
            // moves. The loop needs at least four renderable series.
            FastLineRenderableSeries selected = sciChart.SelectedRenderableSeries.FirstOrDefault() as FastLineRenderableSeries;
            for (int i = 0; i < 4; i++)
            {
                if ((object)selected == (object)sciChart.RenderableSeries[i])
                {
                    selectedIndex = i;
                }
            }

            NumericAxis[] axes = { axisY1, axisY2, axisY3, axisY4 };

            // Only UpMove and DownMove act. Any other held image makes the tick do nothing.
            if (longClickedButton == UpMove)
            {
                ShiftAxis(axes[selectedIndex], -1d);
            }
            if (longClickedButton == DownMove)
            {
                ShiftAxis(axes[selectedIndex], 1d);
            }
        }

        private static void ShiftAxis(NumericAxis axis, double direction)
        {
            // Each tick moves both ends by a twenty-fifth of MajorDelta. With MajorDelta 10 the
            // step is 0.4, about 20 units per second at 20 ms per tick. Up lowers min and max, so
            // the trace rises on screen.
            double step = axis.MajorDelta / 25d;
            axis.VisibleRange.SetMinMax(Convert.ToDouble(axis.VisibleRange.Min) + direction * step, Convert.ToDouble(axis.VisibleRange.Max) + direction * step);
        }

        /// <summary>
        /// Active state is a light blue fill with a blue border. Inactive is fully transparent, and
        /// waveCursor_Click reads that transparent border as "off".
        /// </summary>
        private static void SetButtonActive(Button button)
        {
            button.Background = new SolidColorBrush(Color.FromArgb(255, 194, 224, 255));
            button.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 51, 153, 255));
        }

        private static void SetButtonInactive(Button button)
        {
            button.Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            button.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        }

        /// <summary>
        /// The crosshair and rollover modifiers are mutually exclusive. Turning one on turns the
        /// other off, and clicking the active one only turns it off.
        /// </summary>
        private void AxisCrossHair_Click(object sender, RoutedEventArgs e)
        {
            if (!CrossHairModifier.IsEnabled)
            {
                SetButtonActive(AxisCrossHair);
                CrossHairModifier.IsEnabled = true;
                SetButtonInactive(Rollover);
                rolloverModifier.IsEnabled = false;
                return;
            }
            SetButtonInactive(AxisCrossHair);
            CrossHairModifier.IsEnabled = false;
        }

        /// <summary>
        /// Rubber-band zoom and pan are exclusive in the same way as crosshair and rollover.
        /// </summary>
        private void EnableZoom_Click(object sender, RoutedEventArgs e)
        {
            if (RubberBandModifier.IsEnabled)
            {
                SetButtonInactive(EnableZoom);
                RubberBandModifier.IsEnabled = false;
                return;
            }
            SetButtonActive(EnableZoom);
            RubberBandModifier.IsEnabled = true;
            SetButtonInactive(EnablePan);
            zoomPanModifier.IsEnabled = false;
        }

        private void EnablePan_Click(object sender, RoutedEventArgs e)
        {
            if (zoomPanModifier.IsEnabled)
            {
                SetButtonInactive(EnablePan);
                zoomPanModifier.IsEnabled = false;
                return;
            }
            SetButtonActive(EnablePan);
            zoomPanModifier.IsEnabled = true;
            SetButtonInactive(EnableZoom);
            RubberBandModifier.IsEnabled = false;
        }

        private void waveCursor_Click(object sender, RoutedEventArgs e)
        {
            // The cursor's on/off state is read from the button's border brush rather than a flag.
            // A transparent white border means off, and any other brush takes the else branch.
            if (waveCursor.BorderBrush.ToString() == new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)).ToString())
            {
                SetButtonActive(waveCursor);
                double min = Convert.ToDouble(axisX.VisibleRange.Min);
                double max = Convert.ToDouble(axisX.VisibleRange.Max);
                double x1 = Convert.ToDouble(slice1.X1);
                // A cursor outside the visible X range is moved to one third of it. For example,
                // min 0 and max 300 puts it at 100.
                if (x1 < min || x1 > max)
                {
                    slice1.X1 = min + (max - min) / 3d;
                }
                slice1.Show();
            }
            else
            {
                SetButtonInactive(waveCursor);
                slice1.Hide();
            }
        }

        private void Rollover_Click(object sender, RoutedEventArgs e)
        {
            if (!rolloverModifier.IsEnabled)
            {
                SetButtonActive(Rollover);
                rolloverModifier.IsEnabled = true;
                SetButtonInactive(AxisCrossHair);
                CrossHairModifier.IsEnabled = false;
                return;
            }
            SetButtonInactive(Rollover);
            rolloverModifier.IsEnabled = false;
        }

        /// <summary>
        /// Hides the overflow area and removes the main panel margin from the ToolBar template.
        /// FindName returns null when the template lacks the part, hence the checks.
        /// </summary>
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            ToolBar toolBar = sender as ToolBar;
            FrameworkElement overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = Visibility.Collapsed;
            }
            FrameworkElement mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new Thickness(0d);
            }
        }

        /// <summary>
        /// Loops over all four boxes instead of using sender, reapplying every checked one. Index i
        /// assumes YAxes and RenderableSeries follow the checkbox order. The colour is restored
        /// from WaveHelper.colorY1 to colorY4.
        /// </summary>
        private void ShowSeries_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox[] boxes = { ShowSeries1, ShowSeries2, ShowSeries3, ShowSeries4 };
                Color[] colors = { WaveHelper.colorY1, WaveHelper.colorY2, WaveHelper.colorY3, WaveHelper.colorY4 };
                for (int i = 0; i < boxes.Length; i++)
                {
                    if (boxes[i] != null && boxes[i].IsChecked == true && FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[i].Visibility = Visibility.Visible;
                        FFTHelper.sciChart.RenderableSeries[i].SeriesColor = colors[i];
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("ShowSeries_Checked: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// An unchecked channel keeps its series. Its axis is set to Hidden, which keeps its layout
        /// space, and its line is painted with WaveHelper.hideColor.
        /// </summary>
        private void ShowSeries_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox[] boxes = { ShowSeries1, ShowSeries2, ShowSeries3, ShowSeries4 };
                for (int i = 0; i < boxes.Length; i++)
                {
                    if (boxes[i] != null && boxes[i].IsChecked == false && FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[i].Visibility = Visibility.Hidden;
                        FFTHelper.sciChart.RenderableSeries[i].SeriesColor = WaveHelper.hideColor;
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("ShowSeries_Unchecked: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void ZoomToExtents_Click(object sender, RoutedEventArgs e)
        {
            // Animates over two seconds to show all data on every axis.
            sciChart.AnimateZoomExtents(TimeSpan.FromMilliseconds(2000d));
        }
    }
}
