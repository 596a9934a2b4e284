/*
 * Lets the user scale, scroll, recolor and label the four Y traces of a wave chart, and set the
 * width of its X window. State shared across handlers sits in static WaveHelper fields: the
 * buffered samples listX and listY1 to listY4, the window width wiX, freq, the four data series,
 * and the press-and-hold and wave timers. Y scaling centers each axis on values that
 * GetMinMaxVisible returns for the current X visible range. Changing the X window resizes the
 * series buffers, re-appends the buffered points, and calls AutoAdjust_Click for any trace left
 * with no point in view. Selection handlers called with null event args take an initialization
 * path that reads saved settings from the project file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;

namespace BeldeRio
{
	/// <summary>
	/// RunWave.xaml 的交互逻辑
	/// </summary>
	public partial class RunWave : UserControl
	{
		#region Events

        /// <summary>
        /// Fits one Y axis to its data in the current X window. If the data span is narrower than
        /// the axis span, the axis keeps its height and is only recentered. Otherwise the axis
        /// takes the first scale-combo item, in list order, that exceeds twice the data span.
        /// Example: data 2..8 (span 6, midpoint 5) and items 5, 10, 20: 20 is the first item above
        /// 12, so the axis becomes -5..15. If no item qualifies, the axis is left unchanged. The
        /// method is also called in code with null event args, and it reads only the sender.
        /// </summary>
        private void AutoAdjust_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender is compared by reference with the four auto-adjust buttons. Any other
                // sender matches no branch and changes nothing.
                Button btn = sender as Button;

                //繞行軸最大值和最小值設定

                MinMaxVisible mmv = GetMinMaxVisible(Convert.ToDouble(axisX.VisibleRange.Min), Convert.ToDouble(axisX.VisibleRange.Max));
                // Stores the midpoint of each data min and max in the avg fields, replacing
                // whatever GetMinMaxVisible put there. The branches below center on these values.
                mmv.avgY1 = mmv.minY1 + (mmv.maxY1 - mmv.minY1) / 2;
                mmv.avgY2 = mmv.minY2 + (mmv.maxY2 - mmv.minY2) / 2;
                mmv.avgY3 = mmv.minY3 + (mmv.maxY3 - mmv.minY3) / 2;
                mmv.avgY4 = mmv.minY4 + (mmv.maxY4 - mmv.minY4) / 2;

                if (btn == autoAdjust1)//{mmv.minY1,mmv.maxY1}最小
                {
                    // When the trace has no buffered samples, its axis is left as it is.
                    if (WaveHelper.listY1.Count > 0)
                    {
                        // Both spans are rounded to 15 decimals before the comparison. Differences
                        // smaller than that count as equal, and an equal span goes to the combo
                        // branch.
                        if (Math.Round((mmv.maxY1 - mmv.minY1), 15) < Math.Round(Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min), 15))
                        {
                            // Keeps the current axis height around the new center. Example: axis
                            // -1..3 (span 4) with a data midpoint of 5 becomes 3..7.
                            axisY1.VisibleRange.SetMinMax(mmv.avgY1 - (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 2, mmv.avgY1 + (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 2);
                        }
                        else
                        {
                            foreach (object item in cmbCellY1.Items)
                            {
                                double num = Convert.ToDouble(item);
                                // Twice the data span leaves headroom, so the data fills at most
                                // half of the new axis height.
                                if (num > (mmv.maxY1 - mmv.minY1) * 2)
                                {
                                    axisY1.VisibleRange.SetMinMax(mmv.avgY1 - num / 2, mmv.avgY1 + num / 2);
                                    // Shows the chosen scale in the combo, so that combo and axis
                                    // agree.
                                    cmbCellY1.Text = num.ToString();
                                    break;
                                }
                            }
                        }
                    }

                    return;
                }

                // Same fitting as axis 1, applied to trace 2, its axis and its scale combo.
                if (btn == autoAdjust2)//{mmv.minY2,mmv.maxY2}最小
                {
                    if (WaveHelper.listY2.Count > 0)
                    {
                        if (Math.Round((mmv.maxY2 - mmv.minY2), 15) < Math.Round(Convert.ToDouble(axisY2.VisibleRange.Max) - Convert.ToDouble(axisY2.VisibleRange.Min), 15))
                        {
                            axisY2.VisibleRange.SetMinMax(mmv.avgY2 - (Convert.ToDouble(axisY2.VisibleRange.Max) - Convert.ToDouble(axisY2.VisibleRange.Min)) / 2, mmv.avgY2 + (Convert.ToDouble(axisY2.VisibleRange.Max) - Convert.ToDouble(axisY2.VisibleRange.Min)) / 2);
                        }
                        else
                        {
                            foreach (object item in cmbCellY2.Items)
                            {
                                double num = Convert.ToDouble(item);
                                if (num > (mmv.maxY2 - mmv.minY2) * 2)
                                {
                                    axisY2.VisibleRange.SetMinMax(mmv.avgY2 - num / 2, mmv.avgY2 + num / 2);
                                    cmbCellY2.Text = num.ToString();
                                    break;
                                }
                            }
                        }
                    }

                    return;
                }

                // Same fitting as axis 1, applied to trace 3.
                if (btn == autoAdjust3)//{mmv.minY3,mmv.maxY3}最小
                {
                    if (WaveHelper.listY3.Count > 0)
                    {
                        if (Math.Round((mmv.maxY3 - mmv.minY3), 15) < Math.Round(Convert.ToDouble(axisY3.VisibleRange.Max) - Convert.ToDouble(axisY3.VisibleRange.Min), 15))
                        {
                            axisY3.VisibleRange.SetMinMax(mmv.avgY3 - (Convert.ToDouble(axisY3.VisibleRange.Max) - Convert.ToDouble(axisY3.VisibleRange.Min)) / 2, mmv.avgY3 + (Convert.ToDouble(axisY3.VisibleRange.Max) - Convert.ToDouble(axisY3.VisibleRange.Min)) / 2);
                        }
                        else
                        {
                            foreach (object item in cmbCellY3.Items)
                            {
                                double num = Convert.ToDouble(item);
                                if (num > (mmv.maxY3 - mmv.minY3) * 2)
                                {
                                    axisY3.VisibleRange.SetMinMax(mmv.avgY3 - num / 2, mmv.avgY3 + num / 2);
                                    cmbCellY3.Text = num.ToString();
                                    break;
                                }
                            }
                        }
                    }

                    return;
                }

                // Same fitting as axis 1, applied to trace 4.
                if (btn == autoAdjust4)//{mmv.minY4,mmv.maxY4}最小
                {
                    if (WaveHelper.listY4.Count > 0)
                    {
                        if (Math.Round((mmv.maxY4 - mmv.minY4), 15) < Math.Round(Convert.ToDouble(axisY4.VisibleRange.Max) - Convert.ToDouble(axisY4.VisibleRange.Min), 15))
                        {
                            axisY4.VisibleRange.SetMinMax(mmv.avgY4 - (Convert.ToDouble(axisY4.VisibleRange.Max) - Convert.ToDouble(axisY4.VisibleRange.Min)) / 2, mmv.avgY4 + (Convert.ToDouble(axisY4.VisibleRange.Max) - Convert.ToDouble(axisY4.VisibleRange.Min)) / 2);
                        }
                        else
                        {
                            foreach (object item in cmbCellY4.Items)
                            {
                                double num = Convert.ToDouble(item);
                                if (num > (mmv.maxY4 - mmv.minY4) * 2)
                                {
                                    axisY4.VisibleRange.SetMinMax(mmv.avgY4 - num / 2, mmv.avgY4 + num / 2);
                                    cmbCellY4.Text = num.ToString();
                                    break;
                                }
                            }
                        }
                    }


                    return;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with a timestamp and then swallowed, so the click ends
                // without a message to the user.
                Ini.WriteLog("AutoAdjust_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Sets a Y axis height to the value selected in its scale combo, centered on the avg value
        /// that GetMinMaxVisible returns for the current X range. With null event args it first
        /// fills the combo. It reads the saved value from the project file under className, a dot
        /// and the combo name, falls back to "10" when that value is empty, and builds the item
        /// list with Common.GetNumList. It then selects the middle item, for example index 2 of 5
        /// items.
        /// </summary>
        private void cmbCellY_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox obj = sender as ComboBox;

                if (e == null)//初始化
                {
                    double iniY = 0;
                    string iniValue = "";
                    // The project file sits in a folder named after the configuration, under the
                    // configuration path, and takes the configuration name with the .encpj
                    // extension.
                    string sPATH_Project = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + MainWindow.curConfigData.configName + ".encpj";

                    if (obj == cmbCellY1)
                    {
                        iniValue = Ini.IniReadValue(className + "." + cmbCellY1.Name, sPATH_Project);
                    }

                    if (obj == cmbCellY2)
                    {
                        iniValue = Ini.IniReadValue(className + "." + cmbCellY2.Name, sPATH_Project);
                    }

                    if (obj == cmbCellY3)
                    {
                        iniValue = Ini.IniReadValue(className + "." + cmbCellY3.Name, sPATH_Project);
                    }

                    if (obj == cmbCellY4)
                    {
                        iniValue = Ini.IniReadValue(className + "." + cmbCellY4.Name, sPATH_Project);
                    }

                    // An empty stored value becomes "10". If the stored text does not parse, the
                    // combo items stay as they were, but the current selection is still applied
                    // below.
                    iniValue = iniValue == "" ? "10" : iniValue;

                    if (double.TryParse(iniValue, out iniY))
                    {
                        List<double> cell = Common.GetNumList(iniY, iniY);
                        obj.ItemsSource = cell;
                        obj.SelectedIndex = cell.Count / 2;
                    }
                }

                // With no selection the height is 0, so the axis minimum and maximum both equal
                // the center value.
                string valueSelected = (obj.SelectedItem == null ? "0" : obj.SelectedItem).ToString();
                double v = Convert.ToDouble(valueSelected);

                MinMaxVisible mmv = GetMinMaxVisible(Convert.ToDouble(axisX.VisibleRange.Min), Convert.ToDouble(axisX.VisibleRange.Max));

                if (obj == cmbCellY1)
                {
                    // Example: a selected value of 10 with avgY1 = 3 gives an axis of -2..8.
                    axisY1.VisibleRange.SetMinMax(mmv.avgY1 - v / 2, mmv.avgY1 + v / 2);
                    return;
                }

                if (obj == cmbCellY2)
                {
                    axisY2.VisibleRange.SetMinMax(mmv.avgY2 - v / 2, mmv.avgY2 + v / 2);
                    return;
                }

                if (obj == cmbCellY3)
                {
                    axisY3.VisibleRange.SetMinMax(mmv.avgY3 - v / 2, mmv.avgY3 + v / 2);
                    return;
                }

                if (obj == cmbCellY4)
                {
                    axisY4.VisibleRange.SetMinMax(mmv.avgY4 - v / 2, mmv.avgY4 + v / 2);
                    return;
                }


            }
            catch (Exception ex)
            {
                Ini.WriteLog("cmbCellY_SelectionChanged: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Each tick shifts the Y axis of the held image by one twenty-fifth of that axis's
        /// MajorDelta, and the axis height stays the same. "Up" images subtract the step from both
        /// ends, and "Down" images add it. Example: MajorDelta 5 gives a step of 0.2, so 0..10
        /// becomes -0.2..9.8 for an Up image. All eight checks run on every tick, but only the one
        /// matching WaveHelper.image applies a shift.
        /// </summary>
        private void LongClickTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (WaveHelper.image == this.btnDataUp1)
                {
                    axisY1.VisibleRange.SetMinMax(Convert.ToDouble(axisY1.VisibleRange.Min) - axisY1.MajorDelta / 25, Convert.ToDouble(axisY1.VisibleRange.Max) - axisY1.MajorDelta / 25);
                }

                if (WaveHelper.image == btnDataDown1)
                {
                    axisY1.VisibleRange.SetMinMax(Convert.ToDouble(axisY1.VisibleRange.Min) + axisY1.MajorDelta / 25, Convert.ToDouble(axisY1.VisibleRange.Max) + axisY1.MajorDelta / 25);
                }


                if (WaveHelper.image == btnDataUp2)
                {
                    axisY2.VisibleRange.SetMinMax(Convert.ToDouble(axisY2.VisibleRange.Min) - axisY2.MajorDelta / 25, Convert.ToDouble(axisY2.VisibleRange.Max) - axisY2.MajorDelta / 25);
                }

                if (WaveHelper.image == btnDataDown2)
                {
                    axisY2.VisibleRange.SetMinMax(Convert.ToDouble(axisY2.VisibleRange.Min) + axisY2.MajorDelta / 25, Convert.ToDouble(axisY2.VisibleRange.Max) + axisY2.MajorDelta / 25);
                }

                if (WaveHelper.image == btnDataUp3)
                {
                    axisY3.VisibleRange.SetMinMax(Convert.ToDouble(axisY3.VisibleRange.Min) - axisY3.MajorDelta / 25, Convert.ToDouble(axisY3.VisibleRange.Max) - axisY3.MajorDelta / 25);
                }

                if (WaveHelper.image == btnDataDown3)
                {
                    axisY3.VisibleRange.SetMinMax(Convert.ToDouble(axisY3.VisibleRange.Min) + axisY3.MajorDelta / 25, Convert.ToDouble(axisY3.VisibleRange.Max) + axisY3.MajorDelta / 25);
                }

                if (WaveHelper.image == btnDataUp4)
                {
                    axisY4.VisibleRange.SetMinMax(Convert.ToDouble(axisY4.VisibleRange.Min) - axisY4.MajorDelta / 25, Convert.ToDouble(axisY4.VisibleRange.Max) - axisY4.MajorDelta / 25);
                }

                if (WaveHelper.image == btnDataDown4)
                {
                    axisY4.VisibleRange.SetMinMax(Convert.ToDouble(axisY4.VisibleRange.Min) + axisY4.MajorDelta / 25, Convert.ToDouble(axisY4.VisibleRange.Max) + axisY4.MajorDelta / 25);
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("LongClickTimer_Tick: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Starts continuous scrolling for the pressed arrow image. The image is recorded for
        /// LongClickTimer_Tick and the timer is enabled. MouseLeave is subscribed so that moving
        /// off the image stops scrolling, just as releasing the button does.
        /// </summary>
        private void btnDataUpDownChange_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WaveHelper.image = sender as Image;
            WaveHelper.LongClickTimer.IsEnabled = true;
            WaveHelper.image.MouseLeave += new MouseEventHandler(btnDataUpDownChange_MouseLeave);
        }

        private void btnDataUpDownChange_MouseLeave(object sender, MouseEventArgs e)
        {
            // Passes nulls, since the MouseUp handler uses neither argument.
            btnDataUpDownChange_MouseUp(null, null);
        }

        private void btnDataUpDownChange_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stopping the timer ends the shifting; the axis keeps the range it reached.
            WaveHelper.LongClickTimer.IsEnabled = false;
            // Removing a newly created delegate works because C# delegates compare equal when they
            // share the same target and method. This detaches the handler that MouseDown attached.
            WaveHelper.image.MouseLeave -= new MouseEventHandler(btnDataUpDownChange_MouseLeave);
        }

        /// <summary>
        /// Recolors one trace and its axis, or the chart background, from a color combo. Each item
        /// is a PropertyInfo whose Name is a color name that BrushConverter and ColorConverter can
        /// parse. The chosen color is always stored in WaveHelper. It reaches the trace only while
        /// that trace's Hide box is unchecked, and the axis border and tick text are always
        /// recolored.
        /// </summary>
        private void cmbColor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox obj = sender as ComboBox;
                // With no selection, SelectedIndex is -1 and indexing throws; the catch below logs
                // the error.
                object col = obj.Items[obj.SelectedIndex];
                string colName = (col as PropertyInfo).Name;

                Brush brush = (Brush)new BrushConverter().ConvertFromString(colName);

                //y1
                if (obj == cmbColor1)
                {
                    WaveHelper.colorY1 = (Color)ColorConverter.ConvertFromString(colName);

                    if (Hide1.IsChecked == false)
                    {
                        RenderableSeries1.SeriesColor = WaveHelper.colorY1;
                    }

                    axisY1.BorderBrush = brush;
                    axisY1.TickTextBrush = brush;
                    return;
                }

                //y2
                if (obj == cmbColor2)
                {
                    WaveHelper.colorY2 = (Color)ColorConverter.ConvertFromString(colName);

                    if (Hide2.IsChecked == false)
                    {
                        RenderableSeries2.SeriesColor = WaveHelper.colorY2;
                    }

                    axisY2.BorderBrush = brush;
                    axisY2.TickTextBrush = brush;
                    return;
                }

                //y3
                if (obj == cmbColor3)
                {
                    WaveHelper.colorY3 = (Color)ColorConverter.ConvertFromString(colName);

                    if (Hide3.IsChecked == false)
                    {
                        RenderableSeries3.SeriesColor = WaveHelper.colorY3;
                    }

                    axisY3.BorderBrush = brush;
                    axisY3.TickTextBrush = brush;
                    return;
                }

                //y4
                if (obj == cmbColor4)
                {
                    WaveHelper.colorY4 = (Color)ColorConverter.ConvertFromString(colName);

                    if (Hide4.IsChecked == false)
                    {
                        RenderableSeries4.SeriesColor = WaveHelper.colorY4;
                    }

                    axisY4.BorderBrush = brush;
                    axisY4.TickTextBrush = brush;
                    return;
                }

                //waveBackground
                if (obj == cmbWaveBgColor)
                {
                    // The background color is also used as the band fill of axis 1, so the bands
                    // blend into the chart background.
                    sciChart.Background = brush;
                    axisY1.AxisBandsFill = (brush as SolidColorBrush).Color;
                    return;
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("cmbColor_SelectionChanged: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #endregion

        #region ObjectEvents

        /// <summary>
        /// Rebuilds the X-window width choices each time the dropdown opens. The list combines
        /// multiples of freq up to lastX, the current text value and the last sample's X truncated
        /// to an integer. Zeros and duplicates are then dropped, and the list is sorted in
        /// ascending order.
        /// </summary>
        private void EachXCell_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                double iniX = Common.ToDouble(EachXCell.Text);
                WaveHelper.cmbListX.Clear();

                double lastX;//集合中的最大的X值与X軸最大值之间的較大者
                // Compares the number of buffered samples with the current window width wiX. When
                // the count is smaller, wiX is the upper limit for the offered choices.
                if (WaveHelper.listX.Count < WaveHelper.wiX)
                {
                    lastX = WaveHelper.wiX;
                }
                else
                {
                    lastX = WaveHelper.listX.Last<double>();
                }


                // DevX is the divisor that a candidate must match, and weishu records the len
                // value of the current candidate band, starting from freq.
                double DevX = WaveHelper.freq;
                int weishu = Common.len(WaveHelper.freq);
                double step = WaveHelper.freq;
                // Steps through multiples of freq. A value is kept only if it is divisible both by
                // 10^(len(a)-2) and by DevX. The step becomes the first kept value. When len(a)
                // changes, DevX is scaled by 10^(len(a)-2), so larger ranges offer coarser
                // choices. A freq of 0 or below gives no step, and no multiples are offered.
                for (double a = WaveHelper.freq * Math.Ceiling(Math.Pow(10, (Common.len(WaveHelper.freq) - 1))); a <= lastX && step > 0; a += step)
                {
                    if (a % (Math.Pow(10, Common.len(a) - 2)) == 0 && (a % DevX) == 0)//數位範圍
                    {
                        WaveHelper.cmbListX.Add(a);

                        if (WaveHelper.cmbListX.Count == 1)
                        {
                            step = a;
                        }

                        if (weishu != Common.len(a))
                        {
                            DevX = step * Math.Pow(10, Common.len(a) - 2);
                            weishu = Common.len(a);
                        }
                    }
                }

                // The current value is added so it stays selectable even if the loop did not
                // produce it.
                WaveHelper.cmbListX.Add(iniX);

                if (WaveHelper.listX.Count > 0)
                {
                    WaveHelper.cmbListX.Add((int)WaveHelper.listX.Last<double>());
                }

                // Zero is removed because a zero-width window is not offered.
                WaveHelper.cmbListX.RemoveAll(x => x == 0);
                WaveHelper.cmbListX.Sort();

                // Distinct keeps the first occurrence in order, so the sorted list stays ascending
                // with duplicates removed.
                EachXCell.ItemsSource = WaveHelper.cmbListX.Distinct().ToList();
                // The text is set again after the items are replaced, so the displayed width stays
                // the value read at the start.
                EachXCell.Text = iniX.ToString();
            }
            catch (Exception ex)
            {
                Ini.WriteLog("EachXCell_DropDownOpened: " + ex.Message + "\t" + DateTime.Now.ToString());
            }

        }

        /// <summary>
        /// Applies a new X-window width. freq is recomputed from tbFreq multiplied by SampleTime.
        /// With null event args, the combo is filled from Common.GetNumList(freq * 1000) and wiX
        /// starts from its SelectedValue. AutoRange is set to Never while the range is set by hand
        /// and is set back to Always at the end only while the wave timer runs. Only a real
        /// selection change resizes the series buffers and auto-fits traces that have no point in
        /// view.
        /// </summary>
        private void EachXCell_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                WaveHelper.freq = Common.ToDouble(tbFreq.Text) * SampleTime;
                ComboBox obj = sender as ComboBox;
                axisX.AutoRange = AutoRange.Never;

                if (e == null)//初始化
                {
                    double iniX = WaveHelper.freq * 1000;
                    List<double> cell = Common.GetNumList(iniX, iniX);
                    obj.ItemsSource = cell;

                    WaveHelper.wiX = Convert.ToDouble(obj.SelectedValue);
                }


                // Without a selected item, the earlier wiX is kept.
                WaveHelper.wiX = EachXCell.SelectedItem == null ? WaveHelper.wiX : Convert.ToDouble(EachXCell.SelectedItem.ToString());

                // If the window fits left of the current right edge, the right edge is kept, for
                // example max 50 and wiX 20 give 30..50. Otherwise the left edge is kept, for
                // example 0..10 with wiX 20 gives 0..20.
                if (Convert.ToDouble(axisX.VisibleRange.Max) > WaveHelper.wiX)
                {
                    axisX.VisibleRange.SetMinMax(Convert.ToDouble(axisX.VisibleRange.Max) - WaveHelper.wiX, Convert.ToDouble(axisX.VisibleRange.Max));
                }
                else
                {
                    axisX.VisibleRange.SetMinMax(Convert.ToDouble(axisX.VisibleRange.Min), Convert.ToDouble(axisX.VisibleRange.Min) + WaveHelper.wiX);
                }

                // wiX is read back from the axis, so it holds the range the axis actually applied.
                WaveHelper.wiX = Common.ToDouble(axisX.VisibleRange.Diff);

                if (e != null)
                {
                    #region 数据集刷新

                    // The buffer holds one window of points: wiX divided by TimeTick, capped at
                    // maxFifoSize. Example: wiX 20 with TimeTick 0.01 gives a capacity of 2000,
                    // and all four series get the same capacity.
                    if ((WaveHelper.wiX / WaveHelper.TimeTick) <= WaveHelper.maxFifoSize)
                    {
                        WaveHelper.series1.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                        WaveHelper.series2.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                        WaveHelper.series3.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                        WaveHelper.series4.FifoCapacity = (int)(WaveHelper.wiX / WaveHelper.TimeTick);
                    }
                    else
                    {
                        WaveHelper.series1.FifoCapacity = WaveHelper.maxFifoSize;
                        WaveHelper.series2.FifoCapacity = WaveHelper.maxFifoSize;
                        WaveHelper.series3.FifoCapacity = WaveHelper.maxFifoSize;
                        WaveHelper.series4.FifoCapacity = WaveHelper.maxFifoSize;
                    }

                    // After the resize, the buffered samples are appended to all four series from
                    // the shared listX.
                    if (WaveHelper.listX.Count > 0)
                    {
                        WaveHelper.series1.Append(WaveHelper.listX, WaveHelper.listY1);
                        WaveHelper.series2.Append(WaveHelper.listX, WaveHelper.listY2);
                        WaveHelper.series3.Append(WaveHelper.listX, WaveHelper.listY3);
                        WaveHelper.series4.Append(WaveHelper.listX, WaveHelper.listY4);
                    }
                    #endregion

                    #region 数据集合中没有点在视野内，自动订制

                    // Any trace with no buffered value inside its visible Y range is refitted
                    // through AutoAdjust_Click, with its button as sender.
                    if (!this.IsExistsPointsInDiagramVisible(WaveHelper.listY1, this.axisY1))
                    {
                        this.AutoAdjust_Click(this.autoAdjust1, null);
                    }

                    if (!this.IsExistsPointsInDiagramVisible(WaveHelper.listY2, this.axisY2))
                    {
                        this.AutoAdjust_Click(this.autoAdjust2, null);
                    }

                    if (!this.IsExistsPointsInDiagramVisible(WaveHelper.listY3, this.axisY3))
                    {
                        this.AutoAdjust_Click(this.autoAdjust3, null);
                    }

                    if (!this.IsExistsPointsInDiagramVisible(WaveHelper.listY4, this.axisY4))
                    {
                        this.AutoAdjust_Click(this.autoAdjust4, null);
                    }
                    #endregion

                }

                if (WaveHelper.waveTimer.IsEnabled)
                {
                    axisX.AutoRange = AutoRange.Always;
                }

            }
            catch (Exception ex)
            {
                Ini.WriteLog("EachXCell_SelectionChanged：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Titles a Y axis with the chosen parameter and its unit, then saves the choice. With no
        /// selection, the first item's text is used. The unit comes from the first dtSet row whose
        /// Common.Name_Lang column equals that text. The selected index is written to the project
        /// file under className, a dot and the combo name.
        /// </summary>
        private void cmbPara_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox obj = sender as ComboBox;
                obj.Text = obj.SelectedItem == null ? obj.Items[0].ToString() : obj.SelectedItem.ToString();

                // Single quotes are doubled so that a name containing an apostrophe stays a valid
                // DataTable filter literal.
                DataRow[] dr = dtSet.Select(Common.Name_Lang + "='" + obj.Text.Replace("'", "''") + "'");
                string unit = dr[0]["unit"].ToString();//用dr[0]，是因为可能存在重复量测的参数，主要为后台处理

                if (obj == cmbPara1)
                {
                    // Titles follow the form "name   (unit)", for example "Speed   (rpm)".
                    axisY1.AxisTitle = cmbPara1.Text + "   (" + unit + ")";
                }

                if (obj == cmbPara2)
                {
                    axisY2.AxisTitle = cmbPara2.Text + "   (" + unit + ")";
                }

                if (obj == cmbPara3)
                {
                    axisY3.AxisTitle = cmbPara3.Text + "   (" + unit + ")";
                }

                if (obj == cmbPara4)
                {
                    axisY4.AxisTitle = cmbPara4.Text + "   (" + unit + ")";
                }

                string sPATH_Project = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + MainWindow.curConfigData.configName + ".encpj";
                Ini.IniWriteValue(className + "." + obj.Name, obj.SelectedIndex.ToString(), sPATH_Project);
            }
            catch (Exception ex)
            {
                // When no row matches, dr[0] throws. The error is logged and also shown to the
                // user in a message box.
                Ini.WriteLog("cmbPara_SelectionChanged: " + ex.Message + "\t" + DateTime.Now.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        #endregion
	}
}
