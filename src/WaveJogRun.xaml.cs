using BeldeRio.Comnunication;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BeldeRio {
    /// <summary>
    /// WaveJogRun.xaml 的交互逻辑
    /// 伺服JOG运行: press and hold reverse or forward; release, leaving the window and closing stop.
    /// </summary>
    public partial class WaveJogRun : Window {
        /// <summary>
        /// The servo drive's JOG register and its values. Only the register and the stop value are
        /// used elsewhere in this program: 0x1404 is the drive's test-run mode register, and 0 stops
        /// it (as in InertiaIdentify and GainAdjustPage).
        /// The forward and reverse values are placeholders: check them against the drive's register table.
        /// </summary>
        private const ushort SERVO_JOG_REG = 0x1404;        // 驱动器寄存器: 伺服试运行模式
        private const ushort SERVO_JOG_STOP = 0x0000;       // JOG停止
        private const ushort SERVO_JOG_FORWARD = 0x0001;    // JOG正转
        private const ushort SERVO_JOG_REVERSE = 0x0002;    // JOG反转

        public static string curDeviceModel = "";
        public static int curDeviceAddress = 0;
        string disConnect = "设备未连接！！！";
        string online = "在线";
        string offline = "离线";

        public WaveJogRun() {
            InitializeComponent();
            this.MouseUp += MouseUp_Click;
            this.MouseLeave += WaveJogRun_MouseLeave;
            OnSetLanguage();
            cbCurDevice.DropDownOpened += cbCurDevice_DropDownOpened;
            cbCurDevice_DropDownOpened(null, null);
            Closing += WaveJogRun_Closing;
        }

        public void OnSetLanguage() {
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            this.Title = LanguageHelper.GetText("WaveJogRun.WaveJogRun");
            LanguageHelper.SetLanguage(gridJog.Children, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }

        private void WaveJogRun_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            this.MouseUp -= MouseUp_Click;
            this.MouseLeave -= WaveJogRun_MouseLeave;
            // 关闭时停止JOG
            MouseUp_Click(null, null);
            (Application.Current.MainWindow as MainWindow).Focus();
            // Clearing the dialog reference in MainWindow lets a later request open a new jog window.
            MainWindow.ServoJogDlg.Clear();
        }

        private void cbCurDevice_DropDownOpened(object sender, EventArgs e) {
            TestRun.FaultReset.FillDevices(cbCurDevice, online, offline, cbCurDevice_SelectionChanged, sender);
        }

        private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (cbCurDevice.SelectedItem == null) {
                return;
            }
            curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
        }

        private void WaveJogRun_MouseLeave(object sender, MouseEventArgs e) {
            // Leaving the window sends the same stop write as a mouse release, so the motor does
            // not keep jogging when the button is released outside the window.
            MouseUp_Click(null, null);
        }

        /// <summary>
        /// True when a device is selected and online; shows disConnect otherwise.
        /// </summary>
        private bool deviceOnline() {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1) {
                MessageBox.Show(disConnect);
                return false;
            }
            //判断设备是否处于在线状态
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect) {
                MessageBox.Show(disConnect);
                return false;
            }
            return true;
        }

        private void left_MouseDown(object sender, MouseButtonEventArgs e) {
            if (!deviceOnline()) {
                return;
            }
            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(JOGResult, SERVO_JOG_REG, SERVO_JOG_REVERSE);
            // A "Wait" reply repeats the call until the write is accepted.
            if (ret == "Wait") {
                left_MouseDown(null, null);
            }
        }

        private void right_MouseDown(object sender, MouseButtonEventArgs e) {
            if (!deviceOnline()) {
                return;
            }
            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(JOGResult, SERVO_JOG_REG, SERVO_JOG_FORWARD);
            if (ret == "Wait") {
                right_MouseDown(null, null);
            }
        }

        private void MouseUp_Click(object sender, MouseEventArgs e) {
            // The stop write is skipped silently when no drive is selected or the drive is
            // offline, because it also runs on every mouse-up and mouse-leave.
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1) {
                return;
            }
            if (!MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect) {
                return;
            }
            ModbusCommand.addr = (byte)curDeviceAddress;
            string ret = ModbusCommand.write(JOGResult, SERVO_JOG_REG, SERVO_JOG_STOP);
            if (ret == "Wait") {
                MouseUp_Click(null, null);
            }
        }

        private void JOGResult(int ret) {
        }
    }
}
