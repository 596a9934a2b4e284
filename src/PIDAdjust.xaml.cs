/*
 * Shows a window for reading and writing 21 PID-related parameters of one configured device over
 * Modbus. Selecting a device points ParaManageDB at that device's parameter database, rebuilds
 * PIDAdjustTab from it, ties each entry to a text box or combo box, and queues reads for all
 * entries. The group buttons queue reads, or mark entries for writing and pass them through
 * paraCheck. A DispatcherTimer sends one queued command per tick and stays stopped until the
 * result callback restarts it, so requests go out one at a time. The callbacks write values into
 * the controls and set msg, which the next tick shows.
 */
using BeldeRio.Comnunication;
using BeldeRio.ParameterManage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BeldeRio
{
    public partial class PIDAdjust : Window
    {
        /// <summary>
        /// Delegate type for the lookup passed to the constructor; it is stored in GET and handed
        /// to load.
        /// </summary>
        public delegate ParaTab ItemGet(string fun);
        /// <summary>
        /// Static, so any code reading these sees the device last selected in this window; set in
        /// cbCurDevice_SelectionChanged.
        /// </summary>
        public static string curDeviceModel = "";
        /// <summary>
        /// Sent as the one-byte Modbus slave address before every request in tick.
        /// </summary>
        public static int curDeviceAddress = 0;
        /// <summary>
        /// Fires every 50 ms while running. tick stops it first and restarts it only when a command
        /// must be retried or a message was shown. Otherwise the result callback restarts it.
        /// </summary>
        private DispatcherTimer Timer;
        private ItemGet GET;
        /// <summary>
        /// One entry per row of the PIDAdjust table, in ID order. paraLoad binds indexes 0 to 20 to
        /// fixed controls, and the button handlers address the ranges 0-2, 3-5, 6-9, 10-15 and
        /// 16-20.
        /// </summary>
        private List<PIDAdjustItem> PIDAdjustTab = new List<PIDAdjustItem>();
        /// <summary>
        /// Text set by the result callbacks and shown at the next tick, before any further command
        /// is sent.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Pending reads and writes; reads are always served first. The head is removed only once
        /// the bus call returns something other than "Wait".
        /// </summary>
        private List<GetCmd> getCommand = new List<GetCmd>();
        private List<sendCmd> sendCommand = new List<sendCmd>();
        /// <summary>
        /// Defaults only; OnSetLanguage replaces these three with text from LanguageHelper.
        /// </summary>
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";

        /// <summary>
        /// Creates the timer in the stopped state and loads the language texts. It then calls the
        /// drop-down handler with a null sender, which fills the device list and, because the
        /// sender is null, loads the first device and starts reading it.
        /// </summary>
        public PIDAdjust(ItemGet get)
        {
            InitializeComponent();
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.05);//设定间隔为0.05s
            Timer.Tick += tick;//设定tick事件
            Timer.Stop();
            this.Closing += PIDAdjust_Closing;

            // Runs before the device list is built, so the online and offline labels already use
            // the translated text.
            OnSetLanguage();

            GET = new ItemGet(get);
            cbCurDevice.DropDownOpened += cbCurDevice_DropDownOpened;
            cbCurDevice_DropDownOpened(null, null);
        }

        /// <summary>
        /// Stores the translated texts in MsgTip members and in the status fields. It then
        /// translates the controls in gridGainAdjustPage, using the declaring type name,
        /// "PIDAdjust", as the key.
        /// </summary>
        public void OnSetLanguage()
        {
            MsgTip.ErrorParaInput = LanguageHelper.GetText("PIDAdjust.ErrorParaInput");
            MsgTip.ValOutOfRange = LanguageHelper.GetText("PIDAdjust.ValOutOfRange");
            MsgTip.ParaReadSuccess = LanguageHelper.GetText("PIDAdjust.ParaReadSuccess");
            MsgTip.MotorInRunning = LanguageHelper.GetText("PIDAdjust.MotorInRunning");
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            this.Title = LanguageHelper.GetText("PIDAdjust.PIDAdjust");
            LanguageHelper.SetLanguage(this.gridGainAdjustPage.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        /// <summary>
        /// Stops polling and closes the bus session, so no callback runs after closing. The lists
        /// are set to null, and the result callbacks return when their queue is null.
        /// </summary>
        private void PIDAdjust_Closing(object sender, CancelEventArgs e)
        {
            Timer.Stop();
            PIDAdjustTab.Clear();
            getCommand.Clear();
            sendCommand.Clear();
            (Application.Current.MainWindow as MainWindow).Focus();
            PIDAdjustTab = null;
            getCommand = null;
            sendCommand = null;

            ModbusCommand.close();
            MainWindow.PIDAdjustDlg.Clear();
        }

        /// <summary>
        /// Rebuilds the device list each time it opens, so the online or offline state shown is
        /// current. When no device is configured, it empties the list and loads nothing.
        /// </summary>
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }

            // Detached while the list is cleared and refilled, so the interim selection changes do
            // not reload parameters or queue reads.
            cbCurDevice.SelectionChanged -= cbCurDevice_SelectionChanged;
            string datastr = "";
            string curSel = "";
            if (cbCurDevice.SelectedItem != null)
            {
                //记录之前选择的设备
                curSel = cbCurDevice.SelectedItem.ToString();
            }

            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                // Item text has the form model-address：state. For example, model X1 at address 3
                // becomes "X1-3：" followed by the online or offline text.
                datastr = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    datastr += online;
                    cbCurDevice.Items.Add(datastr);
                }
                else
                {
                    datastr += offline;
                    cbCurDevice.Items.Add(datastr);
                }
                // Reselection compares the text up to "：", so a device whose online state changed
                // stays selected.
                if (curSel.StartsWith(datastr.Substring(0, datastr.LastIndexOf("：") + 1)))
                {
                    cbCurDevice.SelectedItem = datastr;
                }
            }

            // When the old selection is gone, or none existed, the first device is chosen. This
            // does not raise the event, because the handler is still detached.
            if (cbCurDevice.SelectedItem == null)
            {
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += cbCurDevice_SelectionChanged;
            // A null sender only comes from the constructor. A user opening the list reloads
            // nothing unless they then pick an item.
            if (sender == null)
            {
                cbCurDevice_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Derives the device database path from the selected text, records the device's address
        /// and model, rebuilds the entry table and queues reads for all entries.
        /// </summary>
        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null)
            {
                return;
            }

            // For "X1-3：online", strinfo is "X1-3" and curdevice is "X1". For a SERVO
            // configuration, the route becomes configPath\configName\X1-3\X1 - S.mdb.
            string strinfo = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string curdevice = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + strinfo + "\\" + curdevice;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                ParaManageDB.DBRoute += " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                ParaManageDB.DBRoute += " - I.mdb";
            }

            // SelectedIndex matches the deviceID index because the drop-down handler adds items in
            // deviceID order.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
            load(GET);
            paraGet();
        }

        /// <summary>
        /// Empties the read queue and shows the not-connected message if no device is selected or
        /// the selected one is offline. Otherwise it queues every entry's address and size through
        /// Modbus.cmdManage and starts polling.
        /// </summary>
        private void paraGet()
        {
            getCommand.Clear();
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }

            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect);
                return;
            }

            foreach (var cur in PIDAdjustTab)
            {
                Modbus.cmdManage(getCommand, cur.item.addr, cur.item.valSize);
            }
            Timer.Start();
        }
        /// <summary>
        /// Binds the entries to controls through paraLoad. It clears text boxes and disables those
        /// whose RW value lacks bit 2, the same bit paraCheck requires before writing. Combo boxes
        /// are filled from selectItem.Get, and the list is kept in selectItem for mapping names to
        /// values later.
        /// </summary>
        private void load(ItemGet get)
        {
            paraLoad(get);
            foreach (var cur in PIDAdjustTab)
            {
                if (cur.select == null)
                {
                    cur.input.Text = "";
                    if ((cur.item.auth & 2) != 2)
                    {
                        cur.input.IsEnabled = false;
                    }
                }
                else
                {
                    cur.select.Items.Clear();
                    cur.selectItem = selectItem.Get(cur.item.number);
                    foreach (var enumItem in cur.selectItem)
                    {
                        cur.select.Items.Add(enumItem.name);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the PIDAdjust table sorted by ID and looks up each FUN code in the Parameter
        /// table. The fixed index bindings below need at least 21 rows, and each FUN needs a
        /// matching parameter row, since a null item would fail on item.unit.
        /// </summary>
        private void paraLoad(ItemGet get)
        {
            string fun = "";
            DataTable dt_t = ParaManageDB.GetTabData("PIDAdjust");
            DataTable dt_p = ParaManageDB.GetTabData("Parameter");
            // Setting the sort on the view and copying it with ToTable makes the row order follow
            // ID, so PIDAdjustTab indexes line up with the bindings below.
            dt_t.DefaultView.Sort = "ID";
            dt_t = dt_t.DefaultView.ToTable();

            PIDAdjustTab.Clear();
            foreach (DataRow row in dt_t.Rows)
            {
                fun = row["FUN"].ToString();
                PIDAdjustTab.Add(new PIDAdjustItem
                {
                    writeFlag = false,
                    item = Get(fun, dt_p)
                });
            }
            //0-InputChanel
            PIDAdjustTab[0].select = cmb_InputChanel;
            PIDAdjustTab[0].input = null;
            //1-InputFilterTime
            PIDAdjustTab[1].select = null;
            PIDAdjustTab[1].input = InputFilterTime;
            // Each unit label shows the Unit column of its parameter.
            lab_InputFilter.Content = PIDAdjustTab[1].item.unit;
            //2-DigitalSet
            PIDAdjustTab[2].select = null;
            PIDAdjustTab[2].input = DigitalSet;
            lab_DigitalSet.Content = PIDAdjustTab[2].item.unit;
            //3-FeedChanel
            PIDAdjustTab[3].select = cmb_FeedChanel;
            PIDAdjustTab[3].input = null;
            //4-FeedFilterTime
            PIDAdjustTab[4].select = null;
            PIDAdjustTab[4].input = FeedFilterTime;
            lab_FeedFilter.Content = PIDAdjustTab[4].item.unit;
            //5-FeedBack
            PIDAdjustTab[5].select = cmb_FeedBack;
            PIDAdjustTab[5].input = null;
            //6-PIDMaxFreq
            PIDAdjustTab[6].select = null;
            PIDAdjustTab[6].input = PIDMaxFreq;
            lab_PIDMaxFreq.Content = PIDAdjustTab[6].item.unit;
            //7-PIDMinFreq
            PIDAdjustTab[7].select = null;
            PIDAdjustTab[7].input = PIDMinFreq;
            lab_PIDMinFreq.Content = PIDAdjustTab[7].item.unit;
            //8-PID
            PIDAdjustTab[8].select = cmb_PID;
            PIDAdjustTab[8].input = null;
            //9-PIDFilterTime
            PIDAdjustTab[9].select = null;
            PIDAdjustTab[9].input = PIDFilterTime;
            lab_PIDFilter.Content = PIDAdjustTab[9].item.unit;
            //10-ErrMax
            PIDAdjustTab[10].select = null;
            PIDAdjustTab[10].input = ErrMax;
            lab_ErrMax.Content = PIDAdjustTab[10].item.unit;
            //11-PIDKP
            PIDAdjustTab[11].select = null;
            PIDAdjustTab[11].input = PIDKP;
            lab_PIDKP.Content = PIDAdjustTab[11].item.unit;
            //12-PIDKI
            PIDAdjustTab[12].select = null;
            PIDAdjustTab[12].input = PIDKI;
            lab_PIDKI.Content = PIDAdjustTab[12].item.unit;
            //13-PIDKD
            PIDAdjustTab[13].select = null;
            PIDAdjustTab[13].input = PIDKD;
            lab_PIDKD.Content = PIDAdjustTab[13].item.unit;
            //14-PIDKDMax
            PIDAdjustTab[14].select = null;
            PIDAdjustTab[14].input = PIDKDMax;
            lab_PIDKDMax.Content = PIDAdjustTab[14].item.unit;
            //15-Samp
            PIDAdjustTab[15].select = null;
            PIDAdjustTab[15].input = Samp;
            lab_Samp.Content = PIDAdjustTab[15].item.unit;
            //16-PIDControl
            PIDAdjustTab[16].select = cmb_PIDControl;
            PIDAdjustTab[16].input = null;
            //17-KIControl
            PIDAdjustTab[17].select = cmb_KIControl;
            PIDAdjustTab[17].input = null;
            //18-KIControlMax
            PIDAdjustTab[18].select = null;
            PIDAdjustTab[18].input = KIControlMax;
            lab_KIControlMax.Content = PIDAdjustTab[18].item.unit;
            //19-PIDFreq
            PIDAdjustTab[19].select = null;
            PIDAdjustTab[19].input = PIDFreq;
            lab_PIDFreq.Content = PIDAdjustTab[19].item.unit;
            //20-PIDFreqTime
            PIDAdjustTab[20].select = null;
            PIDAdjustTab[20].input = PIDFreqTime;
            lab_PIDFreqTime.Content = PIDAdjustTab[20].item.unit;

            dt_t.Clear(); dt_t = null;
            dt_p.Clear(); dt_p = null;
        }

        /// <summary>
        /// Finds the Parameter row whose NUM equals fun and builds a ParaTab from its columns. It
        /// returns null if no row matches or any column fails to parse.
        /// </summary>
        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] df = null;
            ParaTab ParaItem = null;
            // Single quotes are doubled so the code stays a literal inside the DataTable.Select
            // filter, for example NUM = 'P01.02'.
            string select = "NUM = '" + (fun ?? "").Replace("'", "''") + "'";
            // Select returns an empty array when nothing matches. df[0] then throws, and the catch
            // handles that case.
            df = dt.Select(select);
            if (df != null)
            {
                try
                {
                    DataRow row1 = df[0];
                    int address = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    {
                        // Both parts are parsed as decimal. For inverters, the characters at 1-2
                        // give the high byte and those at 4-5 the low byte, so "P10.15" gives (10
                        // << 8) | 15 = 2575. For servos, the low byte comes from characters 3-4.
                        // Any other device type leaves the address 0.
                        address = (int.Parse(row1["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(row1["NUM"].ToString().Substring(4, 2));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        address = (int.Parse(row1["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(row1["NUM"].ToString().Substring(3, 2));
                    }

                    ParaItem = new ParaTab
                    {
                        number = row1["NUM"].ToString(),//参数代码
                        name = row1[Common.Name_Lang].ToString(),//参数名
                        addr = address, //数据地址，是无符号
                        currentVal = 0,//当前值
                        defaultVal = long.Parse(row1["DefaultValue"].ToString()),//缺省值
                        maxVal = long.Parse(row1["Max"].ToString()),//最大值
                        minVal = long.Parse(row1["Min"].ToString()),//最小值
                        unit = row1["Unit"].ToString(),//单位
                        valSize = int.Parse(row1["Width"].ToString()),//数据长度，一般是2，5个字节是8
                        auth = int.Parse(row1["RW"].ToString()),//描述权限
                        userCnf = row1["Input"].ToString(),//客户定制
                        setCnf = row1["Effect"].ToString(),//装机定制
                        get = ValueConversion.get(long.Parse(row1["Min"].ToString()), int.Parse(row1["Width"].ToString()))
                    };
                }
                catch (Exception ex)
                {
                    // Only a missing row produces a message box. Parse errors are written to the
                    // log only, and null is returned in both cases.
                    if (df.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + System.DateTime.Now.ToString());
                }
            }
            return ParaItem;
        }

        /// <summary>
        /// Stopping first keeps only one request outstanding. A pending message is shown and
        /// cleared before any command, and the timer restarts so the queues continue afterwards.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }

            if (getCommand != null && getCommand.Count > 0)
            {
                GetCmd commend = getCommand[0];
                // Set before each request, since the selected device may have changed between
                // ticks.
                ModbusCommand.addr = (byte)curDeviceAddress;
                string str = ModbusCommand.read(getResult, (ushort)commend.addr, (ushort)commend.size);
                // "Wait" keeps the command at the head and retries on the next tick. Any other
                // return removes it and leaves the restart to getResult.
                if (str == "Wait")
                {
                    Timer.Start();
                }
                else
                {
                    getCommand.RemoveAt(0);
                }
            }
            else if (sendCommand != null && sendCommand.Count > 0)
            {
                sendCmd command = sendCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                string str = ModbusCommand.write(setingResult, command.addr, command.value);
                if (str == "Wait")
                {
                    Timer.Start();
                }
                else
                {
                    sendCommand.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// A nonzero code shows a failure message and drops every remaining write. A zero code with
        /// an empty queue reports success. The timer is restarted in every case, so the next write
        /// or the message is handled.
        /// </summary>
        private void setingResult(int ret)
        {
            if (sendCommand == null)
            {
                return;
            }
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                sendCommand.Clear();
            }
            else if (sendCommand.Count == 0)
            {
                msg = MsgTip.SettingSuccess;
            }
            Timer.Start();
        }


        /// <summary>
        /// On success, writes the value into every entry for which Modbus.addrValue returns true.
        /// Text boxes get the raw number, and combo boxes get the name that selectItem.enumVal maps
        /// it to. A failed read sets the message but leaves the remaining reads queued.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            if (getCommand == null)
            {
                return;
            }
            if (ret == 0)
            {
                long val = 0;
                if (PIDAdjustTab != null)
                {
                    foreach (var i in PIDAdjustTab)
                    {
                        if (Modbus.addrValue(i.item, regAddr, buffer, out val) == true)
                        {
                            if (i.input != null)
                            {
                                // Dispatcher.Invoke runs the update on the thread that owns the
                                // control.
                                i.input.Dispatcher.Invoke(new Action(() =>
                                {
                                    i.input.Text = val.ToString();
                                }));
                            }
                            else
                            {
                                i.select.Dispatcher.Invoke(new Action(() =>
                                {
                                    i.select.Text = selectItem.enumVal(i.selectItem, (int)val);
                                }));
                            }
                        }
                    }
                }
                // The read-success message is set once the read queue has drained.
                if (getCommand.Count == 0)
                {
                    msg = MsgTip.ParaReadSuccess;
                }
            }
            else
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
            Timer.Start();
        }

        /// <summary>
        /// Queues reads for entries 0 to 2 (input channel, input filter time and digital setting)
        /// and starts polling.
        /// </summary>
        private void InputChanelGet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 3; i++)
            {
                Modbus.cmdManage(getCommand, PIDAdjustTab[i].item.addr, PIDAdjustTab[i].item.valSize);
            }

            Timer.Start();
        }

        /// <summary>
        /// Marks entries 0 to 2 for writing. The timer starts only if paraCheck accepted every
        /// marked value and built the write queue.
        /// </summary>
        private void InputChanelSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < 3; i++)
            {
                PIDAdjustTab[i].writeFlag = true;
            }

            if (paraCheck() == true)
            {
                Timer.Start();
            }
        }

        /// <summary>
        /// Entries 3 to 5: feedback channel, feedback filter time and feedback setting.
        /// </summary>
        private void FeedBackGet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 3; i < 6; i++)
            {
                Modbus.cmdManage(getCommand, PIDAdjustTab[i].item.addr, PIDAdjustTab[i].item.valSize);
            }

            Timer.Start();
        }

        private void FeedBackSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 3; i < 6; i++)
            {
                PIDAdjustTab[i].writeFlag = true;
            }

            if (paraCheck() == true)
            {
                Timer.Start();
            }
        }

        /// <summary>
        /// Entries 6 to 9: PID maximum and minimum frequency, PID selection and PID filter time.
        /// </summary>
        private void PIDOutGet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 6; i < 10; i++)
            {
                Modbus.cmdManage(getCommand, PIDAdjustTab[i].item.addr, PIDAdjustTab[i].item.valSize);
            }

            Timer.Start();
        }

        private void PIDOutSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 6; i < 10; i++)
            {
                PIDAdjustTab[i].writeFlag = true;
            }

            if (paraCheck() == true)
            {
                Timer.Start();
            }
        }

        /// <summary>
        /// Entries 10 to 15: maximum error, KP, KI, KD, KD maximum and sampling.
        /// </summary>
        private void PIDParaGet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 10; i < 16; i++)
            {
                Modbus.cmdManage(getCommand, PIDAdjustTab[i].item.addr, PIDAdjustTab[i].item.valSize);
            }

            Timer.Start();
        }

        private void PIDParaSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 10; i < 16; i++)
            {
                PIDAdjustTab[i].writeFlag = true;
            }

            if (paraCheck() == true)
            {
                Timer.Start();
            }
        }

        /// <summary>
        /// Entries 16 to 20: PID control, KI control, KI control maximum, PID frequency and PID
        /// frequency time.
        /// </summary>
        private void PIDControlGet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 16; i < 21; i++)
            {
                Modbus.cmdManage(getCommand, PIDAdjustTab[i].item.addr, PIDAdjustTab[i].item.valSize);
            }

            Timer.Start();
        }

        private void PIDControlSet_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 16; i < 21; i++)
            {
                PIDAdjustTab[i].writeFlag = true;
            }

            if (paraCheck() == true)
            {
                Timer.Start();
            }
        }

        /// <summary>
        /// Queues writes for every flagged entry. Returns false, with an empty queue and no flag
        /// left set, on the first bad value.
        /// </summary>
        private bool paraCheck()
        {
            // Earlier writes are dropped, so only the group being set now is sent.
            sendCommand.Clear();
            foreach (var cur in PIDAdjustTab)
            {
                try
                {
                    if (cur.writeFlag == true)
                    {
                        // The flag is cleared as it is read. Entries without RW bit 2 are skipped
                        // without a message.
                        cur.writeFlag = false;
                        if (((cur.item.auth & 2) == 2))
                        {
                            ushort ParaVal;
                            if (cur.select != null)
                            {
                                // Maps the combo box text back to its value through the list
                                // loaded in load, then casts it to 16 bits.
                                ParaVal = (ushort)(selectItem.getValue(cur.selectItem, cur.select.Text));
                            }
                            else if (ushort.TryParse(cur.input.Text, out ParaVal) == false)
                            {
                                sendCommand.Clear();
                                PIDAdjustTab.ForEach(p => p.writeFlag = false);
                                MessageBox.Show(cur.item.name + "：" + MsgTip.ErrorParaInput);
                                return false;
                            }

                            // Checked against the Min and Max columns of the database. For
                            // example, with Min 0 and Max 100, an input of 150 is rejected.
                            if (ParaVal < cur.item.minVal || ParaVal > cur.item.maxVal)
                            {
                                sendCommand.Clear();
                                PIDAdjustTab.ForEach(p => p.writeFlag = false);
                                MessageBox.Show(cur.item.name + "：" + MsgTip.ValOutOfRange);
                                return false;
                            }
                            sendCommand.Add(new sendCmd
                            {
                                addr = (ushort)cur.item.addr,
                                value = ParaVal
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception in the loop, such as a failed name lookup, gets the same
                    // cleanup as a bad value, and the message goes to the log.
                    MessageBox.Show(MsgTip.ErrorParaInput);
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + System.DateTime.Now.ToString());
                    sendCommand.Clear();
                    PIDAdjustTab.ForEach(p => p.writeFlag = false);
                    return false;
                }
            }
            // Also true when no marked entry was writable. The timer then starts with nothing
            // queued, and tick does nothing.
            return true;
        }
    }
}
