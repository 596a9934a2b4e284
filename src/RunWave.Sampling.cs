/*
 * Drives the waveform capture screen: it binds four chart series to buffers held in WaveHelper,
 * starts and stops continuous or single captures on the device, and loads saved captures from CSV.
 * During a capture, the live series are fixed-size FIFOs sized from the X window width divided by
 * the sample tick, while WaveHelper.listX and listY1..listY4 collect the samples. On stop, those
 * lists are copied into the series1Copy..series4Copy series and the chart switches to show them.
 * Start handlers must run StartSample before configuring the device and enabling waveTimer, and
 * stop handlers disable the timer before swapping series.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Data;
using Abt.Controls.SciChart;
using System.Drawing;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Axes;

namespace BeldeRio
{
    public partial class RunWave : UserControl
    {
        /// <summary>
        /// Sets up the chart once and shares its slices, axes and slice modifier through WaveHelper
        /// static fields so other code can reach them. Any exception, such as an empty or
        /// non-numeric frequency read from the project file, is logged and the remaining steps are
        /// skipped.
        /// </summary>
        private void CreateDataSetAndSeries()
        {
            try
            {
                RenderableSeries1.StrokeThickness = 1;
                RenderableSeries2.StrokeThickness = 1;
                RenderableSeries3.StrokeThickness = 1;
                RenderableSeries4.StrokeThickness = 1;
                // The Y axes never auto-range; their ranges come from the cmbCellY handlers called
                // below.
                axisY1.AutoRange = AutoRange.Never;
                axisY2.AutoRange = AutoRange.Never;
                axisY3.AutoRange = AutoRange.Never;
                axisY4.AutoRange = AutoRange.Never;

                RenderableSeries1.DataSeries = WaveHelper.series1;
                RenderableSeries2.DataSeries = WaveHelper.series2;
                RenderableSeries3.DataSeries = WaveHelper.series3;
                RenderableSeries4.DataSeries = WaveHelper.series4;

                WaveHelper.slice1 = slice1;
                WaveHelper.slice2 = slice2;
                WaveHelper.slice3 = slice3;
                WaveHelper.slice4 = slice4;

                WaveHelper.axisY1 = axisY1;
                WaveHelper.axisY2 = axisY2;
                WaveHelper.axisY3 = axisY3;
                WaveHelper.axisY4 = axisY4;
                WaveHelper.axisX = axisX;
                WaveHelper.verticalSliceModifier = SliceModifier;

                // Calling the handlers with null event args applies each axis's initial scale from
                // its current combo selection.
                cmbCellY_SelectionChanged(cmbCellY1, null);
                cmbCellY_SelectionChanged(cmbCellY2, null);
                cmbCellY_SelectionChanged(cmbCellY3, null);
                cmbCellY_SelectionChanged(cmbCellY4, null);

                // The project file path is configPath\configName\configName.encpj, and the
                // frequency divisor is stored under the key className + "." + tbFreq.Name.
                string filename = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + MainWindow.curConfigData.configName + ".encpj";

                tbFreq.Text = Ini.IniReadValue(className + "." + tbFreq.Name, filename);

                // The handler runs before the selection is set; the middle item is then chosen,
                // e.g. index 3 of 7 items.
                EachXCell_SelectionChanged(EachXCell, null);
                EachXCell.SelectedIndex = EachXCell.Items.Count / 2;

                // The label shows SampleTime multiplied by 1000 with a "us" suffix, the cycle that
                // the divisor multiplies.
                MinSampleCycle.Content = "* " + (SampleTime * 1000).ToString() + " us";

                // One tick is divisor times SampleTime; the FIFO holds as many whole ticks as fit
                // in the window width, e.g. wiX 3000 and TimeTick 0.5 give 6000 points.
                WaveHelper.TimeTick = Convert.ToDouble(tbFreq.Text) * SampleTime;
                WaveHelper.FifoSize = (int)Math.Floor(WaveHelper.wiX / WaveHelper.TimeTick);
                WaveHelper.series1.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series2.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series3.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series4.FifoCapacity = WaveHelper.FifoSize;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("CreateDataSetAndSeries: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Builds a channel descriptor for the parameter named in cmbPara by looking up its row in
        /// dtSet, and sets the matching Y axis title with the unit. If the lookup or a conversion
        /// throws, the error is logged, the channel is returned with only the fields set so far,
        /// and the axis title is still updated.
        /// </summary>
        private CH_Select getCh_Select(DataTable dtSet, ComboBox cmbPara, bool waveIsShown)
        {
            CH_Select channel = new CH_Select();

            try
            {
                channel.name = cmbPara.Text;
                // Single quotes are doubled so a name containing a quote does not break the
                // DataTable filter expression; if no row matches, [0] throws and the catch handles
                // it.
                DataRow dr = dtSet.Select(Common.Name_Lang + "='" + cmbPara.Text.Replace("'", "''") + "'")[0];
                channel.sign = dr["sign"].ToString();
                channel.coefficient = Convert.ToDouble(dr["coefficient"].ToString());
                channel.scale = Convert.ToInt32(dr["scale"].ToString());

                if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                {
                    // The channel number is the "num" text with its first four characters dropped
                    // for inverters, or its first three otherwise.
                    channel.number = Convert.ToInt32(dr["num"].ToString().Substring(4));
                }
                else
                {
                    channel.number = Convert.ToInt32(dr["num"].ToString().Substring(3));
                }

                channel.min = Convert.ToInt64(dr["min"].ToString());
                channel.max = Convert.ToInt64(dr["max"].ToString());
                channel.size = Convert.ToInt32(dr["width"].ToString());

                channel.unit = dr["unit"].ToString();

                channel.used = waveIsShown;

                // Numbers of 900 and above are shifted down by 800, e.g. 905 becomes 105.
                if (channel.number >= 900) //设备自身关键参数
                {
                    channel.number -= 800;
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("getCh_Select：" + ex.Message + "\t" + DateTime.Now.ToString());   
            }

            if (cmbPara == cmbPara1)
            {
                axisY1.AxisTitle = cmbPara1.Text + "   (" + channel.unit + ")";
            }
            if (cmbPara == cmbPara2)
            {
                axisY2.AxisTitle = cmbPara2.Text + "   (" + channel.unit + ")";
            }
            if (cmbPara == cmbPara3)
            {
                axisY3.AxisTitle = cmbPara3.Text + "   (" + channel.unit + ")";
            }
            if (cmbPara == cmbPara4)
            {
                axisY4.AxisTitle = cmbPara4.Text + "   (" + channel.unit + ")";
            }

            return channel;
        }

        /// <summary>
        /// Recomputes the window width, tick and FIFO capacity, then fills all four live series
        /// with zero-valued points on negative X, so the trace starts as a flat line ending at 0.
        /// An empty EachXCell is replaced with 3000 first.
        /// </summary>
        public void InitializeSeriesPoints()
        {
            try
            {
                EachXCell.Text = EachXCell.Text == "" ? "3000" : EachXCell.Text;
                WaveHelper.wiX = Convert.ToDouble(EachXCell.Text);
                WaveHelper.TimeTick = Convert.ToDouble(tbFreq.Text) * SampleTime;

                // If the visible X range is narrower than two ticks, the window is widened to
                // exactly two ticks, so FifoSize comes out as 2.
                if (Convert.ToDouble(axisX.VisibleRange.Diff) < WaveHelper.TimeTick * 2)
                {
                    WaveHelper.wiX = WaveHelper.TimeTick * 2;
                }

                WaveHelper.FifoSize = (int)Math.Floor(WaveHelper.wiX / WaveHelper.TimeTick);

                WaveHelper.series1.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series2.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series3.FifoCapacity = WaveHelper.FifoSize;
                WaveHelper.series4.FifoCapacity = WaveHelper.FifoSize;

                List<double> x1 = new List<double>();
                List<double> y1 = new List<double>();
                // X runs from -wiX up to, but not including, 0 in tick steps, e.g. wiX 3000 and
                // TimeTick 2 give 1500 points from -3000 to -2.
                for (double y = 0 - WaveHelper.wiX; y < 0; y = y + WaveHelper.TimeTick)
                {
                    x1.Add(y);
                    y1.Add(0);
                }

                // With fewer than three seed points, such as the two-tick case giving -2T and -T,
                // the visible range's min and max are added as zero points as well.
                if (x1.Count < 3)
                {
                    x1.Add(Convert.ToDouble(axisX.VisibleRange.Min));
                    y1.Add(0);
                    x1.Add(Convert.ToDouble(axisX.VisibleRange.Max));
                    y1.Add(0);
                }

                // The same x1 and y1 lists are appended to all four series.
                WaveHelper.series1.Append(x1, y1);
                WaveHelper.series2.Append(x1, y1);
                WaveHelper.series3.Append(x1, y1);
                WaveHelper.series4.Append(x1, y1);
            }
            catch (Exception ex)
            {
                Ini.WriteLog("InitializeSeriesPoints: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Resets state shared by both capture modes. The X axis is set to auto-range so it follows
        /// incoming data. Trigger flags and indices, the trigger tip label and all four slices are
        /// cleared. The chart work runs synchronously on the UI thread through Dispatcher.Invoke.
        /// </summary>
        private void StartSample()
        {
            axisX.AutoRange = AutoRange.Always;

            // The window is recomputed from the current FIFO size, e.g. 6000 points at 0.5 per
            // tick give 3000.
            WaveHelper.wiX = WaveHelper.FifoSize * WaveHelper.TimeTick;

            trSelect.tooltiped = false;
            trSelect.IsTriggeredCondSelect = false;
            startindex = 0;
            trSelect.triggerA.Triggered = false;
            trSelect.triggerB.Triggered = false;
            trSelect.triggerA.triggeredIndex = 0;
            trSelect.triggerB.triggeredIndex = 0;
            lblTrTip.Content = "";
            slice1.Hide();
            slice2.Hide();
            slice3.Hide();
            slice4.Hide();

            EachXCell.SelectionChanged += new SelectionChangedEventHandler(EachXCell_SelectionChanged);
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Walking from the last series down, any series past the fourth is removed and the
                // first four are emptied.
                for (int n = sciChart.RenderableSeries.Count; n > 0; n--)
                {
                    if (n > 4)
                    {
                        sciChart.RenderableSeries.RemoveAt(sciChart.RenderableSeries.Count - 1);
                    }
                    else
                    {
                        sciChart.RenderableSeries[n - 1].DataSeries.Clear();
                    }
                }

                waveCompareCancel_Click(null, null);
                WaveHelper.listX.Clear();
                WaveHelper.listY1.Clear();
                WaveHelper.listY2.Clear();
                WaveHelper.listY3.Clear();
                WaveHelper.listY4.Clear();
                WaveHelper.series1Copy.Clear();
                WaveHelper.series2Copy.Clear();
                WaveHelper.series3Copy.Clear();
                WaveHelper.series4Copy.Clear();
                WaveHelper.series1.Clear();
                WaveHelper.series2.Clear();
                WaveHelper.series3.Clear();
                WaveHelper.series4.Clear();
                // The live FIFO series are bound again because StopSample and btnOpen point the
                // chart at the copy series.
                RenderableSeries1.DataSeries = WaveHelper.series1;
                RenderableSeries2.DataSeries = WaveHelper.series2;
                RenderableSeries3.DataSeries = WaveHelper.series3;
                RenderableSeries4.DataSeries = WaveHelper.series4;

                InitializeSeriesPoints();
            }), new object[0]);
        }

        /// <summary>
        /// Starts a continuous capture once a device is selected and connected. StartSample runs
        /// before the divisor is checked, so a rejected divisor still leaves the chart cleared,
        /// while the device and timer stay stopped.
        /// </summary>
        private void StartSuccessionSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
                {
                    MessageBox.Show(disConnect);
                    return;
                }
                else
                {
                    if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect)
                    {
                        MessageBox.Show(MsgTip.NonDisconnect);
                        return;
                    }
                }

                StartSample();

                // A channel counts as shown only when its Hide box is explicitly unchecked; an
                // indeterminate (null) state counts as hidden.
                CH_Select ch1 = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == false && Hide1.IsChecked != null);
                CH_Select ch2 = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == false && Hide2.IsChecked != null);
                CH_Select ch3 = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == false && Hide3.IsChecked != null);
                CH_Select ch4 = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == false && Hide4.IsChecked != null);

                byte Wave_Fre = 0;
                bool IsParsed = byte.TryParse(tbFreq.Text.Trim(), out Wave_Fre);
                byte Fre_MinValue = WaveData.freqMinValue(ch1, ch2, ch3, ch4);
                // The divisor must parse as a byte and be at least the minimum that freqMinValue
                // derives from the four channels; otherwise the box and tick are reset to that
                // minimum.
                if (Wave_Fre < Fre_MinValue || Wave_Fre > 0xff || IsParsed == false)
                {
                    tbFreq.Text = Fre_MinValue.ToString();
                    WaveHelper.TimeTick = Fre_MinValue * SampleTime;
                    MessageBox.Show(MsgTip.FreqRange + Fre_MinValue + " ~ " + 0xff + " ;");
                    return;
                }

                WaveHelper.IsSingleSample = false;
                OnRunWaveCount = 0;

                waveUIElemEnable(1);
                StartSuccessionSample.Visibility = Visibility.Hidden;
                StopSuccessionSample.Visibility = Visibility.Visible;

                // The device is configured before it is switched on, and the timer that polls the
                // data is enabled last. Control is passed 1 here, 2 for a single capture and 0
                // when stopping.
                WaveData.Config(int.Parse(tbFreq.Text), ch1, ch2, ch3, ch4);
                WaveData.Control(1);
                WaveHelper.waveTimer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("StartSuccessionSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Single capture. As in continuous capture, the divisor must lie between the channels'
        /// minimum and 255.
        /// </summary>
        private void SingleSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
                {
                    MessageBox.Show(disConnect);
                    return;
                }
                else
                {
                    if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect)
                    {
                        MessageBox.Show(MsgTip.NonDisconnect);
                        return;
                    }
                }

                StartSample();

                CH_Select ch1 = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == false && Hide1.IsChecked != null);
                CH_Select ch2 = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == false && Hide2.IsChecked != null);
                CH_Select ch3 = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == false && Hide3.IsChecked != null);
                CH_Select ch4 = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == false && Hide4.IsChecked != null);

                byte Wave_Fre = 0;
                byte Fre_MinValue = WaveData.freqMinValue(ch1, ch2, ch3, ch4);
                if (!byte.TryParse(tbFreq.Text.Trim(), out Wave_Fre) || Wave_Fre < Fre_MinValue)
                {
                    // As in continuous capture, the box is reset to the minimum and the capture stays
                    // stopped.
                    tbFreq.Text = Fre_MinValue.ToString();
                    WaveHelper.TimeTick = Fre_MinValue * SampleTime;
                    MessageBox.Show(MsgTip.FreqRange + Fre_MinValue + " ~ " + 0xff + " ;");
                    return;
                }

                // This flag tells the shared timer code that this run is a single capture.
                WaveHelper.IsSingleSample = true;
                OnRunWaveCount = 0;

                waveUIElemEnable(2);
                SingleSample.Visibility = Visibility.Hidden;
                StopSingleSample.Visibility = Visibility.Visible;

                WaveData.Config(int.Parse(tbFreq.Text), ch1, ch2, ch3, ch4);
                WaveData.Control(2);
                WaveHelper.waveTimer.IsEnabled = true;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("SingleSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// The timer is disabled before the device is switched off and the series are swapped, so
        /// no tick appends data midway.
        /// </summary>
        private void StopSuccessionSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WaveHelper.waveTimer.IsEnabled = false;
                WaveData.Control(0);
                StopSample();
                waveUIElemEnable(3);
                StopSuccessionSample.Visibility = Visibility.Hidden;
                StartSuccessionSample.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("StopSuccessionSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void StopSingleSample_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WaveHelper.waveTimer.IsEnabled = false;
                WaveData.Control(0);
                StopSample();
                waveUIElemEnable(4);
                StopSingleSample.Visibility = Visibility.Hidden;
                SingleSample.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("StopSingleSample_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Freezes the X axis and shows the whole recorded run. Any collected samples are appended
        /// to the copy series, and the chart is rebound to those copies even when nothing was
        /// collected.
        /// </summary>
        private void StopSample()
        {
            axisX.AutoRange = AutoRange.Never;
            WaveHelper.waveTimer.IsEnabled = false;

            if (WaveHelper.listX.Count > 0)
            {
                WaveHelper.series1Copy.Append(WaveHelper.listX, WaveHelper.listY1);
                WaveHelper.series2Copy.Append(WaveHelper.listX, WaveHelper.listY2);
                WaveHelper.series3Copy.Append(WaveHelper.listX, WaveHelper.listY3);
                WaveHelper.series4Copy.Append(WaveHelper.listX, WaveHelper.listY4);
            }

            RenderableSeries1.DataSeries = WaveHelper.series1Copy;
            RenderableSeries2.DataSeries = WaveHelper.series2Copy;
            RenderableSeries3.DataSeries = WaveHelper.series3Copy;
            RenderableSeries4.DataSeries = WaveHelper.series4Copy;

            // After a triggered capture, the window width is taken from the current visible X
            // range.
            if (WaveHelper.listX.Count > 0 && trSelect.IsTriggeredCondSelect)
            {
                WaveHelper.wiX = Convert.ToDouble(axisX.VisibleRange.Diff);
            }
        }

        /// <summary>
        /// 状态变化UI界面元素同步
        /// </summary>
        /// <param name="state">1——连续采集；2——单次采集；3、4——停采</param>
        public void waveUIElemEnable(int state)
        {
            // During a capture, the editing, file, analysis and trigger controls are disabled, and
            // the other capture button is disabled as well. EachXCell is the one control enabled
            // here, so the X window can still change.
            if (state == 1 || state == 2)
            {
                if (state == 1)
                {
                    SingleSample.IsEnabled = false;
                }
                if (state == 2)
                {
                    StartSuccessionSample.IsEnabled = false;
                }

                btnOpen.IsEnabled = false;
                btnSave.IsEnabled = false;
                waveCompare.IsEnabled = false;
                waveCompareCancel.IsEnabled = false;
                waveCursor.IsEnabled = false;
                waveFFT.IsEnabled = false;
                SelectChanel.IsEnabled = false;
                TriggerSet.IsEnabled = false;
                cmbPara1.IsEnabled = false;
                cmbPara2.IsEnabled = false;
                cmbPara3.IsEnabled = false;
                cmbPara4.IsEnabled = false;
                tbFreq.IsEnabled = false;
                btnTriggerCondition.IsEnabled = false;

                EachXCell.IsEnabled = true;
                foreach (UIElement ctl in toolbar.Items)
                {
                    // Each toolbar button's Content is cast to a Border to grey its background; a
                    // button whose content is not a Border would raise a null reference.
                    if (ctl is Button && (ctl as Button).IsEnabled == false)
                    {
                        ((ctl as Button).Content as Border).Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(238, 238, 238, 238));
                    }
                }
                cmbPara1.IsEnabled = false;
                cmbPara2.IsEnabled = false;
                cmbPara3.IsEnabled = false;
                cmbPara4.IsEnabled = false;
                cbCurDevice.IsEnabled = false;
            }
            // States 3 and 4 re-enable everything and make toolbar backgrounds transparent again;
            // only EachXCell is disabled.
            if (state == 3 || state == 4)
            {
                btnOpen.IsEnabled = true;
                btnSave.IsEnabled = true;
                waveCompare.IsEnabled = true;
                waveCompareCancel.IsEnabled = true;
                waveCursor.IsEnabled = true;
                waveFFT.IsEnabled = true;
                SelectChanel.IsEnabled = true;
                TriggerSet.IsEnabled = true;
                cmbPara1.IsEnabled = true;
                cmbPara2.IsEnabled = true;
                cmbPara3.IsEnabled = true;
                cmbPara4.IsEnabled = true;
                SingleSample.IsEnabled = true;
                StartSuccessionSample.IsEnabled = true;
                tbFreq.IsEnabled = true;
                btnTriggerCondition.IsEnabled = true;

                EachXCell.IsEnabled = false;
                foreach (UIElement ctl in toolbar.Items)
                {
                    if (ctl is Button && (ctl as Button).IsEnabled == true)
                    {
                        ((ctl as Button).Content as Border).Background = System.Windows.Media.Brushes.Transparent;
                    }
                }
                cmbPara1.IsEnabled = true;
                cmbPara2.IsEnabled = true;
                cmbPara3.IsEnabled = true;
                cmbPara4.IsEnabled = true;
                cbCurDevice.IsEnabled = true;
            }
        }

        //打开波形数据文件
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The channels are built here only for the axis titles that getCh_Select sets as a
                // side effect.
                CH_Select ch1 = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == false && Hide1.IsChecked != null);
                CH_Select ch2 = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == false && Hide2.IsChecked != null);
                CH_Select ch3 = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == false && Hide3.IsChecked != null);
                CH_Select ch4 = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == false && Hide4.IsChecked != null);


                string filename = "";
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Filter = "*.csv|*.csv";

                dialog.InitialDirectory = MainWindow.StartupPath + "\\WaveDatas\\";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filename = dialog.FileName;
                }

                // If the dialog is cancelled, filename stays empty, File.Exists returns false and
                // the current display is left unchanged.
                if (File.Exists(filename))
                {
                    waveCompareCancel_Click(null, null);
                    WaveHelper.listX.Clear();
                    WaveHelper.listY1.Clear();
                    WaveHelper.listY2.Clear();
                    WaveHelper.listY3.Clear();
                    WaveHelper.listY4.Clear();
                    WaveHelper.series1Copy.Clear();
                    WaveHelper.series2Copy.Clear();
                    WaveHelper.series3Copy.Clear();
                    WaveHelper.series4Copy.Clear();
                    RenderableSeries1.DataSeries = WaveHelper.series1Copy;
                    RenderableSeries2.DataSeries = WaveHelper.series2Copy;
                    RenderableSeries3.DataSeries = WaveHelper.series3Copy;
                    RenderableSeries4.DataSeries = WaveHelper.series4Copy;

                    // The series are filled from whatever OpenWaveCSV leaves in listX and
                    // listY1..listY4.
                    Excel.OpenWaveCSV(sciChart, filename);
                    WaveHelper.series1Copy.Append(WaveHelper.listX, WaveHelper.listY1);
                    WaveHelper.series2Copy.Append(WaveHelper.listX, WaveHelper.listY2);
                    WaveHelper.series3Copy.Append(WaveHelper.listX, WaveHelper.listY3);
                    WaveHelper.series4Copy.Append(WaveHelper.listX, WaveHelper.listY4);
                    // When the last loaded X lies strictly inside the visible range, the range is
                    // shrunk to end there, e.g. 0..3000 with a last X of 1800 becomes 0..1800 and
                    // wiX becomes 1800. If listX is empty, the index -1 throws and the error is
                    // logged.
                    if (WaveHelper.listX[WaveHelper.listX.Count - 1] < Convert.ToDouble(axisX.VisibleRange.Max) && 
                        WaveHelper.listX[WaveHelper.listX.Count - 1] > Convert.ToDouble(axisX.VisibleRange.Min))
                    {
                        axisX.VisibleRange.SetMinMax(Convert.ToDouble(axisX.VisibleRange.Min), WaveHelper.listX[WaveHelper.listX.Count - 1]);
                        WaveHelper.wiX = Convert.ToDouble(axisX.VisibleRange.Diff);
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("btnOpen_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
    }
}
