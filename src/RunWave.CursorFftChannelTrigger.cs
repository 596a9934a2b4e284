/*
 * Drives the interactive parts of a four-axis waveform chart. Mouse moves turn two vertical or two
 * horizontal cursor lines into per-channel readouts on SliceGrid. A toolbar button first shows
 * those cursors and then opens an FFT window. Channel lists for four selectors come from a
 * per-device channel table, and a trigger evaluator picks a sample index from one or two
 * configured triggers. The cursor code shares state through the static WaveHelper slices and
 * listX, the FFT toggle keeps its on/off state in the button's border brush and the FFTForm
 * reference, and dtSet filled by channel selection is later read by the trigger settings window.
 */
using BeldeRio;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;

namespace BeldeRio
{
    /// <summary>
    /// RunWave 示波器波形显示控件
    /// </summary>
    public partial class RunWave : UserControl
    {
        /// <summary>
        /// SciChart_MouseMove
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SciChart_MouseMove(object sender, MouseEventArgs e)
        {
            // Any exception from the conversions or lookups below is logged and swallowed, so a
            // failed mouse-move leaves the previous readouts on screen.
            try
            {
                #region 刷新cursor

                // Nothing happens until the cursor readout object exists and at least one X sample
                // is loaded, because the bounds checks index listX at 0 and at Count - 1.
                if (SliceGrid.cursorTime != null && WaveHelper.listX.Count != 0)
                {
                    //垂直
                    if (SliceGrid.IsVerticalSelected)
                    {
                        #region slice不能<=不能超出数据边界 不能超出界面边界

                        // Each check pulls one cursor back inside both the data range and the
                        // visible axis range and returns at once, so readouts are computed only on
                        // a later mouse-move once both cursors pass all eight checks. Data bounds
                        // come first: with data 0..10 and a view of 2..8, a cursor at 12 is set to
                        // 10 on this move and to 8 on the next.
                        if (Convert.ToDouble(WaveHelper.slice1.X1) > WaveHelper.listX[WaveHelper.listX.Count - 1])
                        {
                            WaveHelper.slice1.X1 = WaveHelper.listX[WaveHelper.listX.Count - 1];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice1.X1) < WaveHelper.listX[0])
                        {
                            WaveHelper.slice1.X1 = WaveHelper.listX[0];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                        {
                            WaveHelper.slice1.X1 = Convert.ToDouble(axisX.VisibleRange.Max);
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min))
                        {
                            WaveHelper.slice1.X1 = Convert.ToDouble(axisX.VisibleRange.Min);
                            return;
                        }

                        if (Convert.ToDouble(WaveHelper.slice2.X1) > WaveHelper.listX[WaveHelper.listX.Count - 1])
                        {
                            WaveHelper.slice2.X1 = WaveHelper.listX[WaveHelper.listX.Count - 1];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice2.X1) < WaveHelper.listX[0])
                        {
                            WaveHelper.slice2.X1 = WaveHelper.listX[0];
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                        {
                            WaveHelper.slice2.X1 = Convert.ToDouble(axisX.VisibleRange.Max);
                            return;
                        }
                        if (Convert.ToDouble(WaveHelper.slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min))
                        {
                            WaveHelper.slice2.X1 = Convert.ToDouble(axisX.VisibleRange.Min);
                            return;
                        }
                        #endregion


                        // The modifier's series list is read only for its size; with fewer than
                        // eight entries the readouts are left as they were.
                        ObservableCollection<SeriesInfo> sers = WaveHelper.verticalSliceModifier.SeriesData.SeriesInfo;
                        if (sers.Count < 8)
                        {
                            return;
                        }

                        #region space是否固定 同步移动

                        // With fixed spacing, the cursor whose position no longer matches its
                        // stored rounded value is taken as the moved one, and the other follows by
                        // the stored gap b_a. Example: stored a = 1.0, b = 1.5 and b_a = 0.5;
                        // dragging slice1 to 1.2 moves slice2 to 1.7. The second check then sets
                        // slice1 to 1.7 - 0.5 = 1.2, leaving it where it was.
                        if (SliceGrid.IsSpaceFixed)
                        {
                            if (SliceGrid.cursorTime.a != Common.Round((object)WaveHelper.slice1.X1))
                            {
                                WaveHelper.slice2.X1 = Convert.ToDouble(WaveHelper.slice1.X1) + SliceGrid.cursorTime.b_a;
                            }
                            if (SliceGrid.cursorTime.b != Common.Round((object)WaveHelper.slice2.X1))
                            {
                                WaveHelper.slice1.X1 = Convert.ToDouble(WaveHelper.slice2.X1) - SliceGrid.cursorTime.b_a;
                            }
                        }
                        #endregion

                        // The stored positions are refreshed after the sync step, so the next move
                        // compares against where the cursors are now.
                        SliceGrid.cursorTime.a = Common.Round((object)WaveHelper.slice1.X1);
                        SliceGrid.cursorTime.b = Common.Round((object)WaveHelper.slice2.X1);
                        // b_a is taken from the two stored rounded positions, and it is the gap
                        // the fixed-spacing step keeps on the next move.
                        SliceGrid.cursorTime.b_a = Common.Round(SliceGrid.cursorTime.b - SliceGrid.cursorTime.a);

                        //returns slice values
                        MinMaxVisible minmax = GetMinMaxVisible(
                            Convert.ToDouble(WaveHelper.slice1.X1.ToString()),
                            Convert.ToDouble(WaveHelper.slice2.X1.ToString()));
                        // GetMinMaxVisible and GetYValue supply four channels. Index 0 feeds
                        // cursorY1 and index 3 feeds cursorY4, and a shorter array throws into the
                        // catch.
                        double[] valuesAtA = GetYValue(Convert.ToDouble(WaveHelper.slice1.X1.ToString()));
                        double[] valuesAtB = GetYValue(Convert.ToDouble(WaveHelper.slice2.X1.ToString()));

                        // For each channel, a and b are the values under the two cursors and b_a
                        // is their difference from the already rounded values. rms, max and min
                        // describe the span between the cursors.
                        SliceGrid.cursorY1.a = Common.Round(valuesAtA[0]);
                        SliceGrid.cursorY1.b = Common.Round(valuesAtB[0]);
                        SliceGrid.cursorY1.b_a = Common.Round(SliceGrid.cursorY1.b - SliceGrid.cursorY1.a);
                        SliceGrid.cursorY1.rms = Common.Round(minmax.rmsY1);
                        SliceGrid.cursorY1.max = Common.Round(minmax.maxY1);
                        SliceGrid.cursorY1.min = Common.Round(minmax.minY1);

                        SliceGrid.cursorY2.a = Common.Round(valuesAtA[1]);
                        SliceGrid.cursorY2.b = Common.Round(valuesAtB[1]);
                        SliceGrid.cursorY2.b_a = Common.Round(SliceGrid.cursorY2.b - SliceGrid.cursorY2.a);
                        SliceGrid.cursorY2.rms = Common.Round(minmax.rmsY2);
                        SliceGrid.cursorY2.max = Common.Round(minmax.maxY2);
                        SliceGrid.cursorY2.min = Common.Round(minmax.minY2);

                        SliceGrid.cursorY3.a = Common.Round(valuesAtA[2]);
                        SliceGrid.cursorY3.b = Common.Round(valuesAtB[2]);
                        SliceGrid.cursorY3.b_a = Common.Round(SliceGrid.cursorY3.b - SliceGrid.cursorY3.a);
                        SliceGrid.cursorY3.rms = Common.Round(minmax.rmsY3);
                        SliceGrid.cursorY3.max = Common.Round(minmax.maxY3);
                        SliceGrid.cursorY3.min = Common.Round(minmax.minY3);

                        SliceGrid.cursorY4.a = Common.Round(valuesAtA[3]);
                        SliceGrid.cursorY4.b = Common.Round(valuesAtB[3]);
                        SliceGrid.cursorY4.b_a = Common.Round(SliceGrid.cursorY4.b - SliceGrid.cursorY4.a);
                        SliceGrid.cursorY4.rms = Common.Round(minmax.rmsY4);
                        SliceGrid.cursorY4.max = Common.Round(minmax.maxY4);
                        SliceGrid.cursorY4.min = Common.Round(minmax.minY4);
                    }
                    else//水平
                    {
                        #region space是否固定 同步移动

                        // The same fixed-spacing rule as the vertical branch applies here, but to
                        // slice3 and slice4 and to the Y1 gap stored in cursorY1.b_a.
                        if (SliceGrid.IsSpaceFixed)
                        {
                            if (SliceGrid.cursorY1.a != Common.Round((object)WaveHelper.slice3.Y1))
                            {
                                WaveHelper.slice4.Y1 = Convert.ToDouble(WaveHelper.slice3.Y1) + SliceGrid.cursorY1.b_a;
                            }
                            if (SliceGrid.cursorY1.b != Common.Round((object)WaveHelper.slice4.Y1))
                            {
                                WaveHelper.slice3.Y1 = Convert.ToDouble(WaveHelper.slice4.Y1) - SliceGrid.cursorY1.b_a;
                            }
                        }
                        #endregion

                        // Horizontal cursors carry no time, so the time readouts are zeroed.
                        SliceGrid.cursorTime.a = 0.0;
                        SliceGrid.cursorTime.b = 0.0;
                        SliceGrid.cursorTime.b_a = 0.0;

                        SliceGrid.cursorY1.a = Convert.ToDouble(WaveHelper.slice3.Y1);
                        SliceGrid.cursorY1.b = Convert.ToDouble(WaveHelper.slice4.Y1);

                        // Only the slice3 and slice4 positions on axisY1 are read. The other three
                        // channels get their values by mapping the same relative height onto each
                        // axis's visible range. Example: axisY1 shows 0..10 and axisY2 shows
                        // -5..5; a cursor at 7.5 sits 2.5 below the Y1 top, so the Y2 value is 5 -
                        // 10 * 2.5 / 10 = 2.5.
                        double ys1Diff = Convert.ToDouble(axisY1.VisibleRange.Diff);
                        double ys1Max = Convert.ToDouble(axisY1.VisibleRange.Max);
                        double ys2Diff = Convert.ToDouble(axisY2.VisibleRange.Diff);
                        double ys2Max = Convert.ToDouble(axisY2.VisibleRange.Max);
                        // With a zero-height axisY1 range, these double divisions give infinity or
                        // NaN rather than throwing.
                        SliceGrid.cursorY2.a = ys2Max - ys2Diff * (ys1Max - SliceGrid.cursorY1.a) / ys1Diff;
                        SliceGrid.cursorY2.b = ys2Max - ys2Diff * (ys1Max - SliceGrid.cursorY1.b) / ys1Diff;

                        double ys3Diff = Convert.ToDouble(axisY3.VisibleRange.Diff);
                        double ys3Max = Convert.ToDouble(axisY3.VisibleRange.Max);
                        SliceGrid.cursorY3.a = ys3Max - ys3Diff * (ys1Max - SliceGrid.cursorY1.a) / ys1Diff;
                        SliceGrid.cursorY3.b = ys3Max - ys3Diff * (ys1Max - SliceGrid.cursorY1.b) / ys1Diff;

                        double ys4Diff = Convert.ToDouble(axisY4.VisibleRange.Diff);
                        double ys4Max = Convert.ToDouble(axisY4.VisibleRange.Max);
                        SliceGrid.cursorY4.a = ys4Max - ys4Diff * (ys1Max - SliceGrid.cursorY1.a) / ys1Diff;
                        SliceGrid.cursorY4.b = ys4Max - ys4Diff * (ys1Max - SliceGrid.cursorY1.b) / ys1Diff;

                        // Rounding happens after all four mappings, so Y2 to Y4 come from the
                        // unrounded Y1 positions, while the gaps below use the rounded values.
                        SliceGrid.cursorY1.a = Common.Round(SliceGrid.cursorY1.a);
                        SliceGrid.cursorY1.b = Common.Round(SliceGrid.cursorY1.b);
                        SliceGrid.cursorY2.a = Common.Round(SliceGrid.cursorY2.a);
                        SliceGrid.cursorY2.b = Common.Round(SliceGrid.cursorY2.b);
                        SliceGrid.cursorY3.a = Common.Round(SliceGrid.cursorY3.a);
                        SliceGrid.cursorY3.b = Common.Round(SliceGrid.cursorY3.b);
                        SliceGrid.cursorY4.a = Common.Round(SliceGrid.cursorY4.a);
                        SliceGrid.cursorY4.b = Common.Round(SliceGrid.cursorY4.b);

                        SliceGrid.cursorY1.b_a = Common.Round(SliceGrid.cursorY1.b - SliceGrid.cursorY1.a);
                        SliceGrid.cursorY2.b_a = Common.Round(SliceGrid.cursorY2.b - SliceGrid.cursorY2.a);
                        SliceGrid.cursorY3.b_a = Common.Round(SliceGrid.cursorY3.b - SliceGrid.cursorY3.a);
                        SliceGrid.cursorY4.b_a = Common.Round(SliceGrid.cursorY4.b - SliceGrid.cursorY4.a);
                    }
                }
                #endregion
            }
            catch (Exception E)
            {
                // The log line holds the method name, the exception message and the local time,
                // separated by a tab.
                Ini.WriteLog("SciChart_MouseMove: " + E.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// FFT分析
        /// </summary>
        /// <param name="e"></param>
        public void waveFFT_Click(object sender, RoutedEventArgs e)
        {
            // Clicks cycle through three states: cursors hidden, cursors shown, FFT window open. A
            // click in the open state closes the window and hides the cursors again.
            try
            {
                #region FFT分析

                // This path handles at most four rendered series; with more, a message is shown
                // and nothing changes.
                if (sciChart.RenderableSeries.Count > 4)
                {
                    MessageBox.Show(MsgTip.MoreThan4Series);
                    return;
                }

                // The button's border brush serves as the on/off flag. Transparent white means no
                // FFT window is open; the blue brush set when the window opens means one is, so
                // this click takes the closing branch.
                if (waveFFT.BorderBrush.ToString() != new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)).ToString()
                    || waveFFT.BorderBrush.ToString() != new SolidColorBrush(Color.FromArgb(0, 255, 255, 255)).ToString())
                {
                    //蒙蔽 FFT按钮
                    waveFFT.Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                    waveFFT.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));

                    //隐藏
                    slice1.Hide();
                    slice2.Hide();

                    //关闭窗口
                    FFTForm.Close();
                    // The window reference is cleared after closing so that the next opening
                    // creates a new window with a new fftClose subscription.
                    FFTForm = null;
                    // Returning here keeps this click from also showing the cursors or opening a
                    // new window.
                    return;
                }


                // Hidden cursors are shown first without opening the window, so they can be placed
                // before the next click starts the analysis.
                if (slice1.Visibility == Visibility.Collapsed)
                {
                    // A cursor outside the visible X range is moved one third in from the left or
                    // right edge. Example: with a view of 0..9, slice1 goes to 3 and slice2 to 6;
                    // a cursor already inside the view keeps its place.
                    if (Convert.ToDouble(slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                    {
                        slice1.X1 = Convert.ToDouble(axisX.VisibleRange.Min)
                            + (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3;
                    }

                    if (Convert.ToDouble(slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                    {
                        slice2.X1 = Convert.ToDouble(axisX.VisibleRange.Max)
                            - (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3;
                    }

                    //重现
                    slice1.Show();
                    slice2.Show();
                }
                else
                {
                    // The FFT frequency is 1 divided by the text-box integer times 0.001 times
                    // SampleTime. Example: tbFreq "2" and SampleTime 500 give 1 / (2 * 0.001 *
                    // 500) = 1. Text that is not an integer makes int.Parse throw into the catch,
                    // so no window opens.
                    FFTHelper.freq = 1.0 / ((int.Parse(tbFreq.Text)) * 0.001 * SampleTime);

                    FFTForm = new WaveFFT();
                    FFTForm.Owner = Application.Current.MainWindow;
                    // The close event lets the window report its own closing, so FFTForm_fftClose
                    // can reset the button and the FFTForm reference.
                    FFTForm.fftClose += new WaveFFT.FFTClose(FFTForm_fftClose);

                    //转染FFT按钮
                    waveFFT.Background = new SolidColorBrush(Color.FromArgb(255, 194, 224, 255));
                    waveFFT.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 51, 153, 255));

                    FFTForm.Show();

                    // While the window is open, a right-click on the button closes it and hides
                    // the cursors through WaveFFT_MouseRightButtonDown.
                    waveFFT.MouseRightButtonDown += new MouseButtonEventHandler(WaveFFT_MouseRightButtonDown);
                }
                #endregion
            }
            catch (Exception E)
            {
                Ini.WriteLog("waveFFT_Click: " + E.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// MouseRightButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaveFFT_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //蒙蔽 FFT按钮
            waveFFT.Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            // Setting the border back to transparent white is what waveFFT_Click reads as the off
            // state, so its next click does not take the closing branch.
            waveFFT.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));

            //隐藏
            slice1.Hide();
            slice2.Hide();

            //关闭窗口
            if (FFTForm != null)
            {
                // The null check covers a right-click after the window has already been closed or
                // hidden, when FFTForm is already null.
                FFTForm.Close();
                FFTForm = null;
            }
        }

        /// <summary>
        /// This runs whenever the analysis window closes. When the window closes itself, unlike the
        /// right-click path, the cursors stay visible.
        /// </summary>
        private void FFTForm_fftClose()
        {
            //蒙蔽 FFT按钮
            waveFFT.Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            // This is the same reset as in the right-click handler, so waveFFT_Click sees the off
            // state on its next click.
            waveFFT.BorderBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));

            //关闭窗口
            if (FFTForm != null)
            {
                // Hide is called on the window that raised the event, and the reference is dropped
                // as in the other two closing paths.
                FFTForm.Hide();
                FFTForm = null;
            }
        }


        /// <summary>
        /// 选择要显示的通道
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectChannel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the dialog is cancelled the path stays empty. File.Exists returns false for
                // an empty string, so SelectWaveChannel then does nothing.
                string filePath = "";

                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
                // The dialog starts in the config folder under the startup path but accepts any
                // file, which SelectWaveChannel then queries for a Channel table.
                dialog.InitialDirectory = MainWindow.StartupPath + "\\config";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filePath = dialog.FileName;
                }

                SelectWaveChannel(filePath);
            }
            catch  (Exception E)
            {
                Ini.WriteLog("SelectChannel_Click: " + E.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// 根据当前选择的设备名选择配置文件
        /// </summary>
        public void UpdateWaveChannel()
        {
            // The selected device text is cut at its last full-width colon to get the type folder,
            // and at its last hyphen to get the device name. Example: for "Pump：P1-2" the type is
            // "Pump" and the device name is "Pump：P1". Text lacking either character makes
            // Substring throw, and with no catch here the exception reaches the caller.
            string typename = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string deviceName = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            // The file looked for is configPath\configName\type\device-Channel.mdb. When it is
            // missing, a message box appears and the channel lists stay as they were.
            string filePath = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + typename + "\\" + deviceName + "-Channel.mdb";
            if (File.Exists(filePath))
            {
                SelectWaveChannel(filePath);
            }
            else
            {
                MessageBox.Show("示波器没有该设备的配置文件！！！");
            }
        }
        /// <summary>
        /// 选择要显示的通道
        /// </summary>
        /// <param name="filePath"></param>
        public void SelectWaveChannel(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    // The whole Channel table is loaded and sorted on NUM. ToTable turns the
                    // sorted view into a new table, so dtSet and the lists built from it follow
                    // NUM order.
                    dtSet = DatabaseOpt.GetDataTable(DatabaseOpt.DBStr + filePath, "select * from Channel");
                    dtSet.DefaultView.Sort = "NUM";//排序
                    dtSet = dtSet.DefaultView.ToTable();//转换


                    //以前已配置过的数据
                    short pre1 = (short)cmbPara1.SelectedIndex;
                    short pre2 = (short)cmbPara2.SelectedIndex;
                    short pre3 = (short)cmbPara3.SelectedIndex;
                    short pre4 = (short)cmbPara4.SelectedIndex;

                    // The current indexes were read before ItemsSource is replaced, so each
                    // selector can keep the same position in the new list. All four lists show the
                    // name column chosen by Common.Name_Lang.
                    cmbPara1.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList();
                    cmbPara2.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList();
                    cmbPara3.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList();
                    cmbPara4.ItemsSource = dtSet.AsEnumerable().Select(c => c.Field<string>(Common.Name_Lang)).ToList();

                    //读取配置文件
                    String eppFile = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + MainWindow.curConfigData.configName + ".encpj";
                    // A selector with no selection (-1) takes its index from the project's .encpj
                    // file, under the key className plus "." plus the combo name. If the value is
                    // missing or not a number, TryParse leaves the index at 0, which selects the
                    // first channel.
                    if (pre1 == -1)
                    {
                        short.TryParse(Ini.IniReadValue(className + "." + cmbPara1.Name, eppFile), out pre1);
                    }
                    if (pre2 == -1)
                    {
                        short.TryParse(Ini.IniReadValue(className + "." + cmbPara2.Name, eppFile), out pre2);
                    }
                    if (pre3 == -1)
                    {
                        short.TryParse(Ini.IniReadValue(className + "." + cmbPara3.Name, eppFile), out pre3);
                    }
                    if (pre4 == -1)
                    {
                        short.TryParse(Ini.IniReadValue(className + "." + cmbPara4.Name, eppFile), out pre4);
                    }
                    // The indexes are applied to the new lists, so the texts below name the chosen
                    // channels.
                    cmbPara1.SelectedIndex = pre1;
                    cmbPara2.SelectedIndex = pre2;
                    cmbPara3.SelectedIndex = pre3;
                    cmbPara4.SelectedIndex = pre4;

                        //通道选择改变===> 同时 Y轴坐标改变
                        DataRow[] dataRow = dtSet.Select(Common.Name_Lang + "='" + cmbPara1.Text.Replace("'", "''") + "'");
                        // Each axis title is the selected channel name plus the unit from the
                        // first matching row. Single quotes are doubled for the filter, so O'Ring
                        // is matched as 'O''Ring'. If no row matches, for example with nothing
                        // selected, dataRow[0] throws and the catch logs it; that axis and the
                        // later ones keep their old titles.
                        string unit = dataRow[0]["unit"].ToString();
                        axisY1.AxisTitle = cmbPara1.Text + "   (" + unit + ")";
                        dataRow = dtSet.Select(Common.Name_Lang + "='" + cmbPara2.Text.Replace("'", "''") + "'");
                        unit = dataRow[0]["unit"].ToString();
                        axisY2.AxisTitle = cmbPara2.Text + "   (" + unit + ")";
                        dataRow = dtSet.Select(Common.Name_Lang + "='" + cmbPara3.Text.Replace("'", "''") + "'");
                        unit = dataRow[0]["unit"].ToString();
                        axisY3.AxisTitle = cmbPara3.Text + "   (" + unit + ")";
                        dataRow = dtSet.Select(Common.Name_Lang + "='" + cmbPara4.Text.Replace("'", "''") + "'");
                        unit = dataRow[0]["unit"].ToString();
                        axisY4.AxisTitle = cmbPara4.Text + "   (" + unit + ")";
                }
            }
            catch (Exception E)
            {
                Ini.WriteLog("SelectWaveChannel: " + E.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #region 触发相关
        /// <summary>
        /// 触发条件设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TriggerCondition_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A channel counts as shown only when its Hide box is explicitly unchecked. An
                // indeterminate (null) IsChecked compares unequal to false, so it counts as
                // hidden.
                CH_Select one = getCh_Select(dtSet, cmbPara1, Hide1.IsChecked == false);
                CH_Select two = getCh_Select(dtSet, cmbPara2, Hide2.IsChecked == false);
                CH_Select three = getCh_Select(dtSet, cmbPara3, Hide3.IsChecked == false);
                CH_Select four = getCh_Select(dtSet, cmbPara4, Hide4.IsChecked == false);
                TriggerSetting tsWindow = new TriggerSetting(one, two, three, four);
                tsWindow.Owner = Application.Current.MainWindow;
                tsWindow.ResizeMode = ResizeMode.NoResize;
                // Show opens the settings window without blocking, so this handler returns while
                // the window is still open.
                tsWindow.Show();
            }
            catch (Exception E)
            {
                Ini.WriteLog("TriggerCondition_Click: " + E.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Evaluates the condition chosen in trSelect.trCondSelect over the sample lists and
        /// returns the index to use, or 0 when nothing fired. Each trigger's fired state and
        /// IsTriggeredCondSelect persist in trSelect between calls, and this method only ever sets
        /// IsTriggeredCondSelect to true. A return of 0 alone does not tell a caller whether a
        /// trigger fired; IsTriggeredCondSelect does.
        /// </summary>
        private double OnTrigger(List<List<double>> Li)
        {
            trSelect.currentTriggeredIndex = 0;

            switch (trSelect.trCondSelect)
            {
                // Conditions 1 and 2 run their single trigger on every call, even if it fired
                // before, and report that trigger's index.
                case 1: // 触发条件1
                    {
                        Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                        trSelect.currentTriggeredIndex = trSelect.triggerA.triggeredIndex;
                        if (trSelect.triggerA.Triggered)
                        {
                            trSelect.IsTriggeredCondSelect = true;
                        }
                        break;
                    }
                case 2: // 触发条件2
                    {
                        Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                        trSelect.currentTriggeredIndex = trSelect.triggerB.triggeredIndex;
                        if (trSelect.triggerB.Triggered)
                        {
                            trSelect.IsTriggeredCondSelect = true;
                        }
                        break;
                    }
                // Both triggers must fire. A trigger that fired on an earlier call is not run
                // again; trSelect.tooltiped is cleared instead.
                case (int)TriggerCondSelect.comb_ClearEqualEdge:
                    {
                        if (!trSelect.triggerA.Triggered)
                        {
                            Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                        }
                        else
                        {
                            trSelect.tooltiped = false;
                        }

                        if (!trSelect.triggerB.Triggered)
                        {
                            Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                        }
                        else
                        {
                            trSelect.tooltiped = false;
                        }

                        if (trSelect.triggerA.Triggered && trSelect.triggerB.Triggered)
                        {
                            trSelect.IsTriggeredCondSelect = true;
                            // Once both have fired, the later index wins and that trigger is run
                            // once more. Example: A at 120 and B at 80 gives 120; on a tie B is
                            // used.
                            if (trSelect.triggerA.triggeredIndex <= trSelect.triggerB.triggeredIndex)
                            {
                                trSelect.currentTriggeredIndex = trSelect.triggerB.triggeredIndex;
                                Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                            }
                            else
                            {
                                trSelect.currentTriggeredIndex = trSelect.triggerA.triggeredIndex;
                                Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                            }
                        }
                        break;
                    }
                // Condition 4 fires when either trigger fires, and the earlier index of those that
                // fired is used.
                case (int)TriggerCondSelect.comb_ClearAll:
                    {
                        if (!trSelect.triggerA.Triggered)
                        {
                            Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                        }

                        if (!trSelect.triggerB.Triggered)
                        {
                            Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                        }

                        // Example: A not yet fired and B at 50 gives 50. A at 30 and B at 50 gives
                        // 30, and a tie picks B; the chosen trigger is then run once more.
                        if (trSelect.triggerA.Triggered || trSelect.triggerB.Triggered)
                        {
                            trSelect.IsTriggeredCondSelect = true;
                            // The indexes are compared only when both triggers have fired;
                            // otherwise the fired one is taken.
                            if (trSelect.triggerB.Triggered && (!trSelect.triggerA.Triggered || trSelect.triggerA.triggeredIndex >= trSelect.triggerB.triggeredIndex))
                            {
                                trSelect.currentTriggeredIndex = trSelect.triggerB.triggeredIndex;
                                Trigger(trSelect.triggerB, trSelect.trCondSelect, Li);
                            }
                            else
                            {
                                trSelect.currentTriggeredIndex = trSelect.triggerA.triggeredIndex;
                                Trigger(trSelect.triggerA, trSelect.trCondSelect, Li);
                            }
                        }
                        break;
                    }
                // An unknown condition leaves the index at 0 and IsTriggeredCondSelect unchanged.
                default: break;
            }
            return trSelect.currentTriggeredIndex;
        }
        #endregion


    }
}
