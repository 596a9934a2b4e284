/*
 * Drives a window that reads and writes ten drive parameters and runs an inertia identification
 * cycle on the selected device over Modbus. Choosing a device points the parameter database at
 * that device's file, builds the parameter list from it, binds each entry to fixed label and input
 * controls, and queues register reads. Buttons only fill a queue or a pending command field and
 * start a 100 ms timer. The tick handler sends one request at a time in a fixed priority, and the
 * response callbacks restart the timer. Messages from callbacks are held in a field and shown on
 * the next tick, before any further request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using BeldeRio.Comnunication;
using BeldeRio.ParameterManage;
using System.Data;


namespace BeldeRio
{
    /// <summary>
    /// InertiaIdentify.xaml 的交互逻辑
    /// </summary>
    public partial class InertiaIdentify : Window
    {
        /// <summary>
        /// One entry per row of the class-named function table, in row order; paraLoad ties
        /// positions 0 to 9 to the window's fixed controls.
        /// </summary>
        private List<funItem> funTab = new List<funItem>();
        public delegate ParaTab ItemGet(string fun);
        /// <summary>
        /// Stored from the constructor and passed to Load on each device change.
        /// </summary>
        private ItemGet GET;
        /// <summary>
        /// Runs one step of the request sequence per tick; tick stops it on entry, so it fires
        /// again only when a step has to wait or a response callback restarts it.
        /// </summary>
        private DispatcherTimer Timer;  // 定时器
        /// <summary>
        /// Set by the response callbacks and shown by the next tick, which clears it and ticks
        /// again before sending anything else; an empty string means nothing is pending.
        /// </summary>
        private string msg = "";    // 接收服务器通知信息

        /// <summary>
        /// Static, so shared by every instance of the window; both are copied from the selected
        /// device entry, and the address is used as the Modbus slave address for each request and
        /// on closing.
        /// </summary>
        public static string curDeviceModel = "";                            // 当前设备型号
        public static int curDeviceAddress = 0;                              // 当前设备地址

        /// <summary>
        /// Register reads still to send; tick takes them from the front and removes one only after
        /// the read call is accepted.
        /// </summary>
        private List<GetCmd> getCommand = new List<GetCmd>();              // 参数处理队列
        /// <summary>
        /// Validated writes built by paraCheck; emptied on any validation failure so no partial set
        /// is sent.
        /// </summary>
        private List<sendCmd> sendCommand = new List<sendCmd>();           // 参数批量操作

        /// <summary>
        /// Single status read; unlike the other pending commands, tick never clears it, so it is
        /// read again after each response until Stop or Write sets it to null.
        /// </summary>
        private GetCmd getState = null;                    // 控制位状态
        /// <summary>
        /// Both single writes are cleared by tick once accepted; setState goes out before setValue
        /// when both are pending.
        /// </summary>
        private sendCmd setState = null;                   // 控制状态位
        private sendCmd setValue = null;                   // 写入惯量值

        // 语言项
        private string disConnect = "设备未连接！！！";
        /// <summary>
        /// Replaced from the language table in OnSetLanguage and appended to each device entry
        /// after the fullwidth colon.
        /// </summary>
        private string online = "在线";
        private string offline = "离线";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="get">读取</param>
        public InertiaIdentify(ItemGet get)
        {
            // 初始化定时器
            Timer = new DispatcherTimer();
            // 100 ms between steps; the Stop call leaves the timer idle until a button or a device
            // selection starts it.
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += tick;
            Timer.Stop();

            // OnSetLanguage needs the controls created by InitializeComponent.
            InitializeComponent();
            OnSetLanguage();

            this.Closing += new System.ComponentModel.CancelEventHandler(InertiaIdentify_Closing);
            // GET must be set before the call below, which selects a device and loads it through
            // Load(GET).
            GET = get;

            cbCurDevice.DropDownOpened += cbCurDevice_DropDownOpened;
            // A null sender makes the handler also run the selection logic, so the first device is
            // loaded and read as the window opens.
            cbCurDevice_DropDownOpened(null, null);
        }

        private void InertiaIdentify_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping the timer and dropping every queue and pending command first keeps tick
            // from sending anything once the window goes away.
            Timer.Stop();
            getCommand.Clear();
            sendCommand.Clear();
            getState = null;
            setState = null;
            setValue = null;

            ((MainWindow)Application.Current.MainWindow).Focus();
            // 关闭当前整定相关操作======伺服停止定位
            ModbusCommand.close();
            // The device address is set again before the final write of 0 to register 0x1404, sent
            // with no callback; Stop_Click queues the same write.
            ModbusCommand.addr = (byte)InertiaIdentify.curDeviceAddress;
            ModbusCommand.write(null, 0x1404, 0);
            MainWindow.InertiaIdentifyDlg.Clear();
        }

        /******************************************************************
            *   语言设置
            **********************************************************/
        public void OnSetLanguage()
        {
            // Fills the shared MsgTip texts that this window's checks and callbacks show.
            MsgTip.ErrorParaInput = LanguageHelper.GetText("InertiaIdentify.ErrorParaInput");
            MsgTip.ValOutOfRange = LanguageHelper.GetText("InertiaIdentify.ValOutOfRange");
            MsgTip.NonInertiaResult = LanguageHelper.GetText("InertiaIdentify.NonInertiaResult");
            MsgTip.InertiaWriteSuccess = LanguageHelper.GetText("InertiaIdentify.InertiaWriteSuccess");
            MsgTip.MotorInRunning = LanguageHelper.GetText("GainAdjustPage.MotorInRunning");

            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");

            // 标题
            this.Title = LanguageHelper.GetText("InertiaIdentify.InertiaIdentify");

            // The class name is the key under which the grid's child controls get their texts.
            LanguageHelper.SetLanguage(this.gridInertiaIdentify.Children,
               (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType).Name);
        }

        //////////////////////////////////////////
        // 获取设备列表
        //////////////////////////////////////////
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            // With no devices the list is emptied and nothing is selected or loaded.
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }
            // Detached while the list is rebuilt, so clearing and refilling the items does not
            // trigger a reload for each change.
            cbCurDevice.SelectionChanged -= cbCurDevice_SelectionChanged;
            string dev = "";
            string old = "";
            if (cbCurDevice.SelectedItem != null)
            {
                old = cbCurDevice.SelectedItem.ToString();
            }
            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                // Entry text is model, dash, address, fullwidth colon and status; model M1 at
                // address 3 gives "M1-3：" followed by the online or offline text.
                dev = MainWindow.curConfigData.deviceID[i].deviceModel + "-" +
                    MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";

                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    dev += online;
                    cbCurDevice.Items.Add(dev);
                }
                else
                {
                    dev += offline;
                    cbCurDevice.Items.Add(dev);
                }
                // The previous choice is kept if its text up to "：" still matches, whatever its
                // online or offline suffix.
                if (old.StartsWith(dev.Substring(0, dev.LastIndexOf("：") + 1)))
                {
                    cbCurDevice.SelectedItem = dev;
                }
            }
            // If the previous entry no longer exists, or nothing was selected, the first device is
            // chosen.
            if (cbCurDevice.SelectedItem == null)
            {
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += cbCurDevice_SelectionChanged;
            // Only the constructor's call passes null; the selection is then loaded directly,
            // since the handler was detached while it was made.
            if (sender == null)
            {
                cbCurDevice_SelectionChanged(null, null);
            }
        }

        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null) return;
            // For "M1-3：…" the text before the last colon, "M1-3", names the device folder, and
            // the text before the last dash, "M1", names the database file.
            string curDeviceNum = cbCurDevice.SelectedItem.ToString().Substring(0,
               cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string curModelName = cbCurDevice.SelectedItem.ToString().Substring(0,
                cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            // With deviceType SERVO the route ends in "\M1-3\M1 - S.mdb", with INVERTER in " -
            // I.mdb"; other types get no file ending.
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + @"\" + MainWindow.curConfigData.configName + @"\" + curDeviceNum + @"\" + curModelName;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)//伺服
            {
                ParaManageDB.DBRoute += " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)//变频器
            {
                ParaManageDB.DBRoute += " - I.mdb";
            }
            // Indexes deviceID by list position, which lines up because the list is filled in
            // deviceID order.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;

            // Rebuilds the parameter list and controls from the new database, then queues reads of
            // their current values.
            Load(GET);
            paraGet();
        }

        private void Load(ItemGet get)
        {
            paraLoad(get);
            foreach (funItem item in funTab)
            {
                // Number "P0102" shows as "P01.02" followed by the parameter name.
                item.name.Content = item.item.number.Substring(0, 3) + "." +
                    item.item.number.Substring(3, 2) + item.item.name;
                // Text-box entries also show their allowed range and start empty until a read
                // response fills them; entries without the write bit in auth are disabled.
                if (item.select == null)
                {
                    item.name.Content += "(" + item.item.minVal.ToString() +
                                    "~" + item.item.maxVal.ToString() + ")";
                    item.input.Text = "";
                    if ((item.item.auth & 2) != 2)//单个参数是不是可写权限
                    {
                        item.input.IsEnabled = false;
                    }
                }
                else
                {
                    item.select.Items.Clear();
                    // Combo entries list the option names stored for this parameter number.
                    item.selectItem = selectItem.Get(item.item.number);
                    foreach (selectItem select in item.selectItem)
                    {
                        item.select.Items.Add(select.name);
                    }
                }
            }
        }

        private void paraLoad(ItemGet get)
        {
            // The function table is named after this class; each row's FUN value is looked up in
            // the Parameter table.
            DataTable dtFun = ParaManageDB.GetTabData(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            DataTable dtPara = ParaManageDB.GetTabData("Parameter");
            funTab.Clear();
            foreach (DataRow row in dtFun.Rows)
            {
                funTab.Add(new funItem()
                {
                    item = Get(row["FUN"].ToString(), dtPara)
                });
            }

            // 可见参数
            funTab[0].name = Para1;
            // The table must yield at least ten rows: entries 0 and 5 bind to combo boxes, the
            // others to text boxes, and each gets its name and unit labels.
            funTab[0].select = Para1Val;
            funTab[0].input = null;
            funTab[0].unit = Unit1;
            funTab[1].name = Para2;
            funTab[1].select = null;
            funTab[1].input = Para2Val;
            funTab[1].unit = Unit2;
            funTab[2].name = Para3;
            funTab[2].select = null;
            funTab[2].input = Para3Val;
            funTab[2].unit = Unit3;
            funTab[3].name = Para4;
            funTab[3].select = null;
            funTab[3].input = Para4Val;
            funTab[3].unit = Unit4;
            funTab[4].name = Para5;
            funTab[4].select = null;
            funTab[4].input = Para5Val;
            funTab[4].unit = Unit5;
            funTab[5].name = Para6;
            funTab[5].select = Para6Val;
            funTab[5].input = null;
            funTab[5].unit = Unit6;
            funTab[6].name = Para7;
            funTab[6].select = null;
            funTab[6].input = Para7Val;
            funTab[6].unit = Unit7;
            funTab[7].name = Para8;
            funTab[7].select = null;
            funTab[7].input = Para8Val;
            funTab[7].unit = Unit8;
            funTab[8].name = Para9;
            funTab[8].select = null;
            funTab[8].input = Para9Val;
            funTab[8].unit = Unit9;
            funTab[9].name = Para10;
            funTab[9].select = null;
            funTab[9].input = Para10Val;
            funTab[9].unit = Unit10;
            dtFun.Clear();
            dtFun = null;
            dtPara.Clear();
            dtPara = null;

            foreach (funItem item in funTab)
            {
                // Unit labels keep their XAML text when the database unit is empty.
                if (item.item.unit != "")
                {
                    item.unit.Content = item.item.unit;
                }
            }
        }

        /*************************************************************
            *   在线操作功能
            ***********************************************************/
        //////////////////////////////////////////
        // 读参数函数
        //////////////////////////////////////////
        private void paraGet()
        {
            // Pending reads are dropped first, so pressing Read again restarts the read instead of
            // doubling it.
            getCommand.Clear();// 步骤重置
            // The device must exist and be connected; otherwise only a message is shown and the
            // timer is not started.
            if (MainWindow.curConfigData.deviceNum == 0 ||
                cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect)
            {
                MessageBox.Show(disConnect);
                return;
            }
            foreach (funItem item in funTab)
            {
                // getCommand is handed to Modbus.cmdManage with each parameter's address and width
                // to build the read queue.
                Modbus.cmdManage(getCommand, item.item.addr, item.item.valSize);
            }
            Timer.Start();
        }

        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] rows = null;
            ParaTab item = null;
            // Matches the NUM column exactly against the function code.
            string selectStr = "NUM = '" + fun + "'";
            rows = dt.Select(selectStr);
            if (rows != null)
            {
                try
                {
                    // When no row matches, rows is empty and indexing it throws; the catch then
                    // shows the missing-entry message, while a bad number in any column is only
                    // logged. Either way null is returned.
                    DataRow row = rows[0];

                    // 通讯地址的生成 DSP索引及DRAM地址 按DRAM地址组合 DRAM数据宽度为16位 
                    int addr = 0;
                    // Other device types leave addr at 0.
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)//变频器
                    {
                        // The register is the high byte from NUM characters 1-2 and the low byte
                        // from 4-5 for inverters, or from 3-4 for servos. Servo "P0102" gives
                        // 1<<8|2 = 0x0102.
                        addr = (int.Parse((row["NUM"].ToString()).Substring(1, 2)) << 8 |
                        int.Parse((row["NUM"].ToString()).Substring(4, 2)));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)//伺服
                    {
                        addr = (int.Parse((row["NUM"].ToString()).Substring(1, 2)) << 8 |
                        int.Parse((row["NUM"].ToString()).Substring(3, 2)));
                    }

                    // currentVal starts at 0; the get conversion is built from the minimum and the
                    // width.
                    item = new ParaTab()
                    {
                        number = row["NUM"].ToString(),
                        name = row[Common.Name_Lang].ToString(),
                        addr = addr,
                        currentVal = 0,
                        defaultVal = Int64.Parse(row["DefaultValue"].ToString()),
                        maxVal = Int64.Parse(row["Max"].ToString()),
                        minVal = Int64.Parse(row["Min"].ToString()),
                        unit = row["Unit"].ToString(),
                        valSize = int.Parse(row["Width"].ToString()),
                        auth = int.Parse(row["RW"].ToString()),
                        userCnf = row["Input"].ToString(),
                        setCnf = row["Effect"].ToString(),
                        get = ValueConversion.get(Int64.Parse(row["Min"].ToString()),
                                int.Parse(row["Width"].ToString()))
                    };
                }
                catch (Exception ex)
                {
                    if (rows.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData +
                        "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            return item;
        }

        private bool paraCheck()
        {
            // Rebuilt from scratch on each check.
            sendCommand.Clear();

            foreach (funItem item in funTab)
            {
                try
                {
                    ushort val;
                    // Only entries with the write bit in auth are checked and written; read-only
                    // entries are skipped entirely.
                    if ((item.item.auth & 2) == 2)
                    {
                        if (item.select != null)
                        {
                            // Combo entries send the value of the option whose name is shown.
                            val = (ushort)selectItem.getValue(item.selectItem, item.select.Text);
                        }
                        else
                        {
                            // ushort.Parse throws on text that is empty, negative or above 65535,
                            // and the catch reports it as an input error.
                            val = ushort.Parse(item.input.Text);
                        }

                        // With range 0~100 an entry of 150 stops the whole check with an
                        // out-of-range message, and nothing is queued.
                        if (val < item.item.minVal || val > item.item.maxVal)
                        {
                            sendCommand.Clear();
                            MessageBox.Show(item.name.Content + MsgTip.ValOutOfRange);
                            return false;
                        }
                        sendCommand.Add(new sendCmd()
                        {
                            addr = (ushort)item.item.addr,
                            value = val
                        });
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(item.name.Content + MsgTip.ErrorParaInput);
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                    sendCommand.Clear();
                    return false;
                }
            }
            return true;
        }

        //////////////////////////////////////
        // 参数设置
        //////////////////////////////////////
        private void ParaSet_Click(object sender, RoutedEventArgs e)
        {
            // Writes start only when every writable entry passes; tick sends them after any reads
            // still queued.
            if (paraCheck())
            {
                Timer.Start();
            }
        }

        // 伺服转动
        private void Start_Click(object sender, RoutedEventArgs e)
        {
            if (cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            // Runs only when the device's MotorState is false; it queues a write of 5 to register
            // 0x1404, then repeated one-register reads of 0x1409, whose value state shows as the
            // result.
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].MotorState)
            {
                setState = new sendCmd()
                {
                    addr = 0x1404,
                    value = 5
                };
                getState = new GetCmd()
                {
                    addr = 0x1409,
                    size = 1
                };

                Timer.Start();
            }
            else
            {
                MessageBox.Show(MsgTip.MotorInRunning);
            }
        }

        // 伺服定位停止
        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // ModbusCommand.close is called before the stop write is queued, and clearing getState
            // ends the status polling.
            ModbusCommand.close();
            getState = null;
            setState = new sendCmd()
            {
                addr = 0x1404,
                value = 0
            };
            Timer.Start();
        }

        private void Write_Click(object sender, RoutedEventArgs e)
        {
            double res = 0;
            if (double.TryParse(InertialValue.Content.ToString(), out res))
            {
                // The shown result is sent in hundredths, so "12.34" becomes 1234 written to
                // register 0x70E, the inverse of the scaling in state.
                ushort val = (ushort)Math.Round(res * 100);
                // Status polling ends here, so the shown result no longer changes.
                getState = null;
                setValue = new sendCmd()
                {
                    addr = 0x70E,
                    value = val
                };
                Timer.Start();
            }
            else
            {
                MessageBox.Show(MsgTip.NonInertiaResult);
            }
        }

        /*****************************************************************************
            *  定时触发
            ***************************************************************************/
        private void tick(object sender, EventArgs e)
        {
            // Stopped first so only one request is in flight; each branch either restarts the
            // timer because the link answered "Wait", or leaves the restart to the response
            // callback.
            Timer.Stop();
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }

            // Priority order is queued reads, queued writes, state write, inertia write, then
            // status read; each tick issues at most one of them.
            if (getCommand.Count > 0)
            {
                GetCmd item = getCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                // 如果上一个命令没有完成则等待
                string wait = ModbusCommand.read(getResult, (ushort)item.addr, (ushort)item.size);
                if (wait == "Wait")
                {
                    Timer.Start();
                    return;
                }
                // Removed only once the read was accepted; a "Wait" keeps it at the front for the
                // next tick.
                getCommand.RemoveAt(0);
                return;
            }

            if (sendCommand.Count > 0)
            {
                sendCmd item = sendCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                // 如果上一个命令没有完成则等待
                string wait = ModbusCommand.write(setingResult, item.addr, item.value);
                if (wait == "Wait")
                {
                    Timer.Start();
                    return;
                }
                sendCommand.RemoveAt(0);
                return;
            }
            // 控制状态
            if (setState != null)
            {
                ModbusCommand.addr = (byte)curDeviceAddress;
                // 如果上一个命令没有完成则等待
                string wait = ModbusCommand.write(setingResult, setState.addr, setState.value);
                if (wait == "Wait")
                {
                    Timer.Start();
                    return;
                }
                setState = null;
                return;
            }

            // 写入惯量数据
            if (setValue != null)
            {
                ModbusCommand.addr = (byte)curDeviceAddress;
                // 如果上一个命令没有完成则等待
                string wait = ModbusCommand.write(valueResult, setValue.addr, setValue.value);
                if (wait == "Wait")
                {
                    Timer.Start();
                    return;
                }
                setValue = null;
                return;
            }
            // 获取伺服状态
            if (getState != null)
            {
                // The status read is never cleared here, so while getState is set a new read goes
                // out after each response.
                ModbusCommand.addr = (byte)curDeviceAddress;
                string wait = ModbusCommand.read(state, (ushort)getState.addr, (ushort)getState.size);
                if (wait == "Wait")
                {
                    // 打开定时器
                    Timer.Start();
                    return;
                }
            }
        }

        // 读参数--应答
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            
            // Restarting first lets the next queued step run whatever this response holds.
            Timer.Start();

            // A nonzero code stores a failure message, which the next tick shows before going on
            // with the queue.
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }

            foreach (funItem item in funTab)
            {
                Action act = null;
                Action tact = null;
                long val;

                // Modbus.addrValue decides whether this response covers an entry and yields its
                // value; entries at other addresses keep what they show.
                if (Modbus.addrValue(item.item, regAddr, buffer, out val))
                {
                    if (item.input != null)
                    {
                        // Invoke runs the control update on the control's own dispatcher thread.
                        item.input.Dispatcher.Invoke(act = () =>
                        {
                            item.input.Text = val.ToString();
                        }, null);
                    }
                    else
                    {
                        item.select.Dispatcher.Invoke(tact = () =>
                        {
                            item.select.Text = selectItem.enumVal(item.selectItem, (int)val);
                        }, null);
                    }
                }
               
            }

            // 所有参数均处理完毕
            if (getCommand.Count == 0)
            {
                // Success is reported only once no reads remain queued.
                msg = MsgTip.ParaReadSuccess;
            }
        }

        private void state(int ret, int regAddr, byte[] buffer)
        {
            Action act = null;
            Timer.Start();
            if (ret == 0 && buffer != null)
            {
                InertialValue.Dispatcher.Invoke(act = () =>
                {
                    // The first two bytes form a big-endian value in hundredths: 0x04, 0xD2 gives
                    // 1234 and shows "12.34"; a failed or empty response leaves the label
                    // unchanged.
                    InertialValue.Content = (((buffer[0] << 8) | buffer[1]) * 0.01).ToString();
                }, null);
            }
        }

        // 设置参数--应答
        private void setingResult(int ret)
        {
            
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            if (sendCommand.Count == 0)
            {
                // Serves both queued writes and the state write; the success text appears whenever
                // the write queue is empty, so a state write alone also shows it.
                msg = MsgTip.ParaSettingSuccess;
            }
        }

        // 设置惯量值
        private void valueResult(int ret)
        {
            
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                return;
            }

            // Any zero code shows the write-success text.
            msg = MsgTip.InertiaWriteSuccess;
        }

        private void ParaRead_Click(object sender, RoutedEventArgs e)
        {
            paraGet();
        }
    }

    /// <summary>
    /// Ties one parameter record to the window controls that show it; paraLoad sets exactly one of
    /// input and select, and selectItem is filled only for combo entries.
    /// </summary>
    public class funItem
    {
        public Label name
        {
            get;
            set;
        }
        public ParaTab item
        {
            get;
            set;
        }
        public TextBox input
        {
            get;
            set;
        }
        public ComboBox select
        {
            get;
            set;
        }
        public Label unit
        {
            get;
            set;
        }
        public List<ParameterManage.selectItem> selectItem
        {
            get;
            set;
        }
    }
}
