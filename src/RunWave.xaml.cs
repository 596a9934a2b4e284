/*
 * Samples four channels from the device chosen in a drop-down and plots them on a SciChart chart,
 * with scale pickers, colour and parameter pickers, and settings kept in the project's config
 * file. The constructor sets the sample time by device type, restores saved settings, loads
 * localized text, attaches handlers to three timers shared through WaveHelper, and fills the
 * device list, which in turn starts sampling. On each tick of the 60 ms wave timer, OnRunWave
 * takes a batch from WaveData and adds it to the chart series and to WaveHelper's size-capped
 * point lists. Before a trigger it hands the batch to OnTrigger; after a trigger it stops and
 * saves once enough points follow. Every 500 ms axisTimer_Changed rebuilds the per-grid scale
 * choices, and closing the main window writes the control settings back and empties the shared
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Abt.Controls.SciChart.ChartModifiers;
using System.Reflection;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Visuals.Axes;
using BeldeRio.Communication;

namespace BeldeRio
{
    /// <summary>
    /// RunWave.xaml 的交互逻辑
    /// </summary>
    public partial class RunWave : UserControl
    {
        /// <summary>
        /// Field initializers run inside the constructor, so this gives this class's name; it
        /// prefixes every language key and config key below.
        /// </summary>
        private string className = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private List<double> cmbLi = new List<double>();
        private MainWindow win;

        private WaveData WaveData = new WaveData();

        /// <summary>
        /// Scratch lists reused on every tick: index 0 holds x values and indexes 1 to 4 hold
        /// channels 1 to 4.
        /// </summary>
        private List<List<double>> temp = new List<List<double>>() { new List<double>(), new List<double>(), new List<double>(), new List<double>(), new List<double>() };
        /// <summary>
        /// When set, holds references to the live WaveHelper lists rather than copies; it is built
        /// before a trigger and dropped once a triggered capture is saved.
        /// </summary>
        private List<List<double>> TempWave;//波形数据保存

        /// <summary>
        /// Defaults only; OnSetLanguage replaces these three with localized text.
        /// </summary>
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";

        private List<List<double>> waveList = new List<List<double>>() { new List<double>(), new List<double>(), new List<double>(), new List<double>(), new List<double>() };

        private DataTable dtSet;

        /// <summary>
        /// Counts consecutive ticks that returned no data; any non-empty batch resets it.
        /// </summary>
        private int OnRunWaveCount;

        private WaveCursorForm cursorform;
        private WaveFFT FFTForm;

        private int startindex;
        private double edgeVal;
        private double edgeIndex;
        private double diff;
        private bool IsRisingEdge;
        private bool IsFallingEdge;

        public RunWave()
        {
            InitializeComponent();
            // A device type other than these two leaves SampleTime unchanged.
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)//风见鸡
            {
                SampleTime = 0.125;
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)//完整版
            {
                SampleTime = 0.5;
            }
            CreateDataSetAndSeries();
            InitializeWaveSettings();  //设置下拉框颜色
            // Must run before the device list is filled, because the online and offline strings
            // become part of each item's text.
            OnSetLanguage();

            // Closing the main window runs win_Closed, which saves this control's settings.
            win = System.Windows.Application.Current.MainWindow as MainWindow;
            win.Closed += win_Closed;



            // The timers are shared through WaveHelper; here only intervals and handlers are set,
            // and nothing is started.
            WaveHelper.waveTimer.Interval = TimeSpan.FromMilliseconds(60);
            WaveHelper.waveTimer.Tick += OnRunWave;

            WaveHelper.LongClickTimer.Interval = TimeSpan.FromMilliseconds(50);
            WaveHelper.LongClickTimer.Tick += new EventHandler(LongClickTimer_Tick);

            WaveHelper.axisTimer.Interval = TimeSpan.FromMilliseconds(500);
            WaveHelper.axisTimer.Tick += new EventHandler(axisTimer_Changed);

            {
                // With a null sender the fill method also runs the selection handler itself. The
                // DropDownOpened handler is attached only after this first fill.
                cbCurDevice_DropDownOpened(null, null);
                cbCurDevice_SelectionChanged(null, null);
                cbCurDevice.DropDownOpened += cbCurDevice_DropDownOpened;
            }
        }

        public void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            // While sampling is running, the list is left as it is so the selected device cannot
            // change during a capture.
            if (WaveHelper.waveTimer.IsEnabled == true)
            {
                return;
            }
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }
            // Detached so that clearing and refilling the items does not fire the selection
            // handler, which would restart sampling.
            cbCurDevice.SelectionChanged -= cbCurDevice_SelectionChanged;
            string tmp = "";
            string lastTmp = "";
            if (cbCurDevice.SelectedItem != null)
            {
                lastTmp = cbCurDevice.SelectedItem.ToString();
            }
            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)//无论设备是否在线
            {
                // Items follow deviceID order, one per device, e.g. model M at address 3 gives
                // "M-3：" followed by the online or offline text.
                tmp = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + (MainWindow.curConfigData.deviceID[i].deviceAddress).ToString() + "：";

                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    tmp += online;
                    cbCurDevice.Items.Add(tmp);
                }
                else
                {
                    tmp += offline;
                    cbCurDevice.Items.Add(tmp);
                }

                // The previous selection is matched by its text up to the full-width colon, so a
                // device that went online or offline stays selected.
                if (lastTmp.StartsWith(tmp.Substring(0, tmp.LastIndexOf("：") + 1)))
                {
                    cbCurDevice.SelectedItem = tmp;
                }
            }
            // Falls back to the first device when nothing was selected before or the earlier
            // device is no longer listed.
            if (cbCurDevice.SelectedItem == null)
            {
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += cbCurDevice_SelectionChanged;
            // A null sender marks a call from code. Because the event was detached while the
            // selection was set, the handler is run explicitly here.
            if (sender == null)
            {
                cbCurDevice_SelectionChanged(null, null);
            }
        }

        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Covers the moment after the items are cleared, when there is no selection to act on.
            if (cbCurDevice.SelectedItem == null)
            {
                return;
            }
            //设置通道
            UpdateWaveChannel();

            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)//风见鸡
            {
                SampleTime = 0.125;
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)//完整版
            {
                SampleTime = 0.5;
            }

            // SelectedIndex maps straight into deviceID because the list holds exactly one item
            // per device, in the same order.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
            // The channels, sample time, address and model are set before sampling starts on the
            // new device.
            StartSample();
        }


        /// <summary>
        /// Runs on every 60 ms tick of the wave timer, so all chart and list updates happen on the
        /// UI thread.
        /// </summary>
        private void OnRunWave(object sender, EventArgs e)   //显示采样波形
        {

            try
            {
                BeldeRio.Communication.Ch_Data[] ddata = WaveData.SyncData();
                #region --------无数据-------
                // Continuous mode gives up after 81 empty ticks in a row, about 4.9 s at 60 ms.
                // Single mode treats 21 empty ticks (about 1.3 s) as the end of a capture once any
                // points have arrived, and otherwise waits for the same 81 ticks.
                if (ddata.Length == 0)  //如果取得的数据为空，连续多次后停止采样，并给与消息提示
                {
                    if (WaveHelper.IsSingleSample == false)
                    {
                        if (++OnRunWaveCount > 80)
                        {
                            StopSuccessionSample_Click(null, null);
                            MessageBox.Show(MsgTip.NoDataToWave);
                            OnRunWaveCount = 0;
                        }
                    }
                    else
                    {
                        if (++OnRunWaveCount > 20)
                        {
                            if (WaveHelper.listX.Count != 0)
                            {
                                StopSingleSample_Click(null, null);
                                ZoomToExtents_Click(null, null);
                                MessageBox.Show(MsgTip.SingleSampleComplete);
                                OnRunWaveCount = 0;
                            }
                            else if (OnRunWaveCount > 80)
                            {
                                StopSingleSample_Click(null, null);
                                ZoomToExtents_Click(null, null);
                                MessageBox.Show(MsgTip.NoDataToWave);
                                OnRunWaveCount = 0;
                            }
                        }
                    }
                    ddata = null;
                    return;
                }
                // Only consecutive empty ticks count toward the limits above.
                OnRunWaveCount = 0;
                #endregion
                //list更新
                for (int i = 0; i < temp.Count; i++)
                {
                    temp[i].Clear();
                }
                // Null entries are skipped in all five lists together, so the x list and the
                // channel lists stay the same length.
                for (int i = 0; i < ddata.Length; i++)
                {
                    if (ddata[i] != null)
                    {
                        temp[0].Add(ddata[i].x);
                        temp[1].Add(ddata[i].ch1);
                        temp[2].Add(ddata[i].ch2);
                        temp[3].Add(ddata[i].ch3);
                        temp[4].Add(ddata[i].ch4);
                    }
                }

                #region//更新图表数据
                using (sciChart.SuspendUpdates())//调用sciChart.SuspendUpdates()提高图表性能
                {
                    // All four series share the x values in temp[0], so every channel is plotted
                    // against the same sample positions.
                    WaveHelper.series1.Append(temp[0], temp[1]);
                    WaveHelper.series2.Append(temp[0], temp[2]);
                    WaveHelper.series3.Append(temp[0], temp[3]);
                    WaveHelper.series4.Append(temp[0], temp[4]);

                    // Trims from the front so the lists end exactly at the cap; e.g. with a cap of
                    // 1000, 950 stored points and a batch of 80, 80 - (1000 - 950) = 30 points are
                    // removed, leaving 920 + 80 = 1000.
                    if ((WaveHelper.listX.Count + temp[0].Count) > WaveHelper.maxFifoSize)  //如果原来的LIST和新增的数据大于WaveHelper.maxFifoSize，必须先删除LIST数据
                    {
                        //RemoveRange(开始索引值(默认为0), 删除个数);
                        int nRemoveCount = temp[0].Count - (WaveHelper.maxFifoSize - WaveHelper.listX.Count);
                        // The same count is removed from every list, keeping index i aligned
                        // across x and all channels.
                        WaveHelper.listX.RemoveRange(0, nRemoveCount);
                        WaveHelper.listY1.RemoveRange(0, nRemoveCount);
                        WaveHelper.listY2.RemoveRange(0, nRemoveCount);
                        WaveHelper.listY3.RemoveRange(0, nRemoveCount);
                        WaveHelper.listY4.RemoveRange(0, nRemoveCount);
                    }
                    WaveHelper.listX.AddRange(temp[0]);
                    WaveHelper.listY1.AddRange(temp[1]);
                    WaveHelper.listY2.AddRange(temp[2]);
                    WaveHelper.listY3.AddRange(temp[3]);
                    WaveHelper.listY4.AddRange(temp[4]);
                }
                #endregion

                // Before a trigger, each new batch is checked for a trigger; after one, the code
                // only checks whether the capture can end.
                if (!trSelect.IsTriggeredCondSelect)
                {
                    //非触发波形的波形数据保存
                    if (TempWave == null)
                    {
                        // Adds the shared lists themselves, so TempWave follows every later append
                        // and trim without copying.
                        TempWave = new List<List<double>>();
                        TempWave.Add(WaveHelper.listX);
                        TempWave.Add(WaveHelper.listY1);
                        TempWave.Add(WaveHelper.listY2);
                        TempWave.Add(WaveHelper.listY3);
                        TempWave.Add(WaveHelper.listY4);
                    }
                    #region---------判断是否触发---------
                    OnTrigger(temp);
                    #endregion
                }
                else
                {
                    #region----------到采样结束-----------
                    // The capture ends when more than 1000 points follow the trigger index, or
                    // when the newest x is at least a third of the visible X span past the point
                    // just before it; e.g. with a span of 3000 and that point at x = 500, it ends
                    // once x reaches 1500.
                    if (WaveHelper.listX.Count - trSelect.currentTriggeredIndex > 1000 ||
                        WaveHelper.listX[(int)trSelect.currentTriggeredIndex - 1] + Convert.ToDouble(axisX.VisibleRange.Diff) / 3 <= WaveHelper.listX[WaveHelper.listX.Count - 1])
                    {
                        // Cursor slice2 marks the trigger position. Sampling then stops, the
                        // single-sample buttons return to their idle state, and the capture is
                        // saved.
                        slice2.Show();
                        slice2.X1 = WaveHelper.listX[(int)trSelect.currentTriggeredIndex - 1];
                        StopSuccessionSample_Click(null, null);
                        StopSingleSample.Visibility = Visibility.Hidden;
                        SingleSample.Visibility = Visibility.Visible;

                        btnSave_Click(null, null);

                        // Clearing TempWave empties only its list of references and leaves the
                        // WaveHelper data untouched; setting it to null lets the next untriggered
                        // batch rebuild it.
                        TempWave.Clear();
                        TempWave = null;
                    }
                    #endregion
                }
                ddata = null;
            }
            catch (Exception exp)
            {
                // Errors are logged and the tick ends, but the timer keeps running, so the next
                // tick tries again.
                Ini.WriteLog("OnRunWave：" + exp.Message + "\t" + DateTime.Now.ToString());
            }

        }



        /// <summary>
        /// Runs every 500 ms and shows each axis's current visible span, rounded by
        /// Common.RoundToCmb, as the selected value of its scale picker.
        /// </summary>
        private void axisTimer_Changed(object sender, EventArgs e)
        {
            double Y1Cell = Common.RoundToCmb(Convert.ToDouble(axisY1.VisibleRange.Diff));
            double Y2Cell = Common.RoundToCmb(Convert.ToDouble(axisY2.VisibleRange.Diff));
            double Y3Cell = Common.RoundToCmb(Convert.ToDouble(axisY3.VisibleRange.Diff));
            double Y4Cell = Common.RoundToCmb(Convert.ToDouble(axisY4.VisibleRange.Diff));

            // A fixed 1-2-5 ladder rebuilt on each tick, so spans added on earlier ticks do not
            // pile up.
            WaveHelper.cmbList = new List<double>() { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000,
                                                        2000000, 5000000, 10000000, 20000000, 50000000, 100000000, 200000000, 500000000,1000000000,2000000000,5000000000,10000000000};
            WaveHelper.cmbList.Add(Y1Cell);
            WaveHelper.cmbList.Add(Y2Cell);
            WaveHelper.cmbList.Add(Y3Cell);
            WaveHelper.cmbList.Add(Y4Cell);
            // Sorting and Distinct put the current spans in order among the fixed steps; a rounded
            // span already in the ladder, such as 50, appears only once.
            WaveHelper.cmbList.Sort();
            WaveHelper.cmbList = WaveHelper.cmbList.Distinct().ToList<double>();

            WaveHelper.wiX = Common.ToDouble(axisX.VisibleRange.Diff);
            // The X scale picker is changed only while sampling is stopped, with its selection
            // handler detached so setting Text and ItemsSource does not act as a user choice.
            if (!WaveHelper.waveTimer.IsEnabled)
            {
                EachXCell.SelectionChanged -= EachXCell_SelectionChanged;

                EachXCell.IsEnabled = false;
                EachXCell_DropDownOpened(null, null);
                // The width is cut to a whole number before it is shown or added to the X choices.
                double wiXInt = (int)Common.ToDouble(Convert.ToDouble(axisX.VisibleRange.Diff));

                if (wiXInt < WaveHelper.TimeTick * 2)
                {
                    EachXCell.Text = (WaveHelper.TimeTick * 2).ToString();
                }
                // The current width joins the X choices, and sorting keeps the list ascending.
                WaveHelper.cmbListX.Add(wiXInt);
                WaveHelper.cmbListX.Sort();
                EachXCell.ItemsSource = WaveHelper.cmbListX;
                EachXCell.Text = wiXInt.ToString();
            }

            // All four Y pickers share one list; only their Text differs, with each showing its
            // own axis span.
            cmbCellY1.ItemsSource = WaveHelper.cmbList;
            cmbCellY2.ItemsSource = WaveHelper.cmbList;
            cmbCellY3.ItemsSource = WaveHelper.cmbList;
            cmbCellY4.ItemsSource = WaveHelper.cmbList;
            cmbCellY1.Text = Y1Cell.ToString();
            cmbCellY2.Text = Y2Cell.ToString();
            cmbCellY3.Text = Y3Cell.ToString();
            cmbCellY4.Text = Y4Cell.ToString();

        }


        /// <summary>
        /// Loads message text from "RunWave.&lt;key&gt;" entries; the frequency and amplitude
        /// labels come from the WaveFFT keys instead.
        /// </summary>
        public void OnSetLanguage()
        {
            #region------提示信息--------
            MsgTip.WaveCannotCompare = LanguageHelper.GetText(className + ".WaveCannotCompare");
            MsgTip.NoDataToWave = LanguageHelper.GetText(className + ".NoDataToWave");
            MsgTip.SingleSampleComplete = LanguageHelper.GetText(className + ".SingleSampleComplete");
            MsgTip.FreqRange = LanguageHelper.GetText(className + ".FreqRange");
            MsgTip.ContainCompareWave = LanguageHelper.GetText(className + ".ContainCompareWave");
            MsgTip.NonDisconnect = LanguageHelper.GetText(className + ".NonDisconnect");
            MsgTip.NoPoints = LanguageHelper.GetText(className + ".NoPoints");
            MsgTip.SaveSuccess = LanguageHelper.GetText(className + ".SaveSuccess");
            MsgTip.PortError = LanguageHelper.GetText(className + ".PortError");
            MsgTip.ParaNotSame = LanguageHelper.GetText(className + ".ParaNotSame");
            MsgTip.MoreThan4Series = LanguageHelper.GetText(className + ".MoreThan4Series");
            MsgTip.Channel = LanguageHelper.GetText(className + ".Channel");
            MsgTip.WillEnter = LanguageHelper.GetText(className + ".WillEnter");
            MsgTip.Status = LanguageHelper.GetText(className + ".Status");
            MsgTip.Enter = LanguageHelper.GetText(className + ".Enter");
            MsgTip.WaveWillEnterTrigger = LanguageHelper.GetText(className + ".WaveWillEnterTrigger");
            MsgTip.WaveEnterTrigger = LanguageHelper.GetText(className + ".WaveEnterTrigger");
            MsgTip.Frequent = LanguageHelper.GetText("WaveFFT.Frequent");
            MsgTip.Amptitude = LanguageHelper.GetText("WaveFFT.Amptitude");
            #endregion

            // Relabels the controls under GridRunWave, then the device-status strings. Earlier
            // list items keep their old status text, but selection matching compares only the part
            // up to the colon, so it still works.
            LanguageHelper.SetLanguage(GridRunWave.Children, className);
            disConnect = LanguageHelper.GetText(className + ".disConnect");
            online = LanguageHelper.GetText(className + ".online");
            offline = LanguageHelper.GetText(className + ".offline");
        }

        /// <summary>
        /// Saves settings as "RunWave.&lt;control name&gt;" keys in
        /// &lt;configPath&gt;\&lt;configName&gt;\&lt;configName&gt;.encpj, the same file
        /// InitializeWaveSettings reads.
        /// </summary>
        private void win_Closed(object sender, EventArgs e)
        {
            try
            {
                string configFile = MainWindow.curConfigData.configPath + @"\" + MainWindow.curConfigData.configName + @"\" + MainWindow.curConfigData.configName + ".encpj";
                Ini.IniWriteValue(className + "." + tbFreq.Name, tbFreq.Text, configFile);
                Ini.IniWriteValue(className + "." + EachXCell.Name, EachXCell.SelectedIndex.ToString(), configFile);

                Ini.IniWriteValue(className + "." + cmbColor1.Name, cmbColor1.SelectedIndex.ToString(), configFile);
                Ini.IniWriteValue(className + "." + cmbColor2.Name, cmbColor2.SelectedIndex.ToString(), configFile);
                Ini.IniWriteValue(className + "." + cmbColor3.Name, cmbColor3.SelectedIndex.ToString(), configFile);
                Ini.IniWriteValue(className + "." + cmbColor4.Name, cmbColor4.SelectedIndex.ToString(), configFile);

                // The checkbox value is stored inverted: checked writes "0" and unchecked writes
                // "1", which InitializeWaveSettings reads back the same way.
                Ini.IniWriteValue(className + "." + Hide1.Name, Hide1.IsChecked.Value ? "0" : "1", configFile);
                Ini.IniWriteValue(className + "." + Hide2.Name, Hide2.IsChecked.Value ? "0" : "1", configFile);
                Ini.IniWriteValue(className + "." + Hide3.Name, Hide3.IsChecked.Value ? "0" : "1", configFile);
                Ini.IniWriteValue(className + "." + Hide4.Name, Hide4.IsChecked.Value ? "0" : "1", configFile);

                Ini.IniWriteValue(className + "." + cmbPara1.Name, cmbPara1.SelectedIndex.ToString(), configFile);
                Ini.IniWriteValue(className + "." + cmbPara2.Name, cmbPara2.SelectedIndex.ToString(), configFile);
                Ini.IniWriteValue(className + "." + cmbPara3.Name, cmbPara3.SelectedIndex.ToString(), configFile);
                Ini.IniWriteValue(className + "." + cmbPara4.Name, cmbPara4.SelectedIndex.ToString(), configFile);

                Ini.IniWriteValue(className + "." + cmbCellY1.Name, cmbCellY1.Text, configFile);
                Ini.IniWriteValue(className + "." + cmbCellY2.Name, cmbCellY2.Text, configFile);
                Ini.IniWriteValue(className + "." + cmbCellY3.Name, cmbCellY3.Text, configFile);
                Ini.IniWriteValue(className + "." + cmbCellY4.Name, cmbCellY4.Text, configFile);

                // Empties the shared point lists after the settings are written, since WaveHelper
                // outlives this control's handlers.
                WaveHelper.listX.Clear();
                WaveHelper.listY1.Clear();
                WaveHelper.listY2.Clear();
                WaveHelper.listY3.Clear();
                WaveHelper.listY4.Clear();
            }
            catch (Exception exp)
            {
                Ini.WriteLog("win_Closed: " + exp.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Sets the buttons to the idle state (start shown, stop hidden) and restores saved picker
        /// indexes and checkbox states. Any exception is logged and skips every step after it.
        /// </summary>
        private void InitializeWaveSettings()
        {
            try
            {
                StartSuccessionSample.Visibility = Visibility.Visible;
                StopSuccessionSample.Visibility = Visibility.Hidden;

                SingleSample.Visibility = Visibility.Visible;
                StopSingleSample.Visibility = Visibility.Hidden;
                string configFile = MainWindow.curConfigData.configPath + @"\" + MainWindow.curConfigData.configName + @"\" + MainWindow.curConfigData.configName + ".encpj";

                cmbColor1.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbColor1.Name, configFile));
                cmbColor2.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbColor2.Name, configFile));
                cmbColor3.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbColor3.Name, configFile));
                cmbColor4.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbColor4.Name, configFile));

                cmbPara1.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbPara1.Name, configFile));
                cmbPara2.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbPara2.Name, configFile));
                cmbPara3.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbPara3.Name, configFile));
                cmbPara4.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + cmbPara4.Name, configFile));

                slice1.Hide();
                slice2.Hide();   //隐藏游标

                slice3.Hide();
                slice4.Hide();   //隐藏游标
                // Only a stored "0" checks the box, so a missing or different value leaves it
                // unchecked.
                Hide1.IsChecked = Ini.IniReadValue(className + "." + Hide1.Name, configFile) == "0" ? true : false;
                Hide2.IsChecked = Ini.IniReadValue(className + "." + Hide2.Name, configFile) == "0" ? true : false;
                Hide3.IsChecked = Ini.IniReadValue(className + "." + Hide3.Name, configFile) == "0" ? true : false;
                Hide4.IsChecked = Ini.IniReadValue(className + "." + Hide4.Name, configFile) == "0" ? true : false;

                // With autorange off, the X axis stays at 0 to TimeTick × FifoSize; e.g. a tick of
                // 0.5 and 2000 points give 0 to 1000.
                this.axisX.AutoRange = AutoRange.Never;
                this.axisX.VisibleRange.SetMinMax(0, WaveHelper.TimeTick * WaveHelper.FifoSize);

                WaveHelper.wiX = Convert.ToDouble(this.axisX.VisibleRange.Diff);//当前X轴总长度

                #region------自定义格的刻度列表------

                // The first ladder ends at 200000000; axisTimer_Changed later replaces it with a
                // longer one ending at 10000000000.
                WaveHelper.cmbList = new List<double>() { 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000, 20000, 50000, 100000, 200000, 500000, 1000000,
                                                            2000000, 5000000, 10000000, 20000000, 50000000, 100000000, 200000000};
                #endregion
                SelectChanel.Visibility = Visibility.Collapsed;
            }
            catch (Exception exp)
            {
                Ini.WriteLog("InitializeWaveSettings: " + exp.Message + "\t" + DateTime.Now.ToString());
            }
        }

    }
}
