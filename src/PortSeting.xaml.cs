/*
 * A WPF dialog that collects serial port settings and a Modbus address, then opens a DeviceConnect
 * window with them. port_paraInit binds the lists and selects each first item. OnSetLanguage then
 * restores the saved selections from Ini, overriding those first-item defaults. On close, the
 * selected indexes, the per-device-type baud text and the address are written back to Ini, and the
 * static baudrate is updated.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows;
using System.Reflection;

namespace BeldeRio
{
    /// <summary>
    /// PortSeting.xaml 的交互逻辑
    /// </summary>
    public partial class PortSeting : System.Windows.Window
    {
        /// <summary>
        /// The baud rate choices come from this static list.
        /// </summary>
        public static List<int> bandrate;
        /// <summary>
        /// Set to the chosen baud rate each time the dialog closes.
        /// </summary>
        public static int baudrate;
        private List<int> dataBit = new List<int> { 8, 7, 6, 5 };
        private List<int> stopBit = new List<int> { 1, 2 };
        private List<string> check = new List<string> { "NONE", "ODD", "EVEN" };
        /// <summary>
        /// Prefix for every Ini key written and read by this dialog.
        /// </summary>
        private string className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        public PortSeting()
        {
            InitializeComponent();
            // Must run before OnSetLanguage so the restored indexes apply to lists that already
            // have items.
            port_paraInit();
            OnSetLanguage();
            this.Closed += new EventHandler (PortSeting_Closed);
        }

        private void PortSeting_Closed(object sender, EventArgs e)
        {
            Ini.Write(className + "." + COM_PortCom.Name, COM_PortCom.SelectedIndex.ToString());
            Ini.Write(className+".COM_PortComText", COM_PortCom.Text);
            // The key includes MainWindow.CurDeviceType, so each device type remembers its own
            // baud text. OnSetLanguage looks it up to select the baud rate.
            Ini.Write(className + "." + MainWindow.CurDeviceType + "_defaultBuad", COM_BandrateCom.Text);
            Ini.Write(className + "." + COM_BandrateCom.Name, COM_BandrateCom.SelectedIndex.ToString());
            Ini.Write(className + "." + COM_DataCom.Name, COM_DataCom.SelectedIndex.ToString());
            Ini.Write(className + "." + COM_StopCom.Name, COM_StopCom.SelectedIndex.ToString());
            Ini.Write(className + "." + COM_CheckCom.Name, COM_CheckCom.SelectedIndex.ToString());
            byte address = 0;
            // Text that is not a number from 0 to 255 is saved as address 1; for example "300" and
            // "abc" both save 1.
            if (!byte.TryParse(MODBUS_AddrValue.Text, out address))
            {
                address = 1;
            }
            Ini.Write(className + "." + MODBUS_AddrValue.Name, address.ToString());
            baudrate = Common.ToInt(COM_BandrateCom.Text);
        }

        #region 语言切换
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("PortSeting.PortSeting");
            LanguageHelper.SetLanguage(this.GridPortSetting.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
            COM_PortCom.SelectedIndex = Common.ToInt(Ini.Read(className + "." + COM_PortCom.Name));
            COM_BandrateCom.SelectedIndex = Common.ToInt(Ini.Read(className + "." + COM_BandrateCom.Name));
            COM_DataCom.SelectedIndex = Common.ToInt(Ini.Read(className + "." + COM_DataCom.Name));
            COM_StopCom.SelectedIndex = Common.ToInt(Ini.Read(className + "." + COM_StopCom.Name));
            COM_CheckCom.SelectedIndex = Common.ToInt(Ini.Read(className + "." + COM_CheckCom.Name));
            MODBUS_AddrValue.Text = Ini.Read(className + "." + MODBUS_AddrValue.Name);
            // Selecting by the per-device baud text overrides the index restored above whenever an
            // item matches; for example a stored "9600" wins over a stored index.
            foreach (var item in COM_BandrateCom.Items)
            {
                if ((item.ToString() == Ini.Read("PortSeting." + MainWindow.CurDeviceType + "_defaultBuad")))
                {
                    COM_BandrateCom.SelectedItem = item;
                }
            }
            // Error text used by COM_Button_Click when the address is invalid.
            MsgTip.InputValid = LanguageHelper.GetText("ParameterSeting.InputValid");
        }
        #endregion

        private void port_paraInit()
        {
            COM_BandrateCom.ItemsSource = bandrate;
            COM_DataCom.ItemsSource = dataBit;
            COM_StopCom.ItemsSource = stopBit;
            COM_CheckCom.ItemsSource = check;
            COM_BandrateCom.SelectedIndex = 0;
            COM_DataCom.SelectedIndex = 0;
            COM_StopCom.SelectedIndex = 0;
            COM_CheckCom.SelectedIndex = 0;
            COM_PortCom.DropDownOpened += new EventHandler(COM_PortCom_DropDownOpened);
            // Called directly so the port list is filled at load; OnSetLanguage later replaces
            // this first-port choice with the saved index.
            COM_PortCom_DropDownOpened(null, null);
        }
        /// <summary>
        /// 打开下拉列表 触发更新 comconname.itemsource
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void COM_PortCom_DropDownOpened(object sender, EventArgs e)
        {
            // Each opening of the drop-down resets the selection to the first sorted port, so any
            // earlier choice is lost.
            string[] _pPortNames = SerialPort.GetPortNames();
            Array.Sort(_pPortNames);
            COM_PortCom.ItemsSource = _pPortNames;
            if (COM_PortCom.Items.Count == 0)
            {
                string text = LanguageHelper.GetText("PortSeting.NoPort");
                MessageBox.Show(text);
            }
            else
            {
                //选择第一个
                COM_PortCom.SelectedIndex = 0;
            }
        }
        private void COM_Button_Click(object sender, RoutedEventArgs e)
        {
            byte address = 0;
            // byte.TryParse accepts only 0 to 255; any other input clears the box, shows a message
            // and opens nothing.
            if (!byte.TryParse(MODBUS_AddrValue.Text, out address))
            {
                MODBUS_AddrValue.Text = "";
                System.Windows.MessageBox.Show(MsgTip.InputValid);
                return;
            }
            PortPara portpara = new PortPara();
            portpara.port = COM_PortCom.Text;
            portpara.bandrate = int.Parse(COM_BandrateCom.Text);
            portpara.dataBit = int.Parse(COM_DataCom.Text);
            // Removing and then inserting at index 0 moves this port to the front of the list
            // without adding a second copy.
            DeviceConnect.ListPort.Remove(portpara.port);
            DeviceConnect.ListPort.Insert(0, portpara.port);
            // Any value other than "2" is treated as one stop bit.
            if (COM_StopCom.Text == "2")
            {
                portpara.stopBit = StopBits.Two;
            }
            else
            {
                portpara.stopBit = StopBits.One;
            }
            // Text other than "ODD" or "EVEN" gives no parity.
            switch (COM_CheckCom.Text)
            {
                case "ODD":
                    portpara.parity = Parity.Odd;
                    break;
                case "EVEN":
                    portpara.parity = Parity.Even;
                    break;
                default:
                    portpara.parity = Parity.None;
                    break;
            }
            System.Windows.Window window = new DeviceConnect(portpara);
            // Closing raises PortSeting_Closed, which saves the settings and sets baudrate, before
            // the DeviceConnect window is shown.
            base.Close();
            window.Show();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
