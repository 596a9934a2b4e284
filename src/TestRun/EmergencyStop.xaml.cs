/*
 * Sends a single stop write to the device and closes the dialog once the device confirms it. The
 * button writes 1 to register 3079. The write callback records success or failure and then starts
 * a 0.1 s timer, so the result is handled on a tick. On success the tick shows the success text
 * and closes the window; on failure it shows the error and keeps the dialog open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BeldeRio.Comnunication;


namespace BeldeRio.TestRun
{
    /// <summary>
    /// EmergencyStop.xaml 的交互逻辑
    /// </summary>
    public partial class EmergencyStop : Window
    {
        private string msg = "";
        private DispatcherTimer Timer;
        /// <summary>
        /// Set by setingResult; tick uses it to choose between closing the window and only showing
        /// the message.
        /// </summary>
        private bool result = false;

        public EmergencyStop(string titel, string note, string number)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            InitializeComponent();
            OnSetLanguage();
        }

        #region 多语言
        /// <summary>
        /// 多语言
        /// </summary>
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("EmergencyStop.EmergencyStop");
            button1.Content = LanguageHelper.GetText("EmergencyStop.button1");
            button.Content = LanguageHelper.GetText("EmergencyStop.button");
        }
        #endregion

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            ushort cmd = 3079;
            // A "Wait" reply calls this method again at once, so the write is retried with no
            // delay.
            string retstr = ModbusCommand.write(setingResult, cmd, 1);
            if (retstr == "Wait")
            {
                Stop_Click(null, null);
            }
        }

        private void setingResult(int ret)
        {
            // The message box and the closing are left to the timer tick rather than done inside
            // the callback.
            Timer.Start();
            if (ret == 0)
            {
                result = true;
                msg = MsgTip.ParaSettingSuccess;
            }
            else
            {
                result = false;
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
        }

        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();

            if (result)
            {
                windosClose();
            }
            else
            {
                MessageBox.Show(msg);
                msg = "";
            }
        }

        private void windosClose()
        {
            if (msg != null && msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
            }
            Timer = null;
            this.Close();
        }
    }
}
