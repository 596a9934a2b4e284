/*
 * Handles the wave view's save, compare and cursor buttons. Saving writes the chart to a CSV only
 * while no more than four series are on it. Comparing loads a CSV into the shared WaveHelper lists
 * and appends them to four extra line series bound to the same four Y axes; cancelling removes
 * those extras and rebuilds the lists from the Copy series. The cursor button toggles two vertical
 * lines and a companion window, whose OnChangeSlice event calls waveCursorChange to switch to
 * horizontal lines or to turn the cursor off once the window is hidden. Each handler logs
 * exceptions with a timestamp instead of showing them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Model;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Annotations;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;
using Windows = System.Windows;
using System.IO;
using Excel = BeldeRio.Excel;

namespace BeldeRio
{
    public partial class RunWave : UserControl
    {
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            //save
            string filePath = "";
            // An empty shared X list means no wave is loaded, so the user is told and nothing is
            // saved.
            if (WaveHelper.listX.Count == 0)
            {
                MessageBox.Show(MsgTip.NoPoints);
                return;
            }
            // Four or fewer series means no comparison wave is shown; once WaveCompare_Click has
            // added its four lines the count is eight and saving is refused with a message.
            if (sciChart.RenderableSeries.Count <= 4)
            {
                try
                {
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    // The filter string alternates description and pattern, giving a localized CSV
                    // entry and an all-files entry.
                    saveFileDialog.Filter = LanguageHelper.GetText(className +".Filter")  + "|*.csv" + "|(*.*)" + "|*.*";
                    // The default name stamps the local time as yyyy_MM_dd HH-mm-ss, using hyphens
                    // because colons are not allowed in Windows file names.
                    saveFileDialog.FileName = "Wave_" + String.Format("{0:yyyy_MM_dd HH-mm-ss}", DateTime.Now) + ".csv";
                    // Starts in a folder under the current configuration, named by device model
                    // and address joined with a hyphen.
                    saveFileDialog.InitialDirectory = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + curDeviceModel + "-" + curDeviceAddress;
                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                    {
                        return;
                    }
                    filePath = saveFileDialog.FileName;
                    Excel.SaveWaveCSV(this.sciChart, filePath);
                }
                catch (Exception ex)
                {
                    // Failures in the dialog or the write are only logged; the user sees no
                    // message.
                    Ini.WriteLog("btnSave_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            else
            {
                MessageBox.Show(MsgTip.ContainCompareWave);
            }
        }
        //wave compare
        private void WaveCompare_Click(object sender, RoutedEventArgs e)
        {
            if(WaveHelper.listX.Count==0) { 
            MessageBox.Show(MsgTip.NoPoints);
            return;
            }
            try
            {
                // Fewer than eight series means the compare lines are not on the chart yet, so
                // four are added, one per Y axis, each bound to a shared compare data series. At
                // eight or more they are reused and only emptied, so repeated compares never stack
                // more lines.
                if (sciChart.RenderableSeries.Count < 8)
                {
                    FastLineRenderableSeries lineSerAxis1 = new FastLineRenderableSeries();
                    FastLineRenderableSeries lineSerAxis2 = new FastLineRenderableSeries();
                    FastLineRenderableSeries lineSerAxis3 = new FastLineRenderableSeries();
                    FastLineRenderableSeries lineSerAxis4 = new FastLineRenderableSeries();
                    lineSerAxis1.YAxisId = axisY1.Id;//对应y轴
                    lineSerAxis2.YAxisId = axisY2.Id;
                    lineSerAxis3.YAxisId = axisY3.Id;
                    lineSerAxis4.YAxisId = axisY4.Id;
                    sciChart.RenderableSeries.Add(lineSerAxis1);
                    sciChart.RenderableSeries.Add(lineSerAxis2);
                    sciChart.RenderableSeries.Add(lineSerAxis3);
                    sciChart.RenderableSeries.Add(lineSerAxis4);
                    lineSerAxis1.DataSeries = WaveHelper.series1Cmp;
                    lineSerAxis2.DataSeries = WaveHelper.series2Cmp;
                    lineSerAxis3.DataSeries = WaveHelper.series3Cmp;
                    lineSerAxis4.DataSeries = WaveHelper.series4Cmp;
                }
                else {
                    WaveHelper.series1Cmp.Clear();
                    WaveHelper.series2Cmp.Clear();
                    WaveHelper.series3Cmp.Clear();
                    WaveHelper.series4Cmp.Clear();
                }
             //把选择的文件读进去
                string filePath="";
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = "*.csv|*.csv";
                openFileDialog.InitialDirectory = MainWindow.StartupPath + "\\WaveDatas\\";
                // Only a confirmed choice empties the shared lists; on cancel they keep their
                // contents and filePath stays empty, so File.Exists below is false and no file is
                // read.
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filePath = openFileDialog.FileName;
                    WaveHelper.listX.Clear();
                    WaveHelper.listY1.Clear();
                    WaveHelper.listY2.Clear();
                    WaveHelper.listY3.Clear();
                    WaveHelper.listY4.Clear();
                }
               // 从存储器中恢复波形到tmp listxyz
                if (File.Exists(filePath))
                {
                    // The load is expected to refill the shared lists, which the next check reads.
                    Excel.OpenWaveCSV(this.sciChart, filePath);
                }
                // Each compare series gets listX paired by position with its own Y list.
                if (WaveHelper.listX.Count > 0) { 
                WaveHelper.series1Cmp.Append(WaveHelper.listX, WaveHelper.listY1);                 
                WaveHelper.series2Cmp.Append(WaveHelper.listX, WaveHelper.listY2);                
                WaveHelper.series3Cmp.Append(WaveHelper.listX, WaveHelper.listY3);                 // Append() is much faster than Points.Add(new X_Y(x, y))
                WaveHelper.series4Cmp.Append(WaveHelper.listX, WaveHelper.listY4);
                }
                // Rescales the axes so the loaded wave fits the view.
                ZoomToExtents_Click(null, null);// while ZooMout, when the seriesX small ,the axis large
            }
            catch (Exception ex)
            {
                Ini.WriteLog("WaveCompare_Click" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        private void waveCompareCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The loop drops series from the end until four remain: from eight, i runs 8, 7,
                // 6, 5, giving four removals. The first four series stay because the compare lines
                // are always added after them.
                if (sciChart.RenderableSeries.Count >= 4)//import or read waveData
                {
                    for (int i = sciChart.RenderableSeries.Count; i > 4; i--)
                    {
                        sciChart.RenderableSeries.RemoveAt(sciChart.RenderableSeries.Count - 1);
                    }

                    WaveHelper.series1Cmp.Clear();//clear compareSeries
                    WaveHelper.series2Cmp.Clear();
                    WaveHelper.series3Cmp.Clear();
                    WaveHelper.series4Cmp.Clear();
                    // Loading a compare file overwrote the shared lists, so they are rebuilt from
                    // the Copy series; X comes from series1Copy alone and serves all four Y lists.
                    WaveHelper.listX = WaveHelper.series1Copy.XValues.ToList();//reset tmplist to series
                    WaveHelper.listY1 = WaveHelper.series1Copy.YValues.ToList();
                    WaveHelper.listY2 = WaveHelper.series2Copy.YValues.ToList();
                    WaveHelper.listY3 = WaveHelper.series3Copy.YValues.ToList();
                    WaveHelper.listY4 = WaveHelper.series4Copy.YValues.ToList();
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("waveCompareCancel_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        private void waveCursor_Click(object sender, RoutedEventArgs e)
        {
            try { 
            if(WaveHelper.listX.Count==0) { 
            MessageBox.Show(MsgTip.NoPoints);
            return;
            }
            SliceGrid.IsSpaceFixed = false; 
            // The button's border doubles as the on/off state: a fully transparent white border
            // means the cursor is off. Brushes are compared through ToString, which gives the
            // colour as text, since a newly created brush never equals another by reference.
            if (waveCursor.BorderBrush.ToString() == (new SolidColorBrush(Color.FromArgb(0, 255, 255, 255))).ToString()) { 
            sciChart.MouseMove += SciChart_MouseMove;
            waveCursor.Background = new SolidColorBrush(Color.FromArgb(0xff, 0xc2, 0xe0, 0xff));
            waveCursor.BorderBrush = new SolidColorBrush(Color.FromArgb(0xff, 0x33, 0x99, 0xff));
            // A line outside the visible X range is moved to a third of the span from its edge;
            // for a range of 0 to 90, slice1 goes to 30 and slice2 to 60. A line already in view
            // keeps its place.
            if (Convert.ToDouble(slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max))//first occurs annotation 1/3 Left
            {
                slice1.X1 = Convert.ToDouble(axisX.VisibleRange.Min) + (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3;
            }
            if (Convert.ToDouble(slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
            {//occurs annotation 1/3 Right
                slice2.X1 = Convert.ToDouble(axisX.VisibleRange.Max) - (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3;
            }
            slice1.Show();
            slice2.Show();
            // The cursor window reads slice1's place, so it opens once the lines are placed.
            cursorform = new WaveCursorForm();
            cursorform.Owner = win;
            cursorform.WindowStartupLocation = WindowStartupLocation.CenterOwner;
           
            // The window's OnChangeSlice event routes back to waveCursorChange, which also handles
            // the window being hidden.
            cursorform.OnChangeSlice += waveCursorChange;
            cursorform.Show();
            // Opening and comparing stay disabled while the cursor is on, and are enabled again
            // when it is switched off here or in waveCursorChange.
            btnOpen.IsEnabled = false;
            waveCompare.IsEnabled = false;           
            }
            else
            {
                // Unsubscribing with a new delegate works because delegates with the same target
                // and method compare equal.
                this.sciChart.MouseMove -= new System.Windows.Input.MouseEventHandler(SciChart_MouseMove);
                // The window is hidden, not closed; the next switch-on creates a new one.
                cursorform.Hide();
                // Restores the transparent white border that the check above reads as off.
                waveCursor.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
                waveCursor.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
                slice1.Hide();
                slice2.Hide();
                slice3.Hide();
                slice4.Hide();
                btnOpen.IsEnabled = true;
                waveCompare.IsEnabled = true;
            }

        }
            catch (Exception ex)
                  {
                      Ini.WriteLog("waveCursor_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
                  }
        }
        //Handle
        public void  waveCursorChange()
        {
            try
            {
                // A null or hidden cursor window is treated as the cursor being switched off, so
                // the same off state as in waveCursor_Click is restored, without touching the
                // window.
                if (cursorform == null || cursorform.IsVisible == false)
                {
                    waveCursor.Background = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
                    waveCursor.BorderBrush = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
                    slice1.Hide();
                    slice2.Hide();
                    slice3.Hide();
                    slice4.Hide();
                    this.sciChart.MouseMove -= new System.Windows.Input.MouseEventHandler(SciChart_MouseMove);
                    btnOpen.IsEnabled = true;
                    waveCompare.IsEnabled = true;
                  
                    return;

                }
                // When vertical lines are not selected, the two horizontal lines are placed at a
                // third and two thirds of the first Y axis's visible range every time, not only
                // when out of view; a range of -10 to 20 puts slice3 at 0 and slice4 at 10.
                if (SliceGrid.IsVerticalSelected == false)
                {
                   
                    slice3.Y1 = Convert.ToDouble(axisY1.VisibleRange.Min) + (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 3;
                    slice4.Y1 = Convert.ToDouble(axisY1.VisibleRange.Max) - (Convert.ToDouble(axisY1.VisibleRange.Max) - Convert.ToDouble(axisY1.VisibleRange.Min)) / 3;
                    slice3.Width = 2000;
                    slice4.Width = 2000;
                    slice3.Show();
                    slice4.Show();
                    slice1.Hide();
                    slice2.Hide();
                }
                else
                {
                    // Vertical mode repeats the placement rule from waveCursor_Click and hides the
                    // horizontal lines.
                    if (Convert.ToDouble(slice1.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice1.X1) > Convert.ToDouble(axisX.VisibleRange.Max))//first occurs annotation 1/3 Left
                    {
                        slice1.X1 = Convert.ToDouble(axisX.VisibleRange.Min) + (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3;
                    }
                    if (Convert.ToDouble(slice2.X1) < Convert.ToDouble(axisX.VisibleRange.Min) || Convert.ToDouble(slice2.X1) > Convert.ToDouble(axisX.VisibleRange.Max))
                    {//occurs annotation 1/3 Right
                        slice2.X1 = Convert.ToDouble(axisX.VisibleRange.Max) - (Convert.ToDouble(axisX.VisibleRange.Max) - Convert.ToDouble(axisX.VisibleRange.Min)) / 3;
                    }
                    slice1.Show();
                    slice2.Show();
                    slice3.Hide();
                    slice4.Hide();
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("waveCursorChange: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
    }
}
