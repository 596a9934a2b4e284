using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace BeldeRio.Comnunication
{
    /// <summary>
    /// Reads (currentVal from the device) or writes (savedVal to the device) the rows whose state
    /// is true when the window opens, one request per timer tick.
    /// </summary>
    public partial class ParaSynch : Window
    {
        private List<ParaTab> paras;
        private ParaOpt opt;
        private DispatcherTimer Timer = new DispatcherTimer();
        private int index = 0;              //当前参数下标
        private bool pending = false;       //请求已发出，等待回调
        // The callback runs on the serial thread and only stores its result here; tick applies it.
        private volatile bool acked = false;
        private int ackRet;
        private byte[] ackBuf;

        public ParaSynch(ref ObservableCollection<ParaTab> paras, ParaOpt opt)
        {
            InitializeComponent();
            OnSetLanguage();

            this.opt = opt;
            // The selection is taken once here; later changes to state do not affect this run.
            this.paras = (paras == null) ? new List<ParaTab>() : paras.Where(p => p.state).ToList();
            pbProgress.Maximum = this.paras.Count;
            showProgress();

            Timer.Interval = TimeSpan.FromSeconds(0.05);
            Timer.Tick += new EventHandler(tick);
            Closed += new EventHandler(ParaSynch_Closed);
            Timer.Start();
        }

        #region 多语言
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("ParaSynch.ParaSynch");
            LanguageHelper.SetLanguage(this.gridParaSynch.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

        private void ParaSynch_Closed(object sender, EventArgs e)
        {
            Timer.Stop();
        }

        private void btClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 已完成数 / 总数 与当前参数号
        /// </summary>
        private void showProgress()
        {
            pbProgress.Value = index;
            lblProgress.Content = index + " / " + paras.Count + ((index < paras.Count) ? "  " + paras[index].number : "");
        }

        private void tick(object sender, EventArgs e)
        {
            if (pending)
            {
                if (!acked)
                {
                    return;
                }
                pending = false;
                ParaTab done = paras[index];
                if (ackRet != 0)
                {
                    lbMessage.Items.Add(done.number + ": " + MsgTip.FailureGetPara + ackRet);
                }
                else if (opt == ParaOpt.READ)
                {
                    done.currentVal = done.get.convert(ackBuf);
                }
                else
                {
                    done.currentVal = done.savedVal;
                }
                index++;
                showProgress();
            }

            if (index >= paras.Count)
            {
                Timer.Stop();
                lblProgress.Content = index + " / " + paras.Count + "  " + MsgTip.SyncCompleted;
                return;
            }

            ParaTab cur = paras[index];
            string ret;
            acked = false;
            ModbusCommand.addr = (byte)ParaManage.curDeviceAddress;
            if (opt == ParaOpt.READ)
            {
                ret = ModbusCommand.read(getResult, (ushort)cur.addr, (ushort)cur.valSize);
            }
            else
            {
                ret = ModbusCommand.write(setResult, (ushort)cur.addr, valueBytes(cur.savedVal, cur.valSize));
            }
            // "Wait": the bus is busy, try again on the next tick; any other text ends the run.
            if (ret == "")
            {
                pending = true;
            }
            else if (ret != "Wait")
            {
                Timer.Stop();
                lbMessage.Items.Add(cur.number + ": " + ret);
            }
        }

        /// <summary>
        /// One register high byte first; two registers low word first, e.g. 0x12345678 gives 56 78 12 34.
        /// </summary>
        private static byte[] valueBytes(long val, int valSize)
        {
            if (valSize == 1)
            {
                return new byte[] { (byte)(val >> 8), (byte)val };
            }
            return new byte[] { (byte)(val >> 8), (byte)val, (byte)(val >> 24), (byte)(val >> 16) };
        }

        private void getResult(int ret, int regAddr, byte[] buffer)
        {
            ackRet = ret;
            ackBuf = buffer;
            acked = true;
        }

        private void setResult(int ret)
        {
            ackRet = ret;
            acked = true;
        }
    }
}
