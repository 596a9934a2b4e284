/*
 * Lets the user edit one input or output pin's function, logic level, on time and off time and
 * writes them to the device over Modbus. The constructor takes an INPUT or an OUTPUT; every step
 * uses optDIPin when it is non-null and optDOPin otherwise. OK runs paraCheck, which checks both
 * times against their parameter ranges, fills a queue of up to four register writes and then
 * starts a 0.1 s timer. Each tick sends the first queued write, and the write callback restarts
 * the timer until the queue is empty. The entered values are then copied back into the pin and
 * success is shown, while failures surface through msg on the next tick.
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
    /// INPUTSeting.xaml 的交互逻辑
    /// </summary>
    public partial class INPUTSeting : Window
    {
        private string msg = "";
        /// <summary>
        /// Filled by paraCheck in the order function, logic, on time, off time, and drained from
        /// the front by tick.
        /// </summary>
        private List<sendCmd> command = new List<sendCmd>();
        INPUT optDIPin;
        OUTPUT optDOPin;
        /// <summary>
        /// Logic choices built in load: Logic_0 maps to 0 (low) and Logic_1 to 1 (high).
        /// </summary>
        private List<selectItem> list = new List<selectItem>();
        private DispatcherTimer Timer;
        /// <summary>
        /// Register whose value paraCheck changes by setting or clearing the bits given by the
        /// pin's logicSelect.
        /// </summary>
        ParaTab inputLogicPara;
        /// <summary>
        /// An int, so the value passed in is copied here; it is the base for every logic write this
        /// dialog queues.
        /// </summary>
        int inputLogic;

        public INPUTSeting(ref INPUT input, ref OUTPUT output, ref ParaTab logicpara, ref int logicval)
        {
            InitializeComponent();
            optDIPin = input;
            optDOPin = output;
            inputLogicPara = logicpara;
            inputLogic = logicval;
            // When input is null, output must be non-null, or setting Title throws.
            if (optDIPin != null)
            {
                Title = optDIPin.name;
            }
            else
            {
                Title = optDOPin.name;
            }

            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            load();
            OnSetLanguage();

            Closing += new System.ComponentModel.CancelEventHandler(INPUTSeting_Closing);
        }
        private void INPUTSeting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).Focus();
        }

        #region 多语言
        /// <summary>
        /// 多语言
        /// </summary>
        public void OnSetLanguage()
        {
            // These texts are assigned into MsgTip and later read by paraCheck and tick.
            MsgTip.ValueOutOfRange = LanguageHelper.GetText("INPUTSeting.ValueOutOfRange");
            MsgTip.ErrorInput = LanguageHelper.GetText("INPUTSeting.ErrorInput");
            MsgTip.SettingSuccess = LanguageHelper.GetText("INPUTSeting.SettingSuccess");
            LanguageHelper.SetLanguage(this.gridDISetting.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion

        private void load()
        {

            funcation.Items.Clear();
            logic.Items.Clear();
            if (optDIPin != null)
            {
                foreach (selectItem item in optDIPin.funSelect)
                {
                    funcation.Items.Add(item.name);
                }
            }
            else
            {
                foreach (selectItem item in optDOPin.funSelect)
                {
                    funcation.Items.Add(item.name);
                }
            }
            // Added to the list field, which paraCheck uses to turn the chosen logic text back
            // into 0 or 1.
            list.Add(new selectItem() { name = LanguageHelper.GetText("IOConfig.Logic_0"), value = 0 });
            list.Add(new selectItem() { name = LanguageHelper.GetText("IOConfig.Logic_1"), value = 1 });
            foreach (selectItem item in list)
            {
                logic.Items.Add(item.name);
            }
            if (optDIPin != null)
            {
                funcation.Text = optDIPin.fun;
                logic.Text = optDIPin.logic;
                // The times start as their current values, so pressing OK without edits writes the
                // same numbers again.
                ontime.Text = optDIPin.ontime.ToString();
                offtime.Text = optDIPin.offtime.ToString();
            }
            else
            {
                funcation.Text = optDOPin.fun;
                logic.Text = optDOPin.logic;
                ontime.Text = optDOPin.ontime.ToString();
                offtime.Text = optDOPin.offtime.ToString();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless every field passes; paraCheck shows its own message on
            // failure.
            if (paraCheck())
            {
                Timer.Start();
            }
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
                // A "Wait" reply keeps the command at the front for the next tick; otherwise it is
                // dropped and setingResult restarts the timer.
                if (command.Count > 0)
                {
                    sendCmd cmd = command[0];
                    // The target address comes from IOConfig.curDeviceAddress and is set before
                    // each write.
                    ModbusCommand.addr = (byte)IOConfig.curDeviceAddress;
                    string retstr = ModbusCommand.write(setingResult, cmd.addr, cmd.value);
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
                    // Reached only after the queue drains with no error text set; Int32.Parse
                    // reads the texts that paraCheck accepted as ushort values.
                    if (optDIPin != null)
                    {
                        optDIPin.fun = funcation.Text;
                        optDIPin.logic = logic.Text;
                        optDIPin.ontime = Int32.Parse(ontime.Text);
                        optDIPin.offtime = Int32.Parse(offtime.Text);
                    }
                    else
                    {
                        optDOPin.fun = funcation.Text;
                        optDOPin.logic = logic.Text;
                        optDOPin.ontime = Int32.Parse(ontime.Text);
                        optDOPin.offtime = Int32.Parse(offtime.Text);
                    }
                    MessageBox.Show(MsgTip.SettingSuccess);
                }
            }
        }

        private void setingResult(int ret)
        {
            // Restarting the timer here is what moves the send loop on after a write; a nonzero
            // ret becomes the error text for the next tick.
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
        private bool paraCheck()
        {
            try
            {
                ushort val1, val2;
                int logicVal;
                int logicValue;
                // Cleared first, so a second OK builds a fresh queue instead of adding to the old
                // one.
                command.Clear();
                if (optDIPin != null)
                {
                    // Each failed check shows the parameter name with the reason, puts the stored
                    // value back into the box and returns false before anything is queued.
                    if (!ushort.TryParse(ontime.Text, out val1))
                    {
                        MessageBox.Show(optDIPin.ontimePara.name + "：" + MsgTip.ErrorInput);
                        ontime.Text = optDIPin.ontime.ToString();
                        return false;
                    }
                    // The bounds are inclusive, so a value equal to minVal or maxVal passes. Text
                    // such as "-1" or "70000" already fails TryParse for ushort and gets the
                    // input-error message, not the range one.
                    if ((val1 > optDIPin.ontimePara.maxVal) || (val1 < optDIPin.ontimePara.minVal))
                    {
                        MessageBox.Show(optDIPin.ontimePara.name + "：" + MsgTip.ValueOutOfRange);
                        ontime.Text = optDIPin.ontime.ToString();
                        return false;
                    }
                    if (!ushort.TryParse(offtime.Text, out val2))
                    {
                        MessageBox.Show(optDIPin.offtimePara.name + "：" + MsgTip.ErrorInput);
                        offtime.Text = optDIPin.offtime.ToString();
                        return false;
                    }
                    if ((val2 > optDIPin.offtimePara.maxVal) || (val2 < optDIPin.offtimePara.minVal))
                    {
                        MessageBox.Show(optDIPin.offtimePara.name + "：" + MsgTip.ValueOutOfRange);
                        offtime.Text = optDIPin.offtime.ToString();
                        return false;
                    }
                    // The function write uses the value that selectItem.getValue returns for the
                    // chosen text in funSelect.
                    command.Add(new sendCmd() { addr = (ushort)optDIPin.funPara.addr, value = (ushort)selectItem.getValue(optDIPin.funSelect, funcation.Text) });
                    logicVal = selectItem.getValue(list, logic.Text);
                    // logicSelect is parsed as a bit mask: low clears those bits in inputLogic and
                    // high sets them. With inputLogic 5 and mask 4, low sends 1 and high sends 5.
                    // Any other logicVal adds no logic write.
                    if (logicVal == 0)//低电平
                    {
                        command.Add(new sendCmd() { addr = (ushort)inputLogicPara.addr, value = (ushort)(inputLogic & (~int.Parse(optDIPin.logicSelect))) });
                    }
                    else if (logicVal == 1)//高电平
                    {
                        command.Add(new sendCmd() { addr = (ushort)inputLogicPara.addr, value = (ushort)(inputLogic | int.Parse(optDIPin.logicSelect)) });
                    }
                    // The times are written as the ushort values checked above.
                    command.Add(new sendCmd() { addr = (ushort)optDIPin.ontimePara.addr, value = val1 });
                    command.Add(new sendCmd() { addr = (ushort)optDIPin.offtimePara.addr, value = val2 });
                }
                else
                {
                    // The output branch applies the same checks and the same queue order to
                    // optDOPin's parameters.
                    if (!ushort.TryParse(ontime.Text, out val1))
                    {
                        MessageBox.Show(optDOPin.ontimePara.name + "：" + MsgTip.ErrorInput);
                        ontime.Text = optDOPin.ontime.ToString();
                        return false;
                    }
                    if ((val1 > optDOPin.ontimePara.maxVal) || (val1 < optDOPin.ontimePara.minVal))
                    {
                        MessageBox.Show(optDOPin.ontimePara.name + "：" + MsgTip.ValueOutOfRange);
                        ontime.Text = optDOPin.ontime.ToString();
                        return false;
                    }
                    if (!ushort.TryParse(offtime.Text, out val2))
                    {
                        MessageBox.Show(optDOPin.offtimePara.name + "：" + MsgTip.ErrorInput);
                        offtime.Text = optDOPin.offtime.ToString();
                        return false;
                    }
                    if ((val2 > optDOPin.offtimePara.maxVal) || (val2 < optDOPin.offtimePara.minVal))
                    {
                        MessageBox.Show(optDOPin.offtimePara.name + "：" + MsgTip.ValueOutOfRange);
                        offtime.Text = optDOPin.offtime.ToString();
                        return false;
                    }
                    command.Add(new sendCmd() { addr = (ushort)optDOPin.funPara.addr, value = (ushort)selectItem.getValue(optDOPin.funSelect, funcation.Text) });
                    logicValue = selectItem.getValue(list, logic.Text);
                    if (logicValue == 0)//低电平
                    {
                        // Same bit rule as for an input, with the mask taken from
                        // optDOPin.logicSelect.
                        command.Add(new sendCmd() { addr = (ushort)inputLogicPara.addr, value = (ushort)(inputLogic & (~int.Parse(optDOPin.logicSelect))) });
                    }
                    else if (logicValue == 1)//高电平
                    {
                        command.Add(new sendCmd() { addr = (ushort)inputLogicPara.addr, value = (ushort)(inputLogic | int.Parse(optDOPin.logicSelect)) });
                    }
                    command.Add(new sendCmd() { addr = (ushort)optDOPin.ontimePara.addr, value = val1 });
                    command.Add(new sendCmd() { addr = (ushort)optDOPin.offtimePara.addr, value = val2 });
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // Any exception here, such as a logicSelect that int.Parse rejects, is logged and
                // makes OK send nothing.
                Ini.WriteLog("paraCheck: " + ex.Message + "\t" + DateTime.Now.ToString());
                return false;
            }
        }
    }
}
