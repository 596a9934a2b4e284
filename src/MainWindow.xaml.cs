/*
 * Hosts the main window of a tool that configures, polls and tests a project of servo drives or
 * inverters addressed over Modbus on one shared port. Construction loads the UI language and baud
 * rates, asks for the project, and builds the shared parameter and waveform pages. After Loaded, a
 * device scan starts a half-second status timer. Each tick sends one read to the device at
 * curDeviceIndex, and the reply callback updates that device's flags and advances the index. Menu
 * handlers manage project files, single-instance tool windows, page layout and help documents,
 * sharing state through static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BeldeRio
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Folder of the running executable, as reported by the Windows Forms Application class.
        /// The language files, help files and saved language choice are all looked up beneath it.
        /// </summary>
        public static string StartupPath = System.Windows.Forms.Application.StartupPath;
        /// <summary>
        /// The open project, held statically so the pages, dialogs and this window all read the
        /// same device list. Each deviceID entry carries its address, model, connection, run and
        /// fault state, and only the first deviceNum entries are polled. OpenConfig replaces the
        /// instance outright, so a reference taken before that call still points at the previous
        /// project.
        /// </summary>
        public static NetConfigData curConfigData = new NetConfigData();
        public static NetConfigData tempConfigData = new NetConfigData();
        /// <summary>
        /// Default baud-rate choices. GetBaudRateList replaces them with the list from the INI
        /// file, or restores these same values if that list cannot be parsed, and then hands the
        /// result to PortSeting.
        /// </summary>
        public static List<int> bandrate = new List<int>() { 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
        /// <summary>
        /// Default machine kind as a MachineTypeOpt. The menus and polling in this window branch on
        /// curConfigData.deviceType instead.
        /// </summary>
        public static MachineTypeOpt CurMachineType = MachineTypeOpt.SERVO;
        public static string CurDeviceType = "ESS200P";
        /// <summary>
        /// Status poll timer. The constructor creates it stopped, and in this window only
        /// deviceScan starts it. statusTick stops it itself when the project has no devices or the
        /// port is closed.
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer Timer = null;
        /// <summary>
        /// The single parameter page and waveform page. Each is hosted either in MainWin or in one
        /// floating TempWin, and the layout handlers move the same instance between them rather
        /// than creating new ones.
        /// </summary>
        public static ParaManage ParaPage = null;
        public static RunWave wavePage = null;

        /// <summary>
        /// Each tool window lives in its own static list, used as a one-slot holder. The click
        /// handlers open a window only while its list is empty and otherwise focus the entry at
        /// index 0, so while an entry is held, no second window of that kind is opened from here.
        /// </summary>
        public static List<TestRun.DIDOConfig> ServoDIDODlg = new List<TestRun.DIDOConfig>();
        public static List<TestRun.IOConfig> InverterDIDODlg = new List<TestRun.IOConfig>();

        public static List<WaveJogRun> ServoJogDlg = new List<WaveJogRun>();
        public static List<InverterJOGRun> InverterJogDlg = new List<InverterJOGRun>();

        public static List<TestRun.CommRun> CommRunDlg = new List<TestRun.CommRun>();
        public static List<TestRun.SoftReset> SoftResetDlg = new List<TestRun.SoftReset>();
        public static List<TestRun.FaultReset> FaultResetDlg = new List<TestRun.FaultReset>();
        public static List<TestRun.ParaReset> ParaResetDlg = new List<TestRun.ParaReset>();

        public static List<SpdLoopAdjust> SpdLoopAdjustDlg = new List<SpdLoopAdjust>();
        public static List<PIDAdjust> PIDAdjustDlg = new List<PIDAdjust>();
        public static List<InertiaIdentify> InertiaIdentifyDlg = new List<InertiaIdentify>();
        public static List<GainAdjustPage> GainAdjustDlg = new List<GainAdjustPage>();

        public static List<WaveForms.Warning> ServoWarningDlg = new List<WaveForms.Warning>();
        public static List<WaveForms.InverterWarningInfo> InverterWarningDlg = new List<WaveForms.InverterWarningInfo>();
        public static List<RealTimeDataMonitor> DataMonitorDlg = new List<RealTimeDataMonitor>();

        /// <summary>
        /// Toggled by each emergency-stop click to choose the value written to every device. If it
        /// is false before a click, 1 is written; if true, 0 is written.
        /// </summary>
        private bool EmergencyStopFlag = false;
        /// <summary>
        /// Reads the open state of the shared port on each access, so it reflects a close done
        /// anywhere through Newsletter.
        /// </summary>
        public bool portIsOpen
        {
            get
            {
                return Comnunication.Newsletter.com.isOpen;
            }
        }

        /// <summary>
        /// 窗体多语言部分变量
        /// </summary>
        private string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Name of the language chosen at start-up. menuLa_Click uses it to mark that language's
        /// menu item when it is called without a sender.
        /// </summary>
        private string lang;                                //当前语言
        /// <summary>
        /// Built-in prompt texts. LanguageInit overwrites each one from the language file, using
        /// className plus "." plus the field name as the key.
        /// </summary>
        private string isNewConfig = "是否新建设备工程？";
        private string theConfig = "打开的为同一工程";
        private string saveConfigYes = "保存工程成功！！！";
        private string saveConfigNo = "保存工程失败！！！";
        private string portIsClosed = "串口关闭";
        private string isDisConnect = "是否断开所有设备连接？";
        private string noFault = "无故障";
        private string serialNoOpen = "串口未打开！！！";
        private string noDevice = "当前工程无设备！！！";

        /// <summary>
        /// The order of steps matters. The language menu is built before any text is applied. The
        /// baud list is set before the NetConfig dialog opens. The project dialog closes before the
        /// pages are built and their device lists refreshed. The parameter page exists before
        /// ParaManage_Click docks it and RefreshWinUI sets the menus.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            //窗体多语言
            LanguageInit();
            //波特率列表
            GetBaudRateList();
            //弹出网络配置窗口，获取工程信息
            System.Windows.Window win = new NetConfig();
            // ShowDialog blocks construction until the user closes the project dialog; the main
            // window itself is not shown yet.
            win.ShowDialog();
            //设备选择刷新
            wavePage = new RunWave();
            // Calling each page's drop-down handler with null arguments is how this window
            // refreshes the page's device selection. The same pair of calls follows every project
            // or connection change below.
            wavePage.cbCurDevice_DropDownOpened(null, null);
            ParaPage = new ParaManage();
            ParaPage.cbCurDevice_DropDownOpened(null, null);
            //进入参数设定页面
            ParaManage_Click(null, null);
            //底部UI状态窗口刷新
            RefreshWinUI();
            //状态定时器
            Timer = new System.Windows.Threading.DispatcherTimer();
            // One device is polled per tick, so with 4 devices each is queried every 2 s. The
            // timer is left stopped here, and deviceScan starts it after the first scan.
            Timer.Interval = TimeSpan.FromSeconds(0.5);
            Timer.Tick += new EventHandler(statusTick);
            Timer.Stop();
            //窗口适应屏幕大小变化
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(MainWindow_SizeChanged);
            //窗体显示完成后触发的事件
            this.Loaded += new System.Windows.RoutedEventHandler(MainWindow_Loaded);
        }

        /// <summary>
        /// 窗体多语言部分
        /// </summary>
        private void LanguageInit()
        {
            // getLangTypeNames must run first: it fills LanguageHelper.menuLangItems and
            // defaultLangItem and returns the saved language, which menuLa_Click then marks and
            // applies. With a null sender no Tag is parsed. ParaPage and wavePage are still unset
            // on first construction, so only the window texts and the status bar are updated.
            lang = getLangTypeNames(StartupPath + "\\Lang\\LangFile\\");
            this.menuLa_Click(null, null);

            //设置窗口标题
            this.Title = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + " V" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Applied again after menuLa_Click so the texts match the language it just saved. In
            // this window the prompt fields below are loaded only here, not on later language
            // switches.
            LanguageHelper.SetLanguage(MainGrid.Children, className);
            isNewConfig = LanguageHelper.GetText(className + ".isNewConfig");
            theConfig = LanguageHelper.GetText(className + ".theConfig");
            saveConfigYes = LanguageHelper.GetText(className + ".saveConfigYes");
            saveConfigNo = LanguageHelper.GetText(className + ".saveConfigNo");
            portIsClosed = LanguageHelper.GetText(className + ".portIsClosed");
            isDisConnect = LanguageHelper.GetText(className + ".isDisConnect");
            noFault = LanguageHelper.GetText(className + ".noFault");
            serialNoOpen = LanguageHelper.GetText(className + ".serialNoOpen");
            noDevice = LanguageHelper.GetText(className + ".noDevice");
        }

        /// <summary>
        /// Shows the project name and device count, then switches the menus and toolbar buttons
        /// between the two device kinds. Inverter projects get communication run, speed-loop and
        /// PID tuning, and the inverter error help. Servo projects get emergency stop, software
        /// reset, inertia identification, gain tuning, firmware update and the servo error help.
        /// For any other deviceType value the menus keep their current visibility.
        /// </summary>
        private void RefreshWinUI()
        {
            ProName.Content = curConfigData.configName;
            DeviceNum.Content = curConfigData.deviceNum.ToString();
            if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                MenuComRun.Visibility = System.Windows.Visibility.Visible;
                MenuEmergencyShutDown.Visibility = System.Windows.Visibility.Collapsed;
                MenuSoftwareReset.Visibility = System.Windows.Visibility.Collapsed;
                MenuInertiaIdentify.Visibility = System.Windows.Visibility.Collapsed;
                MenuGainAdjust.Visibility = System.Windows.Visibility.Collapsed;
                MenuSpdLoopAdjust.Visibility = System.Windows.Visibility.Visible;
                MenuPIDAdjust.Visibility = System.Windows.Visibility.Visible;
                MenuFirmWareUpdate.Visibility = System.Windows.Visibility.Collapsed;
                MenuErrHelp.Visibility = System.Windows.Visibility.Collapsed;
                MenuInverterErrHelp.Visibility = System.Windows.Visibility.Visible;
                this.btnInertiaIdentify.Visibility = System.Windows.Visibility.Collapsed;
                btnEmergencyShutDown.Visibility = System.Windows.Visibility.Collapsed;
                DeviceType.Content = MsgTip.Inverter;
            }
            else if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                MenuComRun.Visibility = System.Windows.Visibility.Collapsed;
                MenuEmergencyShutDown.Visibility = System.Windows.Visibility.Visible;
                MenuSoftwareReset.Visibility = System.Windows.Visibility.Visible;
                MenuInertiaIdentify.Visibility = System.Windows.Visibility.Visible;
                MenuGainAdjust.Visibility = System.Windows.Visibility.Visible;
                MenuSpdLoopAdjust.Visibility = System.Windows.Visibility.Collapsed;
                MenuPIDAdjust.Visibility = System.Windows.Visibility.Collapsed;
                MenuFirmWareUpdate.Visibility = System.Windows.Visibility.Visible;
                MenuErrHelp.Visibility = System.Windows.Visibility.Visible;
                MenuInverterErrHelp.Visibility = System.Windows.Visibility.Collapsed;
                btnInertiaIdentify.Visibility = System.Windows.Visibility.Visible;
                btnEmergencyShutDown.Visibility = System.Windows.Visibility.Visible;
                DeviceType.Content = MsgTip.Servo;
            }
        }



        //窗口显示完成后触发的事件
        private void MainWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            //启动一个线程
            System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(new Action(deviceScan));
            // The task only calls deviceScan, which returns to the UI thread through
            // Dispatcher.Invoke. The scan dialog therefore opens after this handler has returned,
            // while the task thread waits for the dialog to close.
            t.Start();
        }

        //窗体大小变化
        private void MainWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Floating windows from WinTile or WinStack are placed from the maximized layout, so
            // any resize closes them and docks the parameter page back in MainWin.
            if (tempWave != null || tempPara != null)
            {
                tempWave.Close();
                tempPara.Close();
                tempWave = tempPara = null;
                MainWin.Children.Clear();
                MainWin.Background = System.Windows.Media.Brushes.White;
                MainWin.Children.Add(ParaPage);
            }
        }

        /// <summary>
        /// Applied to the toolbar on load: collapses the template's overflow part and clears the
        /// margin of its main panel. FindName returns null when the template lacks a part, so each
        /// part is checked before use.
        /// </summary>
        private void ToolBar_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.ToolBar toolBar = sender as System.Windows.Controls.ToolBar;
            var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as System.Windows.FrameworkElement;
            if (overflowGrid != null)
            {
                overflowGrid.Visibility = System.Windows.Visibility.Collapsed;
            }
            var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as System.Windows.FrameworkElement;
            if (mainPanelBorder != null)
            {
                mainPanelBorder.Margin = new System.Windows.Thickness();
            }
        }

        /// <summary>
        /// Runs on the UI thread every half second and polls one device. curDeviceIndex is the
        /// round-robin position it shares with the three reply callbacks, which advance it after
        /// each reply.
        /// </summary>
        private void statusTick(object sender, EventArgs e)
        {
            // Polling needs at least one device and an open port. Otherwise the timer stops, and
            // DisconnectAll clears every flag and shows the port as closed; polling resumes only
            // after deviceScan runs again.
            if (curConfigData.deviceNum == 0 || !portIsOpen)
            {
                Timer.Stop();
                DisconnectAll();
                return;
            }
            // Wraps the round-robin index; with 3 devices the polled indexes run 0, 1, 2, 0 and so
            // on.
            if (curDeviceIndex >= curConfigData.deviceNum)
            {
                curDeviceIndex = 0;
            }
            // Sets the slave address for the next Modbus request. Because this address is shared,
            // each request is issued right after its own address is set.
            Comnunication.ModbusCommand.addr = (byte)(curConfigData.deviceID[curDeviceIndex].deviceAddress);
            // Connected devices get a status read suited to their kind. Unconnected ones get a
            // one-register probe at address 0, whose reply decides whether they are back online.
            // Inverters read 2 registers from 7682 and servos 5 registers from 4864, matching the
            // 4-byte and 10-byte lengths their callbacks accept.
            if (curConfigData.deviceID[curDeviceIndex].deviceIsConnect)
            {
                if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
                {
                    Comnunication.ModbusCommand.read(ackStateINVERTER, 7682, 2);
                }
                else if (curConfigData.deviceType == SERVO_TYPE.SERVO)
                {
                    Comnunication.ModbusCommand.read(ackStateSERVO, 4864, 5);
                }
                else
                {
                    // For a project of neither kind, no request is sent and polling restarts from
                    // the first device without updating the status bar.
                    curDeviceIndex = 0;
                    return;
                }
            }
            else
            {
                Comnunication.ModbusCommand.read(ackStateCONNECT, 0, 1);
            }
            int i;
            // Looks for any device among the first deviceNum that is offline or reports a fault.
            // If the loop runs to the end, every device is connected and fault-free, and the bar
            // turns green with the no-fault text.
            for (i = 0; i < curConfigData.deviceNum; i++)
            {
                if (!curConfigData.deviceID[i].deviceIsConnect || curConfigData.deviceID[i].deviceFaultValue != 0)
                {
                    break;
                }
            }
            if (i == curConfigData.deviceNum)
            {
                FaultInfo.Foreground = System.Windows.Media.Brushes.Green;
                FaultInfo.Content = noFault;
            }
            // The colour and text are captured after the all-clear check, so a connected,
            // fault-free device leaves the bar as it stands. An earlier fault or offline message
            // for another device therefore stays shown until the check above finds every device
            // healthy.
            var bg = FaultInfo.Foreground;
            string ctext = FaultInfo.Content.ToString();
            if (curConfigData.deviceID[curDeviceIndex].deviceIsConnect)
            {
                if (curConfigData.deviceID[curDeviceIndex].deviceFaultValue != 0)
                {
                    FaultInfo.Foreground = System.Windows.Media.Brushes.Red;
                    // The fault text is the model, "-", the address, a separator, then "E" with
                    // the decimal fault value; for example, model M at address 3 with fault 21
                    // shows "M-3：E21".
                    FaultInfo.Content = curConfigData.deviceID[curDeviceIndex].deviceModel + "-" + curConfigData.deviceID[curDeviceIndex].deviceAddress.ToString() + "：E" +
                                        curConfigData.deviceID[curDeviceIndex].deviceFaultValue.ToString();
                }
                else
                {
                    FaultInfo.Foreground = bg;
                    FaultInfo.Content = ctext;
                }
            }
            else
            {
                // An offline device is shown as its model and address followed by a literal
                // suffix, whatever its fault value.
                FaultInfo.Foreground = System.Windows.Media.Brushes.Red;
                FaultInfo.Content = curConfigData.deviceID[curDeviceIndex].deviceModel + "-" + curConfigData.deviceID[curDeviceIndex].deviceAddress.ToString() + "：离线";
            }
        }

        /// <summary>
        /// Reply handler for the connection probe. A state of 0 marks the polled device connected
        /// and anything else marks it disconnected; either way the index moves on. The leading
        /// guard drops replies that arrive after the project was emptied or after the index ran
        /// past the device count.
        /// </summary>
        private void ackStateCONNECT(int state, int regAddr, byte[] data)
        {
            if (curConfigData.deviceNum == 0 || curDeviceIndex >= curConfigData.deviceNum)
            {
                return;
            }
            if (state == 0)
            {
                curConfigData.deviceID[curDeviceIndex].deviceIsConnect = true;
            }
            else
            {
                curConfigData.deviceID[curDeviceIndex].deviceIsConnect = false;
            }
            curDeviceIndex++;
        }

        /// <summary>
        /// Reply handler for the servo status read. A reply with state 0 and exactly 10 bytes
        /// counts as success. Its first register, read big-endian, gives the run state in bit
        /// 0x0004 and the servo-on state in bit 0x0008; for example, bytes 0x00, 0x0C set both
        /// flags. This read never changes deviceFaultValue.
        /// </summary>
        private void ackStateSERVO(int state, int regAddr, byte[] data)
        {
            ushort machCondition;
            if (curConfigData.deviceNum == 0 || curDeviceIndex >= curConfigData.deviceNum)
            {
                return;
            }
            if (state == 0 && data != null && data.Length == 10)
            {
                machCondition = (ushort)((data[0] << 8) | data[1]);
                if ((machCondition & 0x0004) == 0x0004)
                {
                    curConfigData.deviceID[curDeviceIndex].MotorState = true;
                }
                else
                {
                    curConfigData.deviceID[curDeviceIndex].MotorState = false;
                }
                if ((machCondition & 0x0008) == 0x0008)
                {
                    curConfigData.deviceID[curDeviceIndex].Servo_On = true;
                }
                else
                {
                    curConfigData.deviceID[curDeviceIndex].Servo_On = false;
                }
            }
            else
            {
                // A failed or wrongly sized reply counts against the device. Once the count passes
                // 2, that is on the third counted failure, the device is marked offline and the
                // count starts over, so later ticks probe it with the connection read instead.
                curConfigData.deviceID[curDeviceIndex].disconnectCNT++;
                if (curConfigData.deviceID[curDeviceIndex].disconnectCNT > 2)
                {
                    curConfigData.deviceID[curDeviceIndex].deviceIsConnect = false;
                    curConfigData.deviceID[curDeviceIndex].disconnectCNT = 0;
                }
            }
            // The index advances here rather than in statusTick, so the next device is chosen only
            // after this callback runs; a request that never calls back leaves the same device
            // selected.
            curDeviceIndex++;
        }

        /// <summary>
        /// Reply handler for the inverter status read. A 4-byte reply holds two big-endian
        /// registers: bit 0x0008 of the first sets both MotorState and Servo_On, and the second is
        /// stored as the fault value. For example, bytes 0x00, 0x08, 0x00, 0x05 give a running
        /// device with fault 5. Failures are counted as in ackStateSERVO.
        /// </summary>
        private void ackStateINVERTER(int state, int regAddr, byte[] data)
        {
            if (curConfigData.deviceNum == 0 || curDeviceIndex >= curConfigData.deviceNum)
            {
                return;
            }
            if (state == 0 && (data != null) && (data.Length == 4))
            {
                ushort machCondition = (ushort)(data[0] << 8 | data[1]);

                if ((machCondition & 0x0008) == 0x0008)
                {
                    curConfigData.deviceID[curDeviceIndex].MotorState = true;
                    curConfigData.deviceID[curDeviceIndex].Servo_On = true;
                }
                else
                {
                    curConfigData.deviceID[curDeviceIndex].MotorState = false;
                    curConfigData.deviceID[curDeviceIndex].Servo_On = false;
                }
                // statusTick shows a nonzero value here in red as an E-code and treats zero as
                // fault-free.
                curConfigData.deviceID[curDeviceIndex].deviceFaultValue = data[2] << 8 | data[3];
            }
            else
            {
                curConfigData.deviceID[curDeviceIndex].disconnectCNT++;
                if (curConfigData.deviceID[curDeviceIndex].disconnectCNT > 2)
                {
                    curConfigData.deviceID[curDeviceIndex].deviceIsConnect = false;
                    curConfigData.deviceID[curDeviceIndex].disconnectCNT = 0;
                }
            }
            curDeviceIndex++;
        }



        /// <summary>
        /// Opens the DeviceNum window modally and on top. Like the other file handlers, it shows
        /// any exception in a message box and logs it through Ini.WriteLog with class and method
        /// name, message and time.
        /// </summary>
        private void DeviceNum_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Windows.Window win = new DeviceNum();
                win.Topmost = true;
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        //新建工程
        private void NewConfig_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Cancel leaves the open project and its connections untouched.
                if (System.Windows.MessageBox.Show(isNewConfig, "Warning", System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
                {
                    return;
                }
                // The open project is disconnected before it is replaced, so the timer and pages
                // never poll against a half-built configuration. NewNetConfig replaces
                // curConfigData only when the project is made; after Cancel the scan below
                // reconnects the open one.
                DisconnectAll();
                // The new-project dialog and then the scan dialog run modally one after the other.
                // Both pages then refresh their device lists, and the menus are set for the
                // project's device kind. This path does not call Timer.Start itself.
                System.Windows.Window win1 = new NewNetConfig();
                win1.ShowDialog();
                System.Windows.Window win2 = new DeviceScan();
                win2.ShowDialog();
                ParaPage.cbCurDevice_DropDownOpened(null, null);
                wavePage.cbCurDevice_DropDownOpened(null, null);
                RefreshWinUI();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        //打开工程
        private void OpenConfig_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                ofd.Filter = "设备工程文件(*.encpj)|*.encpj";
                // The literal "NULL" marks a project without a saved folder; the dialog then
                // starts in the user's Documents folder.
                if (curConfigData.configPath == "NULL")
                {
                    ofd.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                else
                {
                    ofd.InitialDirectory = curConfigData.configPath;
                }
                var result = ofd.ShowDialog();
                // GetValueOrDefault treats a dialog result of null the same as a cancel.
                if (result.GetValueOrDefault() == true)
                {
                    // Only the name without extension is compared, so a file with the open
                    // project's name is refused even if it sits in another folder.
                    if (curConfigData.configName == Path.GetFileNameWithoutExtension(ofd.FileName))
                    {
                        System.Windows.MessageBox.Show(theConfig, "Warnning");
                        return;
                    }
                    // The open project is disconnected, then replaced by a fresh NetConfigData
                    // before the file is read, so no settings carry over from the previous
                    // instance.
                    DisconnectAll();
                    curConfigData = new NetConfigData();
                    curConfigData.configName = Path.GetFileNameWithoutExtension(ofd.FileName);
                    // The project path is the parent of the file's folder. Opening
                    // D:\Proj\Line1\Line1.encpj gives name Line1 and path D:\Proj, the same layout
                    // that ConfigSave produces.
                    DirectoryInfo directoryInfo = Directory.GetParent(Path.GetDirectoryName(ofd.FileName));
                    curConfigData.configPath = directoryInfo.FullName;
                    string filename = ofd.FileName;
                    NetConfigFile.ReadConfigData(filename, curConfigData);
                    // Records the name and path of the opened project in the INI settings.
                    Ini.Write("MainWindow.NetConfigName", curConfigData.configName);
                    Ini.Write("MainWindow.NetConfigPath", curConfigData.configPath);
                    // Scans the newly loaded devices, then refreshes the page device lists and
                    // sets the menus for the loaded device kind.
                    System.Windows.Window win2 = new DeviceScan();
                    win2.ShowDialog();
                    ParaPage.cbCurDevice_DropDownOpened(null, null);
                    wavePage.cbCurDevice_DropDownOpened(null, null);
                    RefreshWinUI();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        //修改工程
        private void ReviseConfig_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // isReset is cleared before the dialog so that only the dialog can set it; if it
                // is still unset afterwards, nothing needs reconnecting and the method returns. It
                // is cleared again after the rescan, so a later call starts from false.
                NetConfig.isReset = false;
                System.Windows.Window win1 = new NetConfig();
                win1.ShowDialog();
                if (!NetConfig.isReset)
                {
                    return;
                }
                // The scan reopens the port, so a changed port name or frame takes effect.
                DisconnectAll();
                System.Windows.Window win2 = new DeviceScan();
                win2.ShowDialog();
                ParaPage.cbCurDevice_DropDownOpened(null, null);
                wavePage.cbCurDevice_DropDownOpened(null, null);
                NetConfig.isReset = false;
                RefreshWinUI();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        //保存工程
        private void ConfigSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Saves a copy of the whole project folder under a new name. A folder named after
                // the chosen file is made in the chosen directory, and the current project folder
                // is copied into it. curConfigData is not switched to the copy.
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.Filter = "设备工程文件(*.encpj)|*.encpj";
                sfd.InitialDirectory = curConfigData.configPath;
                sfd.FileName = "";
                if (sfd.ShowDialog().Value == true)
                {
                    // Example: project A in D:\Proj with D:\Out\B.encpj chosen. filedir becomes
                    // D:\Out\B, D:\Proj\A is copied into it, D:\Out\B\A.encpj is renamed B.encpj,
                    // and the copy records name B and path D:\Out.
                    string filedir = Path.GetDirectoryName(sfd.FileName);
                    string filename = Path.GetFileNameWithoutExtension(sfd.FileName);
                    filedir = filedir + "\\" + filename;
                    DirectoryInfo directoryInfo = new DirectoryInfo(filedir);
                    directoryInfo.Create();
                    var sourcePath = curConfigData.configPath + "\\" + curConfigData.configName;
                    var destPath = filedir;
                    // Renaming happens only after a successful copy, and only when the copied
                    // project file exists under the old name.
                    if (CopyDirectory(sourcePath, destPath, true))
                    {
                        string oldfile = filedir + "\\" + curConfigData.configName + ".encpj";
                        string newfile = filedir + "\\" + filename + ".encpj";
                        if (File.Exists(oldfile))
                        {
                            File.Move(oldfile, newfile);
                        }
                        //副本记录自己的名称和路径
                        Ini.IniWriteValue("NetConfigInfo.name", filename, newfile);
                        Ini.IniWriteValue("NetConfigInfo.path", Path.GetDirectoryName(sfd.FileName), newfile);
                        System.Windows.MessageBox.Show(saveConfigYes);
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(saveConfigNo);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Copies a folder tree. It adds a trailing backslash to both paths, creates the
        /// destination if missing, copies the files at this level with the given overwrite flag,
        /// and copies each subfolder recursively into a subfolder of the same name. It returns
        /// false when the source does not exist or when copying at this level throws, and it also
        /// shows and logs any thrown error.
        /// </summary>
        private bool CopyDirectory(string SourecePath, string DestinationPath, bool OverWriteExisting)
        {
            bool flag = false;
            try
            {
                // Normalizing the ending lets names be joined by plain concatenation; for example,
                // D:\Out\B plus A.encpj gives D:\Out\B\A.encpj.
                SourecePath = SourecePath.EndsWith("\\") ? SourecePath : SourecePath + "\\";
                DestinationPath = DestinationPath.EndsWith("\\") ? DestinationPath : DestinationPath + "\\";
                if (Directory.Exists(SourecePath))
                {
                    if (!Directory.Exists(DestinationPath))
                    {
                        Directory.CreateDirectory(DestinationPath);
                    }
                    foreach (string fileName in Directory.GetFiles(SourecePath))
                    {
                        FileInfo file = new FileInfo(fileName);
                        file.CopyTo(DestinationPath + file.Name, OverWriteExisting);
                    }
                    foreach (string dirName in Directory.GetDirectories(SourecePath))
                    {
                        DirectoryInfo dir = new DirectoryInfo(dirName);
                        if (!CopyDirectory(dirName, DestinationPath + dir.Name, OverWriteExisting))
                        {
                            flag = false;
                        }
                    }
                    flag = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + ex.Message + "\t" + DateTime.Now.ToString());
                flag = false;
            }
            return flag;
        }

        //设备扫描
        private void deviceScan()
        {
            // Everything runs through Dispatcher.Invoke, so the method works both from the
            // start-up task and directly from a UI click, where Invoke runs the action at once.
            // The scan dialog is modal; once it closes, the pages refresh, the bar is reset to the
            // green no-fault text and polling starts.
            this.Dispatcher.Invoke(new Action(() =>
            {
                System.Windows.Window win = new DeviceScan();
                win.Topmost = true;
                win.ShowDialog();
                ParaPage.cbCurDevice_DropDownOpened(null, null);
                wavePage.cbCurDevice_DropDownOpened(null, null);
                FaultInfo.Foreground = System.Windows.Media.Brushes.Green;
                FaultInfo.Content = noFault;
                // Started whatever the scan found; the first tick stops it again if the project
                // has no devices or the port is closed.
                Timer.Start();
            }));
        }

        //设备连接
        private void ConnectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // An empty project has nothing to scan, so the click is ignored without a message.
            if (curConfigData.deviceNum == 0)
            {
                return;
            }
            deviceScan();
        }

        /// <summary>
        /// Closes the shared port first, then clears the connection, run and servo-on flags of
        /// every entry in deviceID. It then refreshes both pages' device lists and shows the
        /// closed-port text in red. The timer is left as it is; statusTick decides from portIsOpen
        /// whether to keep polling.
        /// </summary>
        private void DisconnectAll()
        {
            Comnunication.Newsletter.close();
            foreach (NetConfigData.DeviceID item in curConfigData.deviceID)
            {
                item.deviceIsConnect = false;
                item.MotorState = false;
                item.Servo_On = false;
            }
            ParaPage.cbCurDevice_DropDownOpened(null, null);
            wavePage.cbCurDevice_DropDownOpened(null, null);
            FaultInfo.Foreground = System.Windows.Media.Brushes.Red;
            FaultInfo.Content = portIsClosed;
        }

        //设备断连
        private void DisconnectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Asks for confirmation before dropping every device.
            if (System.Windows.MessageBox.Show(isDisConnect, "Warning", System.Windows.MessageBoxButton.OKCancel) != System.Windows.MessageBoxResult.OK)
            {
                return;
            }
            DisconnectAll();
        }

        //退出
        private void EXIT_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        //参数编辑
        private void ParaManage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Docks the parameter page in MainWin. The host is cleared first because a WPF element
            // can have only one parent, and the floating windows are closed when both exist. The
            // waveform axis timer is stopped while the waveform page is not shown.
            MainWin.Children.Clear();
            MainWin.Background = System.Windows.Media.Brushes.White;
            if (tempWave != null && tempPara != null)
            {
                tempPara.Close();
                tempWave.Close();
                tempWave = tempPara = null;
            }
            MainWin.Children.Add(ParaPage);
            WaveHelper.axisTimer.Stop();
        }

        //单个保存
        private void ParaSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This handler and the next three only forward to the matching handlers of the
            // parameter page, passing a null sender and null arguments.
            ParaPage.ParaSave_Click(null, null);
        }

        //全部写入
        private void ParaWrite_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ParaPage.ParaWrite_Click(null, null);
        }

        //参数比较
        private void ParaCompare_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ParaPage.ParaCmp_Click(null, null);
        }

        //参数自定义
        private void ParaCustomize_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ParaPage.custom_Click(null, null);
        }

        //PIN/DIDO
        private void PINDIDO_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The tool-window handlers below share one guard order: an open port, then at least
            // one device, each with its own message, then a device-kind check that picks or
            // rejects the window. Servo projects get DIDOConfig and inverter projects get
            // IOConfig, both given the parameter page's Get_ParaItem.
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                // Focuses the window already held in the list instead of opening a second one.
                if (ServoDIDODlg.Count >= 1)
                {
                    ServoDIDODlg[0].Focus();
                    return;
                }
                ServoDIDODlg.Add(new TestRun.DIDOConfig(ParaPage.Get_ParaItem));
                // Owned by the main window, so it stays above it and minimizes with it.
                ServoDIDODlg[0].Owner = this;
                ServoDIDODlg[0].Show();
            }
            else if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                if (InverterDIDODlg.Count >= 1)
                {
                    InverterDIDODlg[0].Focus();
                    return;
                }
                InverterDIDODlg.Add(new TestRun.IOConfig(ParaPage.Get_ParaItem));
                InverterDIDODlg[0].Owner = this;
                InverterDIDODlg[0].Show();
            }
        }

        //JOG运行
        private void JogRun_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            // Servo projects get WaveJogRun without arguments; inverter projects get
            // InverterJOGRun with Get_ParaItem.
            if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                if (ServoJogDlg.Count >= 1)
                {
                    ServoJogDlg[0].Focus();
                    return;
                }
                ServoJogDlg.Add(new WaveJogRun());
                ServoJogDlg[0].Owner = this;
                ServoJogDlg[0].Show();
            }
            else if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                if (InverterJogDlg.Count >= 1)
                {
                    InverterJogDlg[0].Focus();
                    return;
                }
                InverterJogDlg.Add(new InverterJOGRun(ParaPage.Get_ParaItem));
                InverterJogDlg[0].Owner = this;
                InverterJogDlg[0].Show();
            }
        }

        //通信运行
        private void ComRun_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            // Communication run is refused only for servo projects, so any other device kind goes
            // on to the window.
            if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                return;
            }
            if (CommRunDlg.Count >= 1)
            {
                CommRunDlg[0].Focus();
                return;
            }
            CommRunDlg.Add(new TestRun.CommRun(ParaPage.Get_ParaItem));
            CommRunDlg[0].Owner = this;
            CommRunDlg[0].Show();
        }

        /// <summary>
        /// Empty completion callback for writes whose result is not used.
        /// </summary>
        void NULLResult(int ret)
        {

        }

        //紧急停止
        private void EmergencyShutDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            // Emergency stop is skipped for inverter projects; for every other kind, one value is
            // written to every device.
            if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                return;
            }
            ushort write_data = 0;
            // Example: with the flag false, a click sets it and writes 1 to register 0x0C07 of
            // each device; the next click clears it and writes 0. The flag belongs to this window,
            // so disconnecting does not reset it.
            if (EmergencyStopFlag)
            {
                EmergencyStopFlag = false;
                write_data = 0;
            }
            else
            {
                EmergencyStopFlag = true;
                write_data = 1;
            }
            for (int i = 0; i < curConfigData.deviceNum; i++)
            {
                // Each device's address is set just before its own write, because the shared
                // address applies to the next request.
                Comnunication.ModbusCommand.addr = (byte)(curConfigData.deviceID[i].deviceAddress);
                string ret = Comnunication.ModbusCommand.write(NULLResult, 0x0C07, write_data);
                // On a "Wait" result, decrementing i makes the loop retry the same device at once,
                // so it moves past a device only when its write returns anything else.
                if (ret == "Wait")
                {
                    i--;
                }
            }
        }

        //软件复位
        private void SoftwareReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            // Software reset is servo-only; fault reset and parameter reset below are offered for
            // every device kind.
            if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                return;
            }
            if (SoftResetDlg.Count >= 1)
            {
                SoftResetDlg[0].Focus();
                return;
            }
            SoftResetDlg.Add(new TestRun.SoftReset());

            SoftResetDlg[0].Owner = this;
            SoftResetDlg[0].Show();
        }

        //故障复位
        private void Reset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            if (FaultResetDlg.Count >= 1)
            {
                FaultResetDlg[0].Focus();
                return;
            }
            FaultResetDlg.Add(new TestRun.FaultReset());

            FaultResetDlg[0].Owner = this;
            FaultResetDlg[0].Show();
        }

        //参数恢复
        private void RevertDefault_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            if (ParaResetDlg.Count >= 1)
            {
                ParaResetDlg[0].Focus();
                return;
            }
            ParaResetDlg.Add(new TestRun.ParaReset());

            ParaResetDlg[0].Owner = this;
            ParaResetDlg[0].Show();
        }

        //速度环增益调整
        private void MenuSpdLoopAdjust_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            // Speed-loop and PID tuning are refused only for servo projects, while inertia
            // identification and gain tuning below are refused only for inverter projects. Each of
            // these windows gets the parameter page's Get_ParaItem.
            if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                return;
            }
            if (SpdLoopAdjustDlg.Count >= 1)
            {
                SpdLoopAdjustDlg[0].Focus();
                return;
            }
            SpdLoopAdjustDlg.Add(new SpdLoopAdjust(ParaPage.Get_ParaItem));

            SpdLoopAdjustDlg[0].Owner = this;
            SpdLoopAdjustDlg[0].Show();
        }

        //PID调整
        private void MenuPIDAdjust_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                return;
            }
            if (PIDAdjustDlg.Count >= 1)
            {
                PIDAdjustDlg[0].Focus();
                return;
            }
            PIDAdjustDlg.Add(new PIDAdjust(ParaPage.Get_ParaItem));

            PIDAdjustDlg[0].Owner = this;
            PIDAdjustDlg[0].Show();
        }

        //负载惯量辨识
        private void MenuInertiaIdentify_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                return;
            }
            if (InertiaIdentifyDlg.Count >= 1)
            {
                InertiaIdentifyDlg[0].Focus();
                return;
            }
            InertiaIdentifyDlg.Add(new InertiaIdentify(ParaPage.Get_ParaItem));

            InertiaIdentifyDlg[0].Owner = this;
            InertiaIdentifyDlg[0].Show();
        }

        //增益调整
        private void MenuGainAdjust_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                return;
            }
            if (GainAdjustDlg.Count >= 1)
            {
                GainAdjustDlg[0].Focus();
                return;
            }
            GainAdjustDlg.Add(new GainAdjustPage(ParaPage.Get_ParaItem));

            GainAdjustDlg[0].Owner = this;
            GainAdjustDlg[0].Show();
        }

        //示波器
        private void Monitor_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Docks the waveform page in MainWin, closing any floating windows. It then refreshes
            // the page's device list and starts the waveform axis timer that ParaManage_Click
            // stops.
            MainWin.Children.Clear();
            MainWin.Background = System.Windows.Media.Brushes.White;
            if (tempWave != null || tempPara != null)
            {
                tempPara.Close();
                tempWave.Close();
                tempWave = tempPara = null;
            }
            MainWin.Children.Add(wavePage);
            wavePage.cbCurDevice_DropDownOpened(null, null);
            WaveHelper.axisTimer.Start();
        }

        //故障历史记录
        private void Warning_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            // Servo projects get the Warning window and inverter projects get InverterWarningInfo
            // with Get_ParaItem; other kinds open nothing.
            if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                if (ServoWarningDlg.Count >= 1)
                {
                    ServoWarningDlg[0].Focus();
                    return;
                }
                ServoWarningDlg.Add(new WaveForms.Warning());
                ServoWarningDlg[0].Owner = this;
                ServoWarningDlg[0].Show();
            }
            else if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                if (InverterWarningDlg.Count >= 1)
                {
                    InverterWarningDlg[0].Focus();
                    return;
                }
                InverterWarningDlg.Add(new WaveForms.InverterWarningInfo(ParaPage.Get_ParaItem));
                InverterWarningDlg[0].Owner = this;
                InverterWarningDlg[0].Show();
            }
        }

        //实时数据监控
        private void RealDataDisplay_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!portIsOpen)
            {
                System.Windows.MessageBox.Show(serialNoOpen);
                return;
            }
            if (curConfigData.deviceNum == 0)
            {
                System.Windows.MessageBox.Show(noDevice);
                return;
            }
            // Data monitoring is offered for both device kinds, with no kind check.
            if (DataMonitorDlg.Count >= 1)
            {
                DataMonitorDlg[0].Focus();
                return;
            }
            DataMonitorDlg.Add(new RealTimeDataMonitor());

            DataMonitorDlg[0].Owner = this;
            DataMonitorDlg[0].Show();
        }

        #region 多语言部分
        /// <summary>
        /// 文件中查询所以语言项，添加语言菜单项
        /// </summary>
        /// <param name="path">语言文件目录</param>
        /// <returns></returns>
        public string getLangTypeNames(string path)
        {
            //动态添加程序所支持的语言。
            DirectoryInfo TheFolder = new DirectoryInfo(path);
            // Builds the language menu from every file in the language folder except
            // SelectLanguage.ini. Each file's Language.Language value becomes an item's name,
            // header and langName, and the item is added to both the menu and
            // LanguageHelper.menuLangItems. The item whose name matches the value saved in
            // SelectLanguage.ini becomes the default. With no match the first item is returned,
            // and with no items the result is "".
            int count = 0;
            int defaultIndex = 0;
            string langName = null;
            //遍历文件夹
            foreach (FileInfo NextFile in TheFolder.GetFiles())
            {
                if (NextFile.Name != "SelectLanguage.ini")
                {
                    langName = Ini.IniReadValue("Language.Language", path + NextFile.Name).Trim();
                    //创建语言菜单项
                    MenuLangItem mnitem = new MenuLangItem();
                    mnitem.mItem.Name = langName;
                    // The Tag is "menu", the language name and the running count; for example,
                    // "menuEnglish1" for the second file. menuLa_Click reads the index back from
                    // the last character.
                    mnitem.mItem.Tag = "menu" + langName + count;
                    mnitem.mItem.Header = langName;
                    mnitem.langName = langName;
                    mnitem.fileName = NextFile.Name;
                    mnitem.mItem.Height = 23;
                    MenuLang.Items.Add(mnitem.mItem);
                    LanguageHelper.menuLangItems.Add(mnitem);
                    // Every item shares menuLa_Click, which finds the clicked language through
                    // this Tag.
                    mnitem.mItem.Click += new System.Windows.RoutedEventHandler(menuLa_Click);
                    //判断是否为默认语言
                    if (Ini.IniReadValue("Language.Language", StartupPath + "\\Lang\\LangFile\\SelectLanguage.ini").Trim().Equals(langName))
                    {
                        // count indexes menuLangItems here, following the order in which this loop
                        // added the items.
                        LanguageHelper.defaultLangItem = LanguageHelper.menuLangItems[count];
                        defaultIndex = count;
                    }
                    count++;
                }
            }
            if (LanguageHelper.menuLangItems.Count > 0)
                return LanguageHelper.menuLangItems[defaultIndex].langName ?? "";
            else
                return "";
        }

        /// <summary>
        /// 语言选择时触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuLa_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Switches or reapplies the UI language. With a menu item as sender, the digit at the
            // end of its Tag selects the entry in menuLangItems; for example, "menuEnglish1"
            // selects index 1. With a null sender, as from LanguageInit, the current default is
            // kept.
            try
            {
                System.Windows.Controls.MenuItem mn = new System.Windows.Controls.MenuItem();
                if (sender != null)
                {
                    mn = sender as System.Windows.Controls.MenuItem;
                    int indx = Convert.ToInt16(mn.Tag.ToString().Substring(mn.Tag.ToString().Length - 1, 1));
                    LanguageHelper.defaultLangItem = LanguageHelper.menuLangItems[indx];
                }
                // Clears every check icon. The loop sets an icon again only on the start-up call,
                // when the item named lang is marked, because a click always passes a non-null
                // sender.
                foreach (MenuLangItem mnitem in LanguageHelper.menuLangItems)
                {
                    mnitem.mItem.Icon = null;
                    if (mnitem.langName == lang && sender == null)
                    {
                        mnitem.mItem.Icon = new System.Windows.Controls.Image
                        {
                            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@".\Pic\Main\selectlang.png", UriKind.Relative)),
                            Height = 16
                        };
                    }
                }
                // Marks mn, which is the clicked item on a click and a fresh, unattached MenuItem
                // on the start-up call.
                mn.Icon = new System.Windows.Controls.Image
                {
                    Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@".\Pic\Main\selectlang.png", UriKind.Relative)),
                    Height = 16
                };
                // Saves the chosen language to SelectLanguage.ini, which getLangTypeNames reads at
                // the next start to pick the default.
                Ini.IniWriteValue("Language.Language", LanguageHelper.defaultLangItem.langName, StartupPath + "\\Lang\\LangFile\\SelectLanguage.ini");
                //每窗口加载语言文件。
                LanguageHelper.SetLanguage(MainGrid.Children, className);
                // Reloads the shared message texts used by the status bar and other windows. Each
                // existing page then relabels itself, and RefreshWinUI makes the device-kind label
                // use the new text.
                MsgTip.Servo = LanguageHelper.GetText(className + ".Servo");
                MsgTip.Inverter = LanguageHelper.GetText(className + ".Inverter");
                MsgTip.Running = LanguageHelper.GetText(className + ".Running");
                MsgTip.Stopped = LanguageHelper.GetText(className + ".Stopped");
                MsgTip.DeviceConnected = LanguageHelper.GetText(className + ".DeviceConnected");
                MsgTip.DeviceDisconnected = LanguageHelper.GetText(className + ".DeviceDisconnected");
                Common.Name_Lang = LanguageHelper.GetText("Language.Name_Lang");
                // The pages are still null during the first call from the constructor, hence these
                // checks.
                if (ParaPage != null)
                {
                    ParaPage.OnSetLanguage();
                }
                if (wavePage != null)
                {
                    wavePage.OnSetLanguage();
                }
                RefreshWinUI();
            }
            catch (Exception ex)
            {
                // Errors here are only logged, with no message box.
                Ini.WriteLog("menuLa_Click：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion

        //窗口平铺
        private void WinTile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tiling works only from a maximized window, because the floating windows are placed
            // over the gridWave and gridPara areas of the main layout. MainWin is cleared first,
            // so neither page is still a child of MainWin when it moves into a new window.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                MainWin.Children.Clear();
                MainWin.Background = System.Windows.Media.Brushes.Silver;
                //获取 界面坐标系
                System.Windows.Point tempParaPos = gridPara.TransformToAncestor(System.Windows.Application.Current.MainWindow as MainWindow).Transform(new System.Windows.Point(0, 0));
                // TransformToAncestor gives each grid's top-left corner relative to the main
                // window. The floating windows take these values as their position, with 22 added
                // to Top.
                System.Windows.Point tempWavePos = gridWave.TransformToAncestor(System.Windows.Application.Current.MainWindow as MainWindow).Transform(new System.Windows.Point(0, 0));
                if (tempWave != null || tempPara != null)
                {
                    tempPara.Close();
                    tempWave.Close();
                }
                // The waveform window takes the waveform page, restarts its axis timer and is
                // sized to gridWave. The parameter window takes the parameter page and is sized to
                // gridPara. Focus then returns to the main window.
                tempWave = new TempWin();
                tempWave.TempGrid.Children.Clear();
                tempWave.TempGrid.Children.Add(wavePage);
                WaveHelper.axisTimer.Start();
                tempWave.Owner = this;
                tempWave.Width = gridWave.ActualWidth;
                tempWave.Height = gridWave.ActualHeight;
                tempWave.Left = tempWavePos.X;
                tempWave.Top = tempWavePos.Y + 22;
                tempWave.Icon = Common.BitmapToBitmapImage(BeldeRio.Properties.Resources.oscillograph);
                tempWave.Show();
                tempPara = new TempWin();
                tempPara.TempGrid.Children.Clear();
                tempPara.TempGrid.Children.Add(ParaPage);
                tempPara.Owner = this;
                tempPara.Width = gridPara.ActualWidth;
                tempPara.Height = gridPara.ActualHeight;
                tempPara.Left = tempParaPos.X;
                tempPara.Top = tempParaPos.Y + 22;
                tempPara.Icon = Common.BitmapToBitmapImage(BeldeRio.Properties.Resources.paraedit);
                tempPara.Show();
                this.Focus();
            }
        }

        //窗口层叠
        private void WinStack_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Stacking also requires a maximized window. Both floating windows start at MainWin's
            // corner, with the parameter window 7 to the right and 29 lower, and both keep
            // TempWin's own size.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                MainWin.Children.Clear();
                MainWin.Background = System.Windows.Media.Brushes.Silver;
                //获取 界面坐标系
                System.Windows.Point mainWinPos = MainWin.TransformToAncestor(System.Windows.Application.Current.MainWindow as MainWindow).Transform(new System.Windows.Point(0, 0));
                if (tempWave != null || tempPara != null)
                {
                    tempPara.Close();
                    tempWave.Close();
                }
                tempWave = new TempWin();
                tempWave.TempGrid.Children.Clear();
                tempWave.TempGrid.Children.Add(wavePage);
                WaveHelper.axisTimer.Start();
                tempWave.Owner = this;
                tempWave.Left = mainWinPos.X;
                tempWave.Top = mainWinPos.Y + 22;
                tempWave.Icon = Common.BitmapToBitmapImage(BeldeRio.Properties.Resources.oscillograph);
                tempWave.Show();
                tempPara = new TempWin();
                tempPara.TempGrid.Children.Clear();
                tempPara.TempGrid.Children.Add(ParaPage);
                tempPara.Owner = this;
                tempPara.Left = mainWinPos.X + 7;
                tempPara.Top = mainWinPos.Y + 22 + 29;
                tempPara.Icon = Common.BitmapToBitmapImage(BeldeRio.Properties.Resources.paraedit);
                tempPara.Show();
            }
        }

        //软件关于
        private void App_About_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Window win = new AppAbout();
            win.Owner = this;
            win.ShowDialog();
        }

        //软件说明文档
        private void HelpInfo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the user manual. Any help file whose name contains UserManual sets filePathCN,
            // and any file containing UserManual(En) sets filePathEN; each path is rebuilt from
            // the fixed name plus that file's extension. For example, UserManual.pdf and
            // UserManual(En).pdf give paths ending in UserManual.pdf and UserManual(En).pdf.
            DirectoryInfo TheFolder = new DirectoryInfo(StartupPath+ ".\\HelpFiles\\");
            string filePathCN = "", filePathEN = "";
            //遍历帮助文档，找出带“UserManual”的文档
            foreach (FileInfo NextFile in TheFolder.GetFiles())
            {
                string extName = Path.GetExtension(NextFile.Name);
                if (NextFile.Name.Contains("UserManual"))
                {
                    filePathCN = StartupPath + ".\\HelpFiles\\UserManual" + extName;
                }
                if (NextFile.Name.Contains("UserManual(En)"))
                {
                    filePathEN = StartupPath + ".\\HelpFiles\\UserManual(En)" + extName;
                }
            }
            //判断当前中英文，打开对应文档
            if (File.Exists(filePathEN) && LanguageHelper.defaultLangItem.langName != null && LanguageHelper.defaultLangItem.langName.Contains("En"))
            {
                // Reached only when filePathEN exists and the current language name contains "En".
                // Otherwise filePathCN opens if it exists, and failing that a missing-help message
                // appears. Process.Start opens the file with its associated program.
                System.Diagnostics.Process.Start(@filePathEN);
            }
            else if (File.Exists(filePathCN))
            {
                System.Diagnostics.Process.Start(@filePathCN);
            }
            else
            { 
                System.Windows.MessageBox.Show(LanguageHelper.GetText(className + ".NoHelpFile"));
            }
        }

        //固件更新
        private void FirmwareUpdate_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Modal firmware-update window owned by the main window.
            System.Windows.Window win = new FirmwareUpdate();
            win.Owner = this;
            win.ShowDialog();
        }

        //故障代码说明文档(IMP)
        private void InverterErrHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens one error manual per distinct model in the project. Model names from the first
            // deviceNum devices are deduplicated, so models A, A, B open the manuals for A and B.
            // Each model uses <model>-ErrorManual(En).pdf under the same language rule as
            // HelpInfo_Click, falls back to <model>-ErrorManual.pdf, and shows a missing-file
            // message if it has neither.
            if (curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                return;
            }
            List<string> modelnames = new List<string>();
            for (int scancount = 0; scancount < curConfigData.deviceNum; scancount++)
            {
                modelnames.Add(curConfigData.deviceID[scancount].deviceModel);
            }
            modelnames = modelnames.Distinct().ToList();
            string filePathCN = "", filePathEN = "";
            foreach (var model in modelnames)
            {
                //判断路径是否存在
                filePathCN = StartupPath + ".\\HelpFiles\\" + model + "-ErrorManual.pdf";
                filePathEN = StartupPath + ".\\HelpFiles\\" + model + "-ErrorManual(En).pdf";
                //判断当前中英文，打开对应文档
                if (File.Exists(filePathEN) && LanguageHelper.defaultLangItem.langName != null && LanguageHelper.defaultLangItem.langName.Contains("En"))
                {
                    System.Diagnostics.Process.Start(@filePathEN);
                }
                else if (File.Exists(filePathCN))
                {
                    System.Diagnostics.Process.Start(@filePathCN);
                }
                else
                {              
                    System.Windows.MessageBox.Show(LanguageHelper.GetText(className + ".NoErrFile"));
                }
            }
        }

        //故障代码说明文档(Servo)
        private void ServoErrHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Servo counterpart of HelpInfo_Click. It scans the help folder for names containing
            // ServoMotorErrorManual and ServoMotorErrorManual(En), builds the two paths from those
            // fixed names and the found extension, and opens one by the same language rule.
            // Inverter projects are ignored.
            if (curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                return;
            }

            DirectoryInfo TheFolder = new DirectoryInfo(StartupPath + "\\HelpFiles\\");
            string filePathCN="",filePathEN="";
            //遍历帮助文档，找出带“ServoMotorErrorManual”的文档
            foreach (FileInfo NextFile in TheFolder.GetFiles())
            {
                string extName = Path.GetExtension(NextFile.Name);
                if (NextFile.Name.Contains("ServoMotorErrorManual"))
                {
                    filePathCN = StartupPath + ".\\HelpFiles\\ServoMotorErrorManual" + extName;
                }
                if (NextFile.Name.Contains("ServoMotorErrorManual(En)"))
                {
                    filePathEN = StartupPath + ".\\HelpFiles\\ServoMotorErrorManual(En)" + extName;
                }
            }
            //判断当前中英文，打开对应文档
            if (File.Exists(filePathEN) && LanguageHelper.defaultLangItem.langName!=null && LanguageHelper.defaultLangItem.langName.Contains("En"))
            {
                System.Diagnostics.Process.Start(@filePathEN);
            }
            else if (File.Exists(filePathCN))
            {
                System.Diagnostics.Process.Start(@filePathCN);
            }
            else
            { 
                System.Windows.MessageBox.Show(LanguageHelper.GetText(className + ".NoErrFile"));
            }
        }


        /// <summary>
        /// 工具栏Menu命令
        /// 选择数据库
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SelectDB_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opens the parameter page's database selection.
            ParaPage.OpenDbSelect();
            // The wave channels follow the selected device, and a project without one has none.
            if (curConfigData.deviceNum > 0)
                wavePage.UpdateWaveChannel();
        }

        /// <summary>
        /// 工具栏Menu命令
        /// COM连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void COMConnect_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Opened non-modally, so the main window stays usable while it is open.
            System.Windows.Window win = new DeviceConnect();
            win.Owner = this;
            win.Show();
        }

        /// <summary>
        /// 工具栏Menu命令
        /// COM断开连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void COMDisconnext_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes only the port. Unlike DisconnectAll, it leaves the device flags, page lists
            // and status text as they are.
            Comnunication.Newsletter.close();//端口传输关闭
        }

        /// <summary>
        /// 工具栏Menu命令
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Exit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 读取INI 文件中的波特率列表
        /// </summary>
        private void GetBaudRateList()
        {
            // Reads the baud-rate list from the INI key MainWindow.BaudRate as comma-separated
            // integers; for example, "9600,19200" gives 9600 and 19200. Any exception while
            // reading or converting, such as an empty or non-numeric entry, replaces the list with
            // the built-in defaults, even after a partial fill.
            try
            {
                string brString = Ini.Read("MainWindow.BaudRate");
                string[] brs = brString.Split(',');
                MainWindow.bandrate.Clear();
                if (brs.Length > 0)
                {
                    for (int i = 0; i < brs.Length; i++)
                    {
                        MainWindow.bandrate.Add(Convert.ToInt32(brs[i]));
                    }
                }
                brs = null;
            }
            catch (Exception)
            {
                MainWindow.bandrate = new List<int>() { 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
            }
            // PortSeting receives the same list instance that this window holds, whichever path
            // produced it.
            PortSeting.bandrate = MainWindow.bandrate;
        }

        /// <summary>
        /// Shows the DeviceConnect window modally and on top through the UI dispatcher, the same
        /// way deviceScan shows its dialog.
        /// </summary>
        private void deviceConnect()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                System.Windows.Window win = new DeviceConnect();
                win.Topmost = true;
                win.ShowDialog();
            }));
        }

        #region 窗体控件定义部分
        /// <summary>
        /// 扫描时从站的 index 
        /// </summary>
        int curDeviceIndex = 0;

        /// <summary>
        /// Floating hosts for the waveform and parameter pages in the tiled or stacked layout; null
        /// while the pages are docked in MainWin.
        /// </summary>
        private TempWin tempWave;
        private TempWin tempPara;

        #endregion
    }

    /// <summary>
    /// Machine kinds for CurMachineType; the project's own kind is kept in curConfigData.deviceType
    /// as a SERVO_TYPE.
    /// </summary>
    public enum MachineTypeOpt
    {
        /// <summary>
        /// 伺服驱动器
        /// </summary>
        SERVO,
        /// <summary>
        /// 变频器
        /// </summary>
        INVERTER
    };
}
