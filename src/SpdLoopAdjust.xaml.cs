/*
 * A WPF window that reads and writes the speed-loop parameters of one device over Modbus. Choosing
 * a device points ParaManageDB at that device's database, rebuilds the parameter list, binds each
 * entry to a text box or combo box, and queues reads. A 50 ms timer sends one queued request per
 * tick, reads before writes. It then stays stopped until getResult or setingResult restarts it, so
 * only one request is outstanding. Result messages are stored in msg and shown by the next tick.
 * The Set button queues writes only after paraCheck has validated every writable entry.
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
    public partial class SpdLoopAdjust : Window
    {
        public delegate ParaTab ItemGet(string fun);

        /// <summary>
        /// Model and Modbus address of the selected device, set on every device change; tick casts
        /// the address to byte for each request.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;

        private DispatcherTimer Timer = null;

        private ItemGet GET;
        private List<SpdLoopItem> SpdLoopTab = new List<SpdLoopItem>(); //速度环参数

        /// <summary>
        /// Message waiting for the next tick to show; an empty string means none.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Read queue filled by Modbus.cmdManage in paraGet; sendCommand is the write queue built
        /// by paraCheck.
        /// </summary>
        private List<GetCmd> getCommand = new List<GetCmd>();
        private List<sendCmd> sendCommand = new List<sendCmd>();
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";

        public SpdLoopAdjust(ItemGet get)
        {
            InitializeComponent();
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.05);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SpdLoopAdjust_Closing);

            this.OnSetLanguage();
            GET = new ItemGet(get);

            cbCurDevice.DropDownOpened += new EventHandler(this.cbCurDevice_DropDownOpened);
            // A null sender makes the handler fill the device list and also load and read the
            // first device's parameters when the window opens.
            cbCurDevice_DropDownOpened(null, null);
      }
        public void OnSetLanguage()
        {
            // MsgTip holds static texts, so these assignments replace them for every user of
            // MsgTip.
            MsgTip.ErrorParaInput = LanguageHelper.GetText("SpdLoopAdjust.ErrorParaInput");
            MsgTip.ValOutOfRange = LanguageHelper.GetText("SpdLoopAdjust.ValOutOfRange");
            MsgTip.ParaReadSuccess = LanguageHelper.GetText("SpdLoopAdjust.ParaReadSuccess");
            MsgTip.MotorInRunning = LanguageHelper.GetText("SpdLoopAdjust.MotorInRunning");
            this.online = LanguageHelper.GetText("ParaManage.online");
            this.offline = LanguageHelper.GetText("ParaManage.offline");
            this.disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            this.Title = LanguageHelper.GetText("SpdLoopAdjust.SpdLoopAdjust");

            LanguageHelper.SetLanguage(gridGainAdjustPage.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        private void SpdLoopAdjust_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Timer.Stop();
            SpdLoopTab.Clear();
            getCommand.Clear();
            sendCommand.Clear();
            (Application.Current.MainWindow as MainWindow).Focus();
            // Nulling the lists after the timer stops makes getResult and setingResult return
            // early if a Modbus result arrives after the window has closed.
            SpdLoopTab = null;
            getCommand = null;
            sendCommand = null;
            ModbusCommand.close();
            MainWindow.SpdLoopAdjustDlg.Clear();
        }
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {         
            // With no devices configured the list is emptied and nothing is loaded.
            if (MainWindow.curConfigData.deviceNum == 0) {
                cbCurDevice.Items.Clear();
                return;
            }

            // The handler is detached while the list is rebuilt, so clearing and reselecting items
            // does not reload parameters. Removing it with a new delegate works because delegates
            // compare by target and method.
            cbCurDevice.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(this.cbCurDevice_SelectionChanged);
            string tmp = "";
            string select = "";
            if (cbCurDevice.SelectedItem != null){
                select = cbCurDevice.SelectedItem.ToString();
            }

            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++){
                // Each entry reads "model-address：status". The text up to "：" is compared to the
                // previous selection, so a device whose online state changed stays selected.
                tmp = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect){
                    tmp += online;
                    cbCurDevice.Items.Add(tmp);
                }else{
                    tmp += offline;
                    cbCurDevice.Items.Add(tmp);
                }
                // A previous selection "M1-3：" plus the online text shares the prefix "M1-3：" with
                // the new offline entry, so the new entry is selected.
                if (select.StartsWith(tmp.Substring(0, tmp.LastIndexOf("：") + 1))){
                    cbCurDevice.SelectedItem = tmp;
                }
            }
            // If the previous device is gone, fall back to the first entry.
            if (cbCurDevice.SelectedItem == null){
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.cbCurDevice_SelectionChanged);

            // Only the constructor passes a null sender. After the user opens the drop-down,
            // parameters reload only if the reattached handler sees a real selection change.
            if (sender == null){
                this.cbCurDevice_SelectionChanged(null, null);
            }
        }

        private void cbCurDevice_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null)
                return;
            // For the entry "M1-3：" plus status, folder is "M1-3" (text before the last "："),
            // model is "M1" (text before the last "-"), and a servo route ends in \M1-3\M1 -
            // S.mdb.
            string folder = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string model = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + folder + "\\" + model;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                ParaManageDB.DBRoute += " - S.mdb";
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                ParaManageDB.DBRoute += " - I.mdb";

            // SelectedIndex indexes deviceID directly because the list was built in deviceID
            // order, one entry per device.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
            // load must run before paraGet, because paraGet builds its reads from the SpdLoopTab
            // that load fills.
            this.load(this.GET);
            this.paraGet();
        }

        private void paraGet()
        {
            // Pending reads are cleared before the connection check, so a refused read also
            // cancels earlier ones.
            getCommand.Clear();
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1) {
                MessageBox.Show(disConnect);
                return;
            }
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect) {
                MessageBox.Show(disConnect);
                return;
            }

            // Modbus.cmdManage adds read commands for each parameter's address and width to
            // getCommand; the timer then sends them.
            foreach (var item in this.SpdLoopTab) {
                Modbus.cmdManage(getCommand, item.item.addr, item.item.valSize);
            }
            Timer.Start();
        }

        /// <summary>
        /// Rebuilds SpdLoopTab from the database, then resets its controls. Text boxes are blanked,
        /// and disabled when RW lacks the 2 bit that paraCheck also requires before writing. Combo
        /// boxes are refilled with the choices selectItem.Get returns for the parameter number.
        /// </summary>
        private void load(ItemGet get)
        {
            paraLoad(get);
            foreach (var item in this.SpdLoopTab) {
                if (item.select == null) {
                    item.input.Text = "";
                    if ((item.item.auth & 2) != 2) {
                        item.input.IsEnabled = false;
                    }
                } else {
                    item.select.Items.Clear();
                    item.selectItem = selectItem.Get(item.item.number);
                    foreach (var l in item.selectItem) {
                        item.select.Items.Add(l.name);
                    }
                }
            }
        }

        private void paraLoad(ItemGet get)
        {
            // Rows of the SpdLoopAdjust table, sorted by ID, set the order of SpdLoopTab; each
            // row's FUN names a parameter looked up in the Parameter table.
            DataTable dt = ParaManageDB.GetTabData("SpdLoopAdjust");
            DataTable pdt = ParaManageDB.GetTabData("Parameter");
            dt.DefaultView.Sort = "ID";
            dt = dt.DefaultView.ToTable();

            SpdLoopTab.Clear();
            foreach (DataRow dr in dt.Rows) {
                SpdLoopTab.Add(new SpdLoopItem() { writeFlag = false, item = this.Get(dr["FUN"].ToString(), pdt) });
            }

            //异步机Fkp/Fki；同步机Lkp/Lki；变频频率

            if (SpdLoopTab[0].item.number == "F15.00") {
                // When the first row is F15.00, the table must give at least twelve rows or the
                // indexing throws. Row 0 drives the motor type combo, rows 1 to 5 the asynchronous
                // group and rows 6 to 11 the synchronous group.
                this.SpdLoopTab[0].select = cmb_MotorType;       //电机类型
                this.SpdLoopTab[0].input = null;        //电机类型

                this.SpdLoopTab[1].select = null;
                this.SpdLoopTab[1].input = tb_AsyncHkp;  //异步机CURRENT_KP
                this.lab_Hkp.Content = this.SpdLoopTab[1].item.unit;

                this.SpdLoopTab[2].select = null;
                this.SpdLoopTab[2].input = tb_AsyncHki;  //异步机CURRENT_KI
                this.lab_Hki.Content = this.SpdLoopTab[2].item.unit;

                this.SpdLoopTab[3].select = null;
                this.SpdLoopTab[3].input = tb_AsyncLkp;
                this.lab_Lkp.Content = this.SpdLoopTab[3].item.unit;

                this.SpdLoopTab[4].select = null;
                this.SpdLoopTab[4].input = tb_AsyncLki;
                this.lab_Lki.Content = this.SpdLoopTab[4].item.unit;

                this.SpdLoopTab[5].select = null;
                this.SpdLoopTab[5].input = tb_AsynChangeFreq;
                this.lab_ChangeFreq.Content = this.SpdLoopTab[5].item.unit;

                this.SpdLoopTab[6].select = null;
                this.SpdLoopTab[6].input = tb_SyncHkp;   //同步机CURRENT_KP
                this.lab_SHkp.Content = this.SpdLoopTab[6].item.unit;

                this.SpdLoopTab[7].select = null;
                this.SpdLoopTab[7].input = tb_SyncHki;
                this.lab_SHki.Content = this.SpdLoopTab[7].item.unit;

                this.SpdLoopTab[8].select = null;
                this.SpdLoopTab[8].input = tb_SyncLkp;
                this.lab_SLkp.Content = this.SpdLoopTab[8].item.unit;

                this.SpdLoopTab[9].select = null;
                this.SpdLoopTab[9].input = tb_SyncLki;
                this.lab_SLki.Content = this.SpdLoopTab[9].item.unit;

                this.SpdLoopTab[10].select = null;
                this.SpdLoopTab[10].input = tb_SynChangeFreq1;  //到频前使用电机状态
                this.lab_ChangeFreq1.Content = this.SpdLoopTab[10].item.unit;

                this.SpdLoopTab[11].select = null;
                this.SpdLoopTab[11].input = tb_SynChangeFreq2;  //到频后使用电机状态
                this.lab_ChangeFreq2.Content = this.SpdLoopTab[11].item.unit;

                // The motor type combo then decides, through cmb_MotorType_SelectionChanged, which
                // group is enabled.
                this.cmb_MotorType.IsEnabled = true;
            } else {
                // Without F15.00 only the first five rows are bound, all to the asynchronous
                // group; the motor type combo is emptied and disabled and the synchronous group
                // stays disabled.
                this.SpdLoopTab[0].select = null;
                this.SpdLoopTab[0].input = tb_AsyncHkp;  //异步机CURRENT_KP
                this.lab_Hkp.Content = this.SpdLoopTab[0].item.unit;

                this.SpdLoopTab[1].select = null;
                this.SpdLoopTab[1].input = tb_AsyncHki;  //异步机CURRENT_KI
                this.lab_Hki.Content = this.SpdLoopTab[1].item.unit;

                this.SpdLoopTab[2].select = null;
                this.SpdLoopTab[2].input = tb_AsyncLkp;
                this.lab_Lkp.Content = this.SpdLoopTab[2].item.unit;

                this.SpdLoopTab[3].select = null;
                this.SpdLoopTab[3].input = tb_AsyncLki;
                this.lab_Lki.Content = this.SpdLoopTab[3].item.unit;

                this.SpdLoopTab[4].select = null;
                this.SpdLoopTab[4].input = tb_AsynChangeFreq;
                this.lab_ChangeFreq.Content = this.SpdLoopTab[4].item.unit;

                this.cmb_MotorType.IsEnabled = false;
                this.cmb_MotorType.Items.Clear();
                this.AsyncMotor.IsEnabled = true;
                this.SyncMotor.IsEnabled = false;
            }

            dt.Clear();
            dt = null;
            pdt.Clear();
            pdt = null;
        }

        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] drs = null;
            ParaTab tmp = null;
            // Single quotes are doubled so the parameter number forms a valid DataTable string
            // literal.
            string select = string.Format("NUM = '{0}'", fun.Replace("'", "''"));

            drs = dt.Select(select);
            if (drs != null) {
                // DataTable.Select returns an empty array when nothing matches; drs[0] then
                // throws, and the catch shows the missing-entry message. Other parse failures are
                // only logged. In both cases tmp stays null.
                try {
                    DataRow dr = drs[0];
                    int addr = 0;
                    //数据库：私有差 - 齐，Hex为对应原厂软件显示的16进制，从0x1000向上累加
                    //数据库：电气 - 齐，Hex为对应原厂软件显示的16进制，从0x1000向上累加
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER){
                        // Inverter numbers take the high byte from characters 1-2 and the low byte
                        // from characters 4-5, both parsed as decimal: F15.00 gives (15 << 8) | 0
                        // = 3840 (0x0F00).
                        addr = (Int32.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | Int32.Parse(dr["NUM"].ToString().Substring(4, 2));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO){
                        // Servo numbers take the low byte from characters 3-4, so P0102 gives (1
                        // << 8) | 2 = 258.
                        addr = (Int32.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | Int32.Parse(dr["NUM"].ToString().Substring(3, 2));
                    }

                    tmp = new ParaTab {
                        number = dr["NUM"].ToString(),
                        name = dr[Common.Name_Lang].ToString(),
                        addr = addr,
                        currentVal = 0,
                        defaultVal = Int64.Parse(dr["DefaultValue"].ToString()),
                        maxVal = Int64.Parse(dr["Max"].ToString()),
                        minVal = Int64.Parse(dr["Min"].ToString()),
                        unit = dr["Unit"].ToString(),
                        valSize = Int32.Parse(dr["Width"].ToString()),
                        auth = Int32.Parse(dr["RW"].ToString()),
                        userCnf = dr["Input"].ToString(),
                        setCnf = dr["Effect"].ToString(),
                        get = ValueConversion.get(Int64.Parse(dr["Min"].ToString()), Int32.Parse(dr["Width"].ToString()))
                    };
                }
                catch (Exception e) {
                    if (drs.Length == 0) {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + e.Message + "\t" + DateTime.Now.ToString());
                }
            }
            return tmp;
        }

        private void tick(object sender, EventArgs e)
        {
            // Stopping first means a sent request leaves the timer off until its result callback
            // restarts it; only a Wait reply or a shown message restarts it here.
            Timer.Stop();
            if (msg != "") {
                // MessageBox.Show blocks this tick; msg is cleared afterwards and the timer
                // resumes the queues.
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }
            if (getCommand != null && getCommand.Count > 0) {               //处理读命令队列
                // Reads are drained completely before any write is sent.
                GetCmd cmd = getCommand[0];
                ModbusCommand.addr = (byte)SpdLoopAdjust.curDeviceAddress;
                string ret = ModbusCommand.read(new ModbusCommand.GetDate(getResult), (ushort)cmd.addr, (ushort)cmd.size);
                // Wait keeps the command at the head, to be retried on the next tick 50 ms later.
                if (ret == "Wait") {
                    Timer.Start();
                    return;
                }
                // Any other return removes the command and leaves restarting the timer to
                // getResult.
                getCommand.RemoveAt(0);
            } else if (sendCommand != null && sendCommand.Count > 0) {      //写命令队列
                sendCmd cmd = sendCommand[0];                               //处理写命令队列
                ModbusCommand.addr = (byte)SpdLoopAdjust.curDeviceAddress;
                string ret = ModbusCommand.write(new ModbusCommand.SetResult(setingResult), cmd.addr, cmd.value);
                if (ret == "Wait") {
                    Timer.Start();
                    return;
                }
                sendCommand.RemoveAt(0);
            }
        }
        /// <summary>
        /// A nonzero result stores a failure message and drops the remaining writes. Success is
        /// reported only when sendCommand is empty at the time the result arrives. Past the null
        /// check, the timer restarts in every case.
        /// </summary>
        private void setingResult(int ret)
        {
            if (sendCommand == null)
                return;
            if (ret != 0) {
                msg = MsgTip.FailureGetPara + ret.ToString();
                sendCommand.Clear();
            } else if (sendCommand.Count == 0) {
                msg = MsgTip.SettingSuccess;
            }
            Timer.Start();
        }
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            if (getCommand == null)
                return;
            // A failed read keeps the remaining reads, which continue after the message is shown.
            if (ret != 0) {
                msg = MsgTip.FailureGetPara + ret.ToString();
            } else {
                long val;
                if (this.SpdLoopTab != null) {
                    foreach(var i in this.SpdLoopTab) {        //处理每一个速度环参数中显示的值
                        // Modbus.addrValue reports whether this item lies in the reply starting at
                        // regAddr and extracts its value. Controls are updated through their
                        // Dispatcher, and combo items show the name selectItem.enumVal maps the
                        // value to.
                        if (Modbus.addrValue(i.item, regAddr, buffer, out val)) {
                            if (i.input != null) {
                                i.input.Dispatcher.Invoke(new Action(()=> { i.input.Text = val.ToString(); }));
                            } else {
                                i.select.Dispatcher.Invoke(new Action(() => { i.select.Text = selectItem.enumVal(i.selectItem, (int)val); }));
                            }
                        }
                    }
                }
                if (getCommand.Count == 0) {  //依次收完命令队列中的命令后，提示“参数读取成功”
                    msg = MsgTip.ParaReadSuccess;
                }
            }
            Timer.Start();
        }

        private void cmb_MotorType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            // Index 0 enables the asynchronous group and index 1 the synchronous one; any other
            // index, such as -1 after the items are cleared, changes nothing.
            if (cmb.SelectedIndex == 0) {
                this.AsyncMotor.IsEnabled = true;
                this.SyncMotor.IsEnabled = false;
            } else if (cmb.SelectedIndex == 1) {
                this.AsyncMotor.IsEnabled = false;
                this.SyncMotor.IsEnabled = true;
            }
        }

        private void SpdLoopParaGet_Click(object sender, RoutedEventArgs e)
        {
            this.paraGet();
        }

        private void SpdLoopParaSet_Click(object sender, RoutedEventArgs e)
        {
            // Every entry is marked, so Set writes all writable parameters, not only the edited
            // ones.
            for (int i = 0; i < this.SpdLoopTab.Count; i++) {
                this.SpdLoopTab[i].writeFlag = true;
            }
            // The timer starts only when every entry passed; otherwise sendCommand is empty and
            // nothing is written.
            if (paraCheck()) {
                Timer.Start();
            }
        }
        /// <summary>
        /// Builds sendCommand from flagged entries whose RW has the 2 bit, stopping at the first
        /// bad value with a message and an empty queue. A value must parse as UInt16 and lie within
        /// minVal..maxVal. With a range of 0..100, 150 fails the range check, while -5 or 1.5 fail
        /// parsing.
        /// </summary>
        private bool paraCheck()
        {
            ushort val = 0;

            sendCommand.Clear();
            foreach (var item in this.SpdLoopTab){
                try {
                    if (item.writeFlag) {
                        // The flag is cleared before validation, so each entry is considered once
                        // per Set click.
                        item.writeFlag = false;
                        if ((item.item.auth & 0x2) == 0x2) {
                            if (item.select != null) {
                                // Combo values come from selectItem.getValue and are cast to
                                // ushort without the parse check; the range check still applies.
                                val = (ushort)selectItem.getValue(item.selectItem, item.select.Text);
                            } else if (!UInt16.TryParse(item.input.Text, out val)) {
                                sendCommand.Clear();
                                MessageBox.Show(item.item.name + "：" + MsgTip.ErrorParaInput);
                                return false;
                            }
                            if ((val < item.item.minVal) || (val > item.item.maxVal)) {
                                sendCommand.Clear();
                                MessageBox.Show(item.item.name + "：" + MsgTip.ValOutOfRange);
                                return false;
                            }
                            sendCommand.Add(new sendCmd { addr = (ushort)item.item.addr, value = val });
                        }
                    }
                }
                catch (Exception ex) {
                    // Any exception aborts the whole set with the generic input message and a log
                    // entry.
                    MessageBox.Show(MsgTip.ErrorParaInput);
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                    sendCommand.Clear();
                    return false;
                }
             }
            return true;
        }
    }

    /// <summary>
    /// One speed-loop parameter with the control paraLoad binds to it: input for numeric entries,
    /// or select plus selectItem for choice entries, never both.
    /// </summary>
    public class SpdLoopItem
    {
        public bool writeFlag { get; set; }         //是否写入
        public ParaTab item { get; set; }           //参数信息
        public TextBox input { get; set; }          //输入框
        public ComboBox select { get; set; }        //选择框
        public Label unit { get; set; }             //单位
        public List<selectItem> selectItem { get; set; }    //选择项列表
    }

}
