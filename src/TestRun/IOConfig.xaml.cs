/*
 * Shows and edits the digital input and output terminal settings of one device chosen from the
 * configured device list. Choosing a device points ParaManageDB at that device's database. It then
 * builds one INPUT row per DI record and one OUTPUT row per DO record, with their parameter
 * definitions, and queues Modbus register reads for them. A 50 ms DispatcherTimer sends the queued
 * reads one at a time, and the read callback stores each returned value and restarts the timer.
 * When the queue is empty, the tick turns the logic words into per-terminal text and enables the
 * grids and the filter-time button.
 */
using System;
using System.Windows;
using Microsoft.Win32;
using System.Data;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.ComponentModel;
using BeldeRio.Comnunication;
using BeldeRio.ParameterManage;

namespace BeldeRio.TestRun
{
    /// <summary>
    /// IOConfig.xaml 的交互逻辑
    /// </summary>
    public partial class IOConfig : Window
    {
        /// <summary>
        /// Delegate type of the lookup handed to the constructor; it maps a function string to a
        /// ParaTab.
        /// </summary>
        public delegate ParaTab ItemGet(string fun);
        /// <summary>
        /// Rows bound to the DI and DO grids; DataLoad rebuilds them on every device selection, and
        /// they are set to null on close.
        /// </summary>
        private ObservableCollection<INPUT> INPUTTab = new ObservableCollection<INPUT>();
        private ObservableCollection<OUTPUT> OUTPUTTab = new ObservableCollection<OUTPUT>();

        private string msg = "";

        /// <summary>
        /// Queue of pending register reads. stateSys fills it through Modbus.cmdManage, and tick
        /// sends the entry at index 0 and removes it once the send is accepted.
        /// </summary>
        private List<GetCmd> command = new List<GetCmd>();

        /// <summary>
        /// Model and Modbus address of the selected device, set by the selection handler; they are
        /// static, so every instance of this window shares them.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;


        /// <summary>
        /// Definitions looked up by DataLoad from the codes F08.01, F08.00 and F09.24 in the
        /// Parameter table; each is null when its lookup fails.
        /// </summary>
        private ParaTab inputFilterTimePara;
        private ParaTab inputLogicPara;
        private ParaTab outputLogicPara;
        /// <summary>
        /// Last values read for those three parameters, each cut to 16 bits in getResult;
        /// inputLogic and outputLogic are bit masks that tick tests against each row's logicSelect.
        /// </summary>
        private int inputFilterTime = 0;
        private int inputLogic = 0;
        private int outputLogic = 0;
        private DispatcherTimer Timer;
        private ItemGet GET;//找共通采集项

        // 设备未连接
        private string disConnect = "设备未连接！！！";
        /// <summary>
        /// Status suffixes appended to each combo item; OnSetLanguage replaces these defaults with
        /// the localized texts.
        /// </summary>
        private string online = "在线";
        private string offline = "离线";

        public IOConfig(ItemGet get)
        {
            InitializeComponent();

            // The poll timer is created stopped; only stateSys, a callback or tick itself starts
            // it.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.05);
            Timer.Tick += tick;
            Timer.Stop();

            // Texts are localized before the combo is filled, because the items carry the
            // online/offline suffix.
            OnSetLanguage();

            GET = new ItemGet(get);

            cbCurDevice.DropDownOpened += new EventHandler(cbCurDevice_DropDownOpened);

            // A null sender fills the combo and then also runs the selection handler, so the first
            // device's data loads as the window opens.
            cbCurDevice_DropDownOpened(null, null);

            this.Closing += new System.ComponentModel.CancelEventHandler(IOConfig_Closing);
        }

        /// <summary>
        /// Loads the localized message and status texts, then the title and the texts of the
        /// controls under gridDIDOConfig, keyed by the class name.
        /// </summary>
        public void OnSetLanguage()
        {
            MsgTip.SettingSuccess = LanguageHelper.GetText("ParaManage.SettingSuccess");
            MsgTip.InputValid = LanguageHelper.GetText("ParameterSeting.InputValid");
            MsgTip.ValueOutOfRange = LanguageHelper.GetText("ParameterSeting.ValueOutOfRange");

            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");

            this.Title = LanguageHelper.GetText("IOConfig.IOConfig");
            string classname = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;   // 获取当前类名
            LanguageHelper.SetLanguage(this.gridDIDOConfig.Children, classname);   // 设置当前类的界面语言
        }

        #region Event被动反应（back）
        private void IOConfig_Closing(object sender, CancelEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Focus();
            // The fields are cleared after close. A reply still arriving through getResult or
            // setingResult finds command null and is dropped.
            this.command = null;
            this.INPUTTab = null;
            this.OUTPUTTab = null;
            // Stopping the timer keeps tick from running against the collections nulled above.
            this.Timer.Stop();

            MainWindow.InverterDIDODlg.Clear();
        }
        #endregion


        #region COMBOX下拉打开，下拉选中的改变事件
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {

            // With no configured devices the list is emptied and nothing is loaded.
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }

            // The selection handler is detached while the items are cleared and refilled, so the
            // rebuild raises no reload; it is reattached below.
            cbCurDevice.SelectionChanged -= new SelectionChangedEventHandler(cbCurDevice_SelectionChanged);
            string deviceName = "";
            string oldValue = "";
            if (cbCurDevice.SelectedItem != null)
            {
                oldValue = cbCurDevice.SelectedItem.ToString();
            }

            // Items are rebuilt on every opening, so the online/offline text reflects the current
            // connection state.
            cbCurDevice.Items.Clear();
            for (int index = 0; index < MainWindow.curConfigData.deviceNum; index++)
            {
                // An item is "model-address：" plus the status; model X at address 12 gives "X-12："
                // followed by the online or offline text, which the selection handler parses back.
                deviceName = MainWindow.curConfigData.deviceID[index].deviceModel + "-" + MainWindow.curConfigData.deviceID[index].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[index].deviceIsConnect)
                {
                    deviceName += online;
                    cbCurDevice.Items.Add(deviceName);
                }
                else
                {
                    deviceName += offline;
                    cbCurDevice.Items.Add(deviceName);
                }
                // The old selection is restored if its "model-address：" part matches, whatever
                // its online/offline suffix. Otherwise the selection falls back to the first
                // item.
                if (oldValue.StartsWith(deviceName.Substring(0, deviceName.LastIndexOf("：") + 1)))
                {
                    cbCurDevice.SelectedItem = deviceName;
                }
            }

            // With no matching old selection, the first item is selected.
            if (cbCurDevice.SelectedItem == null)
            {
                cbCurDevice.SelectedIndex = 0;
            }

            cbCurDevice.SelectionChanged += new SelectionChangedEventHandler(cbCurDevice_SelectionChanged);
            // When the user opens the list, no reload happens here: selection changes made while
            // the handler was detached raised no event.
            if (sender == null)
            {
                cbCurDevice_SelectionChanged(null, null);
            }
        }

        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (cbCurDevice.SelectedItem == null)
            {
                return;
            }
            // For an item such as "M-3：" followed by the status, deviceName becomes "M-3" (cut at
            // the last "：") and deviceModel becomes "M" (cut at the last "-").
            string deviceName = cbCurDevice.SelectedItem.ToString().Substring(0,cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string deviceModel = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            // Path is configPath\configName\model-address\model, plus " - S.mdb" for a servo or "
            // - I.mdb" for an inverter. Any other deviceType leaves the path without suffix or
            // extension.
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + deviceName + "\\" + deviceModel;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                ParaManageDB.DBRoute += " - S";
                ParaManageDB.DBRoute += ".mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                // 逆变数据库
                ParaManageDB.DBRoute += " - I";
                ParaManageDB.DBRoute += ".mdb";
            }

            // SelectedIndex indexes deviceID directly, which holds because the drop-down handler
            // adds one item per device in deviceID order.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;

            DataLoad();
        }
        #endregion


        #region 读参修改参
        private void DataLoad()
        {
            // Rows from the previous device are dropped before the new tables are read.
            INPUTTab.Clear();
            OUTPUTTab.Clear();

            //读取设备型号对应的参数数据库
            DataTable parDbTab = ParaManageDB.GetTabData("Parameter");
            //读取设备型号对应的枚举值数据库
            DataTable selectsDbTab = ParaManageDB.GetTabData("SELECTS");

            // Get returns null for a code it cannot find or parse; stateSys checks these before
            // queuing reads.
            this.inputLogicPara = Get("F08.00", parDbTab);
            this.inputFilterTimePara = Get("F08.01", parDbTab);

            //读取对应的数字输入功能设定数据库
            DataTable DITab = ParaManageDB.GetTabData("DI");
            // Each DI record gives one row. The Funcation, ONTime and OFFTime columns hold
            // parameter codes looked up in the Parameter table, and Funcation also keys the enum
            // choices in SELECTS. The fun and logic columns show "-" until the reads finish, and a
            // Pin that is not an integer throws from Int32.Parse.
            foreach (DataRow dr in DITab.Rows)
            {
                INPUTTab.Add(new INPUT
                {
                    num = Int32.Parse(dr["Pin"].ToString()),
                    name = dr["Name"].ToString(),
                    funPara = Get(dr["Funcation"].ToString(),parDbTab),
                    funSelect = selectGet(dr["Funcation"].ToString(), selectsDbTab),
                    logicSelect = dr["LogicSelect"].ToString(),
                    ontimePara = Get(dr["ONTime"].ToString(),parDbTab),
                    offtimePara = Get(dr["OFFTime"].ToString(),parDbTab),
                    fun = "-",
                    logic = "-"
                });
            }
            DITab.Clear();
            DITab = null;

            this.outputLogicPara = Get("F09.24", parDbTab);

            //读取对应的数字输出功能设定数据库
            DataTable DOTab = ParaManageDB.GetTabData("DO");
            // DO records are mapped the same way as the DI records above.
            foreach (DataRow dr in DOTab.Rows)
            {
                OUTPUTTab.Add(new OUTPUT
                {
                    num = Int32.Parse(dr["Pin"].ToString()),
                    name = dr["Name"].ToString(),
                    funPara = Get(dr["Funcation"].ToString(), parDbTab),
                    funSelect = selectGet(dr["Funcation"].ToString(), selectsDbTab),
                    logicSelect = dr["LogicSelect"].ToString(),
                    ontimePara = Get(dr["ONTime"].ToString(), parDbTab),
                    offtimePara = Get(dr["OFFTime"].ToString(), parDbTab),
                    fun = "-",
                    logic = "-"
                });
            }
            DOTab.Clear();
            DOTab = null;

            parDbTab.Clear();
            parDbTab = null;
            selectsDbTab.Clear();
            selectsDbTab = null;

            // Grids are bound to the new collections and disabled; tick enables them once the read
            // queue has been drained.
            Attr_DI.DataContext = INPUTTab;
            Attr_DO.DataContext = OUTPUTTab;

            btnFilterTImerSet.IsEnabled = false;
            Attr_DI.IsEnabled = false;
            Attr_DO.IsEnabled = false;

            stateSys();
        }


        private void stateSys()
        {
            // Pending reads from an earlier selection are discarded, so only the current device's
            // reads are queued.
            this.command.Clear();
            // For a missing or disconnected device a message is shown, nothing is queued and the
            // timer is not started, so the controls stay disabled.
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect)
            {
                MessageBox.Show(disConnect);
                return;
            }

            // A parameter that Get could not find or parse (already reported there) stops the
            // reads here, and the controls stay disabled.
            if (this.inputLogicPara == null || this.inputFilterTimePara == null || this.outputLogicPara == null) return;
            // Reads are queued in a fixed order: input logic and filter time, each input's ON and
            // OFF times, each input's function, output logic, each output's function, then each
            // output's ON and OFF times.
            Modbus.cmdManage(this.command, this.inputLogicPara.addr, this.inputLogicPara.valSize);
            Modbus.cmdManage(this.command, this.inputFilterTimePara.addr, this.inputFilterTimePara.valSize);

            foreach (INPUT INPUTAttr in this.INPUTTab)
            {
                // A row with a missing definition ends queuing at that point without starting the
                // timer, so the reads already queued are not sent either.
                if (INPUTAttr.ontimePara == null || INPUTAttr.offtimePara == null || INPUTAttr.funPara == null) return;
                Modbus.cmdManage(this.command, INPUTAttr.ontimePara.addr, INPUTAttr.ontimePara.valSize);
                Modbus.cmdManage(this.command, INPUTAttr.offtimePara.addr, INPUTAttr.offtimePara.valSize);
            }
            // No null check is needed here, because the loop above returned on any row whose
            // funPara is null.
            foreach (INPUT INPUTAttr in this.INPUTTab)
            {
                Modbus.cmdManage(this.command, INPUTAttr.funPara.addr, INPUTAttr.funPara.valSize);
            }

            Modbus.cmdManage(this.command, this.outputLogicPara.addr, this.outputLogicPara.valSize);

            foreach (OUTPUT OUTPUTAttr in this.OUTPUTTab)
            {
                if (OUTPUTAttr.funPara == null || OUTPUTAttr.ontimePara == null || OUTPUTAttr.offtimePara == null) return;
                Modbus.cmdManage(this.command, OUTPUTAttr.funPara.addr, OUTPUTAttr.funPara.valSize);
            }

            // ontimePara and offtimePara were already checked non-null in the loop above.
            foreach (OUTPUT OUTPUTAttr in this.OUTPUTTab)
            {
                Modbus.cmdManage(this.command, OUTPUTAttr.ontimePara.addr, OUTPUTAttr.ontimePara.valSize);
                Modbus.cmdManage(this.command, OUTPUTAttr.offtimePara.addr, OUTPUTAttr.offtimePara.valSize);
            }
            this.Timer.Start();
        }

        private void tick(object sender, EventArgs e)
        {

            // Stopping first keeps one read in flight at a time; the timer restarts from the read
            // callback, on "Wait", or after a message.
            this.Timer.Stop();
            // A callback can only set msg, so the result of a read or write is shown here on the
            // next tick. The timer is then restarted, so the remaining reads still run.
            if (this.msg != "")
            {
                MessageBox.Show(this.msg);
                this.msg = "";
                this.Timer.Start();
                return;
            }
            if (this.command.Count > 0)
            {
                // Only the head of the queue is sent. A "Wait" reply leaves it queued for the next
                // tick; any other reply removes it, and the timer stays stopped until getResult
                // restarts it.
                GetCmd cmd = this.command[0];
                // The device address is cast to byte, so only its low 8 bits reach the read.
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
                if (ret == "Wait")
                {
                    this.Timer.Start();
                    return;
                }

                this.command.RemoveAt(0);
                return;
            }

            // 数字量端子的逻辑
            foreach (INPUT INPUTAttr in this.INPUTTab)
            {
                // The terminal shows the Logic_1 text when every bit of its logicSelect mask is
                // set in inputLogic. With mask "4" and inputLogic 5, 5 & 4 = 4 gives Logic_1; with
                // inputLogic 3, 3 & 4 = 0 gives Logic_0. A mask of "0" always gives Logic_1.
                INPUTAttr.logic = (this.inputLogic & int.Parse(INPUTAttr.logicSelect)) == int.Parse(INPUTAttr.logicSelect) ? LanguageHelper.GetText("IOConfig.Logic_1") : LanguageHelper.GetText("IOConfig.Logic_0");
            }

            // 继电器输出端子的逻辑
            foreach (OUTPUT OUTPUTAttr in this.OUTPUTTab)
            {
                OUTPUTAttr.logic = (this.outputLogic & int.Parse(OUTPUTAttr.logicSelect)) == int.Parse(OUTPUTAttr.logicSelect) ? LanguageHelper.GetText("IOConfig.Logic_1") : LanguageHelper.GetText("IOConfig.Logic_0");
            }

            // This is reached only with an empty queue and no pending message, so the values shown
            // are the ones just read.
            this.FilterTime.Text = this.inputFilterTime.ToString();
            this.btnFilterTImerSet.IsEnabled = true;
            Attr_DI.IsEnabled = true;
            Attr_DO.IsEnabled = true;
        }

        /// <summary>
        /// 读参回调函数
        /// </summary>
        /// <param name="ret">回调结果</param>
        /// <param name="regAddr">寄存器地址</param>
        /// <param name="buffer">读到的数据</param>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            if (this.command == null) return;
            // A nonzero result leaves a failure message for the next tick; the read is not
            // retried, because tick already removed it from the queue.
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
            else
            {
                long val = 0;

                // Each known parameter is offered the same reply, and Modbus.addrValue decides by
                // regAddr whether the reply belongs to it.
                if(Modbus.addrValue(this.inputLogicPara, regAddr, buffer, out val))
                {
                    // The value is kept as an unsigned 16-bit number: a val of 70000 is stored as
                    // 4464.
                    this.inputLogic = (ushort)val;
                }

                if (Modbus.addrValue(this.inputFilterTimePara, regAddr, buffer, out val))
                {
                    this.inputFilterTime = (ushort)val;
                }

                if (Modbus.addrValue(this.outputLogicPara, regAddr, buffer, out val))
                {
                    this.outputLogic = (ushort)val;
                }

                foreach (INPUT INPUTAttr in this.INPUTTab)
                {
                    if(Modbus.addrValue(INPUTAttr.ontimePara, regAddr, buffer, out val))
                    {
                        INPUTAttr.ontime = (int)val;
                    }
                    if(Modbus.addrValue(INPUTAttr.offtimePara, regAddr, buffer, out val))
                    {
                        INPUTAttr.offtime = (int)val;
                    }
                    if(Modbus.addrValue(INPUTAttr.funPara, regAddr, buffer, out val))
                    {
                        // The raw function value becomes display text by lookup in the row's
                        // SELECTS choices.
                        INPUTAttr.fun = selectItem.enumVal(INPUTAttr.funSelect, val);
                    }
                }

                foreach (OUTPUT OUTPUTAttr in this.OUTPUTTab)
                {
                    if(Modbus.addrValue(OUTPUTAttr.ontimePara, regAddr, buffer, out val))
                    {
                        OUTPUTAttr.ontime = (int)val;
                    }
                    if(Modbus.addrValue(OUTPUTAttr.offtimePara, regAddr, buffer, out val))
                    {
                        OUTPUTAttr.offtime = (int)val;
                    }
                    if(Modbus.addrValue(OUTPUTAttr.funPara, regAddr, buffer, out val))
                    {
                        OUTPUTAttr.fun = selectItem.enumVal(OUTPUTAttr.funSelect, val);
                    }
                }
            }

            // Restarting the timer lets tick send the next queued read or show msg.
            this.Timer.Start();
        }




        #region 选择枚举值
        /// <summary>
        /// Returns the SELECTS rows whose NUM equals fun as name/value pairs, with the name taken
        /// from column Common.Name_Lang. An error such as a non-integer VALUE is logged, and the
        /// pairs collected before it are returned, so the list may be partial or empty.
        /// </summary>
        private List<selectItem> selectGet(string fun, DataTable dt)
        {
            List<selectItem> values = new List<selectItem>();

            try
            {
                DataRow[] drs = null;

                string exp = "NUM = '" + fun + "'";

                drs = dt.Select(exp);

                foreach (DataRow dr in drs)
                {

                    values.Add(new selectItem
                    {
                        name = dr[Common.Name_Lang].ToString(),
                        value = Int32.Parse(dr["VALUE"].ToString())
                    });
                }

            }
            catch (Exception ex)
            {
                Ini.WriteLog("selectGet：" + ex.Message + "\t" + DateTime.Now.ToString());
            }

            return values;
        }
        #endregion

        #region 共通参数读取
        /// <summary>
        /// Builds a ParaTab from the Parameter row whose NUM equals fun, or returns null.
        /// </summary>
        private ParaTab Get(string fun, DataTable dt)//parat-调整后参数，DT-参数数据库
        {
            DataRow[] drs = null;
            ParaTab parat = null;
            string exp = "NUM = '" + fun + "'";
            drs = dt.Select(exp);
            // DataTable.Select returns an empty array when nothing matches, so that case reaches
            // drs[0], throws inside the try and is handled by the catch.
            if (drs != null)
            {
                try
                {
                    DataRow dr = drs[0];
                    int addr = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    {
                        // The register address puts the group in the high byte and the index in
                        // the low byte: for "F08.24", characters 1-2 give 8 and 4-5 give 24, so
                        // addr = 8 << 8 | 24 = 0x0818. The servo branch reads characters 3-4, so
                        // "F0824" gives the same address. Any other deviceType leaves addr at 0.
                        addr = Int32.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8 | Int32.Parse(dr["NUM"].ToString().Substring(4, 2));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        addr = Int32.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8 | Int32.Parse(dr["NUM"].ToString().Substring(3, 2));
                    }
                    parat = new ParaTab
                    {
                        number = dr["NUM"].ToString(),
                        name = dr[Common.Name_Lang].ToString(),
                        addr = addr,
                        currentVal = 0,
                        defaultVal = long.Parse(dr["DefaultValue"].ToString()),
                        maxVal = long.Parse(dr["Max"].ToString()),
                        minVal = long.Parse(dr["Min"].ToString()),
                        unit = dr["Unit"].ToString(),
                        valSize = int.Parse(dr["Width"].ToString()),
                        auth = int.Parse(dr["RW"].ToString()),
                        userCnf = dr["Input"].ToString(),
                        setCnf = dr["Effect"].ToString(),
                        get = ValueConversion.get(long.Parse(dr["Min"].ToString()),int.Parse(dr["Width"].ToString())),
                    };
                }
                catch (Exception ex)
                {
                    // Only a missing row shows a message box; a malformed row is only logged.
                    // Either way parat stays null.
                    if (drs.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            return parat;
        }
        #endregion


        #endregion


        #region 设参
        private void btnFilterTImerSet_Click(object sender, RoutedEventArgs e)
        {
            long val;

            // On a parse failure val is 0, and the range check below still runs and may replace
            // the message.
            if (!long.TryParse(this.FilterTime.Text, out val))
            {
                msg = MsgTip.InputValid;
            }
            if (val > this.inputFilterTimePara.maxVal || val < this.inputFilterTimePara.minVal)
            {
                msg = MsgTip.ValueOutOfRange;
            }

            // An invalid entry resets the box to the last value read and shows the message at
            // once, not through tick.
            if (msg != null && msg != "")
            {
                this.FilterTime.Text = this.inputFilterTime.ToString();
                MessageBox.Show(msg);
                msg = "";
                return;
            }

            // inputFilterTime is updated before the device confirms the write.
            this.inputFilterTime = (int)val;
            // The value goes out as one big-endian 16-bit register: 300 gives bytes 0x01, 0x2C.
            byte[] buffer = new byte[2];
            buffer[0] = (byte)(val >> 8);
            buffer[1] = (byte)(val);

            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(setingResult, (ushort)(this.inputFilterTimePara.addr), buffer);
            // On "Wait" the handler calls itself again with the same text, retrying at once until
            // the write is accepted.
            if (ret == "Wait")
            {
                this.btnFilterTImerSet_Click(null, null);
            }
        }

        /// <summary>
        /// 设参回调函数
        /// </summary>
        /// <param name="ret">回调结果</param>
        private void setingResult(int ret)
        {
            if (this.command == null) return;
            // The outcome is left in msg and the timer is restarted so that tick shows it; a
            // failure uses the same text as a failed read.
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
            else
            {
                msg = MsgTip.SettingSuccess;
            }

            this.Timer.Start();
        }
        #endregion


        private void Attr_DI_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The row under the current cell is used; a cell outside a data row gives null and
            // nothing opens.
            INPUT INPUTAttr = Attr_DI.CurrentCell.Item as INPUT;
            OUTPUT OUTPUTAttr = null;
            // The row is passed by ref together with the input logic parameter and its last read
            // value, and OUTPUTAttr is left null for a DI row.
            ParaTab para = this.inputLogicPara;
            int Logic = this.inputLogic;
            if (INPUTAttr != null)
            {
                // 双击设定输入功能
                Window window = new INPUTSeting(ref INPUTAttr, ref OUTPUTAttr,ref para,ref Logic);

                try
                {
                    window.Owner = this;
                    // Show is modeless, so this window stays usable while the settings window is
                    // open; a failure to open is only logged.
                    window.Show();
                }
                catch (Exception ex)
                {
                    Ini.WriteLog("Attr_DI_MouseDoubleClick: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }

        private void Attr_DO_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The same as the DI handler, but for output rows: the row goes in as OUTPUTAttr with
            // outputLogicPara and outputLogic, and INPUTAttr is null.
            INPUT INPUTAttr = null;
            OUTPUT OUTPUTAttr = Attr_DO.CurrentCell.Item as OUTPUT;
            ParaTab para = this.outputLogicPara;
            int Logic = this.outputLogic;
            if (OUTPUTAttr != null)
            {
                // 双击设定输出功能
                Window window = new INPUTSeting(ref INPUTAttr, ref OUTPUTAttr,ref para,ref Logic);

                try
                {
                    window.Owner = this;
                    window.Show();
                }
                catch (Exception ex)
                {
                    Ini.WriteLog("Attr_DI_MouseDoubleClick: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }
    }
}
