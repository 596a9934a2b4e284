using System.Reflection;
using System.Windows;
using BeldeRio.Comnunication;
using System.Windows.Controls;

namespace BeldeRio.TestRun
{
    /// <summary>
    /// SoftReset.xaml 的交互逻辑
    /// </summary>
    public partial class SoftReset : Window
    {
        /// <summary>
        /// The servo drive's software-reset register and the value that starts the reset. Neither is
        /// among the registers this program uses elsewhere (its other servo command registers are
        /// 0x0C01 fault reset and 0x0C07 emergency stop, both written with 1): check them against the
        /// drive's register table.
        /// </summary>
        private const ushort SOFT_RESET_REG = 0x0C00;      // 驱动器寄存器: 软件复位
        private const ushort SOFT_RESET_VALUE = 0x0001;

        #region
        /// <summary>
        /// Static, so the last selected device address and model remain in place after this dialog
        /// is closed and reopened.
        /// </summary>
        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;

        private string disConnect = "设备未连接！！！";
        private string online = "在线";
        private string offline = "离线";
        #endregion
        public SoftReset()
        {
            InitializeComponent();
            OnSetLanguage();
            cbCurDevice.DropDownOpened += new System.EventHandler(cbCurDevice_DropDownOpened);
            cbCurDevice_DropDownOpened(null, null);

            Closing += new System.ComponentModel.CancelEventHandler(SoftReset_Closing);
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

            this.Title = LanguageHelper.GetText("SoftReset.SoftReset");
            LanguageHelper.SetLanguage(this.gridSoftReset.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion
        private void SoftReset_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clears the owner's dialog reference so that a new SoftReset can be opened later.
            MainWindow.SoftResetDlg.Clear();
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
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
        }
        /// <summary>
        /// The write result is not used.
        /// </summary>
        private void NULLResult(int ret)
        {
        }
        private void btSoftReset_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //软件复位只用于伺服
            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(NULLResult, SOFT_RESET_REG, SOFT_RESET_VALUE);
            if (ret == "Wait")
            {
                btSoftReset_Click(null, null);
            }
        }
    }
}
