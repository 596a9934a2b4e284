/*
 * Shows a servo or inverter device's recent fault history and lets the user reset the current
 * fault. Picking a device points ParaManageDB at that device's parameter database, and loadData
 * looks up the fault parameters there, queues two Modbus reads and starts a 0.3 s DispatcherTimer.
 * Each tick performs one step: show a pending message, send the first queued read, send the first
 * queued write, or turn a finished 36-byte reply into six grid rows. Once a command leaves its
 * queue the timer stays stopped until getResult or setingResult restarts it, so the next step
 * waits for the reply.
 */
using BeldeRio.Comnunication;
using BeldeRio.ParameterManage;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;

namespace BeldeRio.WaveForms
{
    /// <summary>
    /// Warning.xaml 的交互逻辑
    /// </summary>
    public partial class Warning : Window
    {
        /// <summary>
        /// Text waiting to be shown; the reply callbacks set it, and tick shows it on its next
        /// pass.
        /// </summary>
        string msg = "";
        /// <summary>
        /// Rows bound to Attr_DI; loadData empties the collection and tick fills it from a full
        /// reply.
        /// </summary>
        ObservableCollection<warningItem> showItem = new ObservableCollection<warningItem>();
        /// <summary>
        /// Pending reads, sent one per tick in list order and removed once accepted.
        /// </summary>
        List<GetCmd> getCommand = new List<GetCmd>();
        /// <summary>
        /// Pending writes; tick sends them only when no reads are left.
        /// </summary>
        List<sendCmd> sendCommand = new List<sendCmd>();
        /// <summary>
        /// Fault code to text table for F1700, used by enumVal when the rows are built.
        /// </summary>
        List<selectItem> warningList = new List<selectItem>();
        /// <summary>
        /// Parameters F1700 to F1705 in that order; their number and name label the six fault rows.
        /// </summary>
        ParaTab last1fPara;
        ParaTab last2fPara;
        ParaTab last3fPara;
        ParaTab last4fPara;
        ParaTab last5fPara;
        ParaTab last6fPara;

        ParaTab faultResetPara;
        /// <summary>
        /// The 36-byte reply to the 0x1100 read, held until tick renders it and then set back to
        /// null.
        /// </summary>
        private byte[] buffer;
        private DispatcherTimer Timer;

        String disConnect = "设备未连接！！！";
        String online = "在线";
        String offline = "离线";

        /// <summary>
        /// Static, so the selected device's model and bus address can be read outside this window;
        /// both are set on each selection change.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;

        public Warning()
        {
            InitializeComponent();
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.3);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();
            OnSetLanguage();
            this.Closing += Warning_Closing;
            this.cbCurDevice.DropDownOpened += new EventHandler(cbCurDevice_DropDownOpened);//点击打开设备列表时添加选项
            // Called with a null sender to fill the list at start; that path also loads the first
            // device's data.
            cbCurDevice_DropDownOpened(null, null);
        }

        /// <summary>
        /// The main window gets focus back, the timer is stopped and the lists are dropped. The
        /// null lists also stop tick from sending further commands and make a late reply return.
        /// </summary>
        private void Warning_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Focus();
            Timer.Stop();
            getCommand.Clear();
            sendCommand.Clear();
            warningList.Clear();
            showItem.Clear();
            buffer = null;

            getCommand = null;
            sendCommand = null;
            warningList = null;
            showItem = null;

            MainWindow.ServoWarningDlg.Clear();
        }

        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("Warning.Warning");
            BeldeRio.MsgTip.SettingSuccess = LanguageHelper.GetText("Warning.SettingSuccess");//"设置成功";
            BeldeRio.MsgTip.FailureGetPara = LanguageHelper.GetText("Warning.FailureGetPara");//"故障警告值读取失败";

            online = LanguageHelper.GetText("ParaManage.online");//"在线";
            offline = LanguageHelper.GetText("ParaManage.offline");//"离线";

            disConnect = LanguageHelper.GetText("ParaManage.disConnect");//"设备未连接！！！";

            LanguageHelper.SetLanguage(this.gridWaring.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        private void cbCurDevice_DropDownOpened(Object sender, EventArgs e)
        {
            // With no configured devices the list is emptied and the selection handler is not
            // called, so nothing is loaded.
            int num = MainWindow.curConfigData.deviceNum;
            if (num == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }

            // Unhooking keeps Items.Clear and the restored selection from each triggering
            // loadData; the handler is hooked again once the list is rebuilt.
            cbCurDevice.SelectionChanged -= new SelectionChangedEventHandler(cbCurDevice_SelectionChanged);//在更新设备之前移除SelectionChanged事件监听器避免bug
            string item = "";
            string curSelect = "";//记录当前所选择的监视设备
            if (cbCurDevice.SelectedItem != null)
            {
                curSelect = cbCurDevice.SelectedItem.ToString();
            }
            cbCurDevice.Items.Clear();
            //获取在线设备数目和设备型号，并添加到设备列表中
            for (int i = 0; i < num; i++)
            {
                // Each entry reads "model-address：" plus the localized online or offline word; the
                // parsing in cbCurDevice_SelectionChanged depends on this shape.
                item = MainWindow.curConfigData.deviceID[i].deviceModel + "-"
                    + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)//if the device is online, add the model and "online" to the list
                {
                    item += online;
                    cbCurDevice.Items.Add(item);
                }
                else//if the device is offline, add the model and "offline" to the list
                {
                    item += offline;
                    cbCurDevice.Items.Add(item);
                }
                // The earlier selection is restored when the same device ("model-address：") is
                // still listed, whatever its online status.
                if (curSelect.StartsWith(item.Substring(0, item.LastIndexOf("：") + 1))) cbCurDevice.SelectedItem = item;
            }
            if (cbCurDevice.SelectedItem == null) cbCurDevice.SelectedIndex = 0;//如果cbCurDevice.SelectedItem为空，则默认使用cbCurDevice中的第一个device
            cbCurDevice.SelectionChanged += new SelectionChangedEventHandler(cbCurDevice_SelectionChanged);
            // Only the constructor call passes null, so loading runs here once at start; later
            // openings load data only if the user changes the selection.
            if (sender == null) cbCurDevice_SelectionChanged(null, null);//初始化执行
        }

        private void cbCurDevice_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null) return;
            //当前选择设备
            string deviceFolder = cbCurDevice.SelectedItem.ToString()
                      .Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string deviceModel = cbCurDevice.SelectedItem.ToString()
                .Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));
            // The path becomes configPath\configName\AB-3\AB, followed by " - S.mdb" for a servo
            // or " - I.mdb" for an inverter; other device types get no suffix.
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\"
                        + deviceFolder + "\\" + deviceModel;
            if (MainWindow.curConfigData.deviceType == (int)SelectDevice.ServoAmpDevice) ParaManageDB.DBRoute += " - S.mdb";
            else if (MainWindow.curConfigData.deviceType == (int)SelectDevice.InvertDevice) ParaManageDB.DBRoute += " - I.mdb";

            // SelectedIndex indexes deviceID directly because the list was built from deviceID in
            // the same order, one entry per device.
            curDeviceAddress = MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceModel;

            loadData();
        }

        public void loadData()
        {
            // get warning address list
            DataTable dt = ParaManageDB.GetTabData("Parameter");
            last1fPara = Get("F1700", dt);
            last2fPara = Get("F1701", dt);
            last3fPara = Get("F1702", dt);
            last4fPara = Get("F1703", dt);
            last5fPara = Get("F1704", dt);
            last6fPara = Get("F1705", dt);
            faultResetPara = Get("F0120", dt);
            // Rows from an earlier load are dropped before anything is read, so the grid stays
            // empty when loading stops early.
            showItem.Clear();
            warningList = BeldeRio.ParameterManage.selectItem.Get("F1700");//伺服围护：查询故障信息表中的故障信息，
            // Get has already reported a parameter it could not load; nothing is read then.
            if (last1fPara == null || last2fPara == null || last3fPara == null || last4fPara == null
                || last5fPara == null || last6fPara == null || faultResetPara == null) return;

            // SelectedIndex is -1 when nothing is selected, which would index deviceID out of
            // range below.
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }

            if (MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect);
                return;
            }

            // Reads left over from an earlier load are dropped before the new ones are queued.
            getCommand.Clear();
            // 0x12 registers of two bytes each give the 36-byte (0x24) reply that tick splits into
            // rows; for a servo, Get maps F1700 to exactly 0x1100. The one-register read at 0xA2E
            // returns two bytes, which go to tbCurFaultDetail.
            getCommand.Add(new GetCmd() { addr = 0x1100, size = 0x12 });
            getCommand.Add(new GetCmd() { addr = 0xA2E, size = 0x01 });

            // Starting the timer hands the queues to tick; the table is no longer needed once the
            // parameters have been copied out.
            Timer.Start();
            dt.Clear();
            dt = null;
        }

        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] drs = null;
            ParaTab paraTab = null;
            // Filter expression for DataTable.Select that matches the row whose NUM equals fun,
            // for example NUM = 'F1700'.
            string sqlQuery = "NUM = '" + fun + "'";
            drs = dt.Select(sqlQuery);//从数据库表中查找相应的NUMB

            // DataTable.Select returns an empty array rather than null when no row matches; drs[0]
            // then throws, and the catch below reports the missing parameter.
            if (drs != null)
            {
                try
                {
                    Int32 addr = 0;
                    DataRow dr = drs[0];
                    //DI，RA-RC之间的
                    if (MainWindow.curConfigData.deviceType == (int)SelectDevice.InvertDevice)
                        addr = (Int32.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | Convert.ToInt32(dr["NUM"].ToString().Substring(4, 2));
                    //伺服，RA,RB之间的
                    else if (MainWindow.curConfigData.deviceType == (int)SelectDevice.ServoAmpDevice)
                        addr = (Int32.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | Convert.ToInt32(dr["NUM"].ToString().Substring(3, 2));

                    paraTab = new ParaTab()
                    {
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
                        get = BeldeRio.Comnunication.ValueConversion.get(Int64.Parse(dr["Min"].ToString()), Int32.Parse(dr["Width"].ToString()))
                    };
                }
                catch (Exception ex)
                {
                    // Only a missing row gets a message box; a row whose fields fail to parse is
                    // just logged. In both cases paraTab stays null.
                    if (drs.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + (MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString()));
                }
            }
            return paraTab;
        }

        private void tick(object sender, EventArgs e)
        {
            // The timer is stopped first so this step runs alone; each branch below decides
            // whether to start it again.
            Timer.Stop();
            if (msg != "")
            {
                // MessageBox.Show blocks until the box is closed, and polling resumes only after
                // that.
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
            }
            else if (getCommand != null && getCommand.Count > 0)
            {
                GetCmd cmd = getCommand[0];
                ModbusCommand.addr = (byte)curDeviceAddress;
                // getResult receives the reply. "Wait" keeps the command first in the list to be
                // tried again on the next tick; any other return removes it and leaves the timer
                // stopped until the callback restarts it.
                string ret = ModbusCommand.read(getResult, (ushort)cmd.addr, (ushort)cmd.size);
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
                // Writes follow the same pattern as reads, and setingResult receives the outcome.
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
            else if (buffer != null && buffer.Length == 0x24)
            {
                showItem.Add(new warningItem()
                {
                    number = last1fPara.number,
                    name = last1fPara.name,
                    waring = BeldeRio.ParameterManage.selectItem.enumVal(warningList, ((buffer[0] << 8) | buffer[1])),
                    time = ((buffer[22] << 8) | buffer[23]).ToString(),
                    speed = ((buffer[12] << 8) | buffer[13]).ToString(),
                    current = ((buffer[14] << 8) | buffer[15]).ToString(),
                    voltage = ((buffer[16] << 8) | buffer[17]).ToString(),
                    temp = ((buffer[18] << 8) | buffer[19]).ToString(),
                    DI = ((buffer[20] << 8) | buffer[21]).ToString()
                });
                showItem.Add(new warningItem()
                {
                    number = last2fPara.number,
                    name = last2fPara.name,
                    waring = BeldeRio.ParameterManage.selectItem.enumVal(warningList, ((buffer[2] << 8) | buffer[3])),
                    time = ((buffer[34] << 8) | buffer[35]).ToString(),
                    speed = ((buffer[24] << 8) | buffer[25]).ToString(),
                    current = ((buffer[26] << 8) | buffer[27]).ToString(),
                    voltage = ((buffer[28] << 8) | buffer[29]).ToString(),
                    temp = ((buffer[30] << 8) | buffer[31]).ToString(),
                    DI = ((buffer[32] << 8) | buffer[33]).ToString()
                });
                // The reply carries only a code for faults three to six, so their other columns
                // show "--".
                showItem.Add(new warningItem()
                {
                    number = last3fPara.number,
                    name = last3fPara.name,
                    waring = BeldeRio.ParameterManage.selectItem.enumVal(warningList, ((buffer[4] << 8) | buffer[5])),
                    time = "--",
                    speed = "--",
                    current = "--",
                    voltage = "--",
                    temp = "--",
                    DI = "--"
                });
                showItem.Add(new warningItem()
                {
                    number = last4fPara.number,
                    name = last4fPara.name,
                    waring = BeldeRio.ParameterManage.selectItem.enumVal(warningList, ((buffer[6] << 8) | buffer[7])),
                    time = "--",
                    speed = "--",
                    current = "--",
                    voltage = "--",
                    temp = "--",
                    DI = "--"
                });
                showItem.Add(new warningItem()
                {
                    number = last5fPara.number,
                    name = last5fPara.name,
                    waring = BeldeRio.ParameterManage.selectItem.enumVal(warningList, ((buffer[8] << 8) | buffer[9])),
                    time = "--",
                    speed = "--",
                    current = "--",
                    voltage = "--",
                    temp = "--",
                    DI = "--"
                });
                showItem.Add(new warningItem()
                {
                    number = last6fPara.number,
                    name = last6fPara.name,
                    waring = BeldeRio.ParameterManage.selectItem.enumVal(warningList, ((buffer[10] << 8) | buffer[11])),
                    time = "--",
                    speed = "--",
                    current = "--",
                    voltage = "--",
                    temp = "--",
                    DI = "--"
                });
                // The grid is bound to showItem here, and clearing buffer keeps the next tick from
                // adding the same rows again.
                Attr_DI.DataContext = showItem;//设置数据上下文
                buffer = null;
            }
        }

        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            // A reply after the window closed is dropped. Any other reply, good or bad, restarts
            // the polling loop that tick paused.
            if (getCommand == null) return;
            Timer.Start();
            // A failed read only sets msg; the command is already off the list, so it is not
            // retried and no rows are built.
            if (ret != 0)
            {
                msg = BeldeRio.MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            // The reply length tells the two reads apart: 36 bytes come from the 0x1100 read and 2
            // bytes from the 0xA2E read. Any other length is ignored.
            if (buffer.Length == 0x24)
            {
                this.buffer = buffer;
            }
            else if (buffer.Length == 2)
            {
                byte[] buf = buffer;
                // The text box is written through its Dispatcher, so the update also works when
                // the callback runs off the UI thread.
                this.tbCurFaultDetail.Dispatcher.Invoke(new Action(() =>
                {
                    tbCurFaultDetail.Text = ((buf[0] << 8) | buf[1]).ToString();
                }));
            }
        }

        private void setingResult(int ret)
        {
            // As in getResult, a reply that arrives after closing is dropped; otherwise polling
            // resumes and tick reports the outcome through msg.
            if (getCommand == null) return;
            Timer.Start();
            if (ret != 0)
            {
                msg = BeldeRio.MsgTip.FailureGetPara + ret.ToString();
                return;
            }
            msg = BeldeRio.MsgTip.SettingSuccess;
        }

        private void ResetWarning_Click(object sender, RoutedEventArgs e)
        {
            // Writing 2 to the F0120 register resets the fault. The write is only queued, and the
            // timer sends it; nothing is queued when F0120 could not be loaded.
            if (faultResetPara == null) return;
            sendCommand.Add(new sendCmd() { addr = (ushort)faultResetPara.addr, value = 2 });//复位故障信息
            Timer.Start();
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            loadData();
        }
    }

    /// <summary>
    /// One row of the fault grid; every column is text holding either a number or "--".
    /// </summary>
    public class warningItem
    {
        public string number { get; set; }
        public string name { get; set; }
        public string waring { get; set; }
        public string time { get; set; }
        public string speed { get; set; }
        public string current { get; set; }
        public string DI { get; set; }
        public string voltage { get; set; }
        public string temp { get; set; }
    }
}
