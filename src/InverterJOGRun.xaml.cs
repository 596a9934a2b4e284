/*
 * Reads and writes four drive parameters over Modbus and writes fixed values to one register while
 * buttons are held. Picking a drive in the device list points ParaManageDB at that drive's
 * parameter database. It then fills JOGRunTab from four parameter rows bound to one combo box and
 * three text boxes, and queues reads of them. A 50 ms DispatcherTimer sends one request at a time:
 * first any pending message, then reads, then writes, and it re-enables the controls when nothing
 * is left. The Modbus callbacks fill the controls, set msg and restart the timer. Pressing the
 * left or right button writes 3 or 4 to register 7680, and releasing the mouse or leaving the
 * window writes 2.
 */
using BeldeRio.Comnunication;
using BeldeRio.ParameterManage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace BeldeRio {
    /// <summary>
    /// InverterJOGRun.xaml 的交互逻辑
    /// </summary>
    public partial class InverterJOGRun : Window {
        /// <summary>
        /// Address and model of the drive picked in the device list; set on each selection change.
        /// The address, cast to byte, is the Modbus slave address before every request.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;
        /// <summary>
        /// One entry per parameter shown, rebuilt by load; it is left empty when any of the four
        /// parameters could not be loaded.
        /// </summary>
        List<JOGRunItem> JOGRunTab = new List<JOGRunItem>();
        public delegate ParaTab ItemGet(string fun);
        private ParaTab accTimePara;
        private ParaTab decTimePara;
        private ParaTab jogFreqPara;
        private ParaTab cmdChanelPara;
        private DispatcherTimer Timer;
        private ItemGet GET;
        /// <summary>
        /// Message waiting to be shown; the Modbus callbacks set it and the next tick shows it with
        /// MessageBox and clears it.
        /// </summary>
        string msg = "";
        /// <summary>
        /// Pending writes and reads, taken from the front one at a time by tick; queued reads
        /// always go out before queued writes.
        /// </summary>
        private List<sendCmd> sendcommand = new List<sendCmd>();
        private List<GetCmd> getcommand = new List<GetCmd>();
        /// <summary>
        /// Defaults, replaced with translated texts by OnSetLanguage.
        /// </summary>
        string disConnect = "设备未连接！！！";
        string online = "在线";
        string offline = "离线";


        /// <summary>
        /// Texts are translated before the device list is first filled, so the online and offline
        /// suffixes are already translated. Calling the drop-down handler with a null sender also
        /// loads the first or previously selected drive and queues its reads.
        /// </summary>
        public InverterJOGRun(ItemGet get) {
            InitializeComponent();

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.05);
            Timer.Tick += tick;
            Timer.Stop();
            // MouseUp is hooked on the whole window, so releasing a mouse button anywhere in it
            // writes the release value 2 to register 7680.
            this.MouseUp += MouseUp_Click;
            this.MouseLeave += InverterJOGRun_MouseLeave;
            this.Closed += InverterJOGRun_Closed;
            OnSetLanguage();
            GET = new ItemGet(get);
            cbCurDevice.DropDownOpened += cbCurDevice_DropDownOpened;
            cbCurDevice_DropDownOpened(null, null);
            Closing += InverterJOGRun_Closing;
        }


        /// <summary>
        /// Sets the MsgTip texts and the status words, then passes the controls under gridJog and
        /// the class name, InverterJOGRun, to LanguageHelper.SetLanguage.
        /// </summary>
        public void OnSetLanguage() {
            MsgTip.ValueOutOfRange = LanguageHelper.GetText("INPUTSeting.ValueOutOfRange");
            MsgTip.ErrorInput = LanguageHelper.GetText("INPUTSeting.ErrorInput");
            MsgTip.SettingSuccess = LanguageHelper.GetText("INPUTSeting.SettingSuccess");
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            LanguageHelper.SetLanguage(gridJog.Children, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);

        }

        /// <summary>
        /// Detaches the mouse handlers, returns focus to the main window and clears
        /// MainWindow.InverterJogDlg.
        /// </summary>
        private void InverterJOGRun_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.MouseUp -= MouseUp_Click;
            this.MouseLeave -= InverterJOGRun_MouseLeave;
            (Application.Current.MainWindow as MainWindow).Focus();
            MainWindow.InverterJogDlg.Clear();
        }

        /// <summary>
        /// Rebuilds the device list from curConfigData each time it opens. SelectionChanged is
        /// detached while items are cleared and refilled, so the rebuild alone does not reload the
        /// drive. Only the constructor's call, with a null sender, reloads explicitly.
        /// </summary>
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e) {
            if (MainWindow.curConfigData.deviceNum == 0) {//如果没有设备
                cbCurDevice.Items.Clear();//清空下拉框
                return;
            }

            cbCurDevice.SelectionChanged -= cbCurDevice_SelectionChanged;
            string device = "";
            string selected = "";
            if (cbCurDevice.SelectedItem != null) {
                selected = cbCurDevice.SelectedItem.ToString();//获得当前选中的下拉框里的字符串
            }
            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++) {
                // Example: model AB-C at address 12 gives "AB-C-12：" followed by the online or
                // offline word.
                device = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect) {//连接
                    device += online;
                    cbCurDevice.Items.Add(device);
                } else {
                    device += offline;
                    cbCurDevice.Items.Add(device);
                }
                // The previous selection is kept when the same drive ("model-address：") is still
                // listed, whatever its online or offline suffix.
                if (selected.StartsWith(device.Substring(0, device.LastIndexOf("：") + 1))) {
                    cbCurDevice.SelectedItem = device;
                }
            }
            // When the old drive is no longer listed or nothing was selected, the first drive is
            // chosen.
            if (cbCurDevice.SelectedItem == null) {
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += cbCurDevice_SelectionChanged;
            if (sender == null) {
                cbCurDevice_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// Points ParaManageDB at the chosen drive's database, records its address and model,
        /// rebuilds the parameter table and queues its reads.
        /// </summary>
        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbCurDevice.SelectedItem == null) {
                return;
            }
            // Items look like "model-address：status". deviceFolder keeps "model-address" and
            // deviceModel keeps "model". For example, "X-3：online" gives the file path
            // ...\X-3\X - I.mdb when deviceType is 1.
            string deviceFolder = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            // LastIndexOf keeps hyphens inside the model: "AB-C-12：..." gives folder "AB-C-12" and
            // model "AB-C".
            string deviceModel = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            // When deviceType is neither SERVO nor INVERTER, no file suffix is appended.
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + deviceFolder + "\\" + deviceModel;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO) {
                ParaManageDB.DBRoute += " - S.mdb";
            } else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER) {
                ParaManageDB.DBRoute += " - I.mdb";
            }
            // Items were added one per device in deviceID order, so SelectedIndex indexes deviceID
            // directly.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
            load();
            paraGet();
        }

        /// <summary>
        /// Disables the controls until tick finds both queues empty. It then binds F01.15 to the
        /// combo box and F01.28, F01.29 and F01.25 to the three text boxes.
        /// </summary>
        void load() {
            System.Data.DataTable dt = ParaManageDB.GetTabData("Parameter");
            cmb_cmdSelect.IsEnabled = false;
            acctime.IsEnabled = false;
            dectime.IsEnabled = false;
            jogfreq.IsEnabled = false;
            left.IsEnabled = false;
            right.IsEnabled = false;
            JOGRunTab.Clear();
            JOGRunTab.Add(new JOGRunItem { writeFlag = false, item = Get("F01.15", dt), select = cmb_cmdSelect });//运行指令通道  
            JOGRunTab.Add(new JOGRunItem { writeFlag = false, item = Get("F01.28", dt), input = acctime });//jogf加速时间
            JOGRunTab.Add(new JOGRunItem { writeFlag = false, item = Get("F01.29", dt), input = dectime });//jogf减速时间          
            JOGRunTab.Add(new JOGRunItem { writeFlag = false, item = Get("F01.25", dt), input = jogfreq });//jogf默认频率  
            dt.Clear(); dt = null;
            // Get has already reported a parameter it could not load; nothing is loaded or read
            // for this drive then.
            if (JOGRunTab.Exists(i => i.item == null)) {
                JOGRunTab.Clear();
                return;
            }
            foreach (JOGRunItem i in JOGRunTab) {
                if (i.select == null) {
                    i.input.Text = "";
                    //判断下是否有修改使能的权限
                    if ((i.item.auth & 2) != 2) {
                        i.input.IsEnabled = false;
                    }
                } else {
                    i.select.Items.Clear();
                    // Options come from selectItem.Get for this parameter number; getResult and
                    // paraCheck convert between these names and register values.
                    i.selectItem = selectItem.Get(i.item.number);
                    foreach (var j in i.selectItem) {
                        i.select.Items.Add(j.name);
                    }
                }
            }
        }

        /// <summary>
        /// Checks that a drive is selected and online, then hands each item's address and width to
        /// Modbus.cmdManage to fill getcommand, and starts the timer.
        /// </summary>
        void paraGet() {
            getcommand.Clear();
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1) {
                MessageBox.Show(disConnect);
                return;
            }
            //判断设备是否处于在线状态
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect) {
                MessageBox.Show(disConnect);
                return;
            }
            foreach (JOGRunItem i in JOGRunTab) {
                Modbus.cmdManage(getcommand, i.item.addr, i.item.valSize);
            }
            Timer.Start();
        }

        /// <summary>
        /// Builds a ParaTab from the row whose NUM equals fun; returns null when the row is missing
        /// or any column fails to parse.
        /// </summary>
        ParaTab Get(string fun, DataTable dt) {
            System.Data.DataRow[] dr = null;
            ParaTab P = null;
            string s = "NUM = '" + fun + "'";
            dr = dt.Select(s);
            // DataTable.Select returns an empty array, not null, when nothing matches, so a
            // missing row surfaces as the exception from dr[0] and lands in the catch.
            if (dr != null) {
                try {
                    var d = dr[0];
                    int addr = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER) {
                        // The two digits after the first character form the high byte and the two
                        // after the dot the low byte: "F01.28" gives 1 << 8 | 28 = 284. Servo
                        // numbers take the low byte from characters 3 and 4 instead.
                        addr = int.Parse(d["NUM"].ToString().Substring(1, 2)) << 8 | int.Parse(d["NUM"].ToString().Substring(4, 2));
                    } else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO) {
                        addr = int.Parse(d["NUM"].ToString().Substring(1, 2)) << 8 | int.Parse(d["NUM"].ToString().Substring(3, 2));
                    }
                    P = new ParaTab { number = d["NUM"].ToString(), name = d[Common.Name_Lang].ToString(), addr = addr, currentVal = 0, defaultVal = long.Parse(d["DefaultValue"].ToString()), maxVal = long.Parse(d["Max"].ToString()), minVal = long.Parse(d["Min"].ToString()), unit = d["Unit"].ToString(), valSize = int.Parse(d["Width"].ToString()), auth = int.Parse(d["RW"].ToString()), userCnf = d["Input"].ToString(), setCnf = d["Effect"].ToString(), get = ValueConversion.get(long.Parse(d["Min"].ToString()), int.Parse(d["Width"].ToString())) };
                } catch (Exception ex) {
                    // Only a missing row is shown to the user; parse errors on an existing row are
                    // just logged. Both cases leave P null.
                    if (dr.Length == 0) {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            return P;
        }

        private void DataLoad(ItemGet get) {
            acctime.IsEnabled = false;
            dectime.IsEnabled = false;
            jogfreq.IsEnabled = false;
            left.IsEnabled = false;
            right.IsEnabled = false;
            getcommand.Clear();
            accTimePara = get("F01.28");
            decTimePara = get("F01.29");
            jogFreqPara = get("F01.25");
            cmdChanelPara = get("F01.15");
            Modbus.cmdManage(getcommand, accTimePara.addr, accTimePara.valSize);
            Modbus.cmdManage(getcommand, decTimePara.addr, decTimePara.valSize);
            Modbus.cmdManage(getcommand, jogFreqPara.addr, jogFreqPara.valSize);
            Modbus.cmdManage(getcommand, cmdChanelPara.addr, cmdChanelPara.valSize);
            label_accrang.Content = accTimePara.unit + "(" + accTimePara.minVal.ToString() + "~" + accTimePara.maxVal.ToString() + ")";
            label_decrang.Content = decTimePara.unit + "(" + decTimePara.minVal.ToString() + "~" + decTimePara.maxVal.ToString() + ")";
            label_frearang.Content = jogFreqPara.unit + "(" + jogFreqPara.minVal.ToString() + "~" + jogFreqPara.maxVal.ToString() + ")";
            Timer.Start();
        }

        private void tick(object sender, EventArgs e) {
            // The timer is stopped first so that only one Modbus request is ever in flight. The
            // read and write callbacks restart it, a shown message restarts it here, and a "Wait"
            // reply restarts it here to retry on the next 50 ms tick.
            Timer.Stop();
            if (msg != "") {
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
            } else if (getcommand.Count > 0) {
                // The head command is removed only once the read is accepted, so a Wait reply
                // leaves it in place for the next tick.
                var c = getcommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.read(getResult, (ushort)c.addr, (ushort)c.size);
                if (ret == "Wait") {
                    Timer.Start(); return;
                }
                getcommand.RemoveAt(0);
                return;
            } else if (sendcommand.Count > 0) {
                var c = sendcommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.write(setingResult, c.addr, c.value);
                if (ret == "Wait") {
                    Timer.Start(); return;
                }
                sendcommand.RemoveAt(0);
                return;
            } else {
                // Reached only with both queues empty, after the last callback has restarted the
                // timer, so the controls stay disabled while a transfer is running.
                cmb_cmdSelect.IsEnabled = true;
                acctime.IsEnabled = true;
                dectime.IsEnabled = true;
                jogfreq.IsEnabled = true;
                left.IsEnabled = true;
                right.IsEnabled = true;
                btn_paraGet.IsEnabled = true;
                btn_paraSet.IsEnabled = true;
            }
        }
        /// <summary>
        /// Runs when a read finishes. A nonzero ret leaves a failure message for the next tick, and
        /// the remaining queued reads still go out. On success each item asks Modbus.addrValue
        /// whether the reply covers its register. A text box then shows the number; the combo shows
        /// the matching option name.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer) {
            if (ret != 0) {
                msg = MsgTip.FailureGetPara + ret;
            } else {
                long val;
                if (JOGRunTab != null) {
                    foreach (JOGRunItem i in JOGRunTab) {
                        if (Modbus.addrValue(i.item, regAddr, buffer, out val)) {
                            if (i.input != null) {
                                // Dispatcher.Invoke runs the update on the control's own thread,
                                // whatever thread delivers the callback.
                                i.input.Dispatcher.Invoke(new Action(() => {
                                    i.input.Text = val.ToString();
                                }));
                            } else {
                                i.select.Dispatcher.Invoke(new Action(() => {
                                    i.select.Text = selectItem.enumVal(i.selectItem, (int)val);
                                }));
                            }
                        }

                    }
                }
            }
            // Restarting the timer lets tick issue the next queued command or show msg.
            Timer.Start();
        }
        /// <summary>
        /// A failed write drops all remaining writes and leaves a failure message. The success
        /// message is set only when no writes remain queued, so it appears once per batch.
        /// </summary>
        private void setingResult(int ret) {
            if (ret != 0) {
                msg = MsgTip.FailureGetPara + ret;
                this.sendcommand.Clear();
            } else {
                if (this.sendcommand.Count == 0) {
                    msg = MsgTip.SettingSuccess;
                }
            }
            Timer.Start();
        }
        /// <summary>
        /// Builds sendcommand from every flagged, writable item. On the first bad value it empties
        /// the queue and returns false, so nothing from a rejected batch is written.
        /// </summary>
        private bool paraCheck() {
            this.sendcommand.Clear();
            ushort vl;
            foreach (JOGRunItem i in JOGRunTab) {
                try {
                    if (i.writeFlag) {
                        // The flag is cleared before the checks, so a rejected batch must be
                        // flagged again by paraSet_Click.
                        i.writeFlag = false;
                        if ((i.item.auth & 2) == 2) {
                            if (i.select != null) {
                                vl = (ushort)selectItem.getValue(i.selectItem, i.select.Text);
                            } else if (!ushort.TryParse(i.input.Text, out vl)) {
                                this.sendcommand.Clear();
                                MessageBox.Show(i.item.name + "：" + MsgTip.ErrorInput);
                                return false;
                            }
                            if (vl < i.item.minVal || vl > i.item.maxVal) {
                                this.sendcommand.Clear();
                                MessageBox.Show(i.item.name + "：" + MsgTip.ValueOutOfRange);
                                return false;
                            }

                            this.sendcommand.Add(new sendCmd { addr = (ushort)i.item.addr, value = vl });
                        }
                    }
                } catch (Exception ex) {
                    MessageBox.Show(MsgTip.ErrorInput);
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                    this.sendcommand.Clear();
                    return false;
                }
            }
            return true;
        }
        private void InverterJOGRun_Closed(object sender, EventArgs e) {
            this.MouseUp -= MouseUp_Click;
            this.MouseLeave -= InverterJOGRun_MouseLeave;
        }

        /// <summary>
        /// Leaving the window counts as a release, so the value 2 is written even when the button
        /// is let go outside it.
        /// </summary>
        private void InverterJOGRun_MouseLeave(object sender, MouseEventArgs e) {
            MouseUp_Click(null, null);
        }

        /// <summary>
        /// After the same drive checks as paraGet, writes 3 to register 7680 of the current drive.
        /// The write goes straight to ModbusCommand rather than through sendcommand and the timer.
        /// </summary>
        private void left_MouseDown(object sender, MouseButtonEventArgs e) {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1) {
                MessageBox.Show(disConnect);
                return;
            }
            //判断设备是否处于在线状态
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect) {
                MessageBox.Show(disConnect);
                return;
            }
            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(JOGResult, 7680, 3);
            if (ret == "Wait") {
                left_MouseDown(null, null);
            }
        }

        /// <summary>
        /// Same as left_MouseDown but writes 4.
        /// </summary>
        private void right_MouseDown(object sender, MouseButtonEventArgs e) {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1) {
                MessageBox.Show(disConnect);
                return;
            }
            //判断设备是否处于在线状态
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect) {
                MessageBox.Show(disConnect);
                return;
            }
            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(JOGResult, 7680, 4);
            if (ret == "Wait") {
                right_MouseDown(null, null);
            }
        }

        /// <summary>
        /// Writes 2 to register 7680. Unlike the press handlers it shows no message when no drive
        /// is connected, since it also fires on every release and window leave.
        /// </summary>
        private void MouseUp_Click(object sender, MouseEventArgs e) {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1) {
                return;
            }
            //判断设备是否处于在线状态
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect) {
                return;
            }
            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(JOGResult, 7680, 2);
            if (ret == "Wait") {
                MouseUp_Click(null, null);
            }
        }
        private void JOGResult(int ret) {
        }
        /// <summary>
        /// Re-queues reads of all items and starts the timer, without the drive checks that paraGet
        /// makes.
        /// </summary>
        private void paraGet_Click(object sender, RoutedEventArgs e) {
            getcommand.Clear();
            foreach (JOGRunItem i in JOGRunTab) {
                Modbus.cmdManage(getcommand, i.item.addr, i.item.valSize);
            }
            Timer.Start();
        }

        /// <summary>
        /// Flags every item, so all writable ones are written, not only the edited ones. The timer
        /// starts only when every value passes paraCheck.
        /// </summary>
        private void paraSet_Click(object sender, RoutedEventArgs e) {
            foreach (JOGRunItem i in JOGRunTab) {
                i.writeFlag = true;
            }
            if (paraCheck()) {
                Timer.Start();
            }
        }
    }
    /// <summary>
    /// Ties one parameter to the control that shows it. input holds numeric values; select plus its
    /// selectItem options hold choices. writeFlag marks it for the next paraCheck.
    /// </summary>
    public class JOGRunItem {
        public bool writeFlag { get; set; }
        public ParaTab item { get; set; }
        public System.Windows.Controls.TextBox input { get; set; }
        public System.Windows.Controls.ComboBox select { get; set; }
        public List<selectItem> selectItem { get; set; }
    }



}
