/*
 * Detects trigger events on one of four sampled channels, and serves the waveform chart with
 * channel visibility, point values and range statistics. Trigger dispatches on the trigger's
 * channel and condition. The level conditions scan the supplied sample list directly, while the
 * edge conditions walk the shared WaveHelper lists in windows of GradCount points and use each
 * window's gradient to find rising or falling stretches. On a hit both paths set Triggered and the
 * tip label and advance trigger.triggeredIndex as a sample counter, and trSelect.tooltiped is
 * raised once a pre-trigger threshold is crossed. The edge methods keep startindex, edgeVal,
 * edgeIndex, diff, waveList and the IsRisingEdge/IsFallingEdge flags in fields, so an edge begun
 * in one call can complete in a later one. The remaining methods hide or restore axes and series
 * on the main and FFT charts, and read values, min/max/average/RMS or visible-point presence from
 * WaveHelper lists they treat as sorted by X.
 */
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BeldeRio
{
    /// <summary>
    /// RunWave.xaml 的交互逻辑
    /// </summary>
    public partial class RunWave : UserControl
    {
        /// <summary>
        /// Returns the trigger's sample counter after scanning. For conditions 2 and 3, when
        /// IsTriggeredCondSelect is false, the counter grows by the number of samples examined up
        /// to and including the first hit. Channels other than 1 to 4 and unknown conditions leave
        /// the counter unchanged. Exceptions are logged with a timestamp, and the current counter
        /// is returned.
        /// </summary>
        private double Trigger(triggerPara trigger, int trCondSelect, List<List<Double>> Li)
        {
            try
            {
                switch (trigger.indexTrObject)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        // The edge conditions drop the index their helper returns and fall through
                        // to return trigger.triggeredIndex at the end.
                        switch (trigger.trCondition)
                        {
                            case 0://RisingEdgeTrigger
                                RisingEdgeTrigger(trigger, trCondSelect, Li, trigger.indexTrObject);
                                break;
                            case 1://FallingEdgeTrigger
                                FallingEdgeTrigger(trigger, trCondSelect, Li, trigger.indexTrObject);
                                break;
                            case 2://GreaterThanTrigger
                                foreach (Double val in Li[trigger.indexTrObject])
                                {
                                    // Pre-trigger warning: the threshold is trLevel reduced by
                                    // preTrVal percent. For example, trLevel 10 and preTrVal 20
                                    // give 8, so a value of 9 raises tooltiped before the real
                                    // level is reached. The two clear options suppress the
                                    // warning.
                                    if (val > (1.0 - trSelect.preTrVal / 100.0) * trigger.trLevel)
                                    {
                                        if (trCondSelect != (int)TriggerCondSelect.comb_ClearEqualEdge && trCondSelect != (int)TriggerCondSelect.comb_ClearAll)
                                            trSelect.tooltiped = true;
                                    }
                                    // The first value above the level ends the scan. For example,
                                    // values 5, 9, 12 with level 10 trigger on 12, and the counter
                                    // grows by 3.
                                    if (val > trigger.trLevel)
                                    {
                                        trigger.Triggered = true;
                                        lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter
                                            + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                                        // When IsTriggeredCondSelect is set, the counter stays
                                        // frozen, so the returned index does not move during
                                        // scanning.
                                        if (!trSelect.IsTriggeredCondSelect)
                                            trigger.triggeredIndex++;

                                        return trigger.triggeredIndex;
                                    }
                                    else
                                    {
                                        if (!trSelect.IsTriggeredCondSelect)
                                            trigger.triggeredIndex++;
                                    }
                                }
                                break;
                            // Mirror of the greater-than case with the comparisons reversed; the
                            // pre-trigger bound scales trLevel by the same factor.
                            case 3://LessThanTrigger
                                foreach (Double val in Li[trigger.indexTrObject])
                                {
                                    if (val < (1.0 - trSelect.preTrVal / 100.0) * trigger.trLevel)
                                    {
                                        if (trCondSelect != (int)TriggerCondSelect.comb_ClearEqualEdge && trCondSelect != (int)TriggerCondSelect.comb_ClearAll)
                                            trSelect.tooltiped = true;
                                    }
                                    if (val < trigger.trLevel)
                                    {
                                        trigger.Triggered = true;
                                        lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter
                                            + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                                        if (!trSelect.IsTriggeredCondSelect)
                                            trigger.triggeredIndex++;
                                        return trigger.triggeredIndex;
                                    }
                                    else
                                    {
                                        if (!trSelect.IsTriggeredCondSelect)
                                            trigger.triggeredIndex++;
                                    }
                                }
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Ini.WriteLog("Trigger: " + e.Message + "\t" + DateTime.Now.ToString());
            }
            return trigger.triggeredIndex;

        }
        /// <summary>
        /// Scans the channel in windows of trigger.GradCount samples. Inside each window whose
        /// gradient is positive, it measures the rise from the edge's base value, and a rise of at
        /// least trLevel is a hit. Li supplies only the size of the newest batch, through
        /// Li[0].Count; the samples themselves come from the WaveHelper lists.
        /// </summary>
        public double RisingEdgeTrigger(triggerPara trigger, int trCondSelect, List<List<Double>> Li, int indexTrObject)
        {
            int totalcount = WaveHelper.listX.Count;
            int totalwave = Li[0].Count;
            int GradCount = trigger.GradCount;
            // With fewer stored samples than one window, the window shrinks to what is left after
            // the previous startindex.
            if (totalcount - GradCount < 0)
                GradCount = totalcount - startindex;
            // Starts GradCount + 1 samples before the newest batch so that an edge straddling the
            // previous batch is still seen. For example, 1000 samples, a batch of 100 and a window
            // of 10 give startindex 889, eleven samples ahead of index 900; the counter is moved
            // back by the same 11.
            if (totalcount - totalwave - GradCount - 1 >= 0)
            {
                startindex = totalcount - totalwave - GradCount - 1;
                trigger.triggeredIndex = trigger.triggeredIndex - GradCount - 1;
            }
            else
            {
                // Not enough history: everything is rescanned from the first sample, and the
                // counter restarts at zero.
                startindex = 0;//从头开始
                trigger.triggeredIndex = 0;
            }
            bool IsCompleted = false;
            // Ends when the final window has been processed, when the window size is zero or
            // negative, or when startindex passes the end.
            while (startindex <= totalcount && GradCount > 0 && !IsCompleted)
            {
                #region
                // A window that ends one sample before the end is the final one; the clamp at the
                // bottom of the loop produces exactly this position.
                if (startindex + GradCount + 1 == totalcount)
                    IsCompleted = true;
                // waveList is refilled for each window, with X at index 0 and the four channels at
                // 1 to 4, so indexTrObject selects the channel directly.
                foreach (List<double> wave in waveList)
                    wave.Clear();
                for (int i = startindex; i < startindex + GradCount; i++)
                {
                    // Stops early, returning the counter so far, if the window would run past the
                    // stored samples.
                    if (i < WaveHelper.listX.Count)//边界条件测试 2017-11-26
                    {
                        waveList[0].Add(WaveHelper.listX[i]);
                        waveList[1].Add(WaveHelper.listY1[i]);
                        waveList[2].Add(WaveHelper.listY2[i]);
                        waveList[3].Add(WaveHelper.listY3[i]);
                        waveList[4].Add(WaveHelper.listY4[i]);
                    }
                    else
                        return trigger.triggeredIndex;
                }

                // Slope of the chosen channel against X over this window; its sign alone decides
                // whether the samples are examined one by one.
                double grad = Common.GetWaveGradient(waveList[0], waveList[trigger.indexTrObject]);
                // Skips the whole window in advance; this is undone below when the window is
                // rising.
                if (!trSelect.IsTriggeredCondSelect)
                    trigger.triggeredIndex += GradCount;
                if (grad > 0)
                {
                    if (!trSelect.IsTriggeredCondSelect)
                        trigger.triggeredIndex -= GradCount;
                    bool IsAdd = false;
                    for (int i = 0; i < waveList[0].Count; i++)
                    {
                        // IsRisingEdge is a field, so an edge begun in an earlier window or call
                        // keeps its base value; a new base is taken only at the first sample after
                        // a non-rising window.
                        if (!IsRisingEdge)
                        {
                            IsRisingEdge = true;
                            IsAdd = true;
                            edgeVal = waveList[trigger.indexTrObject][i];
                            edgeIndex = trigger.triggeredIndex;
                        }
                        // While the signal stays flat at the base value in the window that started
                        // the edge, the base index follows it forward, so the rise is measured
                        // from the last flat sample.
                        if (edgeVal == waveList[trigger.indexTrObject][i])
                        {
                            if (IsAdd)
                            {
                                edgeVal = waveList[trigger.indexTrObject][i];
                                edgeIndex = trigger.triggeredIndex;
                            }
                        }

                        // The rise is measured from the edge base, not from the previous sample.
                        diff = waveList[trigger.indexTrObject][i] - edgeVal;
                        // Same pre-trigger warning as the level conditions, applied to the rise.
                        if (diff >= (1.0 - trSelect.preTrVal / 100.0) * trigger.trLevel)
                        {
                            if (trCondSelect != (int)TriggerCondSelect.comb_ClearEqualEdge && trCondSelect != (int)TriggerCondSelect.comb_ClearAll)
                                trSelect.tooltiped = true;
                        }
                        // A rise of at least trLevel is a hit. For example, with base 2.0 and
                        // trLevel 3.0, a sample of 5.0 gives diff 3.0 and triggers.
                        if (diff >= trigger.trLevel)
                        {
                            trigger.Triggered = true;
                            lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter
                                + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                            if (!trSelect.IsTriggeredCondSelect)
                                trigger.triggeredIndex += 1;

                            // edgeIndex and the counter are used here as indexes into TempWave,
                            // reading the base sample and the sample before the hit.
                            double preVal = TempWave[indexTrObject][(int)edgeIndex];
                            double preValp = TempWave[indexTrObject][(int)edgeIndex - 1];
                            double curVal = TempWave[indexTrObject][(int)trigger.triggeredIndex];
                            double curValp = TempWave[indexTrObject][(int)trigger.triggeredIndex - 1];
                            // Marks where the edge began by moving slice1 to the X of the base
                            // sample.
                            slice1.Show();
                            slice1.X1 = WaveHelper.listX[(int)edgeIndex];

                            // If the jump between the base and the sample before the hit already
                            // reaches trLevel in either direction, the hit position is returned as
                            // is; otherwise the index moves one sample later.
                            if (preVal - curValp >= trigger.trLevel || curValp - preVal >= trigger.trLevel)
                                return trigger.triggeredIndex;
                            trigger.triggeredIndex += 1;
                            return trigger.triggeredIndex;
                        }
                        else
                        {
                            // Each sample without a hit advances the counter by one, keeping it
                            // aligned with the sample being examined.
                            if (!trSelect.IsTriggeredCondSelect)
                                trigger.triggeredIndex += 1;
                        }
                    }
                }
                else
                {
                    // A flat or falling window ends any edge in progress, so the next rising
                    // window takes a new base.
                    IsRisingEdge = false;
                }
                // Advances to the next window and restores the full window size in case it was
                // shrunk at entry.
                startindex += GradCount;
                GradCount = trigger.GradCount;
                // When fewer than GradCount + 1 samples remain, the last window is pulled back to
                // start at totalcount - GradCount - 1. For example, with 1000 samples and a window
                // of 10, startindex 995 becomes 989, and the next pass marks itself complete.
                if ((totalcount - startindex) < GradCount + 1 && (totalcount - GradCount) > 0)
                {
                    startindex = totalcount - GradCount - 1;
                    trigger.triggeredIndex = totalcount - GradCount - 1;
                }
                #endregion
            }
            // Reached without a hit: the counter moves past the final window.
            trigger.triggeredIndex += GradCount;
            return trigger.triggeredIndex;
        }
        /// <summary>
        /// Same windowed scan as RisingEdgeTrigger with the sign reversed: windows with a negative
        /// gradient are examined, and the drop below the edge base is compared with trLevel. Its
        /// edge state lives in IsFallingEdge, while edgeVal, edgeIndex, diff, startindex and
        /// waveList are the same fields the rising version uses.
        /// </summary>
        public double FallingEdgeTrigger(triggerPara trigger, int trCondSelect, List<List<Double>> Li, int indexTrObject)
        {
            int totalcount = WaveHelper.listX.Count;
            int totalwave = Li[0].Count;
            int GradCount = trigger.GradCount;
            if (totalcount - GradCount < 0)
                GradCount = totalcount - startindex;
            if (totalcount - totalwave - GradCount - 1 >= 0)
            {
                startindex = totalcount - totalwave - GradCount - 1;
                trigger.triggeredIndex = trigger.triggeredIndex - GradCount - 1;
            }
            else
            {
                startindex = 0;//从头开始
                trigger.triggeredIndex = 0;
            }
            bool IsCompleted = false;
            while (startindex <= totalcount && GradCount > 0 && !IsCompleted)
            {
                #region
                if (startindex + GradCount + 1 == totalcount)
                    IsCompleted = true;
                foreach (List<double> wave in waveList)
                    wave.Clear();
                for (int i = startindex; i < startindex + GradCount; i++)
                {
                    if (i < WaveHelper.listX.Count)//边界条件测试 2017-11-26
                    {
                        waveList[0].Add(WaveHelper.listX[i]);
                        waveList[1].Add(WaveHelper.listY1[i]);
                        waveList[2].Add(WaveHelper.listY2[i]);
                        waveList[3].Add(WaveHelper.listY3[i]);
                        waveList[4].Add(WaveHelper.listY4[i]);
                    }
                    else
                        return trigger.triggeredIndex;
                }

                double grad = Common.GetWaveGradient(waveList[0], waveList[trigger.indexTrObject]);
                if (!trSelect.IsTriggeredCondSelect)
                    trigger.triggeredIndex += GradCount;
                if (grad < 0)
                {
                    if (!trSelect.IsTriggeredCondSelect)
                        trigger.triggeredIndex -= GradCount;
                    bool IsAdd = false;
                    for (int i = 0; i < waveList[0].Count; i++)
                    {
                        if (!IsFallingEdge)
                        {
                            IsFallingEdge = true;
                            IsAdd = true;
                            edgeVal = waveList[trigger.indexTrObject][i];
                            edgeIndex = trigger.triggeredIndex;
                        }
                        if (edgeVal == waveList[trigger.indexTrObject][i])
                        {
                            if (IsAdd)
                            {
                                edgeVal = waveList[trigger.indexTrObject][i];
                                edgeIndex = trigger.triggeredIndex;
                            }
                        }

                        // Drop measured as base minus current, so a fall gives a positive diff.
                        diff = edgeVal - waveList[trigger.indexTrObject][i];
                        if (diff >= (1.0 - trSelect.preTrVal / 100.0) * trigger.trLevel)
                        {
                            if (trCondSelect != (int)TriggerCondSelect.comb_ClearEqualEdge && trCondSelect != (int)TriggerCondSelect.comb_ClearAll)
                                trSelect.tooltiped = true;
                        }
                        if (diff >= trigger.trLevel)
                        {
                            trigger.Triggered = true;
                            lblTrTip.Content = MsgTip.Channel + trigger.indexTrObject + " " + MsgTip.Enter
                                + " " + TriggerSetting.ListTrCondition[trigger.trCondition] + MsgTip.Status;
                            if (!trSelect.IsTriggeredCondSelect)
                                trigger.triggeredIndex += 1;

                            double preVal = TempWave[indexTrObject][(int)edgeIndex];
                            double preValp = TempWave[indexTrObject][(int)edgeIndex - 1];
                            double curVal = TempWave[indexTrObject][(int)trigger.triggeredIndex];
                            double curValp = TempWave[indexTrObject][(int)trigger.triggeredIndex - 1];
                            slice1.Show();
                            slice1.X1 = WaveHelper.listX[(int)edgeIndex];

                            // Here only a drop of at least trLevel from the base to the sample
                            // before the hit keeps the hit position; otherwise the index moves one
                            // later.
                            if (preVal - curValp >= trigger.trLevel)
                                return trigger.triggeredIndex;
                            trigger.triggeredIndex += 1;
                            return trigger.triggeredIndex;
                        }
                        else
                        {
                            if (!trSelect.IsTriggeredCondSelect)
                                trigger.triggeredIndex += 1;
                        }
                    }
                }
                else
                {
                    // A flat or rising window ends the falling edge in progress.
                    IsFallingEdge = false;
                }
                startindex += GradCount;
                GradCount = trigger.GradCount;
                if ((totalcount - startindex) < GradCount + 1 && (totalcount - GradCount) > 0)
                {
                    startindex = totalcount - GradCount - 1;
                    trigger.triggeredIndex = totalcount - GradCount - 1;
                }
                #endregion
            }
            trigger.triggeredIndex += GradCount;
            return trigger.triggeredIndex;
        }
        #region 界面设置功能
        /// <summary>
        /// Handles a Hide checkbox being ticked. The sender is matched by reference against Hide1
        /// to Hide4, and that channel's Y axis is hidden and its series drawn in the hide color, on
        /// the main chart and, when it exists, the FFT chart.
        /// </summary>
        private void Hide_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox ch = sender as CheckBox;
                if (ch.IsChecked == true && ch == Hide1)//hobject.name这种方式判断无效
                {
                    axisY1.Visibility = Visibility.Hidden;
                    RenderableSeries1.SeriesColor = WaveHelper.hideColor;
                    // When the chart holds more than the four base series, channel n's companion
                    // series sits at index n + 3 and is recolored too.
                    if (sciChart.RenderableSeries.Count > 4)
                        sciChart.RenderableSeries[4].SeriesColor = WaveHelper.hideColor;
                    if (FFTHelper.sciChart != null)
                    {
                        // The FFT chart copies the main axis visibility so both charts stay in
                        // step; its axes and series are indexed 0 to 3 by channel.
                        FFTHelper.sciChart.YAxes[0].Visibility = axisY1.Visibility;
                        FFTHelper.sciChart.RenderableSeries[0].SeriesColor = WaveHelper.hideColor;
                    }
                }
                else if (ch.IsChecked == true && ch == Hide2)
                {
                    axisY2.Visibility = Visibility.Hidden;
                    RenderableSeries2.SeriesColor = WaveHelper.hideColor;
                    if (sciChart.RenderableSeries.Count > 4)
                        sciChart.RenderableSeries[5].SeriesColor = WaveHelper.hideColor;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[1].Visibility = axisY2.Visibility;
                        FFTHelper.sciChart.RenderableSeries[1].SeriesColor = WaveHelper.hideColor;
                    }
                }
                else if (ch.IsChecked == true && ch == Hide3)
                {
                    axisY3.Visibility = Visibility.Hidden;
                    RenderableSeries3.SeriesColor = WaveHelper.hideColor;
                    if (sciChart.RenderableSeries.Count > 4)
                        sciChart.RenderableSeries[6].SeriesColor = WaveHelper.hideColor;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[2].Visibility = axisY3.Visibility;
                        FFTHelper.sciChart.RenderableSeries[2].SeriesColor = WaveHelper.hideColor;
                    }
                }
                else if (ch.IsChecked == true && ch == Hide4)
                {
                    axisY4.Visibility = Visibility.Hidden;
                    RenderableSeries4.SeriesColor = WaveHelper.hideColor;
                    if (sciChart.RenderableSeries.Count > 4)
                        sciChart.RenderableSeries[7].SeriesColor = WaveHelper.hideColor;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[3].Visibility = axisY4.Visibility;
                        FFTHelper.sciChart.RenderableSeries[3].SeriesColor = WaveHelper.hideColor;
                    }
                }
            }
            catch (Exception ee)
            {
                Ini.WriteLog("Hide_Checked: " + ee.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Ignores the sender and restores every Hide box that is unchecked, giving back the axis
        /// and the channel's own color on the main chart and the FFT chart.
        /// </summary>
        private void Hide_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Hide1.IsChecked == false)
                {
                    axisY1.Visibility = Visibility.Visible;
                    RenderableSeries1.SeriesColor = WaveHelper.colorY1;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[0].Visibility = axisY1.Visibility;
                        FFTHelper.sciChart.RenderableSeries[0].SeriesColor = WaveHelper.colorY1;
                    }
                }
                if (Hide2.IsChecked == false)
                {
                    axisY2.Visibility = Visibility.Visible;
                    RenderableSeries2.SeriesColor = WaveHelper.colorY2;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[1].Visibility = axisY2.Visibility;
                        FFTHelper.sciChart.RenderableSeries[1].SeriesColor = WaveHelper.colorY2;
                    }
                }
                if (Hide3.IsChecked == false)
                {
                    axisY3.Visibility = Visibility.Visible;
                    RenderableSeries3.SeriesColor = WaveHelper.colorY3;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[2].Visibility = axisY3.Visibility;
                        FFTHelper.sciChart.RenderableSeries[2].SeriesColor = WaveHelper.colorY3;
                    }
                }
                if (Hide4.IsChecked == false)
                {
                    axisY4.Visibility = Visibility.Visible;
                    RenderableSeries4.SeriesColor = WaveHelper.colorY4;
                    if (FFTHelper.sciChart != null)
                    {
                        FFTHelper.sciChart.YAxes[3].Visibility = axisY4.Visibility;
                        FFTHelper.sciChart.RenderableSeries[3].SeriesColor = WaveHelper.colorY4;
                    }
                }
            }
            catch (Exception ee)
            {
                Ini.WriteLog("Hide_Unchecked: " + ee.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion
        /// <summary>
        /// 某时刻波形取值
        /// </summary>
        public double[] GetYValue(double x)
        {
            // Takes the last sample whose X is at or below x, relying on listX being ascending;
            // for example, X values 0, 1, 2 and x 1.5 give the values at index 1. Empty lists, or
            // an x before the first sample, leave all four values at 0.
            double[] valY = new double[4];
            try
            {
                if (WaveHelper.listX.Count > 0)
                {
                    for (int i = 0; i < WaveHelper.listX.Count; i++)
                    {
                        // The first X past the target ends the scan; each earlier sample
                        // overwrites the result.
                        if (WaveHelper.listX[i] > x)
                            break;
                        else if (WaveHelper.listX[i] <= x)
                        {
                            valY[0] = WaveHelper.listY1[i];
                            valY[1] = WaveHelper.listY2[i];
                            valY[2] = WaveHelper.listY3[i];
                            valY[3] = WaveHelper.listY4[i];
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                Ini.WriteLog("GetYValue: " + ee.Message + "\t" + DateTime.Now.ToString());
            }
            return valY;
        }
        /// <summary>
        /// 某区间范围波形统计
        /// </summary>
        public MinMaxVisible GetMinMaxVisible(double x1, double x2)
        {
            double temp;
            // Swapping makes the range order-free.
            if (x1 > x2)
            {
                temp = x1; x1 = x2;
                x2 = temp;
            }
            // Statistics cover samples with X in [x1, x2] inclusive; the scan stops at the first X
            // above x2, which assumes ascending X.
            MinMaxVisible minMaxVisible = new MinMaxVisible();
            try
            {
                if (WaveHelper.listX.Count > 0)
                {
                    for (int i = 0; i < WaveHelper.listX.Count; i++)
                    {
                        if (WaveHelper.listX[i] > x2)
                            break;
                        else if (WaveHelper.listX[i] >= x1 && WaveHelper.listX[i] <= x2)
                        {
                            // The first sample in range seeds min and max for all channels, so the
                            // starting values of the min/max fields do not matter.
                            if (minMaxVisible.count == 0)
                            {
                                minMaxVisible.minY1 = WaveHelper.listY1[i];
                                minMaxVisible.maxY1 = WaveHelper.listY1[i];
                                minMaxVisible.minY2 = WaveHelper.listY2[i];
                                minMaxVisible.maxY2 = WaveHelper.listY2[i];
                                minMaxVisible.minY3 = WaveHelper.listY3[i];
                                minMaxVisible.maxY3 = WaveHelper.listY3[i];
                                minMaxVisible.minY4 = WaveHelper.listY4[i];
                                minMaxVisible.maxY4 = WaveHelper.listY4[i];
                            }
                            if (minMaxVisible.minY1 > WaveHelper.listY1[i])
                                minMaxVisible.minY1 = WaveHelper.listY1[i];
                            if (minMaxVisible.maxY1 < WaveHelper.listY1[i])
                                minMaxVisible.maxY1 = WaveHelper.listY1[i];
                            if (minMaxVisible.minY2 > WaveHelper.listY2[i])
                                minMaxVisible.minY2 = WaveHelper.listY2[i];
                            if (minMaxVisible.maxY2 < WaveHelper.listY2[i])
                                minMaxVisible.maxY2 = WaveHelper.listY2[i];
                            if (minMaxVisible.minY3 > WaveHelper.listY3[i])
                                minMaxVisible.minY3 = WaveHelper.listY3[i];
                            if (minMaxVisible.maxY3 < WaveHelper.listY3[i])
                                minMaxVisible.maxY3 = WaveHelper.listY3[i];
                            if (minMaxVisible.minY4 > WaveHelper.listY4[i])
                                minMaxVisible.minY4 = WaveHelper.listY4[i];
                            if (minMaxVisible.maxY4 < WaveHelper.listY4[i])
                                minMaxVisible.maxY4 = WaveHelper.listY4[i];

                            // Sums and sums of squares feed the mean and RMS below.
                            minMaxVisible.sumY1 += WaveHelper.listY1[i];
                            minMaxVisible.sumY2 += WaveHelper.listY2[i];
                            minMaxVisible.sumY3 += WaveHelper.listY3[i];
                            minMaxVisible.sumY4 += WaveHelper.listY4[i];

                            minMaxVisible.fsumY1 += WaveHelper.listY1[i] * WaveHelper.listY1[i];
                            minMaxVisible.fsumY2 += WaveHelper.listY2[i] * WaveHelper.listY2[i];
                            minMaxVisible.fsumY3 += WaveHelper.listY3[i] * WaveHelper.listY3[i];
                            minMaxVisible.fsumY4 += WaveHelper.listY4[i] * WaveHelper.listY4[i];

                            minMaxVisible.count++;
                        }
                    }
                    // An empty range divides by 1 rather than 0, leaving the averages equal to the
                    // sums. For example, values 3 and 4 give avg 3.5 and rms sqrt((9 + 16) / 2),
                    // about 3.54.
                    minMaxVisible.avgY1 = minMaxVisible.sumY1 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count);
                    minMaxVisible.avgY2 = minMaxVisible.sumY2 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count);
                    minMaxVisible.avgY3 = minMaxVisible.sumY3 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count);
                    minMaxVisible.avgY4 = minMaxVisible.sumY4 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count);

                    minMaxVisible.rmsY1 = Math.Sqrt(minMaxVisible.fsumY1 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count));
                    minMaxVisible.rmsY2 = Math.Sqrt(minMaxVisible.fsumY2 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count));
                    minMaxVisible.rmsY3 = Math.Sqrt(minMaxVisible.fsumY3 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count));
                    minMaxVisible.rmsY4 = Math.Sqrt(minMaxVisible.fsumY4 / (minMaxVisible.count == 0 ? 1 : minMaxVisible.count));
                }
            }
            catch (Exception ee)
            {
                Ini.WriteLog("GetMinMaxVisible: " + ee.Message + "\t" + DateTime.Now.ToString());
            }
            return minMaxVisible;
        }
        /// <summary>
        /// Returns true as soon as one sample lies inside the visible X range (inclusive) with its
        /// listY value strictly inside the visible range of the given Y axis. listY is indexed in
        /// step with WaveHelper.listX. No such point, or any exception (which is logged), gives
        /// false.
        /// </summary>
        public bool IsExistsPointsInDiagramVisible(List<double> listY, NumericAxis axisY)
        {
            try
            {
                double maxX = Convert.ToDouble(axisX.VisibleRange.Max);
                double minX = Convert.ToDouble(axisX.VisibleRange.Min);
                double maxY = Convert.ToDouble(axisY.VisibleRange.Max);
                double minY = Convert.ToDouble(axisY.VisibleRange.Min);
                for (int i = 0; i < WaveHelper.listX.Count; i++)//要遍历所有数据
                {
                    // X is treated as ascending, so samples to the right of the visible range are
                    // never checked.
                    if (WaveHelper.listX[i] > maxX)
                        break;
                    else if (WaveHelper.listX[i] >= minX && WaveHelper.listX[i] <= maxX
                        && listY[i] > minY && listY[i] < maxY)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ee)
            {
                Ini.WriteLog("IsExistsPointsInDiagramVisible: " + ee.Message + "\t" + DateTime.Now.ToString());
            }
            return false;
        }

    }


}
