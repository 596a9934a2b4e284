/*
 * Dialog that adds one device, or a range of consecutive addresses, to the shared network
 * configuration and stores the serial-port settings alongside it. The constructor takes
 * MainWindow.curConfigData, then InitWin fills the model list from database files and the port
 * fields from stored values or type-based defaults. On OK, checkAddress validates the addresses
 * against those already configured. Then updateConfigData writes the port settings, calls
 * addNewDevice once per address, and writes the device list. Each added device gets its own folder
 * holding fresh copies of its model and channel databases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace BeldeRio
{
    /// <summary>
    /// AddDevice.xaml 的交互逻辑
    /// </summary>
    public partial class AddDevice : Window
    {
        /// <summary>
        /// Type name of this window, used as the prefix of every localization key, e.g.
        /// "AddDevice.inputErr1".
        /// </summary>
        string className = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// InitWin chooses default bauds by position (index 6 is 115200, index 2 is 9600), so
        /// reordering this list changes those defaults.
        /// </summary>
        public static List<int> baudrate = new List<int> { 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400 };

        /// <summary>
        /// Replaced in the constructor by MainWindow.curConfigData before InitWin reads it.
        /// </summary>
        NetConfigData configData = new NetConfigData();
        /// <summary>
        /// Index 0 (8 data bits) and stopBit index 1 (2 stop bits) are the defaults InitWin selects
        /// when no port is stored.
        /// </summary>
        List<int> dataBit = new List<int> { 8,7,6,5 };
        List<int> stopBit = new List<int> { 1, 2 };
        /// <summary>
        /// The first letter of the chosen entry is what gets stored as parity ("NONE" becomes "N"),
        /// and InitWin maps the letter back.
        /// </summary>
        List<string> check = new List<string> { "NONE", "ODD", "EVEN"};

        /// <summary>
        /// Fallback message texts; OnSetLanguage overwrites all of them with localized text.
        /// </summary>
        string inputErr1 = "设备地址只能输入1-247范围内数值！！！";
        string inputErr2 = "结束地址必须大于起始地址！！！";
        string inputErr3 = "起始地址为空！！！";
        string inputErr4 = "结束地址为空！！！";
        string inputErr5 = "网络配置中已存在该设备地址！！！";

        string noPort = "未搜索到串口！！！";
        string selectPortErr = "串口号不存在，请重新选择！！！";

        public AddDevice()
        {
            InitializeComponent();
            //单个添加为默认，tbEndAddress 创建后再选中
            rbAddOne.IsChecked = true;
            // Runs before InitWin so that any message InitWin triggers (no ports, bad start
            // address) is already localized.
            OnSetLanguage();
            // InitWin reads deviceType, portInfo and the device list from configData, so it has to
            // be assigned first.
            configData = MainWindow.curConfigData;
            InitWin();
            this.Closing += new System.ComponentModel.CancelEventHandler(AddDevice_Closing);
        }

        void AddDevice_Closing(object sender, EventArgs e)
        {
            
        }

        #region 窗体及控件初始化
        /// <summary>
        /// Fills every input from configData, which must already hold the current configuration.
        /// </summary>
        private void InitWin()
        {
            // The model catalogue folder under the application startup path.
            DirectoryInfo dir = new DirectoryInfo(MainWindow.StartupPath + "\\db");
            
            if (configData.deviceType == SERVO_TYPE.SERVO)
            { 
                cbDeviceModel.Items.Clear();
                
                // Servo models are files named "<model> - S.mdb"; inverters use "<model> - I.mdb".
                foreach (FileInfo file in dir.GetFiles("* - S.mdb"))
                {
                    // Drops the 8-character suffix " - S.mdb", so "X100 - S.mdb" lists as "X100";
                    // addNewDevice re-appends the same suffix to find the file.
                    string item = file.Name.Substring(0, file.Name.Length - 8);
                    cbDeviceModel.Items.Add(item);
                }
            }
            else if (configData.deviceType == SERVO_TYPE.INVERTER)
            {
                cbDeviceModel.Items.Clear();
                
                foreach (FileInfo file in dir.GetFiles("* - I.mdb"))
                {
                    string item = file.Name.Substring(0, file.Name.Length - 8);
                    cbDeviceModel.Items.Add(item);
                }
            }
            // Selects the first model; the list stays empty for other device types.
            cbDeviceModel.SelectedIndex = 0;

            cbCommBaud.ItemsSource = baudrate;
            cbCommDataBit.ItemsSource = dataBit;
            cbCommStopBit.ItemsSource = stopBit;
            cbCommParity.ItemsSource = check;

            #region 串口参数
            // A stored baud of 0 means no port has been configured yet, so defaults are used
            // instead of stored values.
            if (configData.portInfo.portBaud == 0)
            {
                if (configData.deviceType == SERVO_TYPE.SERVO)
                {
                    // Index 6 of baudrate is 115200 for servos; index 2 (9600) is used for
                    // inverters and index 0 (2400) otherwise.
                    cbCommBaud.SelectedIndex = 6;
                }
                else if (configData.deviceType == SERVO_TYPE.INVERTER)
                {
                    cbCommBaud.SelectedIndex = 2;
                }
                else
                {
                    cbCommBaud.SelectedIndex = 0;
                }
                // Defaults to 8 data bits, 2 stop bits and no parity.
                cbCommDataBit.SelectedIndex = 0;
                cbCommStopBit.SelectedIndex = 1;
                cbCommParity.SelectedIndex = 0;

                // Subscribed so the list is rebuilt on each opening; the direct call fills it once
                // now and selects the stored or first port.
                this.cbCommPort.DropDownOpened += new EventHandler(cbCommPort_DropDownOpened);
                cbCommPort_DropDownOpened(null, null);  //调用事件
            }
            else
            {
                // Stored values are matched by their text, and a value not in the list leaves that
                // box without a selection.
                foreach (var item in cbCommBaud.Items)
                {
                    if (item.ToString() == configData.portInfo.portBaud.ToString())
                    {
                        cbCommBaud.SelectedItem = item;
                    }
                }
                foreach (var item in cbCommDataBit.Items)
                {
                    if (item.ToString() == configData.portInfo.portDataBit.ToString())
                    {
                        cbCommDataBit.SelectedItem = item;
                    }
                }
                foreach (var item in cbCommStopBit.Items)
                {
                    if (item.ToString() == configData.portInfo.portStopBit.ToString())
                    {
                        cbCommStopBit.SelectedItem = item;
                    }
                }
                // The configuration stores one letter, but the combo box shows full names, so the
                // letter is expanded before matching.
                string parityValue = configData.portInfo.portParity;
                switch (parityValue)
                {
                    case "N":
                        parityValue = "NONE";
                        break;
                    case "O":
                        parityValue = "ODD";
                        break;
                    case "E":
                        parityValue = "EVEN";
                        break;
                    default:
                        break;
                }
                foreach (var item in cbCommParity.Items)
                {
                    if (item.ToString() == parityValue)
                    {
                        cbCommParity.SelectedItem = item;
                    }
                }

                this.cbCommPort.DropDownOpened += new EventHandler(cbCommPort_DropDownOpened);
                cbCommPort_DropDownOpened(null, null);  //调用事件
            }
            #endregion

            // Subscribed before Text is set so the assignment fires the handler and tbEndAddress
            // gets start + 1.
            this.tbStartAddress.TextChanged += new TextChangedEventHandler(tbStartAddress_TextChanged);
            // Proposes the address after the last configured entry: if the entry at index
            // deviceNum-1 has address 5, start becomes "6" and end "7". A last address of 247
            // gives 248, which fires the range message.
            this.tbStartAddress.Text = (configData.deviceNum == 0) ? "1" : (configData.deviceID[configData.deviceNum - 1].deviceAddress + 1).ToString(); 
        }

        public void OnSetLanguage()
        {
            // Keys are the class name plus a suffix, e.g. "AddDevice.AddDevice" for the title.
            this.Title = LanguageHelper.GetText(className + ".AddDevice");
            //递归查询窗体控件
            LanguageHelper.SetLanguage(this.GridAddDevice.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);

            //动态窗口控件初始化
            inputErr1 = LanguageHelper.GetText(className + ".inputErr1");
            // Each message field is reloaded from the key named after it, e.g.
            // "AddDevice.inputErr2".
            inputErr2 = LanguageHelper.GetText(className + ".inputErr2");
            inputErr3 = LanguageHelper.GetText(className + ".inputErr3");
            inputErr4 = LanguageHelper.GetText(className + ".inputErr4");
            inputErr5 = LanguageHelper.GetText(className + ".inputErr5");

            noPort = LanguageHelper.GetText(className + ".noPort");
            selectPortErr = LanguageHelper.GetText(className + ".selectPortErr");
        }
        #endregion

        #region 窗口控件事件

        /// <summary>
        /// Rebuilt on every opening so ports attached since the last opening appear. It selects the
        /// first port, then the port chosen so far (at first the stored port name) if it is present.
        /// </summary>
        private void cbCommPort_DropDownOpened(object sender, EventArgs e)
        {
            // On the first call nothing is selected yet, so the stored port name is the one to
            // restore.
            string portName = (cbCommPort.SelectedItem == null) ? configData.portInfo.portName : cbCommPort.SelectedItem.ToString();
            //获取所有串口名到数组
            string[] portS = SerialPort.GetPortNames();
            // Plain string sort, so "COM10" comes before "COM2".
            Array.Sort(portS);  //排序
            cbCommPort.ItemsSource = portS;

            // With no ports a warning is shown and the box is left empty; updateConfigData checks
            // again before saving.
            if (cbCommPort.Items.Count == 0)
            {
                MessageBox.Show(noPort, "Warning");
                return;
            }
            // If the earlier port is gone, the first listed port stays selected.
            cbCommPort.SelectedIndex = 0;
            foreach (var item in cbCommPort.Items)
            {
                if (item.ToString() == portName)
                {
                    cbCommPort.SelectedItem = item;
                }
            }
        }

        private void tbStartAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every edit, so typing "300" warns only once the text reaches "300";
            // unparsable text reads as 0 and also warns.
            string startAdd = this.tbStartAddress.Text;
            if (startAdd != "")
            {
                if (Common.ToInt(this.tbStartAddress.Text.ToString()) >= 1 && Common.ToInt(this.tbStartAddress.Text.ToString()) <= 247)
                {
                    // The end box follows start + 1 even while disabled in single mode; start 247
                    // gives end 248, which checkAddress rejects in range mode.
                    this.tbEndAddress.Text = (Common.ToInt(this.tbStartAddress.Text.ToString()) + 1).ToString();
                }
                else
                {
                    // The text is left as typed; checkAddress repeats the check before anything is
                    // saved.
                    MessageBox.Show(inputErr1, "Error");
                }
            }
        }

        private void rbAddOne_Checked(object sender, RoutedEventArgs e)
        {
            this.tbEndAddress.IsEnabled = false;
        }

        private void rbAddMore_Checked(object sender, RoutedEventArgs e)
        {
            this.tbEndAddress.IsEnabled = true;
        }

        /// <summary>
        /// Validation must pass before updateConfigData writes anything; the window stays open
        /// after a failed step.
        /// </summary>
        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            //检查地址
            if (!checkAddress())
            {
                return;
            }
            
            //参数设置及文件修改
            if (!updateConfigData())
            {
                return;
            }

            //关闭窗口
            this.Close();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 自定义函数

        /// <summary>
        /// Returns false after showing the first problem found. Start must be 1–247 and unused. In
        /// range mode, end must be 1–247, greater than start, and no configured address may fall
        /// inside start..end.
        /// </summary>
        private bool checkAddress()
        {
            string sAdd = this.tbStartAddress.Text;
            if (sAdd != "")
            {
                // Non-numeric text parses to 0 and fails this range check.
                if (Common.ToInt(this.tbStartAddress.Text) < 1 || Common.ToInt(this.tbStartAddress.Text) > 247)
                {
                    MessageBox.Show(inputErr1, "Error");
                    return false;
                }
                else
                {
                    int startAddr = Common.ToInt(this.tbStartAddress.Text);
                    // Only the first deviceNum entries of deviceID count as configured.
                    for (int i = 0; i < configData.deviceNum; i++)
                    {
                        if (startAddr == configData.deviceID[i].deviceAddress)
                        {
                            MessageBox.Show(this.tbStartAddress.Text + "：" + inputErr5, "Error");
                            return false;
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show(inputErr3, "Error");
                return false;
            }

            // In single mode the end address is ignored entirely.
            if (this.rbAddMore.IsChecked == true)
            {
                string eAdd = this.tbEndAddress.Text;
                if (eAdd != "")
                {
                    if (Common.ToInt(this.tbEndAddress.Text.ToString()) >= 1 && Common.ToInt(this.tbEndAddress.Text.ToString()) <= 247)
                    {
                        if (Common.ToInt(this.tbEndAddress.Text) <= Common.ToInt(this.tbStartAddress.Text))
                        {
                            MessageBox.Show(inputErr2, "Error");
                            return false;
                        }
                        else
                        {
                            int startAddr = Common.ToInt(this.tbStartAddress.Text);
                            int endAddr = Common.ToInt(this.tbEndAddress.Text);
                            // Reports the first conflict in list order: with address 3 configured,
                            // a range 1–5 shows "3：" plus inputErr5.
                            for (int i = 0; i < configData.deviceNum; i++)
                            {
                                if (configData.deviceID[i].deviceAddress >= startAddr && configData.deviceID[i].deviceAddress <= endAddr)
                                {
                                    MessageBox.Show(configData.deviceID[i].deviceAddress.ToString() + "：" + inputErr5, "Error");
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(inputErr1, "Error");
                        return false;
                    }
                }
                else
                {
                    MessageBox.Show(inputErr4, "Error");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false without saving when no port exists or the selected port is no longer
        /// present, for example after unplugging since the list was built. Otherwise the port
        /// settings are written before any device is added.
        /// </summary>
        private bool updateConfigData()
        {
            //获取所有串口名到数组
            string[] portS = SerialPort.GetPortNames();
            if (portS.Count() == 0)
            {
                MessageBox.Show(noPort, "Warning");
                return false;
            }
            if (cbCommPort.SelectedItem != null)
            {
                // The port list is re-read here because it may have changed since the dropdown was
                // last opened.
                if (!portS.Contains(cbCommPort.SelectedItem.ToString()))
                {
                    MessageBox.Show(selectPortErr, "Warning");
                    return false;
                }
            }
            else
            {
                MessageBox.Show(selectPortErr, "Warning");
                return false;
            }

            //参数配置
            configData.portInfo.portName = cbCommPort.SelectedItem.ToString();
            configData.portInfo.portBaud = Common.ToInt(cbCommBaud.SelectedItem);
            configData.portInfo.portDataBit = Common.ToInt(cbCommDataBit.SelectedItem);
            configData.portInfo.portStopBit = Common.ToInt(cbCommStopBit.SelectedItem);
            // Stores only the first letter, e.g. "EVEN" becomes "E", matching the mapping in
            // InitWin.
            configData.portInfo.portParity = cbCommParity.SelectedItem.ToString().Substring(0, 1);

            // Written before devices are added, so port settings are saved even if adding a device
            // fails inside addNewDevice.
            NetConfigFile.ConfigPortWrite(configData); //更新配置文件

            if (this.rbAddMore.IsChecked == true)
            {
                // Inclusive range: start 4 and end 6 add addresses 4, 5 and 6.
                for (int i = Common.ToInt(this.tbStartAddress.Text); i <= Common.ToInt(this.tbEndAddress.Text); i++)
                {
                    NetConfigData.DeviceID newDevice = new NetConfigData.DeviceID() { deviceModel = cbDeviceModel.Text, deviceAddress = i };
                    addNewDevice(newDevice);
                }
            }
            else
            {
                NetConfigData.DeviceID newDevice = new NetConfigData.DeviceID() { deviceModel = cbDeviceModel.Text, deviceAddress = Common.ToInt(this.tbStartAddress.Text) };
                addNewDevice(newDevice);
            }

            // Written once after all additions, so the file gets the whole batch.
            NetConfigFile.ConfigDeviceIDWrite(configData); //更新配置文件
            return true;
        }

        /// <summary>
        /// Registers the device in configData, then builds its folder
        /// "&lt;configPath&gt;\&lt;configName&gt;\&lt;model&gt;-&lt;address&gt;". An existing
        /// folder there is deleted with its contents, and the model database and channel database
        /// are copied in afresh. Errors are shown and logged, not rethrown, so a range loop goes on
        /// with the next address. The device remains registered if copying fails.
        /// </summary>
        private void addNewDevice(NetConfigData.DeviceID deviceID)
        {
            //设备配置
            try
            {

                // Runs first, so a later copy failure leaves the device registered.
                NetConfigData.addDevice(deviceID, configData);

                //创建设备数据库目录
                string deviceDir = configData.configPath + "\\" + configData.configName + "\\" + deviceID.deviceModel + "-" + deviceID.deviceAddress.ToString();
                DirectoryInfo ddir = new DirectoryInfo(deviceDir);
                if (ddir.Exists)
                {
                    // Removes any earlier data for the same model and address, so the new device
                    // starts from clean copies.
                    ddir.Delete(true);
                }
                ddir.Create();

                //拷贝设备数据库
                string srcDb = ""; //原始设备库路径
                string destDb = "";    //目标设备地址库完整路径
                string srcChannel = ""; //原始通道库路径
                string destChannel = "";//目标通道库完整路径
                // For a device type that is neither servo nor inverter, srcDb stays empty, and the
                // FileInfo call below throws into the catch block.
                if (configData.deviceType == SERVO_TYPE.SERVO)
                {
                    srcDb = (MainWindow.StartupPath + "\\db\\" + deviceID.deviceModel + " - S.mdb");  //原始路径
                    destDb = (deviceDir + "\\" + deviceID.deviceModel + " - S.mdb"); //设备库拷贝地址
                }
                else if (configData.deviceType == SERVO_TYPE.INVERTER)
                {
                    srcDb = (MainWindow.StartupPath + "\\db\\" + deviceID.deviceModel + " - I.mdb");  //原始路径
                    destDb = (deviceDir + "\\" + deviceID.deviceModel + " - I.mdb"); //设备库拷贝地址
                }
                // The channel database comes from the config folder, not db, and its name has no "
                // - S"/" - I" part.
                srcChannel = (MainWindow.StartupPath + "\\config\\" + deviceID.deviceModel + "-Channel.mdb");
                destChannel = (deviceDir + "\\" + deviceID.deviceModel + "-Channel.mdb");

                FileInfo fileInfo = new FileInfo(srcDb);
                FileInfo fileInfo1 = new FileInfo(srcChannel);
                // Overwrite is set, though the folder was just recreated empty.
                fileInfo.CopyTo(destDb, true);
                fileInfo1.CopyTo(destChannel, true);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                string method = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(method + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        #endregion

        #region 无边框状态栏图标
        /// <summary>
        /// Icon handling is delegated to IconHelper.RemoveIcon once the window's native source
        /// exists.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
        #endregion
    }
}
