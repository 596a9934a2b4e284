/*
 * Edits one DI pin's function, logic and filter time, then writes them to the device. OK validates
 * the input and queues three register writes, and a 0.1 s timer sends them one at a time. Each
 * result is returned through setingResult, which restarts the timer. When the queue is empty, the
 * new values are copied into the shared DI object.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using BeldeRio.ParameterManage;
using BeldeRio.Comnunication;

namespace BeldeRio.TestRun
{
    /// <summary>
    /// DISeting.xaml 的交互逻辑
    /// </summary>
    public partial class DISeting : Window
    {
        /// <summary>
        /// Same object as the DIDOConfig grid row, so the copies made at the end of tick show
        /// there.
        /// </summary>
        private DI optDIPin;
        private System.Windows.Threading.DispatcherTimer Timer;

        public DISeting(ref DI di)
        {
            InitializeComponent();
            Title = di.name;
            optDIPin = di;
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();
            // The pin name set as title above is replaced by OnSetLanguage.
            load();

            OnSetLanguage();
            Closing += new System.ComponentModel.CancelEventHandler(this.DISeting_Closing);
        }

        private void DISeting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (App.Current.MainWindow as MainWindow).Focus();
        }

        public void OnSetLanguage()
        {
            // Static message text, set here for use by paraCheck.
            MsgTip.TimeErrorInput = LanguageHelper.GetText("DISeting.TimeErrorInput");

            this.Title = LanguageHelper.GetText("DISeting.DISeting");
            LanguageHelper.SetLanguage(this.gridDISetting.Children, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }

        private string msg = "";

        private void load()
        {
            funcation.Items.Clear();
            logic.Items.Clear();

            foreach (var item in optDIPin.funSelect)
            {
                funcation.Items.Add(item.name);
            }

            foreach (var item in optDIPin.logicSelect)
            {
                logic.Items.Add(item.name);
            }

            funcation.Text = optDIPin.fun;
            logic.Text = optDIPin.logic;
            timer.Text = optDIPin.time.ToString();
        }

        private List<sendCmd> command = new List<sendCmd>();
        /// <summary>
        /// Rebuilds the write queue and reports whether it is ready. The time must parse as a
        /// ushort, which rejects negatives and values over 65535, and must lie within timePara's
        /// limits. With limits of 0 to 10000, "20000" is rejected and the box is cleared. A null
        /// parameter throws, is logged and returns false.
        /// </summary>
        private bool paraCheck()
        {
            try
            {
                command.Clear();

                ushort val;
                if (!ushort.TryParse(timer.Text, out val) || val > optDIPin.timePara.maxVal || val < optDIPin.timePara.minVal)
                { 
                    MessageBox.Show(MsgTip.TimeErrorInput);
                    timer.Text = "";
                    return false;
                }

                // The writes go out in this order: function, logic, filter time. An option name
                // that is not found in the list goes through getValue's own result.
                command.Add(new sendCmd { addr = (ushort)optDIPin.funPara.addr, value = (ushort)selectItem.getValue(optDIPin.funSelect, funcation.Text)});
                command.Add(new sendCmd { addr = (ushort)optDIPin.logicPara.addr, value = (ushort)selectItem.getValue(optDIPin.logicSelect, logic.Text)});
                command.Add(new sendCmd { addr = (ushort)optDIPin.timePara.addr, value = val });

                return true;
            }
            catch (Exception ex)
            {
                Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                return false;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (paraCheck())
            {
                // The timer starts only when the whole queue was built.
                Timer.Start();
            }
        }

        private void tick(object sender, EventArgs e)
        {
            //发送参数到下位机
            Timer.Stop();
            // An error shown here does not restart the timer, so the remaining writes are dropped
            // and the DI object keeps its old values. Pressing OK again rebuilds the full queue.
            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
                return;
            }
            //如果队列有可操作对象
            if (command.Count > 0)
            {
                sendCmd t = command[0];
                ModbusCommand.addr = (byte)DIDOConfig.curDeviceAddress;

                // "Wait" keeps the write queued and retries it next tick. Any other result removes
                // it and waits for setingResult.
                string ret = ModbusCommand.write(this.setingResult, t.addr, t.value);
                if (ret == "Wait")
                {
                    Timer.Start();
                    return;
                }
                else
                {
                    command.RemoveAt(0);
                    return;
                }
            }


            // Reached only with an empty queue and no pending error. The time text already passed
            // validation in paraCheck.
            optDIPin.fun = funcation.Text;
            optDIPin.logic = logic.Text;
            optDIPin.time = int.Parse(timer.Text);

            MessageBox.Show(MsgTip.SettingSuccess);
        }

        /// <summary>
        /// The timer is restarted before msg is set, so the next tick sees the error and shows it.
        /// </summary>
        private void setingResult(int ret)
        {
            Timer.Start();
            if (ret != 0)
            {
                msg = MsgTip.FailureGetPara + ret.ToString();
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
