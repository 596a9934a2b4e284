/*
 * Shows the digital input and output pin settings of one device, read over Modbus. The device
 * combo box is filled from MainWindow.curConfigData, and a selection points ParaManageDB.DBRoute
 * at that device's database. DataLoad then builds the DI and DO rows from the DI, DO, Parameter
 * and SELECTS tables, and stateSys queues register reads for them. On a 0.1 s timer, tick sends
 * the queued reads one at a time, and getResult writes each reply into the rows and restarts the
 * timer. The grids stay disabled until tick finds the queue empty, and a double-click opens
 * DISeting or DOSeting on the chosen row object.
 */
namespace BeldeRio.TestRun
{
    using BeldeRio;
    using BeldeRio.Comnunication;
    using BeldeRio.ParameterManage;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    public partial class DIDOConfig : Window
    {
        /// <summary>
        /// Set on each device selection from the deviceID entry at the selected index.
        /// </summary>
        public static string curDeviceModel = "";
        /// <summary>
        /// Station address of the selected device, cast to byte before every read here and before
        /// every write in DISeting.
        /// </summary>
        public static int curDeviceAddress = 0;
        /// <summary>
        /// Rows bound to the DI grid; set to null on closing, which getResult checks to drop late
        /// replies.
        /// </summary>
        private ObservableCollection<DI> DITab = new ObservableCollection<DI>();
        private ObservableCollection<DO> DOTab = new ObservableCollection<DO>();
        /// <summary>
        /// Error text set by getResult and shown by the next tick; an empty string means no pending
        /// error.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Pending register reads built by stateSys through Modbus.cmdManage and sent front-first
        /// by tick.
        /// </summary>
        private List<GetCmd> command = new List<GetCmd>();
        /// <summary>
        /// Default texts, replaced by OnSetLanguage in the constructor before the device list is
        /// built.
        /// </summary>
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";
        /// <summary>
        /// Fires every 0.1 s while running, but tick stops it on entry, so each tick handles at
        /// most one step.
        /// </summary>
        private DispatcherTimer Timer;
        private ItemGet GET;

        /// <summary>
        /// The timer is created stopped, and the language is set before the list is filled so
        /// online and offline texts are translated. Calling the drop-down handler with a null
        /// sender fills the list and also loads the first device's data at once.
        /// </summary>
        public DIDOConfig(ItemGet get)
        {
            this.InitializeComponent();
            this.Timer = new DispatcherTimer();
            this.Timer.Interval = TimeSpan.FromSeconds(0.1);
            this.Timer.Tick += new EventHandler(this.tick);
            this.Timer.Stop();
            this.OnSetLanguage();
            this.GET = new ItemGet(get);
            this.cbCurDevice.DropDownOpened += new EventHandler(this.cbCurDevice_DropDownOpened);
            this.cbCurDevice_DropDownOpened(null, null);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DIDOConfig_Closing);


        }

        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("DIDOConfig.DIDOConfig");
            this.online = LanguageHelper.GetText("ParaManage.online");
            this.offline = LanguageHelper.GetText("ParaManage.offline");
            this.disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            // The declaring type's name, here DIDOConfig, is passed to SetLanguage along with the
            // grid's children.
            LanguageHelper.SetLanguage(this.gridDIDOConfig.Children, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }

        private void DIDOConfig_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (App.Current.MainWindow as MainWindow).Focus();

            // Releasing the lists lets getResult detect a reply that arrives after closing.
            command = null;
            DITab = null;
            DOTab = null;

            Timer.Stop();
            MainWindow.ServoDIDODlg.Clear();
        }

        /// <summary>
        /// Rebuilds the list on every drop-down open, so each entry shows the device's current
        /// connection state. The selection handler is detached while items are cleared and
        /// re-added, so the rebuild does not reload data at each step. The handler is reattached
        /// once the rebuild is done.
        /// </summary>
        private void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                this.cbCurDevice.Items.Clear();
            }
            else
            {
                this.cbCurDevice.SelectionChanged -= new SelectionChangedEventHandler(this.cbCurDevice_SelectionChanged);
                string device = "";
                string selected = "";
                if (this.cbCurDevice.SelectedItem != null)
                {
                    selected = this.cbCurDevice.SelectedItem.ToString();
                }
                this.cbCurDevice.Items.Clear();
                for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
                {
                    // Entry text is model, dash, address, full-width colon, state; model "X" at
                    // address 3 gives "X-3：" followed by the online or offline text.
                    device = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                    if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                    {
                        device += online;
                        this.cbCurDevice.Items.Add(device);
                    }
                    else
                    {
                        device += offline;
                        this.cbCurDevice.Items.Add(device);
                    }
                    // The old selection is restored when its "model-address：" part matches, even
                    // if the device's connection state changed. Otherwise the selection falls
                    // back to index 0.
                    if (selected.StartsWith(device.Substring(0, device.LastIndexOf("：") + 1)))
                    {
                        this.cbCurDevice.SelectedItem = device;
                    }
                }
                // Also covers a first open with nothing selected, which picks the first device.
                if (this.cbCurDevice.SelectedItem == null)
                {
                    this.cbCurDevice.SelectedIndex = 0;
                }
                this.cbCurDevice.SelectionChanged += new SelectionChangedEventHandler(this.cbCurDevice_SelectionChanged);
                // Only the constructor passes a null sender; a normal drop-down open reloads data
                // only when the user then picks another entry.
                if (sender == null)
                {
                    this.cbCurDevice_SelectionChanged(null, null);
                }
            }
        }

        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.cbCurDevice.SelectedItem != null)
            {
                // Text before the last full-width colon, e.g. "X-3" from "X-3：online".
                string curDevice = this.cbCurDevice.SelectedItem.ToString().Substring(0, this.cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
                // Text before the last dash, e.g. "X" from "X-3：online"; a model containing a dash
                // keeps all but its final dash part.
                string device = this.cbCurDevice.SelectedItem.ToString().Substring(0, this.cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));

                // E.g. configPath\configName\X-3\X, followed by " - S.mdb" for a servo or " -
                // I.mdb" for an inverter.
                ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + curDevice + "\\" + device;
                if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                {
                    ParaManageDB.DBRoute += " - S.mdb";
                }
                else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                {
                    ParaManageDB.DBRoute += " - I.mdb";
                }

                // SelectedIndex maps to deviceID because entries are added in deviceID order.
                curDeviceAddress = MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceAddress;
                curDeviceModel = MainWindow.curConfigData.deviceID[this.cbCurDevice.SelectedIndex].deviceModel;

                this.DataLoad();
            }
        }

        /// <summary>
        /// Clears both row lists and rebuilds them from the current database. Parameter and SELECTS
        /// are read once and shared by every row. Each pin's Funcation, Logic and Time columns hold
        /// parameter numbers that are looked up in both tables. DO rows have no time parameter.
        /// </summary>
        private void DataLoad()
        {
            this.DITab.Clear();
            this.DOTab.Clear();
            DataTable tabData = ParaManageDB.GetTabData("DI");
            DataTable dt = ParaManageDB.GetTabData("Parameter");
            DataTable dtSelects = ParaManageDB.GetTabData("SELECTS");
            foreach (DataRow row in tabData.Rows)
            {
                this.DITab.Add(
                    new DI { num = int.Parse(row["Pin"].ToString()),
                             name = row["Name"].ToString(),
                             funPara = Get(row["Funcation"].ToString(), dt),
                             funSelect = selectGet(row["Funcation"].ToString(), dtSelects),
                             logicPara = Get(row["Logic"].ToString(), dt),
                             logicSelect = selectGet(row["Logic"].ToString(), dtSelects),
                             timePara = Get(row["Time"].ToString(), dt)
                    });
            }

            tabData.Clear();
            tabData = null;
            tabData = ParaManageDB.GetTabData("DO");
            foreach (DataRow row in tabData.Rows)
            {
                this.DOTab.Add(
                    new DO
                    {
                        num = int.Parse(row["Pin"].ToString()),
                        name = row["Name"].ToString(),
                        funPara = Get(row["Funcation"].ToString(), dt),
                        funSelect = selectGet(row["Funcation"].ToString(), dtSelects),
                        logicPara = Get(row["Logic"].ToString(), dt),
                        logicSelect = selectGet(row["Logic"].ToString(), dtSelects),
                    });
            }

            tabData.Clear();
            tabData = null;

            this.Attr_DI.DataContext = this.DITab;
            this.Attr_DO.DataContext = this.DOTab;

            // Disabled until tick has sent every queued read.
            this.Attr_DI.IsEnabled = false;
            this.Attr_DO.IsEnabled = false;

            stateSys();
        }

        /// <summary>
        /// Rebuilds the read queue from every row's parameter address and width, then starts the
        /// timer. The timer is started only if every row has all its parameters.
        /// </summary>
        private void stateSys()
        {
            command.Clear();
            foreach (DI d in this.DITab)
            {
                // A parameter that Get could not find or parse (already reported there) stops the
                // reads here, and the grids stay disabled.
                if (d.funPara == null || d.logicPara == null || d.timePara == null) return;
                Comnunication.Modbus.cmdManage(command, d.funPara.addr, d.funPara.valSize);
                Comnunication.Modbus.cmdManage(command, d.logicPara.addr, d.logicPara.valSize);
                Comnunication.Modbus.cmdManage(command, d.timePara.addr, d.timePara.valSize);
            }

            foreach (DO d in this.DOTab)
            {
                if (d.funPara == null || d.logicPara == null) return;
                Comnunication.Modbus.cmdManage(command, d.funPara.addr, d.funPara.valSize);
                Comnunication.Modbus.cmdManage(command, d.logicPara.addr, d.logicPara.valSize);
            }


            Timer.Start();
        }

        /// <summary>
        /// Returns each SELECTS row whose NUM equals fun as an option of localized name and integer
        /// value. Single quotes are doubled so the DataTable.Select filter stays valid. On any
        /// exception it logs and returns what was collected so far, which may be empty.
        /// </summary>
        private List<selectItem> selectGet(string fun, DataTable dt)
        {
            List<selectItem> ret = new List<selectItem>();
            try
            {
                DataRow[] rows = null;
                string query = "NUM = '" + fun.Replace("'", "''") + "'";
                rows = dt.Select(query);

                foreach (DataRow row in rows)
                {
                    ret.Add(new selectItem { name = row[Common.Name_Lang].ToString(), value = int.Parse(row["VALUE"].ToString()) });
                }
            }
            catch(Exception ex) 
            {
                Ini.WriteLog("selectGet：" + ex.Message + "\t" + DateTime.Now.ToString());	
            }
            return ret;
        }

        /// <summary>
        /// Builds a ParaTab from the first Parameter row whose NUM equals fun, or returns null. A
        /// missing row makes rows[0] throw; the catch then shows a message box for the empty result
        /// and logs. A parse error in any column also leaves null.
        /// </summary>
        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] rows = null;
            ParaTab item = null;
            string query = "NUM = '" + fun.Replace("'", "''") + "'";
            rows = dt.Select(query);
            if (rows != null)
            {
                try
                {
                    DataRow r = rows[0];

                    int addr = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    {
                        // Two decimal digit pairs give the high and low byte: "P12.34" takes "12"
                        // and "34", giving 12<<8 | 34 = 3106.
                        addr = (int.Parse(r["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(r["NUM"].ToString().Substring(4, 2));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        // Same as the inverter case, but the low pair starts at index 3: "P1234"
                        // also gives 3106. Any other device type leaves the address 0.
                        addr = (int.Parse(r["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(r["NUM"].ToString().Substring(3, 2));
                    }

                    item = new ParaTab
                    {
                        number = r["NUM"].ToString(),
                        name = r[Common.Name_Lang].ToString(),

                        addr = addr,
                        currentVal = 0,
                        defaultVal = Int64.Parse(r["DefaultValue"].ToString()),
                        maxVal = Int64.Parse(r["Max"].ToString()),
                        minVal = Int64.Parse(r["Min"].ToString()),
                        unit = r["Unit"].ToString(),
                        valSize = int.Parse(r["Width"].ToString()),
                        auth = int.Parse(r["RW"].ToString()),
                        userCnf = r["Input"].ToString(),
                        setCnf = r["Effect"].ToString(),
                        get = ValueConversion.get(Int64.Parse(r["Min"].ToString()), Int32.Parse(r["Width"].ToString()))
                    };
                }
                catch (Exception ex)
                {
                    if(rows.Length == 0 )
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());	
                }
            }
            return item;
        }

        /// <summary>
        /// Sends the head of the read queue, or enables the grids once the queue is empty.
        /// </summary>
        private void tick(object sender, EventArgs e)
        { 
            Timer.Stop();
            // A pending error is shown, and the timer is restarted so the remaining queued
            // commands are still sent.
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                Timer.Start();
                return;
            }
            //如果队列有可操作对象
            if (command.Count > 0)
            {
                GetCmd t = command[0];
                // The station address is set on each send because ModbusCommand.addr is static.
                ModbusCommand.addr = (byte)curDeviceAddress;

                string ret = ModbusCommand.read(this.getResult, (ushort)t.addr, (ushort)t.size);
                // "Wait" keeps the command queued and retries it on the next tick. Any other
                // result removes it, and the timer stays stopped until getResult restarts it.
                if (ret == "Wait")
                {
                    Timer.Start();
                    return;
                }
                else
                {
                    command.RemoveAt(0);
                    return;
                }
            }

            // The timer is not restarted here, so reading ends.
            this.Attr_DI.IsEnabled = true;
            this.Attr_DO.IsEnabled = true;
        }

        /// <summary>
        /// Handles one read reply. A nonzero ret stores an error for the next tick to show.
        /// Otherwise every DI and DO parameter is offered the reply through Modbus.addrValue, and
        /// each one it reports as covered is updated. Option values become display names through
        /// enumVal.
        /// </summary>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            // A reply that arrives after the window closed finds DITab released and is dropped.
            if (DITab == null) return;
            long val;
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
            else
            {
                foreach (DI di in DITab)
                {
                    if (Comnunication.Modbus.addrValue(di.funPara, regAddr, buffer, out val))
                    {
                        di.fun = selectItem.enumVal(di.funSelect, val);
                    }

                    if (Comnunication.Modbus.addrValue(di.logicPara, regAddr, buffer, out val))
                    {
                        di.logic = selectItem.enumVal(di.logicSelect, val);
                    }

                    if (Comnunication.Modbus.addrValue(di.timePara, regAddr, buffer, out val))
                    {
                        // The filter time is stored as a raw number, with no option lookup.
                        di.time = (int)val;
                    }

                }

                foreach (DO d in DOTab)
                {
                    if (Comnunication.Modbus.addrValue(d.funPara, regAddr, buffer, out val))
                    {
                        d.fun = selectItem.enumVal(d.funSelect, val);
                    }

                    if (Comnunication.Modbus.addrValue(d.logicPara, regAddr, buffer, out val))
                    {
                        d.logic = selectItem.enumVal(d.logicSelect, val);
                    }
                }
            }

            // Restarting here lets tick send the next queued read.
            Timer.Start();
        }

        private void Attr_DI_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // DI is a reference type, so the editor receives the same object that is shown in the
            // grid.
            DI item = this.Attr_DI.CurrentCell.Item as DI;
            if (item != null)
            {
                // DISeting changes the fields of this row directly, so a successful write also
                // updates this grid.
                Window window = new DISeting(ref item);
                try
                {
                    window.Owner = this;
                    window.Show();
                }
                catch(Exception ex) 
                {
                    Ini.WriteLog("Attr_DI_MouseDoubleClick: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }

        private void Attr_DO_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DO item = this.Attr_DO.CurrentCell.Item as DO;
            if (item != null)
            {
                Window window = new DOSeting(ref item);
                try
                {
                    window.Owner = this;
                    window.Show();
                }
                catch(Exception ex) 
                {
                    Ini.WriteLog("Attr_DO_MouseDoubleClick: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the window has its handle.
            IconHelper.RemoveIcon(this);
        }

        /// <summary>
        /// Lookup type passed to the constructor, where it is copied into GET.
        /// </summary>
        public delegate ParaTab ItemGet(string fun);
    }
}
