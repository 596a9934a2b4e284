/*
 * A WPF dialog for choosing serial port settings: port, baud rate, data bits, stop bits and
 * parity. The constructor first loads the translated texts, then takes its config from
 * MainWindow.curConfigData and fills the combo boxes. If no baud rate has been saved yet, defaults
 * depend on the device type; otherwise each saved value is matched by its string form against the
 * list items. The port list is rebuilt from SerialPort.GetPortNames once at load and again
 * whenever its drop-down opens. btOK_Click checks that the chosen port still exists, then stores
 * the values, writes them with NetConfigFile.ConfigPortWrite and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Reflection;

namespace BeldeRio
{
    /// <summary>
    /// PortSet.xaml 的交互逻辑
    /// </summary>
    public partial class PortSet : System.Windows.Window
    {
        public PortSet()
        {
            InitializeComponent();
            // Language texts load before InitWin because InitWin fills the port list, which can
            // already show the translated noPort warning.
            OnSetLanguage();
            configData = MainWindow.curConfigData;
            InitWin();
            this.Closing += PortSet_Closing;
        }

        private void PortSet_Closing(object sender, EventArgs e)
        { }
        #region 参数设定初始及语言设定
        string className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// This instance is replaced in the constructor by the object from
        /// MainWindow.curConfigData.
        /// </summary>
        NetConfigData configData = new NetConfigData();
        /// <summary>
        ///  列表数据帧
        /// </summary>
        public static List<int> baudrate = new List<int> { 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
        List<int> dataBit = new List<int> { 8, 7, 6, 5 };
        List<int> stopBit = new List<int> { 1, 2 };
        List<string> check = new List<string> { "NONE", "ODD", "EVEN" };
        /// <summary>
        /// These literals are only fallbacks; OnSetLanguage replaces both with texts from
        /// LanguageHelper.
        /// </summary>
        string noPort = "未搜索到串口！！！";
        string selectPortErr = "串口号不存在，请重新选择！！！";
        void InitWin()
        {
            cbCommBaud.ItemsSource = baudrate;
            cbCommDataBit.ItemsSource = dataBit;
            cbCommStopBit.ItemsSource = stopBit;
            cbCommParity.ItemsSource = check;
            // A saved baud rate of 0 is taken to mean no port settings have been stored yet.
            if (configData.portInfo.portBaud == 0)
            {
                if (configData.deviceType == SERVO_TYPE.SERVO)
                {
                    // Index 6 selects 115200 baud.
                    cbCommBaud.SelectedIndex = 6;
                }
                else if (configData.deviceType == SERVO_TYPE.INVERTER)
                {
                    // Index 2 selects 9600 baud.
                    cbCommBaud.SelectedIndex = 2;
                }
                else
                {
                    cbCommBaud.SelectedIndex = 0;
                }
                // The defaults are 8 data bits, 2 stop bits (index 1 of stopBit) and no parity.
                cbCommDataBit.SelectedIndex = 0;
                cbCommStopBit.SelectedIndex = 1;
                cbCommParity.SelectedIndex = 0;
                cbCommPort.DropDownOpened += new EventHandler(cbCommPort_DropDownOpened);
                // The handler is also called directly so the port list is filled at load, not only
                // when the drop-down first opens.
                cbCommPort_DropDownOpened(null, null);
            }
            else
            {
                // Items are compared as strings, for example 9600 to "9600". If no item matches,
                // the box is left with no selection.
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
                // btOK_Click stores only the first letter of the parity name, so the letter is
                // turned back into the full list entry here. Any other value passes through
                // unchanged and matches only if it is already a full name.
                string parity = configData.portInfo.portParity;
                switch (parity)
                {
                    case "N":
                        parity = "NONE";
                        break;
                    case "O":
                        parity = "ODD";
                        break;
                    case "E":
                        parity = "EVEN";
                        break;
                    default:
                        break;
                }
                foreach (var item in cbCommParity.Items)
                {
                    if (item.ToString() == parity)
                    {
                        cbCommParity.SelectedItem = item;
                    }
                }
                cbCommPort.DropDownOpened += new EventHandler(cbCommPort_DropDownOpened);
                cbCommPort_DropDownOpened(null, null);
            }
        }
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText(className + ".PortSet");
            LanguageHelper.SetLanguage(this.GridPortSet.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
            noPort = LanguageHelper.GetText(className + ".noPort");
            selectPortErr = LanguageHelper.GetText(className + ".selectPortErr");
        }
        #endregion
        private void cbCommPort_DropDownOpened(object sender, EventArgs e)
        {
            // Keeps the user's current choice across refreshes; at load nothing is selected yet,
            // so the saved port name is used.
            string portName = (cbCommPort.SelectedItem == null) ? configData.portInfo.portName : cbCommPort.SelectedItem.ToString();
            string[] _pPortNames = SerialPort.GetPortNames();
            Array.Sort(_pPortNames);
            cbCommPort.ItemsSource = _pPortNames;
            // With no ports found, the dialog warns and leaves the list empty with nothing
            // selected.
            if (cbCommPort.Items.Count == 0)
            {
                MessageBox.Show(noPort, "Warning");
                return;
            }
            // The first port is the fallback. The port chosen so far (at first the saved port name)
            // replaces it only when that port is still present.
            cbCommPort.SelectedIndex = 0;
            foreach (var item in cbCommPort.Items)
            {
                if(item.ToString() == portName)
                {
                    cbCommPort.SelectedItem = item;
                }
            }
        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ports are queried again because a device can be unplugged after the list was
                // filled.
                string[] _pPortNames = SerialPort.GetPortNames();
                if (_pPortNames.Count() == 0)
                {
                    MessageBox.Show(noPort, "Warning");
                    return;
                }
                else
                {
                    if (cbCommPort.SelectedItem != null)
                    {
                        if (!_pPortNames.Contains(cbCommPort.SelectedItem.ToString())) //串口选择错误
                        {
                            MessageBox.Show(selectPortErr, "Warning");
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show(selectPortErr, "Warning");
                        return;
                    }
                }
                // Reached only when a port is selected and that port is currently present.
                configData.portInfo.portName = cbCommPort.SelectedItem.ToString();
                configData.portInfo.portBaud = Common.ToInt(cbCommBaud.SelectedItem);
                configData.portInfo.portDataBit = Common.ToInt(cbCommDataBit.SelectedItem);
                configData.portInfo.portStopBit = Common.ToInt(cbCommStopBit.SelectedItem);
                // "NONE", "ODD" and "EVEN" are stored as "N", "O" and "E", which InitWin maps
                // back.
                configData.portInfo.portParity = cbCommParity.SelectedItem.ToString().Substring(0, 1);
                NetConfigFile.ConfigPortWrite(configData);
                this.Close();
            }
            catch (Exception ex)
            {
                // On any error the dialog stays open; the message is shown and logged with the
                // method name and the current time.
                MessageBox.Show(ex.Message);
                string methodName = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the window handle exists, which icon removal needs.
            IconHelper.RemoveIcon(this);
        }
    }
}
