/*
 * Shows an inverter's four most recent fault records and can send a fault reset, by reading and
 * writing device registers over Modbus from a UI timer. Choosing a device in the combo box points
 * ParaManageDB at that device's parameter database. loadData then looks up F26.00–F26.03 and
 * F00.14 there, queues three register reads into a 36-byte buffer and starts the timer. Each tick
 * sends at most one queued read or write, and the reply callbacks copy the data in, leave a
 * message and restart the timer. When the reads are done, tick turns the buffer into four grid
 * rows and releases it.
 */
using BeldeRio.Comnunication;
using BeldeRio.ParameterManage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static BeldeRio.Comnunication.ModbusCommand;

namespace BeldeRio.WaveForms
{
    public partial class InverterWarningInfo : Window
    {
        public delegate ParaTab ItemGet(string fun);
        /// <summary>
        /// Text left by the reply callbacks for the next tick, which shows it in a MessageBox and
        /// then clears it.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Parameter rows for the fault records F26.00–F26.03, filled by loadData. last1fPara.addr
        /// is also the start register of all three reads and the key getResult uses to place
        /// replies.
        /// </summary>
        private ParaTab last1fPara;
        private ParaTab last2fPara;
        private ParaTab last3fPara;
        private ParaTab last4fPara;
        /// <summary>
        /// F00.14, which the fault reset reads and then writes back.
        /// </summary>
        private ParaTab faultResetPara;
        /// <summary>
        /// Receives the read replies: 8 bytes at offset 0, 14 at 8 and 14 at 22, so 8 + 14 + 14 =
        /// 36. Null means no result is pending, and tick then builds no rows.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// Last value read from F00.14. The reset write ORs 0x50 into it.
        /// </summary>
        private ushort faultReset;
        private DispatcherTimer Timer;
        /// <summary>
        /// Set by setingResult after a write. While it is set, a tick that finds both queues empty
        /// and no pending buffer calls loadData again.
        /// </summary>
        private bool flag = false;
        private ItemGet GET;

        /// <summary>
        /// Model and Modbus address of the selected device, set on each selection change. tick
        /// casts the address to a byte for every request.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;
        /// <summary>
        /// Rows bound to the Attr_DI grid. loadData clears it and tick adds four rows.
        /// </summary>
        private ObservableCollection<inverterWarningItem> showItem = new ObservableCollection<inverterWarningItem>();
        /// <summary>
        /// Pending register reads, sent one per tick in list order. An entry is removed only once
        /// read answers something other than "Wait".
        /// </summary>
        private List<GetCmd> getCommand = new List<GetCmd>();
        /// <summary>
        /// Pending register writes. They are sent only after the read queue is empty.
        /// </summary>
        private List<sendCmd> sendCommand = new List<sendCmd>();
        /// <summary>
        /// Value names for fault codes, loaded for F26.00 and used to name all four codes.
        /// </summary>
        private List<selectItem> warningList = new List<selectItem>();

        // 没有连接设备的提示始终为无设备连接
        string disConnect = "设备未连接！！！";
        string online ="在线";
        string offline = "离线";

        /// <summary>
        /// The 50 ms timer starts stopped, and only loadData, the reply callbacks and the reset
        /// button start it. Calling the drop-down handler with a null sender fills the device list
        /// and, through its null-sender branch, loads the data for the selected device at once.
        /// </summary>
        public InverterWarningInfo(ItemGet get)
        {
            InitializeComponent();
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.05);
            Timer.Tick += tick;
            Timer.Stop();
            OnSetLanguage();
            Closing += InverterWarningInfo_Closing;
            GET = get;
            cbCurDevice.DropDownOpened += new EventHandler(cbCurDevice_DropDownOpened);
            cbCurDevice_DropDownOpened(null, null);
        }
        private void InverterWarningInfo_Closing(object sender, CancelEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Focus();
            getCommand.Clear();
            sendCommand.Clear();
            warningList.Clear();
            showItem.Clear();
            // The timer is stopped, and nulling these lists makes tick skip its read and write
            // steps and the reply callbacks return after the window closes.
            Timer.Stop();
            buffer = null;
            getCommand = null;
            sendCommand = null;
            warningList = null;
            showItem = null;
            MainWindow.InverterWarningDlg.Clear();
        }

        /// <summary>
        /// Replaces the title, the MsgTip texts and the online, offline and disconnected strings
        /// with the current language's texts. It then has LanguageHelper relabel the controls in
        /// gridWaring, passing this class's name.
        /// </summary>
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("InverterWarningInfo.InverterWarningInfo");
            MsgTip.SettingSuccess = LanguageHelper.GetText("InverterWarningInfo.SettingSuccess");
            MsgTip.FailureGetPara = LanguageHelper.GetText("InverterWarningInfo.FailureGetPara");

            // 取得ParaMange中，变量的名字；
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");

            LanguageHelper.SetLanguage(this.gridWaring.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        /// <summary>
        /// Rebuilds the device list from the current configuration each time the drop-down opens,
        /// so the online or offline status shown is current.
        /// </summary>
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            // With no devices configured, the list is emptied and nothing is loaded.
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                this.cbCurDevice.Items.Clear();
                return;
            }
            // SelectionChanged is detached while the items are cleared and re-added, so the
            // rebuild does not reload parameters. It is attached again below.
            cbCurDevice.SelectionChanged -= new SelectionChangedEventHandler(cbCurDevice_SelectionChanged);

            string deviceName = "";
            string selected = "";
            if (this.cbCurDevice.SelectedItem != null)
            {
                selected = this.cbCurDevice.SelectedItem.ToString();
            }
            this.cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                // For example, model M at address 3 gives "M-3：" plus the online or offline text.
                deviceName = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect == true)
                {
                    deviceName += online;
                    this.cbCurDevice.Items.Add(deviceName);
                }
                else
                {
                    deviceName += offline;
                    this.cbCurDevice.Items.Add(deviceName);
                }
                // The previous selection is restored when the same device ("model-address：") is
                // still listed, whatever its online status.
                if (selected.StartsWith(deviceName.Substring(0, deviceName.LastIndexOf("：") + 1)))
                {
                    this.cbCurDevice.SelectedItem = deviceName;
                }
            }
            // When the old selection is gone, the first device is selected.
            if (this.cbCurDevice.SelectedItem == null)
            {
                this.cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += new SelectionChangedEventHandler(cbCurDevice_SelectionChanged);

            // A null sender means the call came from the constructor. The selection made above
            // raised no event, because the handler was detached, so the data is loaded here.
            if (sender == null)
            {
                cbCurDevice_SelectionChanged(null, null);
            }

        }
        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbCurDevice.SelectedItem == null)
            {
                return;
            }
            // Item text is "model-address：status" with a full-width colon. deviceFolder is the text
            // before that colon, and deviceModel is the text before the last '-'.
            string deviceFolder = this.cbCurDevice.SelectedItem.ToString().Substring(0, this.cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string deviceModel = this.cbCurDevice.SelectedItem.ToString().Substring(0, this.cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));

            // For example, item "M-3：online" gives folder "M-3" and model "M", so the route ends
            // in \M-3\M and then " - S.mdb" or " - I.mdb" by device type.
            BeldeRio.ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + deviceFolder + "\\" + deviceModel; //讀取文件的設備參數信息；
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                BeldeRio.ParaManageDB.DBRoute += " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                BeldeRio.ParaManageDB.DBRoute += " - I.mdb";
            }

            // SelectedIndex indexes deviceID directly, because the items were added in deviceID
            // order, one per device.
            curDeviceAddress = MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceModel;
            loadData();
        }



        /// <summary>
        /// Reads the parameter table again on every call, so a device change or Update uses the
        /// current database. The three reads cover 4 + 7 + 7 = 18 registers, which at two bytes
        /// each fill the 36-byte buffer that tick waits for.
        /// </summary>
        public void loadData()
        {
            DataTable dt = BeldeRio.ParaManageDB.GetTabData("Parameter");
            last1fPara = Get("F26.00", dt);
            last2fPara = Get("F26.01", dt);
            last3fPara = Get("F26.02", dt);
            last4fPara = Get("F26.03", dt);
            faultResetPara = Get("F00.14", dt);
            showItem.Clear();
            // The parameters are looked up before the connection check. Get has already reported
            // one it could not load, and nothing is read then.
            if (last1fPara == null || last2fPara == null || last3fPara == null || last4fPara == null || faultResetPara == null)
            {
                return;
            }
            // The names come from F26.00's entry and are reused for all four fault codes.
            warningList = selectItem.Get(last1fPara.number);
            if (MainWindow.curConfigData.deviceNum == 0 || this.cbCurDevice.SelectedIndex ==-1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (!MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceIsConnect)
            {
                MessageBox.Show(disConnect);
                return;
            }

            // Clearing drops any read still queued, including a reset read not yet sent. The first
            // read gets the four fault codes, and the reads at +4 and +11 get seven detail values
            // each for records one and two.
            getCommand.Clear();
            getCommand.Add(new GetCmd { addr = (ushort)last1fPara.addr, size = 4 });
            getCommand.Add(new GetCmd { addr = (ushort)(last1fPara.addr + 4), size = 7 });
            getCommand.Add(new GetCmd { addr = (ushort)(last1fPara.addr + 11), size = 7 });
            buffer = new byte[36];

            // The timer is started only when every check above passed.
            Timer.Start();

            dt.Clear();
            dt = null;
        }
        /// <summary>
        /// Finds the row whose NUM equals fun and builds a ParaTab from its columns. It returns
        /// null when no row matches or a column fails to parse. DataTable.Select gives an empty
        /// array when nothing matches, so rows[0] throws and the catch handles it. The user sees a
        /// message only in that case, and a parse failure is only logged.
        /// </summary>
        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] rows = null;
            ParaTab item = null;
            string sqlStr = "NUM = '" + fun + "'";
            rows = dt.Select(sqlStr);
            if (rows != null)
            {
                try
                {
                    DataRow dr = rows[0];
                    int addr = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    {
                        // The address is the group number times 256 plus the index. For example,
                        // "F26.00" gives 26 * 256 + 0 = 6656. The numbers looked up here are
                        // dotted for both device types, so both read the index at character 4.
                        addr = int.Parse(dr["NUM"].ToString().Substring(1, 2)) * 256 +
                                    int.Parse(dr["NUM"].ToString().Substring(4, 2));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        addr = int.Parse(dr["NUM"].ToString().Substring(1, 2)) * 256 +
                                    int.Parse(dr["NUM"].ToString().Substring(4, 2));
                    }
                    // currentVal starts at 0. The values read from the device go to the buffer,
                    // not here.
                    item = new ParaTab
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
                        get = ValueConversion.get(long.Parse(dr["Min"].ToString()), int.Parse(dr["Width"].ToString()))
                    };
                }
                catch (Exception ex)
                {
                    if (rows.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
            return item;
        }
        /// <summary>
        /// Stops the timer first, so each tick does one step and a pending Modbus reply is never
        /// overlapped. The steps come in this order: show a waiting message, send one read, send
        /// one write, build rows from the buffer, and reload after a write.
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
            // The null checks are needed because InverterWarningInfo_Closing sets these lists to
            // null while a tick may still fire.
            if (getCommand != null && getCommand.Count > 0)
            {
                // When the request goes out, tick returns without restarting the timer. getResult
                // restarts it, so each reply arrives before the next read is sent. A "Wait" answer
                // leaves the command queued and tries again 50 ms later.
                GetCmd cmd = getCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
                if (ret == "Wait")
                {
                    Timer.Start();
                    return;
                }
                getCommand.RemoveAt(0);
                return;
            }
            if (sendCommand != null && sendCommand.Count > 0)
            {
                sendCmd cmd = sendCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                // setingResult restarts the timer once the write is answered.
                string ret = write(setingResult, cmd.addr, cmd.value);
                if (ret == "Wait")
                {
                    Timer.Start();
                    return;
                }
                sendCommand.RemoveAt(0);
                return;
            }
            // Reached once all three reads are answered. A failed read leaves its part of the
            // buffer at zero, and the rows are still built. Each value is two bytes, high byte
            // first. For example, buffer[8] = 0x01 and buffer[9] = 0xF4 give setFreq 500.
            if (buffer != null && buffer.Length == 36)
            {
                showItem.Add(new inverterWarningItem
                {
                    number = last1fPara.number,
                    name = last1fPara.name,
                    waring = selectItem.enumVal(warningList, (buffer[0] << 8 | buffer[1])),
                    setFreq = (buffer[8] << 8 | buffer[9]).ToString(),
                    outFrea = (buffer[10] << 8 | buffer[11]).ToString(),
                    current = (buffer[12] << 8 | buffer[13]).ToString(),
                    voltage = (buffer[14] << 8 | buffer[15]).ToString(),
                    temp = (buffer[16] << 8 | buffer[17]).ToString(),
                    DI = (buffer[18] << 8 | buffer[19]).ToString(),
                    runTime = (buffer[20] << 8 | buffer[21]).ToString()
                });
                showItem.Add(new inverterWarningItem
                {
                    number = last2fPara.number,
                    name = last2fPara.name,
                    waring = selectItem.enumVal(warningList, (buffer[2] << 8 | buffer[3])),
                    setFreq = (buffer[22] << 8 | buffer[23]).ToString(),
                    outFrea = (buffer[24] << 8 | buffer[25]).ToString(),
                    current = (buffer[26] << 8 | buffer[27]).ToString(),
                    voltage = (buffer[28] << 8 | buffer[29]).ToString(),
                    temp = (buffer[30] << 8 | buffer[31]).ToString(),
                    DI = (buffer[32] << 8 | buffer[33]).ToString(),
                    runTime = (buffer[34] << 8 | buffer[35]).ToString()
                });
                // Only records one and two have detail values read, so records three and four show
                // "--".
                showItem.Add(new inverterWarningItem
                {
                    number = last3fPara.number,
                    name = last3fPara.name,
                    waring = selectItem.enumVal(warningList, (buffer[4] << 8 | buffer[5])),
                    setFreq = "--",
                    outFrea = "--",
                    current = "--",
                    voltage = "--",
                    temp = "--",
                    DI = "--",
                    runTime = "--"
                });
                showItem.Add(new inverterWarningItem
                {
                    number = last4fPara.number,
                    name = last4fPara.name,
                    waring = selectItem.enumVal(warningList, (buffer[6] << 8 | buffer[7])),
                    setFreq = "--",
                    outFrea = "--",
                    current = "--",
                    voltage = "--",
                    temp = "--",
                    DI = "--",
                    runTime = "--"
                });
                Attr_DI.DataContext = showItem;
                // Nulling the buffer keeps later ticks from adding the same four rows again.
                buffer = null;
                return;
            }
            if (flag)
            {
                loadData();
            }
        }
        /// <summary>
        /// Reply callback for reads. It places each block in the buffer by its start register, and
        /// for F00.14 it queues the reset write. Every reply, failed or not, restarts the timer so
        /// tick moves to the next command.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            // A reply that arrives after the window closed is dropped.
            if (getCommand == null)
            {
                return;
            }
            if (ret != 0)
            {
                // The failure code is shown by the next tick, and the block is not copied.
                msg = MsgTip.FailureGetPara + ret;
            }
            else if (regAddr == last1fPara.addr)
            {
                buffer.CopyTo(this.buffer, 0);
            }
            else if (regAddr == last1fPara.addr + 4)
            {
                buffer.CopyTo(this.buffer, 8);
            }
            else if (regAddr == last1fPara.addr + 11)
            {
                buffer.CopyTo(this.buffer, 22);
            }
            else if (regAddr == faultResetPara.addr)
            {
                faultReset = (ushort)(buffer[0] << 8 | buffer[1]);
                sendCommand.Add(new sendCmd { addr = (ushort)faultResetPara.addr, value = (ushort)(0x50 | faultReset) });
            }
            Timer.Start();
        }
        private void setingResult(int ret)
        {
            if (getCommand == null)
            {
                return;
            }
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret;
            }
            else
            {
                msg = MsgTip.SettingSuccess;
            }
            flag = true;
            Timer.Start();
        }

        private void ResetWarning_Click(object sender, RoutedEventArgs e)
        {
            // The reset first reads F00.14. The write is only queued in getResult, once the
            // current value is known. Nothing is sent when F26.00 or F00.14, which getResult
            // compares with, could not be loaded.
            if (last1fPara == null || faultResetPara == null)
            {
                return;
            }
            // The read size is the parameter's Width column.
            getCommand.Add(new GetCmd { addr = (ushort)faultResetPara.addr, size = faultResetPara.valSize });
            Timer.Start();
        }
        /// <summary>
        /// Reloads the current device's records. Both the rows and the read queue are rebuilt.
        /// </summary>
        private void Update_Click(object sender, RoutedEventArgs e)
        {
            loadData();
        }
    }

    /// <summary>
    /// One grid row: the fault record's number, name and fault text, plus detail values as text, or
    /// "--" where the record has none.
    /// </summary>
    public class inverterWarningItem
    {
        public string number
        {
            get;
            set;
        }
        public string name
        {
            get;
            set;
        }
        public string waring
        {
            get;
            set;
        }
        public string setFreq
        {
            get;
            set;
        }
        public string outFrea
        {
            get;
            set;
        }
        public string current
        {
            get;
            set;
        }
        public string voltage
        {
            get;
            set;
        }
        public string temp
        {
            get;
            set;
        }
        public string DI
        {
            get;
            set;
        }
        public string runTime
        {
            get;
            set;
        }
    }
}
