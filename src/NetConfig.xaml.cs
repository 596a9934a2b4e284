/*
 * Window for opening a device project (.encpj) and reviewing its serial settings and device list.
 * The constructor localizes the texts and takes MainWindow.curConfigData as its configData.
 * InitWin then loads the project named in Settings.ini. uiRefresh writes the name and path back to
 * the settings and redraws the labels and the device grid. The buttons open a file picker or modal
 * dialogs, refresh afterwards, and set the static isReset flag. "NULL" in both name and path marks
 * that no project is open. Closing is refused in that state; otherwise closing maps the project's
 * device type onto MainWindow.CurMachineType.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace BeldeRio
{
    /// <summary>
    /// NetConfig.xaml 的交互逻辑
    /// </summary>
    public partial class NetConfig : Window
    {
        /// <summary>
        /// Evaluates to "NetConfig" and prefixes every language key this window looks up, such as
        /// "NetConfig.noPort".
        /// </summary>
        private string className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Indexed by configData.deviceType in uiRefresh, so the order must match the deviceType
        /// values. OnSetLanguage translates the entries in place.
        /// </summary>
        List<string> DeviceType = new List<string> { "servo Drive", "variable-frequency Drive" };

        /// <summary>
        /// Replaced in the constructor by MainWindow.curConfigData, so edits made through
        /// configData change that shared object.
        /// </summary>
        NetConfigData configData = new NetConfigData();
        /// <summary>
        /// Static, so it outlives the window. Each open, port, add, delete or new-project action
        /// that completes sets it to true.
        /// </summary>
        public static bool isReset;
        ObservableCollection<DeviceTab> deviceList = new ObservableCollection<DeviceTab>();

        /// <summary>
        /// Fallback texts. OnSetLanguage replaces all four from the language file.
        /// </summary>
        private string noPort = "未搜索到串口！！！";
        private string online = "在线";
        private string offline = "离线";
        private string noProject = "请打开或新建一个工程！！！";

        public NetConfig()
        {
            InitializeComponent();
            // Runs before InitWin because uiRefresh reads the DeviceType names and the online and
            // offline texts.
            OnSetLanguage();
            configData = MainWindow.curConfigData;
            InitWin();

            this.Closing += new CancelEventHandler(netConfig_Closing);
        }

        private void netConfig_Closing(object sender, CancelEventArgs e)
        {
            // Checks MainWindow.curConfigData rather than configData, so a project that
            // NewNetConfig put there counts.
            if(MainWindow.curConfigData.configName == "NULL" && MainWindow.curConfigData.configPath == "NULL")
            {
                MessageBox.Show(noProject);
                e.Cancel = true;
                return;
            }
            // deviceType values other than SERVO and INVERTER leave CurMachineType unchanged.
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                MainWindow.CurMachineType = MachineTypeOpt.SERVO;
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                MainWindow.CurMachineType = MachineTypeOpt.INVERTER;
            }

            // The fields are cleared only after the cancel check, so a refused close leaves the
            // window working.
            configData = null;
            deviceList = null;
        }

        private void InitWin()
        {
            // These assignments go into the shared object, so they also set the name and path of
            // MainWindow.curConfigData.
            configData.configName = Ini.Read("MainWindow.NetConfigName");
            configData.configPath = Ini.Read("MainWindow.NetConfigPath");
            string configName = configData.configName;
            string configPath = configData.configPath;

            // Both values being "NULL" is the no-project state, which the missing-file branch
            // below also writes back.
            if (configName == "NULL" && configPath == "NULL")
            {
                btCommSet.IsEnabled = false;
                btAddDevice.IsEnabled = false;
                btDelDevice.IsEnabled = false;
                btOK.IsEnabled = false;
                return;
            }

            // The project file sits in a folder named after the project. Path "D:\P" and name
            // "Demo" give "D:\P\Demo\Demo.encpj".
            string path = configPath + "\\" + configName + "\\" + configName + ".encpj";
            if (File.Exists(path))
            {
                NetConfigFile.ReadConfigData(path, configData);
                uiRefresh();
            }
            else
            {
                // A project whose file is gone resets the settings to the no-project state, so the
                // next start does not look for it again.
                configData.configName = "NULL";
                configData.configPath = "NULL";
                //配置文件名
                Ini.Write("MainWindow.NetConfigName", configData.configName);
                //配置文件路径名
                Ini.Write("MainWindow.NetConfigPath", configData.configPath);

                btCommSet.IsEnabled = false;
                btAddDevice.IsEnabled = false;
                btDelDevice.IsEnabled = false;
                btOK.IsEnabled = false;
            }
        }

        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText(className + ".NetConfig");
            LanguageHelper.SetLanguage(DeviceType, className);
            LanguageHelper.SetLanguage(this.GridNetConfig.Children, className);
            noPort = LanguageHelper.GetText(className + ".noPort");
            online = LanguageHelper.GetText(className + ".online");
            offline = LanguageHelper.GetText(className + ".offline");
            noProject = LanguageHelper.GetText(className + ".noProject");
        }

        private void uiRefresh()
        {
            // Every refresh stores the current name and path, so the project reopens on the next
            // start.
            Ini.Write("MainWindow.NetConfigName", configData.configName);
            Ini.Write("MainWindow.NetConfigPath", configData.configPath);

            //配置文件名
            tbConfigName.Text = configData.configName;
            // Port summary: the name and baud rate, then data bits, parity and stop bits joined by
            // '-'.
            lblCommInfo2.Content = (configData.portInfo.portName + "," + configData.portInfo.portBaud.ToString() + "," + 
                configData.portInfo.portDataBit + "-" + configData.portInfo.portParity + "-" + configData.portInfo.portStopBit);
            lblDeviceType2.Content = DeviceType[configData.deviceType];
            lblDeviceNum2.Content = configData.deviceNum.ToString();

            deviceList.Clear();
            // The grid list is rebuilt from scratch each time. deviceID needs at least deviceNum
            // entries, which are numbered here from 0.
            for (int i = 0; i < configData.deviceNum; i++)
            {
                deviceList.Add(new DeviceTab
                {  
                    state = false,
                    number = i,
                    model = configData.deviceID[i].deviceModel,
                    address = configData.deviceID[i].deviceAddress,
                    isConnect = configData.deviceID[i].deviceIsConnect ? online : offline
                });
            }
            Attr_DeviceID.DataContext = deviceList;

            btCommSet.IsEnabled = true;
            btAddDevice.IsEnabled = true;
            btDelDevice.IsEnabled = true;
            btOK.IsEnabled = true;
        }

        private void btOpenPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "设备工程文件(*.encpj)|*.encpj";
                // A "NULL" path means no project exists yet, so the dialog starts in the user's
                // Documents folder.
                if (configData.configPath == "NULL")
                {
                    dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                }
                else
                {
                    dlg.InitialDirectory = configData.configPath; 
                }

                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    configData.configName = Path.GetFileNameWithoutExtension(dlg.FileName);
                    // configPath is the folder above the project's own folder, matching InitWin's
                    // layout. Picking "D:\P\Demo\Demo.encpj" gives name "Demo" and path "D:\P".
                    DirectoryInfo temp = Directory.GetParent(Path.GetDirectoryName(dlg.FileName));
                    configData.configPath = temp.FullName;

                    string configFile = dlg.FileName;
                    // The project is loaded into the shared configData in place. uiRefresh then
                    // saves the name and path to the settings.
                    NetConfigFile.ReadConfigData(configFile, configData);

                    uiRefresh();
                    isReset = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string str = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(str + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void btCommSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Port settings and device additions need at least one serial port present on the
                // machine.
                if (SerialPort.GetPortNames().Count() == 0)
                {
                    MessageBox.Show(noPort, "Warning");
                    return;
                }
                Window win_portsel = new PortSet();
                // ShowDialog blocks until the dialog closes. The refresh runs and isReset is set
                // even when nothing changed.
                win_portsel.ShowDialog();
                uiRefresh();
                isReset = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string str = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(str + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void btAddDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SerialPort.GetPortNames().Count() == 0)
                {
                    MessageBox.Show(noPort, "Warning");
                    return;
                }

                Window win_addDevice = new AddDevice();
                win_addDevice.ShowDialog();
                uiRefresh();
                isReset = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string str = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(str + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void btDelDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike setting the port or adding a device, deleting needs no serial port.
                Window win_delDevice = new DeleteDevice();
                win_delDevice.ShowDialog();
                uiRefresh();
                isReset = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string str = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(str + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MainWindow.curConfigData = configData;
                if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                {
                    MainWindow.CurMachineType = MachineTypeOpt.SERVO;
                }
                else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                {
                    MainWindow.CurMachineType = MachineTypeOpt.INVERTER;
                }
                // Close raises Closing, which repeats the no-project check and the device-type
                // mapping.
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string str = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(str + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void btNewConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The new-project window opens over this one. Only a project it made replaces
                // curConfigData and closes this window; after Cancel both stay as they were.
                NetConfigData open = MainWindow.curConfigData;
                Window win_newConfig = new NewNetConfig();
                win_newConfig.ShowDialog();
                if (MainWindow.curConfigData == open)
                {
                    return;
                }
                // Closing this window runs netConfig_Closing against the new curConfigData.
                this.Close();
                isReset = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string str = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(str + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        #region 去除窗口图标
        /// <summary>
        /// Called once the window's native handle exists. It removes the window icon through
        /// IconHelper.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
        #endregion
    }
}
