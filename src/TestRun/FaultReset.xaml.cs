/*
 * Sends a fault reset to the device chosen in a combo box and keeps that choice in static fields.
 * The combo lists every configured device as "model-address：" followed by an online or offline
 * text. FillDevices rebuilds this list each time the drop-down opens and tries to keep the earlier
 * choice. The selection handler copies the chosen device's address and model into curDeviceAddress
 * and curDeviceModel, and the reset button uses that address for Modbus. The register and value
 * written depend on whether the configuration is a servo or an inverter.
 */
using System.Reflection;
using System.Windows;
using BeldeRio.Comnunication;
using System.Windows.Controls;

namespace BeldeRio.TestRun
{
    /// <summary>
    /// FaultReset.xaml 的交互逻辑
    /// </summary>
    public partial class FaultReset : Window
    {

        #region
        /// <summary>
        /// Static, so the last chosen device stays set after the dialog closes and is shared by
        /// every instance.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;

        /// <summary>
        /// Default texts; OnSetLanguage replaces them with localized ones before the list is first
        /// filled.
        /// </summary>
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";
        #endregion
        public FaultReset()
        {
            InitializeComponent();
            OnSetLanguage();
            cbCurDevice.DropDownOpened += new System.EventHandler(cbCurDevice_DropDownOpened);
            // A null sender makes FillDevices call the selection handler directly, so the static
            // device fields are set before the user touches the list.
            cbCurDevice_DropDownOpened(null, null);

            Closing += new System.ComponentModel.CancelEventHandler(FaultReset_Closing);
        }
        #region 多语言
        /// <summary>
        /// 多语言
        /// </summary>
        public void OnSetLanguage()
        {
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");
                    
            this.Title = LanguageHelper.GetText("FaultReset.FaultReset");
            LanguageHelper.SetLanguage(this.gridFaultReset.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion
        private void FaultReset_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Empties MainWindow.FaultResetDlg when the window closes.
            MainWindow.FaultResetDlg.Clear();
        }
        private void cbCurDevice_DropDownOpened(object sender, System.EventArgs e)
        {
            FillDevices(cbCurDevice, online, offline, cbCurDevice_SelectionChanged, sender);
        }

        /// <summary>
        /// Lists the project's devices in cbCurDevice for this dialog, SoftReset, ParaReset and
        /// WaveJogRun; a null sender applies the selection through changed at once.
        /// </summary>
        internal static void FillDevices(ComboBox cbCurDevice, string online, string offline, SelectionChangedEventHandler changed, object sender)
        {
            // With no devices the list is only emptied: the handler stays attached and changed is
            // not called.
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();
                return;
            }

            // Detached while the items are rebuilt, so clearing and refilling the list does not
            // run changed with an empty or stale selection; it is attached again below.
            cbCurDevice.SelectionChanged -= changed;
            string device = "";
            string selectItem = "";
            if (cbCurDevice.SelectedItem != null)
            {
                selectItem = cbCurDevice.SelectedItem.ToString();
            }
            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                // For model "A" at address 3 this builds "A-3：", and the status text is appended
                // next.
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
                // The previous choice is restored when its "model-address：" part matches, even if
                // its online or offline suffix has changed; otherwise the selection falls back to
                // index 0.
                if (selectItem.StartsWith(device.Substring(0, device.LastIndexOf("：") + 1)))
                {
                    cbCurDevice.SelectedItem = device;
                }
            }
            // Also covers the first fill, where selectItem is empty and no item matches.
            if (cbCurDevice.SelectedItem == null)
            {
                cbCurDevice.SelectedIndex = 0;
            }
            cbCurDevice.SelectionChanged += changed;
            if (sender == null)
            {
                changed(null, null);
            }
        }

        private void cbCurDevice_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null)
            {
                return;
            }
            // SelectedIndex lines up with deviceID because FillDevices adds one item per device in
            // index order.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
        }
        /// <summary>
        /// Callback for the reset writes; the result is ignored.
        /// </summary>
        private void NULLResult(int ret)
        {
        }
        private void btFaultReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Servo writes 1 to register 0x0C01, inverter writes 0x0009 to 0x1E00, and any other
            // device type sends nothing.
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)//电机
            {
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.write(NULLResult, 0x0C01, 1);
                if (ret == "Wait")
                {
                    // While the bus reports "Wait", the method calls itself again straight away;
                    // ModbusCommand drops the pending request after five "Wait" answers, so this ends.
                    btFaultReset_Click(null, null);
                }
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)//变频器
            {
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.write(NULLResult, 0x1E00, 0x0009);
                if (ret == "Wait")
                {
                    btFaultReset_Click(null, null);
                }
            }
        }



    }
}
