/*
 * Lets the user edit an output pin's function and logic choices and writes both to the device over
 * Modbus. The combo boxes are filled from optDOPin's option lists. OK queues two register writes
 * and starts a 0.1 s timer whose tick sends the queue one command at a time. Each write's callback
 * restarts the timer, so the tick loop keeps going until the queue is empty; the chosen texts are
 * then copied back into optDOPin and success is shown. An error text left in msg is shown on the
 * next tick instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BeldeRio.ParameterManage;
using BeldeRio.Comnunication;
using System.Windows.Threading;
using System.Reflection;

namespace BeldeRio.TestRun
{
    /// <summary>
    /// DOSeting.xaml 的交互逻辑
    /// </summary>
    public partial class DOSeting : Window
    {
        private string msg = "";
        /// <summary>
        /// Pending register writes; tick always sends the first entry and removes it once the bus
        /// accepts it.
        /// </summary>
        private List<sendCmd> command = new List<sendCmd>();
        DO optDOPin;
        /// <summary>
        /// One-shot pacing timer: each tick stops it, and only OK_Click, a "Wait" reply or the
        /// write callback start it again.
        /// </summary>
        private DispatcherTimer Timer;

        public DOSeting(ref DO para)
        {
            InitializeComponent();
            Title = para.name;
            optDOPin = para;

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            load();
            OnSetLanguage();

            Closing += new System.ComponentModel.CancelEventHandler(DOSeting_Closing);
        }
        /// <summary>
        /// Returns keyboard focus to the main window as this dialog closes.
        /// </summary>
        private void DOSeting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();
        }

        #region 多语言
        /// <summary>
        /// 多语言
        /// </summary>
        public void OnSetLanguage()
        {
            
            this.Title = LanguageHelper.GetText("DOSeting.DOSeting");
            LanguageHelper.SetLanguage(this.gridDOSetting.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion

        private void load()
        {

            funcation.Items.Clear();
            logic.Items.Clear();

            // Only each selectItem's name is shown; OK_Click later maps the chosen text back to a
            // value.
            foreach (selectItem item in optDOPin.funSelect)
            {
                funcation.Items.Add(item.name);
            }

            foreach (selectItem item in optDOPin.logicSelect)
            {
                logic.Items.Add(item.name);
            }

            // Setting Text selects the stored current choices in the freshly filled lists.
            funcation.Text = optDOPin.fun;
            logic.Text = optDOPin.logic;
        }



        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The function register gets the value that selectItem.getValue returns for the chosen
            // text in funSelect; the logic register below follows the same rule with logicSelect.
            command.Add(new sendCmd() { addr = (ushort)optDOPin.funPara.addr, value = (ushort)selectItem.getValue(optDOPin.funSelect, funcation.Text) });
            command.Add(new sendCmd() { addr = (ushort)optDOPin.logicPara.addr, value = (ushort)selectItem.getValue(optDOPin.logicSelect, logic.Text) });
            Timer.Start();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();

            if (msg != "")
            {
                MessageBox.Show(msg);
                msg = "";
            }
            else
            {
                if (command.Count > 0)
                {
                    sendCmd cmd = command[0];
                    // The target device address is set before every write, from
                    // DIDOConfig.curDeviceAddress.
                    ModbusCommand.addr = (byte)DIDOConfig.curDeviceAddress;
                    string retstr = ModbusCommand.write(setingResult, cmd.addr, cmd.value);
                    // "Wait" leaves the command queued and retries on the next tick; any other
                    // reply removes it, and setingResult then restarts the timer.
                    if (retstr == "Wait")
                    {
                        Timer.Start();
                    }
                    else
                    {
                        command.RemoveAt(0);
                    }
                }
                else
                {                    
                    // Reached only after the queue drains with no error text set, so optDOPin's
                    // stored choices change only after the writes have gone through.
                    optDOPin.fun = funcation.Text;
                    optDOPin.logic = logic.Text;
                    MessageBox.Show(MsgTip.SettingSuccess);
                }
            }
        }

        private void setingResult(int ret)
        {
            // Restarting the timer here is what moves the send loop on; the next tick either shows
            // the error or sends the next command.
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
