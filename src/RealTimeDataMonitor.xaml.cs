/*
 * Shows live values read over Modbus for up to three devices side by side, each in its own panel
 * with a device list, a parameter list, a value label and a unit label. Picking a device builds
 * the path to that device's parameter database and loads its real-time parameters into the panel.
 * A DispatcherTimer then walks the three panels in turn. For each panel it starts one asynchronous
 * read, and the callback formats the result, moves on to the next panel and restarts the timer.
 * `offset`, `realTimeData` and `curDeviceAddress` are indexed 0 to 2 and tie the tick, the
 * callback and the panels together.
 */
using BeldeRio.Comnunication;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Data.SqlClient;
using System.Data.Common;


namespace BeldeRio
{
    /// <summary>
    /// RealTimeDataMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class RealTimeDataMonitor : Window
    {
        /// <summary>
        /// Fires every 0.1 s. It stays stopped while a read is pending, because tick stops it and
        /// only getResult or the end of tick starts it again.
        /// </summary>
        DispatcherTimer Timer;//主线程计时器
        #region 成员
        /// <summary>
        /// One list per panel, filled by the matching load method in RealTime ID order. The
        /// parameter list's selection handler searches it by display name.
        /// </summary>
        private List<ParaTab> itemTab1 = new List<ParaTab>();//数据缓存区
        private List<ParaTab> itemTab2 = new List<ParaTab>();//数据缓存区
        private List<ParaTab> itemTab3 = new List<ParaTab>();//数据缓存区
        /// <summary>
        /// One polling slot per panel. Index 0, 1 or 2 is the same value tick keeps in offset.
        /// </summary>
        private RealTimeDataItem[] realTimeData = new RealTimeDataItem[3];
        /// <summary>
        /// Slot that tick polls next. It is advanced only when that slot is finished (a result came
        /// back or the slot is switched off), and it wraps from 3 to 0.
        /// </summary>
        private int offset = 0;//显示计数器
        /// <summary>
        /// When not empty, tick shows this text and clears it instead of polling on that tick.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Filled per panel by the parameter selection handlers. Closing sets the whole array to
        /// null, which tick reads as the signal to stop polling.
        /// </summary>
        private GetCmd[] getCommand = new GetCmd[3];
        /// <summary>
        /// In a field initializer the current method is the constructor, so this gives this
        /// window's class name. It is used as a prefix for Ini keys.
        /// </summary>
        private string className = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Modbus slave address per panel, copied in each device selection handler. tick writes it
        /// into ModbusCommand.addr before each read.
        /// </summary>
        private int[] curDeviceAddress=new int[3];
        /// <summary>
        /// Defaults that OnSetLanguage replaces with translated text.
        /// </summary>
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";
        /// <summary>
        /// Last model and address picked in each panel. They are static, so any window instance
        /// overwrites them and other code can read them without an instance.
        /// </summary>
        public static string curDeviceModel1 = "";
        public static int curDeviceAddress1 = 0;
        public static string curDeviceModel2 = "";
        public static int curDeviceAddress2 = 0;
        public static string curDeviceModel3 = "";
        public static int curDeviceAddress3 = 0;
        #endregion

        #region 构造

        /// <summary>
        /// The order matters here. Translated texts are set first, then each panel's device list is
        /// built and its first device loaded, and only then does polling start.
        /// </summary>
        public RealTimeDataMonitor()
        {


            InitializeComponent();
            // Must run before the device lists are built, since every list item embeds the online
            // or offline text set here.
            OnSetLanguage();
            Timer = new DispatcherTimer();
            // With a 0.1 s interval, each panel is polled at most once every three ticks plus the
            // read time.
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            this.Closing += new System.ComponentModel.CancelEventHandler(RealTimeDataMonitor_Closing);
            
            cbCurDevice1.DropDownOpened += new System.EventHandler(cbCurDevice1_DropDownOpened);

            // A null sender tells the handler to load the panel right away, since no user
            // selection event will come.
            cbCurDevice1_DropDownOpened(null, null);

            cbCurDevice2.DropDownOpened += new System.EventHandler(cbCurDevice2_DropDownOpened);

            cbCurDevice2_DropDownOpened(null, null);

            cbCurDevice3.DropDownOpened += new System.EventHandler(cbCurDevice3_DropDownOpened);

            cbCurDevice3_DropDownOpened(null, null);

            Timer.Stop();//关闭定时器
            offset = 0;//初始化
            // Polling starts only after all three panels have a slot in realTimeData.
            Timer.Start();//启动定时器
        }


        #region 初始化配置项
        /// <summary>
        /// 初始化配置项
        /// </summary>
        private void InitSettings()
        {
            // Restores each parameter list's index from Ini keys such as
            // "RealTimeDataMonitor.cmbPara1", using whatever number Common.ToInt returns for the
            // stored text.
            cmbPara1.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara1.Name));
            cmbPara2.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara2.Name));
            cmbPara3.SelectedIndex = Common.ToInt(Ini.Read(className + "." + cmbPara3.Name));
        }

        #endregion

        #region 关闭窗体时的操作
        /// <summary>
        /// 关闭窗体时的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RealTimeDataMonitor_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();
            // With getCommand null, the next tick returns without restarting the timer, so polling
            // ends even if a pending read's callback restarts the timer once more.
            getCommand = null;
            Timer.Stop();//停止后台线程

            MainWindow.DataMonitorDlg.Clear();//添加了这两个就可以运行无数次了
        }
        #endregion

        #region 加载语言文件并设置语言
        /// <summary>
        /// 加载语言文件并设置语言
        /// </summary>
        public void OnSetLanguage()
        {
            //窗体标题
            this.Title = LanguageHelper.GetText(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + Name);
            // MsgTip.FailureGetPara is static, so this text is shared with any other code that
            // uses it.
            MsgTip.FailureGetPara = LanguageHelper.GetText(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + "FailureGetPara");
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            //所有文本
            LanguageHelper.SetLanguage(GridDataMonitor.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion

        #region 选择设备事件
        /// <summary>
        /// Rebuilds panel 1's device list from MainWindow.curConfigData each time the list opens.
        /// It keeps the previous choice when that device is still present.
        /// </summary>
        private void cbCurDevice1_DropDownOpened(object sender, System.EventArgs e)
        {

            // With no devices configured the list is emptied and nothing else in the panel
            // changes.
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice1.Items.Clear();
                return;
            }
            // The selection handler is detached while the items are cleared and refilled, so the
            // rebuild does not reload the panel. When the user opens the list, only a later pick
            // reloads it.
            cbCurDevice1.SelectionChanged -= new SelectionChangedEventHandler(cbCurDevice1_SelectionChanged);

            string dev = "";
            string selected = "";
            if (cbCurDevice1.SelectedItem != null)
            {
                selected = cbCurDevice1.SelectedItem.ToString();
            }
            cbCurDevice1.Items.Clear();

            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                // Item text is "model-address：" plus the status word. The fullwidth colon marks
                // where the status starts, so "X-3：" does not match a saved "X-31：…".
                dev = MainWindow.curConfigData.deviceID[i].deviceModel
                    + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress + "：";

                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    dev = dev + online; cbCurDevice1.Items.Add(dev);
                }
                else
                {
                    dev = dev + offline; cbCurDevice1.Items.Add(dev);
                }
                // Keeps the previous choice when the same device ("model-address：") is still
                // listed, whatever its online or offline text.
                if (selected.StartsWith(dev.Substring(0, dev.LastIndexOf("：") + 1)))
                {
                    cbCurDevice1.SelectedItem = dev;
                }
            }
            // Falls back to the first device when no previous choice was found, including the
            // first call from the constructor.
            if (cbCurDevice1.SelectedItem == null)
            {
                cbCurDevice1.SelectedIndex = 0;
            }
            cbCurDevice1.SelectionChanged += new SelectionChangedEventHandler(cbCurDevice1_SelectionChanged);
            // Only the constructor passes a null sender. In that case the panel is loaded here,
            // because the selection above was made while the handler was detached.
            if (sender == null)
            {
                cbCurDevice1_SelectionChanged(null, null);
            }

        }
        /// <summary>
        /// 选择设备事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCurDevice1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the empty list left when no devices are configured.
            if (cbCurDevice1.SelectedItem == null)
            {
                return;
            }
            // deviceFolder is "model-address", the folder for this device. deviceModel is the model
            // alone, taken up to the last "-". For example, "X-3：status" gives "X-3" and "X".
            string deviceFolder = cbCurDevice1.SelectedItem.ToString().Substring(0, cbCurDevice1.SelectedItem.ToString().LastIndexOf("："));
            string deviceModel = cbCurDevice1.SelectedItem.ToString().Substring(0, cbCurDevice1.SelectedItem.ToString().LastIndexOf("-"));
            // ParaManageDB.DBRoute is a single static path shared by all three panels, so it is
            // set right before load1 reads the tables. For configPath "P", configName "N" and item
            // "X-3：…" it becomes "P\N\X-3\X - S.mdb" for a servo.
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\"
                + deviceFolder + "\\" + deviceModel;
            // Other device types get no file suffix.
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                ParaManageDB.DBRoute = ParaManageDB.DBRoute + " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                ParaManageDB.DBRoute = ParaManageDB.DBRoute + " - I.mdb";
            }

            // SelectedIndex can index deviceID directly because items were added in deviceID order
            // from 0 to deviceNum-1.
            curDeviceAddress1 = MainWindow.curConfigData.deviceID[cbCurDevice1.SelectedIndex].deviceAddress;
            curDeviceModel1 = MainWindow.curConfigData.deviceID[cbCurDevice1.SelectedIndex].deviceModel;
            curDeviceAddress[0] = curDeviceAddress1;
            load1();
        }
        

        #endregion

        #region 加载实时数据
        /// <summary>
        /// 加载实时数据
        /// </summary>
        private void load1()
        {

            // Both tables come from the database named by DBRoute, set just before by the device
            // selection handler.
            DataTable rtDt = ParaManageDB.GetTabData("RealTime");
            DataTable paraDt = ParaManageDB.GetTabData("Parameter");
            DataRow[] rtRows = new DataRow[rtDt.Rows.Count];
            foreach (DataRow dr in rtDt.Rows)
            {
                // Places each RealTime row at index ID-1, so the list follows ID order. IDs must
                // run from 1 to the row count for every slot to be filled.
                rtRows[Common.ToInt(dr["ID"].ToString()) - 1] = dr;
            }
            //加载监测参数列表
            this.cmbPara1.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cmbPara1_SelectionChanged);
            // The parameter handler was detached just before, so clearing and refilling the list
            // does not run it against a half-built itemTab1.
            this.cmbPara1.Items.Clear();
            itemTab1.Clear();
            ParaTab item;
            foreach (DataRow dr in rtRows)
            {
                item = Get(dr["FUN"].ToString(), paraDt);
                if (item == null)
                {
                    // Get returns null when a parameter named in RealTime cannot be found or
                    // parsed. In that case the whole window closes and the panel is left unloaded.
                    Close(); return;
                }
                itemTab1.Add(item);
                this.cmbPara1.Items.Add(item.name);

            }

            // The slot is reused when it exists, so tick, which reads realTimeData[0], sees the
            // new parameter and label. It always restarts on the first parameter, which means
            // RealTime needs at least one row.
            if (realTimeData[0] != null)
            {
                realTimeData[0].lab = labPara1;
                realTimeData[0].para = itemTab1[0];
                realTimeData[0].flag = true;
            }
            else
            {
                realTimeData[0] = new RealTimeDataItem
                {
                    lab = labPara1,
                    para = itemTab1[0],
                    flag = true
                };
            }
            cmbPara1.IsEnabled = true;
            // For a disconnected device the slot is switched off, so tick blanks the label and
            // skips it. The list is also locked so a pick cannot build a read command.
            if (!MainWindow.curConfigData.deviceID[cbCurDevice1.SelectedIndex].deviceIsConnect)
            {
                //2017.7.20修改
                realTimeData[0].flag = false;

                //2017.7.20 为防止点击还能得到值
                cmbPara1.IsEnabled = false;
            }
            // The direct handler call below reads SelectedValue, so this assignment must leave the
            // first item selected.
            this.cmbPara1.Text = itemTab1[0].name;
            // Called directly while the handler is still detached, so the unit label, the slot's
            // parameter and the read command are set once for the default item.
            cmbPara1_SelectionChanged(null, null);
            this.cmbPara1.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cmbPara1_SelectionChanged);
            // The tables are cleared and dropped once itemTab1 holds everything the panel needs.
            rtDt.Clear();
            rtDt = null;
            paraDt.Clear();
            paraDt = null;
        }
        #endregion

        #region 参数选择事件
        /// <summary>
        /// 参数选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbPara1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Shows the unit of the chosen parameter. If two parameters share a name, the last
            // one's unit wins.
            foreach (ParaTab item in itemTab1)
            {
                if (item.name == cmbPara1.SelectedValue.ToString())
                {
                    labUnit1.Content = item.unit;
                }
            }
            // Picks the first parameter with the chosen name. tick reads this parameter's address
            // and width on the next visit to slot 0.
            realTimeData[0].para = getSelectItem(cmbPara1.SelectedValue.ToString(),itemTab1);
            if (realTimeData[0].flag)
            {
                // A command is stored only for a connected device. Its address is cast to ushort,
                // so addresses above 65535 wrap.
                GetCmd cmd = new GetCmd
                {
                    addr = (ushort)realTimeData[0].para.addr,
                    size = realTimeData[0].para.valSize
                };
                getCommand[0] = cmd;
            }
        }
        #endregion

        #region 打开下拉框设备显示
        /// <summary>
        /// Same rebuild as panel 1's list, applied to cbCurDevice2, keeping the previous choice by
        /// its "model-address：" prefix.
        /// </summary>
        private void cbCurDevice2_DropDownOpened(object sender, System.EventArgs e)
        {

            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice2.Items.Clear();
                return;
            }
            cbCurDevice2.SelectionChanged -= new SelectionChangedEventHandler(cbCurDevice2_SelectionChanged);

            string dev = "";
            string selected = "";
            if (cbCurDevice2.SelectedItem != null)
            {
                selected = cbCurDevice2.SelectedItem.ToString();
            }
            cbCurDevice2.Items.Clear();

            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                dev = MainWindow.curConfigData.deviceID[i].deviceModel
                    + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    dev = dev + online; cbCurDevice2.Items.Add(dev);
                }
                else
                {
                    dev = dev + offline; cbCurDevice2.Items.Add(dev);
                }
                if (selected.StartsWith(dev.Substring(0, dev.LastIndexOf("：") + 1)))
                {
                    cbCurDevice2.SelectedItem = dev;
                }
            }
            if (cbCurDevice2.SelectedItem == null)
            {
                cbCurDevice2.SelectedIndex = 0;
            }
            cbCurDevice2.SelectionChanged += new SelectionChangedEventHandler(cbCurDevice2_SelectionChanged);
            if (sender == null)
            {
                cbCurDevice2_SelectionChanged(null, null);
            }

        }

        #endregion

        #region 选择设备二
        /// <summary>
        /// Same as panel 1's handler, but it fills curDeviceAddress[1] and the static panel-2
        /// fields, then loads panel 2.
        /// </summary>
        private void cbCurDevice2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCurDevice2.SelectedItem == null)
            {
                return;
            }
            string deviceFolder = cbCurDevice2.SelectedItem.ToString().Substring(0, cbCurDevice2.SelectedItem.ToString().LastIndexOf("："));
            string deviceModel = cbCurDevice2.SelectedItem.ToString().Substring(0, cbCurDevice2.SelectedItem.ToString().LastIndexOf("-"));
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\"
                + deviceFolder + "\\" + deviceModel;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                ParaManageDB.DBRoute = ParaManageDB.DBRoute + " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                ParaManageDB.DBRoute = ParaManageDB.DBRoute + " - I.mdb";
            }
            curDeviceAddress2 = MainWindow.curConfigData.deviceID[cbCurDevice2.SelectedIndex].deviceAddress;
            curDeviceModel2 = MainWindow.curConfigData.deviceID[cbCurDevice2.SelectedIndex].deviceModel;
            curDeviceAddress[1] = curDeviceAddress2;
            load2();
        }
        #endregion

        #region 加载实时数据(设备二)
        /// <summary>
        /// 加载实时数据
        /// </summary>
        private void load2()
        {

            // Same steps as load1, filling itemTab2, cmbPara2 and slot 1. DBRoute must still point
            // at panel 2's database here.
            DataTable rtDt = ParaManageDB.GetTabData("RealTime");
            DataTable paraDt = ParaManageDB.GetTabData("Parameter");
            DataRow[] rtRows = new DataRow[rtDt.Rows.Count];
            foreach (DataRow dr in rtDt.Rows)
            {
                rtRows[Common.ToInt(dr["ID"].ToString()) - 1] = dr;
            }
            //加载监测参数列表
            this.cmbPara2.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cmbPara2_SelectionChanged);
            this.cmbPara2.Items.Clear();
            itemTab2.Clear();
            ParaTab item;
            foreach (DataRow dr in rtRows)
            {
                item = Get(dr["FUN"].ToString(), paraDt);
                if (item == null)
                {
                    Close(); return;
                }
                itemTab2.Add(item);
                this.cmbPara2.Items.Add(item.name);

            }

            if (realTimeData[1] != null)
            {
                realTimeData[1].lab = labPara2;
                realTimeData[1].para = itemTab2[0];
                realTimeData[1].flag = true;
            }
            else
            {
                realTimeData[1] = new RealTimeDataItem
                {
                    lab = labPara2,
                    para = itemTab2[0],
                    flag = true
                };
            }
            cmbPara2.IsEnabled = true;
            if (!MainWindow.curConfigData.deviceID[cbCurDevice2.SelectedIndex].deviceIsConnect)
            {
                //2017.7.20修改
                realTimeData[1].flag = false;

                //2017.7.20 为防止点击还能得到值
                cmbPara2.IsEnabled = false;
            }
            this.cmbPara2.Text = itemTab2[0].name;
            cmbPara2_SelectionChanged(null, null);
            this.cmbPara2.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cmbPara2_SelectionChanged);
            rtDt.Clear();
            rtDt = null;
            paraDt.Clear();
            paraDt = null;
        }
        #endregion

        #region 参数选择事件(设备二)
        /// <summary>
        /// 参数选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbPara2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same as panel 1: sets the unit label, then slot 1's parameter and, for a connected
            // device, getCommand[1].
            foreach (ParaTab item in itemTab2)
            {
                if (item.name == cmbPara2.SelectedValue.ToString())
                {
                    labUnit2.Content = item.unit;
                }
            }
            realTimeData[1].para = getSelectItem(cmbPara2.SelectedValue.ToString(),itemTab2);
            if (realTimeData[1].flag)
            {
                GetCmd cmd = new GetCmd
                {
                    addr = (ushort)realTimeData[1].para.addr,
                    size = realTimeData[1].para.valSize
                };
                getCommand[1] = cmd;
            }
        }
        #endregion

        #region 打开下拉框设备显示
        /// <summary>
        /// Same rebuild as panel 1's list, applied to cbCurDevice3.
        /// </summary>
        private void cbCurDevice3_DropDownOpened(object sender, System.EventArgs e)
        {

            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice3.Items.Clear();
                return;
            }
            cbCurDevice3.SelectionChanged -= new SelectionChangedEventHandler(cbCurDevice3_SelectionChanged);

            string dev = "";
            string selected = "";
            if (cbCurDevice3.SelectedItem != null)
            {
                selected = cbCurDevice3.SelectedItem.ToString();
            }
            cbCurDevice3.Items.Clear();

            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                dev = MainWindow.curConfigData.deviceID[i].deviceModel
                    + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect)
                {
                    dev = dev + online; cbCurDevice3.Items.Add(dev);
                }
                else
                {
                    dev = dev + offline; cbCurDevice3.Items.Add(dev);
                }
                if (selected.StartsWith(dev.Substring(0, dev.LastIndexOf("：") + 1)))
                {
                    cbCurDevice3.SelectedItem = dev;
                }
            }
            if (cbCurDevice3.SelectedItem == null)
            {
                cbCurDevice3.SelectedIndex = 0;
            }
            cbCurDevice3.SelectionChanged += new SelectionChangedEventHandler(cbCurDevice3_SelectionChanged);
            if (sender == null)
            {
                cbCurDevice3_SelectionChanged(null, null);
            }

        }

        #endregion

        #region 选择设备三
        /// <summary>
        /// Same as panel 1's handler, but for slot 2 and the static panel-3 fields, ending in
        /// load3.
        /// </summary>
        private void cbCurDevice3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbCurDevice3.SelectedItem == null)
            {
                return;
            }
            string deviceFolder = cbCurDevice3.SelectedItem.ToString().Substring(0, cbCurDevice3.SelectedItem.ToString().LastIndexOf("："));
            string deviceModel = cbCurDevice3.SelectedItem.ToString().Substring(0, cbCurDevice3.SelectedItem.ToString().LastIndexOf("-"));
            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\"
                + deviceFolder + "\\" + deviceModel;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                ParaManageDB.DBRoute = ParaManageDB.DBRoute + " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                ParaManageDB.DBRoute = ParaManageDB.DBRoute + " - I.mdb";
            }
            curDeviceAddress3 = MainWindow.curConfigData.deviceID[cbCurDevice3.SelectedIndex].deviceAddress;
            curDeviceModel3 = MainWindow.curConfigData.deviceID[cbCurDevice3.SelectedIndex].deviceModel;
            curDeviceAddress[2] = curDeviceAddress3;
            load3();
        }
        #endregion

        #region 加载实时数据(设备三)
        /// <summary>
        /// 加载实时数据
        /// </summary>
        private void load3()
        {

            // Same steps as load1, filling itemTab3, cmbPara3 and slot 2.
            DataTable rtDt = ParaManageDB.GetTabData("RealTime");
            DataTable paraDt = ParaManageDB.GetTabData("Parameter");
            DataRow[] rtRows = new DataRow[rtDt.Rows.Count];
            foreach (DataRow dr in rtDt.Rows)
            {
                rtRows[Common.ToInt(dr["ID"].ToString()) - 1] = dr;
            }
            //加载监测参数列表
            this.cmbPara3.SelectionChanged -= new System.Windows.Controls.SelectionChangedEventHandler(cmbPara3_SelectionChanged);
            this.cmbPara3.Items.Clear();
            itemTab3.Clear();
            ParaTab item;
            foreach (DataRow dr in rtRows)
            {
                item = Get(dr["FUN"].ToString(), paraDt);
                if (item == null)
                {
                    Close(); return;
                }
                itemTab3.Add(item);
                this.cmbPara3.Items.Add(item.name);

            }

            if (realTimeData[2] != null)
            {
                realTimeData[2].lab = labPara3;
                realTimeData[2].para = itemTab3[0];
                realTimeData[2].flag = true;
            }
            else
            {
                realTimeData[2] = new RealTimeDataItem
                {
                    lab = labPara3,
                    para = itemTab3[0],
                    flag = true
                };
            }
            cmbPara3.IsEnabled = true;
            if (!MainWindow.curConfigData.deviceID[cbCurDevice3.SelectedIndex].deviceIsConnect)
            {
                //2017.7.20修改
                realTimeData[2].flag = false;

                //2017.7.20 为防止点击还能得到值
                cmbPara3.IsEnabled = false;
            }
            this.cmbPara3.Text = itemTab3[0].name;
            cmbPara3_SelectionChanged(null, null);
            this.cmbPara3.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(cmbPara3_SelectionChanged);
            rtDt.Clear();
            rtDt = null;
            paraDt.Clear();
            paraDt = null;
        }
        #endregion

        #region 参数选择事件(设备三)
        /// <summary>
        /// 参数选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbPara3_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Same as panel 1: sets the unit label, then slot 2's parameter and, for a connected
            // device, getCommand[2].
            foreach (ParaTab item in itemTab3)
            {
                if (item.name == cmbPara3.SelectedValue.ToString())
                {
                    labUnit3.Content = item.unit;
                }
            }
            realTimeData[2].para = getSelectItem(cmbPara3.SelectedValue.ToString(), itemTab3);
            if (realTimeData[2].flag)
            {
                GetCmd cmd = new GetCmd
                {
                    addr = (ushort)realTimeData[2].para.addr,
                    size = realTimeData[2].para.valSize
                };
                getCommand[2] = cmd;
            }
        }
        #endregion

        #region 主线程定时循环
        /// <summary>
        /// 主线程定时循环
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tick(object sender, EventArgs e)
        {
            // Stopping first keeps a new tick from starting another read while this one or its
            // callback is still running.
            Timer.Stop();//一定要先停止当前功能才能进入下一个功能不然跳出这个函数时又会一个新的线程在运行
            if (msg != "")
            {
                // MessageBox.Show blocks until the user closes it. No read is made on this tick,
                // and the timer is restarted afterwards.
                MessageBox.Show(msg); msg = "";
            }
            else
            {
                // Set to null by Closing. Returning without Timer.Start ends the polling loop.
                if (getCommand == null)//退出程序时会出现的问题
                {
                    return;
                }
                // Wraps the slot index, so slots are visited 0, 1, 2, 0 and so on.
                if (offset >= 3)
                {
                    offset = 0;
                }
                // Slots for connected devices are read. Disconnected ones are blanked and skipped.
                if (realTimeData[offset].flag)
                {
                  
                    // ModbusCommand.addr is one shared static target, so it is set for each read.
                    // Only one read is in flight at a time, so panels cannot overwrite each
                    // other's address mid-read.
                    ModbusCommand.addr = (byte)curDeviceAddress[offset];


                    string ret = ModbusCommand.read(getResult, (ushort)realTimeData[offset].para.addr
                        , (ushort)realTimeData[offset].para.valSize);
                    // An accepted read leaves the timer stopped until getResult restarts it, so
                    // only one read is in flight. "Wait" or an error retries on the next tick.
                    if (ret == "")
                    {
                        return;
                    }
                }
                else
                {
                    // Clearing the label keeps a value from an earlier connected device from
                    // staying on screen.
                    realTimeData[offset].lab.Content = "";
                    offset++;
                }
            }
            // Reached after a message, a skipped slot or a read that did not start. In the last
            // case offset is unchanged, so the same slot is tried again.
            Timer.Start();
        }
        #endregion

        #region 读取值返回并显示
        /// <summary>
        /// 读取值返回并显示
        /// </summary>
        /// <param name="ret"></param>
        /// <param name="regAddr"></param>
        /// <param name="buffer"></param>
        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            // A non-zero code is a failed read. No value is shown, but offset still advances below
            // so polling moves on.
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret;//2017.07.26
                msg = "";
            }
            else
            {
                long val;
                // offset still names the slot that started this read, because tick does not
                // advance it while a read is pending.
                RealTimeDataItem item = realTimeData[offset];
                // Modbus.addrValue decodes the received bytes for this parameter and register into
                // val.
                Modbus.addrValue(item.para, regAddr, buffer, out val);
               
                // Invoke runs the label update on the label's dispatcher thread and waits for it,
                // so it works from whichever thread calls getResult.
                item.lab.Dispatcher.Invoke(new Action(() =>
                {
                    //F1005 并机从机状态
                    //F1006 并机从机故障
                    if (item.para.number == "F1005" || item.para.number == "F1006")
                    {
                        item.lab.Content = "";
                        // Shows the value as bits, valSize*16 of them, highest first, with a line
                        // break after every 8. For valSize 1 and val 0x0103 the label reads
                        // "00000001", a break, "00000011", a break.
                        for (int i = item.para.valSize * 16; i > 0; i--)
                        {
                            item.lab.Content += ((val >> (i - 1)) & 1) == 1 ? "1" : "0";
                            if ((i - 1) % 8 == 0)
                            {
                                item.lab.Content += "\r\n";
                            }
                        }
                    }
                    else if (item.para.number == "F17.14" || item.para.number == "F17.15" ||
                        item.para.number == "F17.18" || item.para.number == "F17.19" ||
                        item.para.number == "F17.13")
                    {
                        item.lab.Content = "";
                        for (int i = item.para.valSize * 16; i > 0; i--)
                        {
                            item.lab.Content += ((val >> (i - 1)) & 1) == 1 ? "1" : "0";
                            if ((i - 1) % 8 == 0)
                            {
                                item.lab.Content += "\r\n";
                            }
                        }
                    }
                    else
                    {
                        // Every other parameter is shown as a plain decimal number.
                        item.lab.Content = val.ToString();
                    }
                }), new object[] { });
            }
            // Advancing here, after the label update, keeps the next tick on the next panel.
            // Restarting the timer resumes polling.
            offset++;
            Timer.Start();//重新启动计时器
        }
        #endregion

        #region 根据选择项在队列中查找chang's项

        /// <summary>
        /// Linear search by display name. It returns the first match, or null when none match.
        /// </summary>
        private ParaTab getSelectItem(string text, List<ParaTab> paraTab)
        {
            ParaTab item = null;
            foreach (ParaTab t in paraTab)
            {
                if (text == t.name)
                {
                    item = t; break;
                }
            }
            return item;
        }
        #endregion

        #region 在队列 中查找对应内容
        /// <summary>
        /// Looks up the Parameter row whose NUM equals fun and turns it into a ParaTab. It returns
        /// null on any failure, which makes the load methods close the window.
        /// </summary>
        private ParaTab Get(string fun, DataTable dt)
        {
            DataRow[] rows = null;
            ParaTab item = null;
            // Doubles single quotes so the text stays one string literal in the DataTable filter
            // syntax.
            string str = "NUM = '" + fun.Replace("'", "''") + "'";

            // DataTable.Select returns an empty array, not null, when nothing matches, so the
            // no-match case surfaces as an exception at rows[0].
            rows = dt.Select(str);
            if (rows != null)
            {
                try
                {
                    // Throws when no row matched. That case and any parse failure below end up in
                    // the catch.
                    DataRow row = rows[0];
                    int addr = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    {
                        // Inverter numbers take characters 1–2 as the high byte and 4–5 as the low
                        // byte. "F17.14" gives (17 << 8) | 14 = 4366.
                        addr = (int.Parse(row["NUM"].ToString().Substring(1, 2)) << 8) |
                            int.Parse(row["NUM"].ToString().Substring(4, 2));
                    }
                    else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        // Servo numbers take characters 1–2 and 3–4, so "F0203" gives (2 << 8) | 3
                        // = 515. Other device types leave the address at 0.
                        addr = (int.Parse(row["NUM"].ToString().Substring(1, 2)) << 8) |
                            int.Parse(row["NUM"].ToString().Substring(3, 2));
                    }


                    // Every numeric column must parse, otherwise the catch runs and null is
                    // returned.
                    item = new ParaTab
                    {
                        number = row["NUM"].ToString(),//参数编号
                        name = row[Common.Name_Lang].ToString(),//参数名称
                        addr = addr,
                        currentVal = 0,//当前值
                        defaultVal = long.Parse(row["DefaultValue"].ToString()),//出厂值
                        maxVal = long.Parse(row["Max"].ToString()),//最大值
                        minVal = long.Parse(row["Min"].ToString()),//最小值
                        unit = row["Unit"].ToString(),//单位
                        valSize = int.Parse(row["Width"].ToString()),//值所占用的单元大小
                        auth = int.Parse(row["RW"].ToString()),//访问权
                        userCnf = row["Input"].ToString(),
                        setCnf = row["Effect"].ToString(),//设置时机

                        get = ValueConversion.get(Int64.Parse(row["Min"].ToString()), int.Parse(row["Width"].ToString())),
                    };
                }
                catch (Exception ex)
                {
                    // The user is only told when the number is missing from the table. Every
                    // failure, including parse errors, is written to the log.
                    if (rows.Length == 0)
                    {
                        MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
                    }
                    Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + DateTime.Now.ToString());
                }
            }

            // Null unless the try block completed.
            return item;
        }
        #endregion

        #endregion

        #region 隐藏界面按钮与图标

        /// <summary>
        /// Removes the window icon once the native window handle exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        #endregion

    }

    #region 定义了一个数据项
    /// <summary>
    /// Polling state for one panel. tick and getResult use para for the register address, width and
    /// number, lab as the label to write, and flag to decide whether to poll.
    /// </summary>
    public class RealTimeDataItem
    {
        public ParaTab para { get; set; }
        public Label lab { get; set; }
        /// <summary>
        /// True only when the panel's device was connected at the time of the last load. When
        /// false, tick blanks the label and skips the slot.
        /// </summary>
        public bool flag { get; set; }
        public double coff { get; set; }
        public string scale { get; set; }
        public string c_run_unit { get; set; }
        public string c_stop_unit { get; set; }
        public string c_run_sign { get; set; }
        public string c_stop_sign { get; set; }
        public string c_run_coff { get; set; }
        public string c_stop_coff { get; set; }
    }
    #endregion
}
