/*
 * Window for restoring a drive's factory parameters. The device combo box is filled through
 * FaultReset.FillDevices, and each selection copies that device's address and model into static
 * fields. A click checks that a device is chosen and that its motor is not running and its servo
 * is not on. It then sets ModbusCommand.addr and writes the reset value to the register for the
 * configured device type. Closing the window clears MainWindow.ParaResetDlg.
 */
using System.Reflection;
using System.Windows;
using BeldeRio.Comnunication;
using System.Windows.Controls;

namespace BeldeRio.TestRun
{
    /// <summary>
    /// ParaReset.xaml 的交互逻辑
    /// </summary>
    public partial class ParaReset : Window
    {
        /// <summary>
        /// The drives' restore-factory-parameters registers and the values that start the restore.
        /// None of them is among the registers this program uses elsewhere: check them against each
        /// drive's register table.
        /// </summary>
        private const ushort SERVO_PARA_RESET_REG = 0x0C02;      // 伺服驱动器寄存器: 恢复出厂参数
        private const ushort SERVO_PARA_RESET_VALUE = 0x0001;
        private const ushort INVERTER_PARA_RESET_REG = 0x1E00;   // 变频器命令寄存器 (5-8 运行, 9 故障复位)
        private const ushort INVERTER_PARA_RESET_VALUE = 0x000A; // 命令: 恢复出厂参数

        #region
        /// <summary>
        /// Static, so every ParaReset window shares them; only cbCurDevice_SelectionChanged sets
        /// them, and the reset write goes to this address.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;

        /// <summary>
        /// Defaults that OnSetLanguage replaces in the constructor.
        /// </summary>
        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";
        #endregion
        public ParaReset()
        {
            InitializeComponent();
            // Runs before the first fill so FillDevices gets the translated online and offline
            // labels.
            OnSetLanguage();
            cbCurDevice.DropDownOpened += new System.EventHandler(cbCurDevice_DropDownOpened);
            // Fills the list once at start with a null sender, and again each time the drop-down
            // opens.
            cbCurDevice_DropDownOpened(null, null);

            Closing += new System.ComponentModel.CancelEventHandler(ParaReset_Closing);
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
            // Writes a shared static text that btParaReset_Click later shows when it refuses a
            // reset.
            MsgTip.NonFactoryReset = LanguageHelper.GetText("ParaManage.NonFactoryReset");

            this.Title = LanguageHelper.GetText("ParaReset.ParaReset");
            // Translates the grid's child controls, keyed by the class name "ParaReset".
            LanguageHelper.SetLanguage(this.gridParaReset.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion
        private void ParaReset_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears the owner's dialog reference so that a new ParaReset can be opened later.
            MainWindow.ParaResetDlg.Clear();
        }
        private void cbCurDevice_DropDownOpened(object sender, System.EventArgs e)
        {
            FaultReset.FillDevices(cbCurDevice, online, offline, cbCurDevice_SelectionChanged, sender);
        }

        private void cbCurDevice_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (cbCurDevice.SelectedItem == null)
            {
                return;
            }
            // The combo box's SelectedIndex is used directly as the index into deviceID.
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
        }
        /// <summary>
        /// The write result is not used.
        /// </summary>
        private void NULLResult(int ret)
        {
        }
        private void btParaReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // -1 means no device is selected, for example when the list is empty.
            if (cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            // Refused while the chosen device has its motor running or servo on.
            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].MotorState ||
                MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].Servo_On)
            {
                MessageBox.Show(MsgTip.NonFactoryReset);
                return;
            }
            // Device type comes from the global config, not from the chosen device; for any other
            // type, nothing is sent.
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)//电机
            {
                // The byte cast keeps only the low 8 bits of the address.
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.write(NULLResult, SERVO_PARA_RESET_REG, SERVO_PARA_RESET_VALUE);
                if (ret == "Wait")
                {
                    // On "Wait" the handler calls itself, repeating every check and the write
                    // until write returns something else.
                    btParaReset_Click(null, null);
                }
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)//变频器
            {
                ModbusCommand.addr = (byte)curDeviceAddress;
                string ret = ModbusCommand.write(NULLResult, INVERTER_PARA_RESET_REG, INVERTER_PARA_RESET_VALUE);
                if (ret == "Wait")
                {
                    btParaReset_Click(null, null);
                }
            }
        }
    }
}
