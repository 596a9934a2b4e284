/*
 * Reads and writes a servo or inverter's gain-tuning parameters over Modbus and samples three
 * monitor values into a grid. Selecting a device builds the path to that device's parameter
 * database and binds the GainAdjust rows, sorted by ID, to the page's combo boxes and text boxes
 * by position. It then queues reads for all of them. One DispatcherTimer drains three queues one
 * command per tick: reads first, then writes, then the cyclic state reads. The Modbus callbacks
 * restart the timer, so the next command goes out after the reply. Button handlers queue reads or
 * mark items for writing, and paraCheck turns marked items into write commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using BeldeRio.Comnunication;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace BeldeRio
{
    public partial class GainAdjustPage : Window
    {
        /// <summary>
        /// One entry per GainAdjust row, bound to controls by index in paraLoad; the button
        /// handlers work on fixed index ranges 0-1, 2-17, 18-19, 20-25 and 26-30.
        /// </summary>
        List<GainItem> gainTab = new List<GainItem>();
        /// <summary>
        /// Holds F1042, F1043 and F1045 in that order; state fills their currentVal and tick copies
        /// them into monitorTab by index.
        /// </summary>
        List<ParaTab> monitorItem = new List<ParaTab>();
        /// <summary>
        /// Set on every device selection; Closing uses the address as the Modbus slave address,
        /// cast to byte.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;
        /// <summary>
        /// Set by the Modbus callbacks and shown by tick; while it is non-empty, tick shows it
        /// before sending any queued command.
        /// </summary>
        String msg = "";
        /***************** 获取指令队列 *****************/
        List<Comnunication.GetCmd> getCommand = new List<Comnunication.GetCmd>();
        /***************** 设置指令队列 *****************/
        List<Comnunication.sendCmd> sendCommand = new List<Comnunication.sendCmd>();
        /***************** 伺服状态指令队列 *****************/
        List<Comnunication.GetCmd> getState = new List<Comnunication.GetCmd>();
        /// <summary>
        /// Rows shown in MonitorGrid, one per complete pass over getState.
        /// </summary>
        ObservableCollection<MonitorPara> monitorTab = new ObservableCollection<MonitorPara>();
        /// <summary>
        /// The 31 rectangles of the rigidity bar, in left-to-right order.
        /// </summary>
        List<Rectangle> recList = new List<Rectangle>();

        /// <summary>
        /// Starts at 20 ms; Start_Click changes the interval, and the new value then also paces
        /// later reads and writes.
        /// </summary>
        private DispatcherTimer Timer;
        public delegate ParaTab ItemGet(string fun);
        private ItemGet GET;
        /// <summary>
        /// count numbers the monitor samples; stageSysCount indexes the next getState command;
        /// rigidFlag asks tick to redraw the bar after F0801 is read.
        /// </summary>
        int count = 0;
        int stageSysCount = 0;
        bool rigidFlag = false;
        /// <summary>
        /// Default texts, replaced by OnSetLanguage.
        /// </summary>
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";
        /// <summary>
        /// Construction order matters. The bar needs GradRectBar from InitializeComponent, and GET
        /// must be set before the device list is filled, because the selection handler passes GET
        /// on.
        /// </summary>
        public GainAdjustPage(ItemGet get)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.02);
            Timer.Tick += tick;
            Timer.Stop();
            InitializeComponent();
            // Builds the 31 bar rectangles, which needs the grid created by InitializeComponent.
            GainAdjustPage_Loaded();
            Closing += GainAdjustPage_Closing;
            OnSetLanguage();
            GET = new ItemGet(get);
            cbCurDevice.DropDownOpened += cbCurDevice_DropDownOpened;
            // A null sender marks the first fill, which makes the handler load the selected device
            // at once.
            cbCurDevice_DropDownOpened(null, null);

        }

        /// <summary>
        /// Stops polling and nulls the queues, so Modbus replies that arrive later return early in
        /// getResult and setingResult.
        /// </summary>
        private void GainAdjustPage_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Timer.Stop();
            gainTab.Clear();
            monitorItem.Clear();
            getCommand.Clear();
            sendCommand.Clear();
            monitorTab.Clear();
            recList.Clear();
            ((MainWindow)System.Windows.Application.Current.MainWindow).Focus();
            gainTab = null;
            monitorItem = null;
            getCommand = null;
            sendCommand = null;
            monitorTab = null;
            recList = null;
            getState = null;
            // After ModbusCommand.close, the current device address is set and 0x00 is written to
            // register 5124 with no callback, the same write RunStop queues.
            Comnunication.ModbusCommand.close();
            Comnunication.ModbusCommand.addr = (byte)curDeviceAddress;
            Comnunication.ModbusCommand.write(null, 5124, 0x00);
            MainWindow.GainAdjustDlg.Clear();
        }

        /// <summary>
        /// Loads the language texts into the shared MsgTip fields and into this window's status
        /// strings, so they must run before the device list is built.
        /// </summary>
        public void OnSetLanguage()
        {
            MsgTip.ErrorParaInput = LanguageHelper.GetText("GainAdjustPage.ErrorParaInput");
            MsgTip.ValOutOfRange = LanguageHelper.GetText("GainAdjustPage.ValOutOfRange");
            MsgTip.ParaReadSuccess = LanguageHelper.GetText("GainAdjustPage.ParaReadSuccess");
            MsgTip.MotorInRunning = LanguageHelper.GetText("GainAdjustPage.MotorInRunning");
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");

            this.Title = LanguageHelper.GetText("GainAdjustPage.GainAdjustPage");
            // The declaring type's name ("GainAdjustPage") is passed as the key prefix for the
            // grid's child controls.
            LanguageHelper.SetLanguage(this.gridGainAdjustPage.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        /// <summary>
        /// Rebuilds the device list every time it opens, so each entry's online or offline text
        /// reflects the current config.
        /// </summary>
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            // With no devices the list is emptied and the selection handler is not touched.
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }
            // Unhooked while the items are rebuilt, so clearing and re-adding does not reload the
            // database or queue reads.
            cbCurDevice.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cbCurDevice_SelectionChanged);
            String devItem = "";
            String tempItem = "";
            if (cbCurDevice.SelectedItem != null)
            {
                tempItem = cbCurDevice.SelectedItem.ToString();
            }
            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                // Entry text is model, "-", address, a full-width "：" and the status; for example
                // model "M" at address 3 gives "M-3：" followed by the online text.
                devItem = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    devItem += online;
                    cbCurDevice.Items.Add(devItem);
                }
                else
                {
                    devItem += offline;
                    cbCurDevice.Items.Add(devItem);
                }
                // The old selection is matched by its text up to "：", so a device whose status has
                // changed stays selected.
                if (tempItem.StartsWith(devItem.Substring(0, devItem.LastIndexOf("：") + 1))) { cbCurDevice.SelectedItem = devItem; };
            }
            // When no previous entry matched, the first device is chosen.
            if (cbCurDevice.SelectedItem == null)
            {
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cbCurDevice_SelectionChanged);
            // Only the constructor passes null; when the user opens the list, nothing is reloaded
            // even if the selection fell back to index 0.
            if (sender == null)
            {
                cbCurDevice_SelectionChanged(null, null);
            }
        }
        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null) return;
            // From "M-3：online", devFolder is "M-3" (text before the last "："), and devModel is
            // "M" (text before the last "-"), so hyphens inside a model name are kept.
            string devFolder = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string devModel = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            // Gives configPath\configName\M-3\M, then " - S.mdb" for a servo or " - I.mdb" for an
            // inverter; any other type gets no suffix.
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + devFolder + "\\" + devModel;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO) ParaManageDB.DBRoute += " - S.mdb";
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER) ParaManageDB.DBRoute += " - I.mdb";
            // SelectedIndex indexes deviceID directly; this holds because the drop-down adds
            // exactly one entry per device in deviceID order.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
            // Rebinds items and monitor parameters from the new database, then queues reads of
            // every gain item.
            load(GET);
            monitorTabLoad(GET);
            paraGet();
        }
        /// <summary>
        /// Text boxes are emptied and disabled unless the item's auth has bit 0x02. Combo boxes are
        /// refilled with the option names for the parameter number and stay enabled.
        /// </summary>
        private void load(ItemGet get)
        {
            paraLoad(get);
            foreach (GainItem item in gainTab)
            {
                if (null == item.select)
                {
                    item.input.Text = "";
                    if ((item.item.auth & 0x02) != 0x02)
                    {
                        item.input.IsEnabled = false; //锁住控件
                    }
                }
                else
                {
                    item.select.Items.Clear();
                    item.selectItem = ParameterManage.selectItem.Get(item.item.number);
                    foreach (ParameterManage.selectItem itemTmp in item.selectItem)
                    {
                        item.select.Items.Add(itemTmp.name);
                    }
                }
            }
        }

        private void paraLoad(ItemGet get)
        {
            // Both tables come from the database path set on device selection.
            DataTable gainTable = ParaManageDB.GetTabData("GainAdjust");   //获取增益数据表
            DataTable paraTable = ParaManageDB.GetTabData("Parameter");  //获取参数表数据
            // Sorting by ID and copying the view fixes the row order, which the index-to-control
            // binding below depends on.
            gainTable.DefaultView.Sort = "ID";
            gainTable = gainTable.DefaultView.ToTable();
            gainTab.Clear();
            foreach (DataRow row in gainTable.Rows)
            {
                // Each FUN value is looked up by NUM in the Parameter table; Get returns null when
                // that fails.
                gainTab.Add(new GainItem
                {
                    writeFlag = false,
                    item = Get(row["FUN"].ToString(), paraTable),
                });
            }
            // Needs at least 31 rows. Each item gets either a combo box or a text box, never both,
            // and getResult picks the control by which one is set.
            gainTab[0].select = cmb_ParaAutoTuneMode;
            gainTab[0].input = null;
            gainTab[1].select = null;
            gainTab[1].input = tb_Rigidity;
            gainTab[2].select = cmb_AdaptiveFilterMode;
            gainTab[2].input = null;
            gainTab[3].select = cmb_InhibitionMode;
            gainTab[3].input = null;
            gainTab[4].select = null;
            gainTab[4].input = Frep;
            gainTab[5].select = null;
            gainTab[5].input = Count;
            gainTab[6].select = null;
            gainTab[6].input = Freq1;
            gainTab[7].select = null;
            gainTab[7].input = Width1;
            gainTab[8].select = null;
            gainTab[8].input = Lever1;
            gainTab[9].select = null;
            gainTab[9].input = Freq2;
            gainTab[10].select = null;
            gainTab[10].input = Width2;
            gainTab[11].select = null;
            gainTab[11].input = Lever2;
            gainTab[12].select = null;
            gainTab[12].input = Freq3;
            gainTab[13].select = null;
            gainTab[13].input = Width3;
            gainTab[14].select = null;
            gainTab[14].input = Lever3;
            gainTab[15].select = null;
            gainTab[15].input = Freq4;
            gainTab[16].select = null;
            gainTab[16].input = Width4;
            gainTab[17].select = null;
            gainTab[17].input = Lever4;
            gainTab[18].select = null;
            gainTab[18].input = Load;
            gainTab[19].select = null;
            gainTab[19].input = GravityLoad;
            gainTab[20].select = FeedbackMode;
            gainTab[20].input = null;
            gainTab[21].select = null;
            gainTab[21].input = FeedbackFilter;
            gainTab[22].select = null;
            gainTab[22].input = FeedbackGain;
            gainTab[23].select = TorqueMode;
            gainTab[23].input = null;
            gainTab[24].select = null;
            gainTab[24].input = TorqueFilter;
            gainTab[25].select = null;
            gainTab[25].input = TorqueGain;
            gainTab[26].select = RunMode;
            gainTab[26].input = null;
            gainTab[27].select = null;
            gainTab[27].input = RunNumber;
            gainTab[28].select = null;
            gainTab[28].input = RunMaxSpeed;
            gainTab[29].select = null;
            gainTab[29].input = RunAcceler;
            gainTab[30].select = null;
            gainTab[30].input = RunSpace;
            // Both tables are emptied once the ParaTab items have been built.
            gainTable.Clear();
            gainTable = null;
            paraTable.Clear();
            paraTable = null;
        }

        /// <summary>
        /// The order of these three adds is the order tick reads as motionTimes, overshootPulseNo
        /// and torque.
        /// </summary>
        private void monitorTabLoad(ItemGet get)
        {
            DataTable paraTable = ParaManageDB.GetTabData("Parameter");  //获取参数表数据
            monitorItem.Clear();
            monitorItem.Add(Get("F1042", paraTable));
            monitorItem.Add(Get("F1043", paraTable));
            monitorItem.Add(Get("F1045", paraTable));
        }

        /// <summary>
        /// Pending reads are dropped first, so a device change does not keep reading the previous
        /// device's addresses.
        /// </summary>
        private void paraGet()
        {
            getCommand.Clear();
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            // Connection state comes from the config data, not from a Modbus probe.
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect)
            {
                MessageBox.Show(disConnect);
                return;
            }
            foreach (var item in gainTab)
            {
                // cmdManage turns each item's address and size into read commands in getCommand.
                Comnunication.Modbus.cmdManage(getCommand, item.item.addr, item.item.valSize);
            }
            Timer.Start();
        }
        /// <summary>
        /// Returns null when NUM has no match or a column fails to parse. An empty match shows a
        /// message box; every failure is logged.
        /// </summary>
        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] drArr = null;
            ParaTab tempPara = null;
            String filterStr = "NUM" + " = " + "'" + fun + "'";
            drArr = dt.Select(filterStr);
            // DataTable.Select returns an empty array, not null, when nothing matches, so an empty
            // array reaches drArr[0] and throws into the catch.
            if (drArr != null)
            {
                try
                {
                    DataRow dr = drArr[0];
                    int addr = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    {
                        // Inverter numbers take characters 1-2 as the high byte and 4-5 as the low
                        // byte, skipping character 3.
                        addr = ((Int32.Parse(dr["NUM"].ToString().Substring(1, 2))) << 8) | (Int32.Parse(dr["NUM"].ToString().Substring(4, 2)));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        // Servo numbers take characters 1-2 and 3-4 in decimal. For example
                        // "F0801" gives 8<<8|1 = 2049, and "F0810" gives 8<<8|10 = 2058.
                        addr = ((Int32.Parse(dr["NUM"].ToString().Substring(1, 2))) << 8) | (Int32.Parse(dr["NUM"].ToString().Substring(3, 2)));
                    }
                    tempPara = new ParaTab
                    {
                        number = dr["NUM"].ToString(),
                        name = dr[Common.Name_Lang].ToString(),
                        addr = addr,
                        currentVal = 0,
                        defaultVal = Int64.Parse(dr["DefaultValue"].ToString()),
                        maxVal = Int64.Parse(dr["Max"].ToString()),
                        minVal = Int64.Parse(dr["Min"].ToString()),
                        unit = dr["Unit"].ToString(),
                        valSize = Convert.ToInt32(dr["Width"].ToString()),
                        auth = Convert.ToInt32(dr["RW"].ToString()),
                        userCnf = dr["Input"].ToString(),
                        setCnf = dr["Effect"].ToString(),
                        get = ValueConversion.get(Int64.Parse(dr["Min"].ToString()), Convert.ToInt32(dr["Width"].ToString())),
                    };
                }
                catch (Exception ex)
                {
                    // Only a missing row shows a message box; parse errors of a found row are only
                    // logged.
                    if (drArr.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            return tempPara;
        }
        /**********Rigidity滚动条**********/
        private void GainAdjustPage_Loaded()
        {
            // Rectangles are 13 wide at a 15 pitch, leaving 2-pixel gaps, with left margins from 0
            // to 450.
            for (int i = 0; i < 31; i++)
            {
                Rectangle rec = new Rectangle();//实例化一个矩形
                rec.Width = 13;//宽度
                rec.Height = 22;//高度
                rec.Margin = new System.Windows.Thickness(i * 15, 0, 0, 0);//边距
                rec.Stroke = System.Windows.Media.Brushes.Black;//边线
                recList.Add(rec);
                GradRectBar.Children.Add(rec);
            }
            GainAdjust_Show(0);
        }
        /// <summary>
        /// Clears all 31 cells to transparent fill with a black border, then colours the first n
        /// cells. It also writes n into the rigidity box.
        /// </summary>
        private void GainAdjust_Show(int n)
        {
            for (int i = 0; i < 31; i++)
            {
                Brush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                recList[i].Fill = brush;            //背景颜色填充
                recList[i].Stroke = System.Windows.Media.Brushes.Black;	
            }
            for (int i = 0; i < n && i < 31; i++)
            {
                // Red rises and green falls by 8 per cell: cell 0 is (0,255,0) and cell 30 is
                // (240,15,0).
                Brush brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, (byte)(i * 8), (byte)(0xFF - i * 8), 0x00));
                recList[i].Fill = brush;
                recList[i].Stroke = brush;	
            }
            // For n above 31 every cell is filled, but the box still shows n.
            tb_Rigidity.Text = n.ToString();
        }
        /// <summary>
        /// Builds sendCommand from the items whose writeFlag is set, clearing each flag as it goes.
        /// Any error empties the queue and clears every flag, so a group is sent whole or not at
        /// all.
        /// </summary>
        private bool paraCheck()
        {
            sendCommand.Clear();
            ushort val;
            foreach (GainItem item in gainTab)
            {
                try
                {
                    if (item.writeFlag)
                    {
                        item.writeFlag = false;
                        // Items without the 0x02 auth bit are skipped silently, even when marked.
                        if ((item.item.auth & 0x02) == 0x02)
                        {
                            if (null != item.select)
                            {
                                // Combo items send the value mapped from the displayed option
                                // name, not the index.
                                val = (ushort)ParameterManage.selectItem.getValue(item.selectItem, item.select.Text);
                            }
                            else
                            {
                                // Text outside 0..65535, or not a number, throws and is reported
                                // as a bad input by the catch.
                                val = ushort.Parse(item.input.Text);
                            }
                            // minVal and maxVal come from the Min and Max columns; for example
                            // with Min 0 and Max 31, an input of 40 cancels the whole group.
                            if (val < item.item.minVal || val > item.item.maxVal)
                            {
                                sendCommand.Clear();
                                gainTab.ForEach(g => g.writeFlag = false);
                                MessageBox.Show(MsgTip.ValOutOfRange);
                                return false;
                            }
                            sendCommand.Add(new sendCmd { addr = (ushort)item.item.addr, value = val });
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(MsgTip.ErrorParaInput);
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                    sendCommand.Clear();
                    gainTab.ForEach(g => g.writeFlag = false);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Rigidity moves one step within 0..31. An empty box counts as 0. Text that is not a
        /// number leaves it unchanged.
        /// </summary>
        private void RigidityUpDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button btn = sender as Button;
            tb_Rigidity.Text = tb_Rigidity.Text == "" ? "0" : tb_Rigidity.Text;
            int rigidity;
            // Values outside 0..31 are ignored as well.
            if (!int.TryParse(tb_Rigidity.Text, out rigidity) || rigidity < 0 || rigidity > 31) return;
            if (btn == btn_RigidityUp)
            {
                if (rigidity < 31)
                {
                    rigidity++;
                    // Only the bar and the box change here; the device is written by RigiditySet.
                    GainAdjust_Show(rigidity);
                }
            }
            else if (btn == btn_RigidityDown)
            {
                if (rigidity > 0)
                {
                    rigidity--;
                    GainAdjust_Show(rigidity);
                }
            }

        }
        private void tick(object sender, EventArgs e)
        {
            // Stopped first so only one Modbus request is in flight. Each branch restarts the
            // timer on "Wait"; otherwise the reply callback restarts it.
            Timer.Stop();
            if (rigidFlag)
            {
                rigidFlag = false;
                // Redrawn here, on the UI thread, from the text that getResult wrote for F0801.
                GainAdjust_Show(int.Parse(tb_Rigidity.Text));
            }
            if (msg != "")
            {
                // The box is modal, so polling resumes only after it is dismissed.
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }
            if (getCommand != null && getCommand.Count > 0)
            {
                GetCmd cmd = getCommand[0];
                ModbusCommand.addr = (byte)(curDeviceAddress);
                string val = ModbusCommand.read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
                // On "Wait" the command stays at the head of the queue and is retried next tick;
                // otherwise it is removed.
                if (val == "Wait")
                {
                    Timer.Start();
                }
                else
                {
                    getCommand.RemoveAt(0);
                }
                return;
            }
            // Writes run only after every queued read has been sent.
            if (sendCommand != null && sendCommand.Count > 0)
            {
                sendCmd cmd = sendCommand[0];
                ModbusCommand.addr = (byte)(curDeviceAddress);
                string val = ModbusCommand.write(setingResult, cmd.addr, cmd.value);
                if (val == "Wait")
                {
                    Timer.Start();
                }
                else
                {
                    sendCommand.RemoveAt(0);
                }
                return;
            }
            // State polling has the lowest priority and runs only when both other queues are
            // empty.
            if (getState != null && getState.Count > 0)
            {
                ModbusCommand.addr = (byte)(curDeviceAddress);
                string val = ModbusCommand.read(state, (ushort)getState[stageSysCount].addr, (ushort)getState[stageSysCount].size);
                if (val == "Wait")
                {
                    Timer.Start();
                    return;
                }
                // With three state commands, indices 0, 1 and 2 are read, then the index wraps to
                // 0 and one sample row is added.
                if (++stageSysCount >= getState.Count)
                {
                    stageSysCount = 0;
                    count++;
                    MonitorCount.Content = count;

                    MonitorPara paraTab = new MonitorPara
                    {
                        ID = count,
                        motionTimes = monitorItem[0].currentVal,
                        overshootPulseNo = monitorItem[1].currentVal,
                        torque = monitorItem[2].currentVal,
                    };
                    monitorTab.Add(paraTab);
                    // The DataContext is set again after each sample.
                    MonitorGrid.DataContext = monitorTab;
                    // Clearing getState ends sampling after 1000 rows; the timer then stays
                    // stopped until new work is queued.
                    if (count >= 1000)
                    {
                        getState.Clear();
                    }
                }
            }
        }
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            // A null queue means the window has closed, so late replies are dropped.
            if (getCommand == null) return;
            // Restarted first, so the next queued read goes out even if this reply reports an
            // error.
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            if (gainTab != null)
            {
                // Each reply is matched against every item, so one reply can fill several items
                // whose registers it covers.
                foreach (GainItem gainItem in gainTab)
                {
                    long val;
                    if (Modbus.addrValue(gainItem.item, regAddr, buffer, out val))
                    {
                        if (null != gainItem.input)
                        {
                            // Dispatcher.Invoke runs the update on the control's thread, whichever
                            // thread delivers the callback.
                            gainItem.input.Dispatcher.Invoke(new Action(delegate
                            {
                                gainItem.input.Text = val.ToString();
                            }));
                            // Reading F0801 sets rigidFlag, so the next tick redraws the bar.
                            if (gainItem.item.number == "F0801")
                            {
                                rigidFlag = true;
                            }
                        }
                        else
                        {
                            gainItem.select.Dispatcher.Invoke(new Action(delegate
                            {
                                // The read value is mapped back to its option name for the combo
                                // box.
                                gainItem.select.Text = ParameterManage.selectItem.enumVal(gainItem.selectItem, (int)val);
                            }));
                        }
                    }
                }
            }
            // The success message is set when the read queue is empty at the time a reply is
            // handled.
            if (getCommand.Count == 0)
            {
                msg = MsgTip.ParaReadSuccess;
            }
        }
        /// <summary>
        /// Failed or empty replies are ignored, so each monitor item keeps its last good value.
        /// </summary>
        private void state(int ret, int regAddr, byte[] buffer)
        {
            Timer.Start();
            if (ret == 0 && monitorItem != null && buffer != null)
            {
                long val;
                foreach (var item in monitorItem)
                {
                    if (Modbus.addrValue(item, regAddr, buffer, out val))
                    {
                        item.currentVal = val;
                    }
                }
            }
        }
        private void setingResult(int ret)
        {
            if (sendCommand == null) return;
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                // On failure the remaining writes are dropped; the message uses the FailureGetPara
                // text with the code.
                sendCommand.Clear();
                return;
            }
            if (sendCommand.Count == 0)
            {
                msg = MsgTip.SettingSuccess;
            }
        }
        /*******Rigidity*******/
        private void RigidityGet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Items 0 and 1: the auto-tune mode combo box and the rigidity box. Reads are appended
            // to any already queued.
            for (int i = 0; i < 2; i++)
            {
                Comnunication.Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }
        private void RigiditySet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (int i = 0; i < 2; i++)
            {
                gainTab[i].writeFlag = true;
            }
            // The timer is started only when every marked item passed the check.
            if (paraCheck())
            {
                Timer.Start();
            }
        }
        /*******FreqParameter*******/
        private void FreqGet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Items 2 to 17: the adaptive filter and inhibition modes, followed by the frequency,
            // count and four frequency-width-level sets.
            for (int i = 2; i < 18; i++)
            {
                Comnunication.Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }
        private void FreqSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (int i = 2; i < 18; i++)
            {
                gainTab[i].writeFlag = true;
            }
            if (paraCheck())
            {
                Timer.Start();
            }
        }
        /*******LoadEstimate*******/
        private void LoadGet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Items 18 and 19: the Load and GravityLoad boxes.
            for (int i = 18; i < 20; i++)
            {
                Comnunication.Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }
        private void LoadSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (int i = 18; i < 20; i++)
            {
                gainTab[i].writeFlag = true;
            }
            if (paraCheck())
            {
                Timer.Start();
            }
        }
        /*******MotorMonitor*******/
        private void Start_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The counter and grid are reset, but getState is appended to, not cleared.
            count = 0;
            MonitorCount.Content = count;
            monitorTab.Clear();
            stageSysCount = 0;
            foreach (ParaTab item in monitorItem)
            {
                Comnunication.Modbus.cmdManage(getState, item.addr, item.valSize);
            }
            // For example, with three state commands the interval is about 0.167 s, so one sample
            // takes at least 0.5 s plus reply time.
            Timer.Interval = TimeSpan.FromSeconds(0.5 / getState.Count);
            Timer.Start();
        }
        /*******Gain*******/
        private void FeedbackGet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Items 20 to 25: the feedback mode, filter and gain, then the torque mode, filter and
            // gain.
            for (int i = 20; i < 26; i++)
            {
                Comnunication.Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
            }
            Timer.Start();
        }
        private void FeedbackSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            for (int i = 20; i < 26; i++)
            {
                gainTab[i].writeFlag = true;
            }
            if (paraCheck())
            {
                Timer.Start();
            }
        }
        /*********MotionDebug*********/
        private void RunGet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
	        // Items 26 to 30: the run mode, number, maximum speed, acceleration and spacing.
	        for (int i = 26; i < 31; i++)
	        {
		        Comnunication.Modbus.cmdManage(getCommand, gainTab[i].item.addr, gainTab[i].item.valSize);
	        }
            Timer.Start();
        }
        private void RunSet_Click(object sender, System.Windows.RoutedEventArgs e)
        {
	        for (int i = 26; i < 31; i++)
	        {
		        gainTab[i].writeFlag = true;
	        }
	        if(paraCheck())
	        {
		        Timer.Start();
	        }
        }
        private void RunStart_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            // MotorState is read from the config data for the selected device; 0x06 is queued to
            // register 5124 only when it is false.
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].MotorState)
            {
                sendCmd cmd = new sendCmd { addr = 5124, value = 0x06 };
                sendCommand.Add(cmd);
                Timer.Start();
            }
            else
            {
                MessageBox.Show(MsgTip.MotorInRunning);
            }
        }

        private void RunStop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing getState stops monitor sampling, so only the queued write is sent after
            // this.
            getState.Clear();
            sendCmd cmd = new sendCmd { addr = 5124, value = 0x00 };
            sendCommand.Add(cmd);
            Timer.Start();
        }

        /// <summary>
        /// Removes the window icon through IconHelper once the window's source exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
