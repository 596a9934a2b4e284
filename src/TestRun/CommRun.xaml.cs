/*
 * A window for controlling one configured device over Modbus. It lists the configured devices with
 * their online status, loads six fixed parameters for the chosen device from that device's
 * parameter database, and binds each parameter to a text box or a combo box. Reads and writes wait
 * in two queues, getCommand and sendCommand, which a 50 ms DispatcherTimer drains one command per
 * tick, reads first. Each tick stops the timer; it is restarted either to retry a "Wait" answer or
 * by the result callbacks, which leave any message in msg for the next tick to show. The run, stop
 * and direction buttons and the frequency read bypass the queues and call ModbusCommand directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Reflection;
using System.Xml.Serialization;
using System.Data;
using BeldeRio.ParameterManage;
using BeldeRio.Comnunication;
namespace BeldeRio.TestRun
{
    public partial class CommRun : Window
    {
        /// <summary>
        /// Delegate type of the callback the constructor receives; it is kept in GET and passed to
        /// load and paraLoad on every device change.
        /// </summary>
        public delegate ParaTab ItemGet(string fun);
        /// <summary>
        /// Drives both command queues: each tick stops it, handles at most one pending message or
        /// command, and restarts it only when more work must follow.
        /// </summary>
        private DispatcherTimer Timer;
        /// <summary>
        /// Static, so it is shared by every CommRun instance; set from the chosen combo entry (the
        /// text before its last '-') and then overwritten with the model stored in deviceID.
        /// </summary>
        public static string curDeviceModel = "";/*用于下拉表右上方Label的显示*/
        private ItemGet GET;
        /// <summary>
        /// Modbus station address of the chosen device; each read and write casts it to byte and
        /// puts it in ModbusCommand.addr just before the call.
        /// </summary>
        public static int curDeviceAddress = 0;
        /// <summary>
        /// The six parameter rows of the chosen device, each bound to one text box or combo box;
        /// empty when any row is missing from the database, and null after the window closes.
        /// </summary>
        private List<DebugRunItem> DebugRunTab = new List<DebugRunItem>();
        /// <summary>
        /// Message waiting to be shown; the result callbacks only set it, and the next tick shows
        /// it in a MessageBox before any further command is sent.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Pending register reads, sent head first; tick removes the head once ModbusCommand.read
        /// accepts it.
        /// </summary>
        private List<GetCmd> getCommand = new List<GetCmd>();
        /// <summary>
        /// Pending register writes, handled like getCommand but only while no read is waiting;
        /// cleared on a validation error or a failed write, so the remaining writes are dropped.
        /// </summary>
        private List<sendCmd> sendCommand = new List<sendCmd>();
        /// <summary>
        /// Default texts that OnSetLanguage replaces with localized ones; online or offline ends
        /// each device entry in cbCurDevice after a full-width colon.
        /// </summary>
        string disConnect = "设备未连接！！！";
        string online = "在线";
        string offline = "离线";
        public CommRun(ItemGet get)
        {
            InitializeComponent();
            Timer = new DispatcherTimer();
            // 50 ms between ticks, which is also the retry delay after ModbusCommand answers
            // "Wait".
            Timer.Interval = TimeSpan.FromSeconds(0.05);
            Timer.Tick += tick;
            Timer.Stop();
            this.Closing += CommRun_Closing;
            // Must run before the first list fill below, because that fill appends the localized
            // online/offline text to each entry.
            this.OnSetLanguage();
            GET = new ItemGet(get);
            cbCurDevice.DropDownOpened += new EventHandler(cbCurDevice_DropDownOpened);//刷新下拉菜单选项
            // A null sender makes the handler also raise the selection change, so when any device
            // is configured the first device's parameters are loaded and read as soon as the
            // window opens.
            cbCurDevice_DropDownOpened(null, null);
        }
        /* 窗口关闭事件 */
        void CommRun_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopped first so that no tick runs against the lists that are nulled below.
            Timer.Stop();
            DebugRunTab.Clear();
            getCommand.Clear();
            sendCommand.Clear();
            (Application.Current.MainWindow as MainWindow).Focus();
            // After this, tick and the DebugRunTab loop in getResult see null and skip their work.
            DebugRunTab = null;
            getCommand = null;
            sendCommand = null;
            ModbusCommand.close();
            MainWindow.CommRunDlg.Clear();
        }
        /// <summary>
        /// 设置语言
        /// </summary>
        public void OnSetLanguage()
        {
            //参数设定-->通讯运行
            MsgTip.ValOutOfRange = LanguageHelper.GetText("INPUTSeting.ValueOutOfRange");
            // These static MsgTip texts are used by paraCheck, setingResult and commfreqSet_Click
            // for their error and success messages.
            MsgTip.ErrorParaInput = LanguageHelper.GetText("INPUTSeting.ErrorInput");
            MsgTip.SettingSuccess = LanguageHelper.GetText("INPUTSeting.SettingSuccess");
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            this.Title = LanguageHelper.GetText("CommRun.CommRun");
            LanguageHelper.SetLanguage(gridCommRun.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);//CommRun
        }
        void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            // With no configured devices the list is emptied and no selection change is raised, so
            // nothing is loaded or read.
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }
            // Clearing and refilling the items would otherwise raise SelectionChanged during the
            // rebuild and reload the parameters partway through.
            cbCurDevice.SelectionChanged -= cbCurDevice_SelectionChanged;//先屏蔽事件
            string device = "";
            // Text of the previous choice, used to restore the selection after the rebuild; it
            // stays empty on the first fill, and an empty string matches no entry because every
            // prefix ends with '：'.
            string selectItem = "";
            if(cbCurDevice.SelectedItem != null)
                selectItem = cbCurDevice.SelectedItem.ToString();
            cbCurDevice.Items.Clear();/*cbCurDevice为全局变量*/
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                // Model M with address 3 gives "M-3：" followed by the online or offline text;
                // items are added in deviceID order, so SelectedIndex later indexes deviceID
                // directly.
                device = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    device += online;
                    cbCurDevice.Items.Add(device);
                }
                else
                {
                    device += offline;
                    cbCurDevice.Items.Add(device);
                }
                // Keeps the earlier choice selected when its "model-address：" part is unchanged,
                // whatever its online/offline status. Otherwise index 0 is chosen.
                if (selectItem.StartsWith(device.Substring(0, device.LastIndexOf("：") + 1)))
                {
                    cbCurDevice.SelectedItem = device;
                }
            }
            // No entry matched (first fill, or the previous device is gone), so the first entry is
            // chosen; it exists because deviceNum is above zero.
            if (cbCurDevice.SelectedItem == null)
            {
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += cbCurDevice_SelectionChanged;//再添加事件
            // Only the constructor passes a null sender; a real drop-down open reloads nothing,
            // since the selection is restored while the handler is detached.
            if (sender == null)
                cbCurDevice_SelectionChanged(null, null);
        }
        /* 下拉表选择项改变 */
        void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null) return;
            // For "M-3：online" this gives "M-3", the name of the device's folder.
            string deviceFolder = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            // Cut at the last '-', which gives "M" for that entry.
            curDeviceModel = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            // Full database path: configPath\configName\M-3\M, then " - S.mdb" for SERVO or " -
            // I.mdb" for INVERTER; other types get no suffix. It must be set before load, because
            // paraLoad reads the Parameter table from this path.
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + deviceFolder + "\\" + curDeviceModel;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                ParaManageDB.DBRoute += " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                ParaManageDB.DBRoute += " - I.mdb";
            }
            // Valid because the combo items were added in deviceID order.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            //Modbus通讯
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
            this.load(GET);
            // Queues reads of all six parameters, or shows the disconnected message when the
            // chosen device is offline.
            paraGet();
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        void paraGet()
        {
            // Cleared first so that a refused request leaves no stale reads behind for the timer.
            getCommand.Clear();
            if (MainWindow.curConfigData.deviceNum == 0
                || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect)
            {
                MessageBox.Show(disConnect);
                return;
            }
            // Modbus.cmdManage receives the queue together with each parameter's register address
            // and word width; tick then sends whatever GetCmd entries the queue holds. An empty
            // DebugRunTab queues nothing.
            foreach (DebugRunItem item in DebugRunTab)
            {
                Modbus.cmdManage(getCommand, item.item.addr, item.item.valSize);
            }
            // The first command goes out on the tick 50 ms later.
            Timer.Start();
        }
        void load(ItemGet get)
        {
            // Rebuilds DebugRunTab first; the loop below then resets the bound controls for the
            // new device.
            paraLoad(get);
            foreach (DebugRunItem item in DebugRunTab)
            {
                if (item.select == null)
                {
                    item.input.Text = "";
                    // Bit value 2 of auth is write permission (0b10 write only, 0b11 read and
                    // write), so text boxes of read-only or unknown-permission parameters are
                    // disabled; combo boxes are not disabled here.
                    if ((item.item.auth & 2) != 2)
                    {
                        item.input.IsEnabled = false;
                    }
                }
                else
                {
                    item.select.Items.Clear();
                    // Loads the name/value choices for this parameter number; paraCheck and
                    // getResult use this list to translate between the shown name and the register
                    // value.
                    item.selectItem = selectItem.Get(item.item.number);
                    foreach (selectItem cItem in item.selectItem)
                    {
                        item.select.Items.Add(cItem.name);
                    }
                }
            }
        }
        void paraLoad(ItemGet get)
        {
            // Reads the whole Parameter table from ParaManageDB.DBRoute, so DBRoute must already
            // point at the chosen device's database.
            DataTable table = ParaManageDB.GetTabData("Parameter");//参数表读数据到表Table table中
            DebugRunTab.Clear();
            // These six parameter numbers must exist in the device's Parameter table. A missing
            // one leaves item null (Get has reported it), so the list is emptied below and nothing
            // is shown, read or written for this device.
            DebugRunTab.Add(new DebugRunItem() { writeFlag = false, item = Get("F01.00", table), select = cmb_mainFreqInputChanel, input = null });
            DebugRunTab.Add(new DebugRunItem() { writeFlag = false, item = Get("F01.01", table), select = null, input = tb_mainFreqSet });
            DebugRunTab.Add(new DebugRunItem() { writeFlag = false, item = Get("F01.03", table), select = cmb_auxilFreqInputChanel, input = null });
            DebugRunTab.Add(new DebugRunItem() { writeFlag = false, item = Get("F01.04", table), select = null, input = tb_auxilFreqSet });
            DebugRunTab.Add(new DebugRunItem() { writeFlag = false, item = Get("F01.06", table), select = cmb_freqSet, input = null });
            DebugRunTab.Add(new DebugRunItem() { writeFlag = false, item = Get("F01.15", table), select = cmb_cmdSelect, input = null });
            if (DebugRunTab.Exists(i => i.item == null)) DebugRunTab.Clear();
            table.Clear();
            table = null;
        }
        /* 在表格中找到对应 fun 函数的各数值 */
        ParaTab Get(string fun, DataTable dt)
        {
            /*类似数据库读取*/
            DataRow[] ds = null;
            ParaTab item = null;
            // Filter text for DataTable.Select, for example NUM = 'F01.00'; fun comes only from
            // the fixed numbers in paraLoad.
            string tempStr = "NUM = '" + fun + "'";
            // Select returns an empty array rather than null when no row matches, so a missing
            // number reaches the catch below through ds[0].
            ds = dt.Select(tempStr);
            if (ds == null)
            {
                return null;
            }
            else
            {
                try
                {
                    DataRow d = ds[0];
                    int addr = 0;
                    // The first two digits go into the high byte and the next two into the low
                    // byte: "F01.00" gives 0x0100 and "F01.15" gives 0x010F. Any other device type
                    // keeps address 0.
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    {
                        //远程设备参数号：F01.00
                        addr = (int.Parse(d["NUM"].ToString().Substring(1, 2)) << 8 | int.Parse(d["NUM"].ToString().Substring(4, 2)));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        //手持设备参数号：F01.000--F14.000
                        addr = (int.Parse(d["NUM"].ToString().Substring(1, 2)) << 8 |
                            int.Parse(d["NUM"].ToString().Substring(4, 2)));
                    }
                    // A missing column or a non-numeric DefaultValue, Max, Min, Width or RW also
                    // throws, lands in the catch and leaves item null.
                    item = new ParaTab()
                    {
                        number = d["NUM"].ToString(),//代号
                        name = d[Common.Name_Lang].ToString(),//名称
                        //符合Modbus规约的地址
                        addr = addr,
                        currentVal = 0, //10进制
                        defaultVal = long.Parse(d["DefaultValue"].ToString()),//use ulong--long//默认值
                        maxVal = long.Parse(d["Max"].ToString()),//最大值
                        minVal = long.Parse(d["Min"].ToString()),//最小值
                        unit = d["Unit"].ToString(),//单位
                        valSize = int.Parse(d["Width"].ToString()),//占用数据任务字数
                        auth = int.Parse(d["RW"].ToString()),//00b：权限不详；01b：只能读；10b：只能写；11b：可读可写
                        userCnf = d["Input"].ToString(),
                        setCnf = d["Effect"].ToString(),
                        get = ValueConversion.get(long.Parse(d["Min"].ToString()), int.Parse(d["Width"].ToString())),
                    };
                }
                catch (Exception ex)
                {
                    // The message box appears only when the number is absent; other failures are
                    // only logged. In both cases null is returned, and paraLoad then discards all
                    // six rows.
                    if (ds.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun +
                    MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
                return item;
            }
        }
        void tick(object sender, EventArgs e)
        {
            // Stopping first means each tick does at most one step; the timer runs again only
            // where it is restarted below or in a result callback.
            Timer.Stop();
            // A pending message is shown before any command, and MessageBox.Show blocks until it
            // is closed, so the queues pause in the meantime.
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }
            // Reads take priority: writes go out only once getCommand is empty. When both queues
            // are empty, the tick ends with the timer stopped.
            if (getCommand != null && getCommand.Count > 0)
            {
                GetCmd cmd = getCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
                // "Wait" means the request was not taken, so the head stays and is retried on the
                // next tick; any other answer removes it, and the timer stays stopped until
                // getResult restarts it.
                if (ret == "Wait")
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
                sendCmd cmd = sendCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                // Same pattern as the read branch, with setingResult restarting the timer.
                string ret = ModbusCommand.write(setingResult, cmd.addr, cmd.value);
                if (ret == "Wait")
                {
                    Timer.Start();
                }
                else
                {
                    sendCommand.RemoveAt(0);
                }
            }
        }

        void setingResult(int ret)
        {
            // A non-zero result code fails the whole batch: msg gets the failure text with the
            // code, and the remaining writes are dropped.
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
                sendCommand.Clear();
            }
            else
            {
                // Success is reported only once the queue is empty, so a batch of several writes
                // produces one success message.
                if (sendCommand.Count == 0)
                {
                    msg = MsgTip.SettingSuccess;
                }
            }
            // Restarted in every case so that the next tick shows msg or sends the next write.
            Timer.Start();
        }
        void getResult(int ret, int regAddr, byte[] buffer)
        {
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
            else
            {/*如果获取到了通信的地址值*/
                long val;
                // Results for 0x1e00 skip the parameter loop; for each row, Modbus.addrValue
                // decides whether the returned block holds that parameter and puts its value in
                // val.
                if (DebugRunTab != null && regAddr != 0x1e00)
                {
                    foreach (DebugRunItem item in DebugRunTab)
                    {
                        if (Modbus.addrValue(item.item, regAddr, buffer, out val))
                        {
                            if (item.input != null)
                            {
                                // Dispatcher.Invoke runs the update on the control's UI thread,
                                // whichever thread delivers the result.
                                item.input.Dispatcher.Invoke(new Action(() =>
                                {
                                    item.input.Text = val.ToString();
                                }));
                            }
                            else
                            {
                                item.select.Dispatcher.Invoke(new Action(() =>
                                {
                                    // A combo box shows the choice name that selectItem.enumVal
                                    // returns for the read value.
                                    item.select.Text = selectItem.enumVal(item.selectItem, (int)val);
                                }));
                            }
                        }
                    }
                }
                if (regAddr == 0x1e01)//0x1e01通讯频率
                {
                    tb_commFreqSet.Dispatcher.Invoke(new Action(() =>
                    {
                        // One big-endian 16-bit word: bytes 0x13 and 0x88 give 0x1388, shown as
                        // 5000.
                        tb_commFreqSet.Text = ((UInt16)(buffer[0] << 8 | buffer[1])).ToString();
                    }));
                }
                // An empty queue means this was the last queued read, so each batch gets one
                // success message; a single commfreqGet_Click read gets it too, because that read
                // bypasses the queue.
                if (getCommand.Count == 0)
                {
                    msg = MsgTip.ParaReadSuccess;
                }
            }
            // Restarted so the next tick shows msg or sends the next command.
            Timer.Start();
        }
        /// <summary>
        /// 获取参数
        /// </summary>
        void paraGet_Click(object sender, RoutedEventArgs e)
        {
            // Same as paraGet but without the device-count and connection checks.
            getCommand.Clear();
            foreach (DebugRunItem item in DebugRunTab)
            {
                Modbus.cmdManage(getCommand, item.item.addr, item.item.valSize);
            }
            Timer.Start();
        }
        /// <summary>
        /// 设置参数
        /// </summary>
        void paraSet_Click(object sender, RoutedEventArgs e)
        {
            // Every row is marked for writing; paraCheck builds the whole batch from the current
            // control contents, and the timer starts only if every row passes.
            foreach (DebugRunItem item in DebugRunTab)
            {
                item.writeFlag = true;
            }
            if (paraCheck())
            {
                Timer.Start();
            }
        }

        bool paraCheck()
        {
            // Rebuilt from scratch each time; any failure clears it again and returns false, so a
            // batch is queued only when every marked row is valid.
            sendCommand.Clear();
            foreach (DebugRunItem item in DebugRunTab)
            {
                try
                {
                    if (item.writeFlag == true)
                    {
                        // The flag is reset before the row is checked, so a row is not written
                        // again unless it is marked again.
                        item.writeFlag = false;
                        // Rows without write permission are skipped without a message.
                        if (2 == (item.item.auth & 2))
                        {
                            UInt16 temp;
                            if (item.select != null)
                            {
                                // For a combo box, the value that selectItem.getValue maps from
                                // the shown name, cast to UInt16.
                                temp = (UInt16)selectItem.getValue(item.selectItem, item.select.Text);
                            }
                            else if (!UInt16.TryParse(item.input.Text, out temp))
                            {
                                // TryParse into UInt16 rejects non-numbers, negatives and values
                                // above 65535, such as "-1" or "70000".
                                sendCommand.Clear();
                                MessageBox.Show(item.item.name + "：" + MsgTip.ErrorParaInput);/*参数输入有误*/
                                return false;
                            }
                            // Limits come from the Min and Max columns: with Min 0 and Max 500, an
                            // input of 600 parses but is rejected here.
                            if (temp < item.item.minVal || temp > item.item.maxVal)
                            {
                                sendCommand.Clear();
                                MessageBox.Show(item.item.name + "：" + MsgTip.ValOutOfRange);/*参数超限*/
                                return false;
                            }
                            // Uses the register address computed in Get, for example 0x0101 for
                            // F01.01.
                            sendCommand.Add(new sendCmd() { addr = (ushort)item.item.addr, value = temp });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the value lookup or a control ends the whole check the
                    // same way as invalid input, and is also logged.
                    MessageBox.Show(MsgTip.ErrorParaInput);
                    Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                    sendCommand.Clear();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Result callback for the run, stop and direction writes; the result code is ignored.
        /// </summary>
        void NULLResult(int ret) { }
        /// <summary>
        /// 运行按钮按下
        /// </summary>
        private void run_Click(object sender, RoutedEventArgs e)
        {
            // The pressed button turns red and the other three turn green-yellow.
            run.Background = Brushes.Red;
            stop.Background = Brushes.GreenYellow;
            reverseRun.Background = Brushes.GreenYellow;
            forwardRun.Background = Brushes.GreenYellow;
            ModbusCommand.addr = (byte)curDeviceAddress;
            // Writes 0x0005 to register 0x1e00 directly, outside the queues and the timer.
            string ret = ModbusCommand.write(NULLResult, 0x1e00, 0x0005);
            if (ret == "Wait")
            {
                // This retries immediately by recursion while the port reports "Wait"; ModbusCommand
                // drops the pending request after five "Wait" answers, so the write is then accepted.
                run_Click(null, null);
            }
        }
        /// <summary>
        /// 停机按钮按下
        /// </summary>
        private void stop_Click(object sender, RoutedEventArgs e)
        {
            stop.Background = Brushes.Red;
            run.Background = Brushes.GreenYellow;
            reverseRun.Background = Brushes.GreenYellow;
            forwardRun.Background = Brushes.GreenYellow;
            ModbusCommand.addr = (byte)curDeviceAddress;
            // Same as run_Click with the value 0x0006, including the retry on "Wait".
            string ret = ModbusCommand.write(NULLResult, 0x1e00, 0x0006);
            if (ret == "Wait")
            {
                stop_Click(null, null);
            }
        }
        /// <summary>
        /// 反转运行按钮按下
        /// </summary>
        private void reverseRun_Click(object sender, RoutedEventArgs e)
        {
            reverseRun.Background = Brushes.Red;
            run.Background = Brushes.GreenYellow;
            stop.Background = Brushes.GreenYellow;
            forwardRun.Background = Brushes.GreenYellow;
            ModbusCommand.addr = (byte)curDeviceAddress;
            // Same as run_Click with the value 0x0007.
            string ret = ModbusCommand.write(NULLResult, 0x1e00, 0x0007);
            if (ret == "Wait")
            {
                reverseRun_Click(null, null);
            }
        }
        /// <summary> 
        /// 正转运行按钮按下
        /// </summary>
        private void forwardRun_Click(object sender, RoutedEventArgs e)
        {
            forwardRun.Background = Brushes.Red;
            run.Background = Brushes.GreenYellow;
            stop.Background = Brushes.GreenYellow;
            reverseRun.Background = Brushes.GreenYellow;
            ModbusCommand.addr = (byte)curDeviceAddress;
            // Same as run_Click with the value 0x0008.
            string ret = ModbusCommand.write(NULLResult, 0x1e00, 0x0008);
            if (ret == "Wait")
            {
                forwardRun_Click(null, null);
            }
        }
        /// <summary>
        /// 通讯频率获取
        /// </summary>
        private void commfreqGet_Click(object sender, RoutedEventArgs e)
        {
            ModbusCommand.addr = (byte)curDeviceAddress;
            // Reads one word at 0x1e01 directly; getResult shows it in tb_commFreqSet. It retries
            // on "Wait" like the run buttons.
            string ret = ModbusCommand.read(getResult, 0x1e01, 0x0001);
            if (ret == "Wait")
            {
                commfreqGet_Click(null, null);
            }
        }
        /// <summary>
        /// 通讯频率设置
        /// </summary>
        private void commfreqSet_Click(object sender, RoutedEventArgs e)
        {
            // Drops any queued parameter writes, so this frequency write is sent alone and
            // setingResult reports on it alone.
            sendCommand.Clear();
            UInt16 temp;
            // Same UInt16 parsing as paraCheck, but the upper limit here is a fixed 60000 rather
            // than a database value.
            if (!UInt16.TryParse(tb_commFreqSet.Text, out temp))
            {
                sendCommand.Clear();
                MessageBox.Show(lab_commFreqSet.Content + MsgTip.ErrorParaInput);/*参数输入有误*/
                return;
            }
            if (temp < 0 || temp > 60000)
            {
                sendCommand.Clear();
                MessageBox.Show(lab_commFreqSet.Content + MsgTip.ValOutOfRange);/*参数超限*/
                return;
            }
            // Queued rather than written directly, so the timer sends it and setingResult reports
            // success or the failure code.
            sendCommand.Add(new sendCmd() { addr = 0x1e01, value = temp });/*地址：0x1e01*/
            Timer.Start();
        }
    }
    /* 结构体 */
    public class DebugRunItem
    {
        /// <summary>
        /// Set by paraSet_Click and cleared by paraCheck as each row is checked.
        /// </summary>
        public bool writeFlag { get; set; }
        public ParaTab item { get; set; }
        /// <summary>
        /// paraLoad sets exactly one of input and select for each row and leaves the other null;
        /// getResult and paraCheck choose the control by testing which one is set.
        /// </summary>
        public TextBox input { get; set; }
        public ComboBox select { get; set; }
        /// <summary>
        /// The choices for a combo row, filled in load; left unset for text rows.
        /// </summary>
        public List<selectItem> selectItem { get; set; }
    }
}
