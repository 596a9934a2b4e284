/*
 * Searches for a device by opening serial port and baud rate settings one at a time and sending a
 * Modbus read on each until one answers. windowInit puts the saved port and baud rate first.
 * getPortTab, or the single-setting constructor, fills the queue of settings. A 200 ms timer then
 * alternates between portOpen, which takes the next setting off the queue, and deviceConnect,
 * which polls the opened port. A reply with state 0 in ackState stops the polling and closes the
 * window, either at once or through a second timer. An empty queue or a read error ends the search
 * with a message box.
 */
using BeldeRio.Comnunication;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace BeldeRio
{


    /// <summary>
    /// DeviceConnect.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceConnect : Window
    {
        //重新扫描配置的波特率列表时使用 
        List<PortPara> portCfg;
        //尝试目标波特率的计数器
        int count;

        /// <summary>
        /// Polling timer that drives the search; DeviceConnect_Closing stops it and sets it to
        /// null.
        /// </summary>
        DispatcherTimer Timer;
        DispatcherTimer winTimer;
        /// <summary>
        /// Started once in windowInit and not restarted, so both the 1.5 s check and the 5 s check
        /// measure time since the window was built, not since the device answered.
        /// </summary>
        Stopwatch watch;
        /// <summary>
        /// False while the next queued setting still has to be opened, true while the open port is
        /// being polled; tick uses it to choose the step.
        /// </summary>
        bool connectFlag;

        public DeviceConnect()
        {
            windowInit();
            OnSetLanguage();

            getPortTab();
        }

        private void windowInit()
        {
            InitializeComponent();

            LanguageHelper.SetLanguage(GridDeviceConnect.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);

            this.Closing += DeviceConnect_Closing;

            //连接成功后的关闭计时器
            winTimer = new DispatcherTimer();
            winTimer.Interval = TimeSpan.FromSeconds(0.2);      //200ms 
            winTimer.Tick += winTimer_tick;

            watch = new Stopwatch();
            watch.Start();

            //串口轮询计时器，对每个端口及波特率进行轮询
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.2);      //200ms 
            Timer.Tick += tick;
            Timer.IsEnabled = true;

            // The Modbus slave address comes from the saved settings; deviceConnect reads it again
            // before each request.
            ModbusCommand.addr = (byte)Common.ToInt(Ini.Read("PortSeting.MODBUS_AddrValue"));
            string curPort = Ini.Read("PortSeting.COM_PortComText");
            string[] listPort = System.IO.Ports.SerialPort.GetPortNames();
            ListPort.AddRange(listPort);

            // Inserting the saved port at the front and then applying Distinct, which keeps the
            // first occurrence, moves it to the head of the list: [COM1, COM3] with saved COM3
            // becomes [COM3, COM1], so it is tried first.
            if (ListPort.Contains(curPort))
            {
                ListPort.Insert(0, curPort);
            }
            ListPort = ListPort.Distinct().ToList();

            int savedBaud = Common.ToInt(Ini.Read("PortSeting." + MainWindow.CurDeviceType + "_defaultBuad"));
            // The same step for the baud list: the saved rate goes to index 0 and its later
            // duplicate is dropped, so every port is tried at the saved rate first.
            PortSeting.bandrate.Insert(0, savedBaud);
            PortSeting.bandrate = PortSeting.bandrate.Distinct().ToList();
        }

        //关闭等待定时器，1.5s后关闭该界面
        private void winTimer_tick(object sender, EventArgs e)
        {
            //1.5s定时窗口关闭
            if (watch.ElapsedMilliseconds > 1500)
            {
                // Reached on the first tick after 1.5 s from window creation, which may be the
                // very first tick after the device answered; until then the bar keeps moving.
                watch.Stop();
                winTimer.IsEnabled = false;
                Close();
            }

            // Adds one per tick and wraps from 100 back to 0, so the bar loops while waiting.
            proBar.Dispatcher.Invoke(new Action(delegate
            {
                if (proBar.Value < 100)
                    proBar.Value += 1;
                else
                    proBar.Value = 0;
            }), null);
        }

        /// <summary>
        /// Static, so names found by earlier DeviceConnect windows stay in it; windowInit and
        /// getPortTab both append to it and then remove duplicates.
        /// </summary>
        public static List<string> ListPort = new List<string>();

        /// <summary>
        /// Used by the cancel button; shuts both the Modbus layer and the serial link before
        /// closing the window.
        /// </summary>
        public void ConnectClose()
        {
            COM_Seting.Visibility = Visibility.Visible;
            Search_Cancel.Margin = new Thickness(31, 122, 0, 0);

            ModbusCommand.close();
            Newsletter.close();
            Close();
        }

        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("DeviceConnect.DeviceConnect");
            LanguageHelper.SetLanguage(GridDeviceConnect.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        #region 自动波特率配置

        /// <summary>
        /// Tries only the given setting: no port or baud list is built, so portOpen reports
        /// NoEquipment once that one setting has failed.
        /// </summary>
        public DeviceConnect(PortPara cfg)
        {
            windowInit();

            portCfg = new List<PortPara>();
            portCfg.Add(cfg);
        }

        private void getPortTab()
        {
            // Pairs every port with every baud rate, ports in the outer loop, all at 8 data bits,
            // one stop bit and no parity; ports [COM3, COM1] with rates [9600, 19200] queue
            // COM3/9600, COM3/19200, COM1/9600, COM1/19200.
            portCfg = new List<PortPara>();

            string[] listPort = System.IO.Ports.SerialPort.GetPortNames();
            ListPort.AddRange(listPort);
            ListPort = ListPort.Distinct().ToList();

            try
            {

                //由串口列表与支持的波特率生成配置列表
                foreach (string portName in DeviceConnect.ListPort)
                {
                    foreach (int bandrate in PortSeting.bandrate)
                    {
                        portCfg.Add(new PortPara
                        {
                            port = portName,
                            bandrate = bandrate,
                            dataBit = 8,
                            stopBit = System.IO.Ports.StopBits.One,
                            parity = System.IO.Ports.Parity.None
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while building the list ends the search with the no-port message and
                // writes the reason to the log.
                abnormal(MsgTip.NoPort);
                Ini.WriteLog(("getPortTab: " + e.Message));
            }
        }

        private void tick(object sender, EventArgs e)
        {
            proBar.Dispatcher.Invoke(new Action(delegate
            {
                if (proBar.Value < 100)
                {
                    proBar.Value += 1;
                }
                else
                    proBar.Value = 0;
            }), null);

            // Each 200 ms tick does one step: open the next queued setting, or poll the port that
            // is already open.
            if (!connectFlag)
                portOpen();
            else
                deviceConnect();
        }

        private void portOpen()
        {
            if ((portCfg == null) || (portCfg.Count == 0))
            {
                abnormal(MsgTip.NoEquipment);
                return;
            }
            // An empty result from Newsletter.open means the port opened; the labels show the
            // setting even when it failed.
            string result = Newsletter.open(portCfg[0]);
            this.COM_Port.Content = portCfg[0].port;
            this.COM_Bandrate.Content = portCfg[0].bandrate.ToString();
            if (result == "")
            {
                count = 0;
                connectFlag = true;
            }
            // The head entry is dropped whether or not it opened, so each setting is tried at most
            // once and the queue moves toward the NoEquipment exit.
            portCfg.RemoveAt(0);
        }

        private void deviceConnect()
        {
            // Once count passes 6 the port is given up and closed; clearing connectFlag makes the
            // next tick open the next queued setting.
            if (count > 6)
            {
                connectFlag = false;
                ModbusCommand.close();
                Newsletter.close();
            }
            else if (count % 2 == 0)
            {
                // Requests go out only on even counts, so reads are sent at counts 0, 2, 4 and 6,
                // four tries about 400 ms apart, and the port is closed on the tick where count is
                // 7.
                ModbusCommand.addr = (byte)Common.ToInt(Ini.Read("PortSeting.MODBUS_AddrValue"));
                string result = ModbusCommand.read(ackState, 0, 1);
                // A Wait result cancels the increment below, so the same even count comes back and
                // the read is sent again on the next tick; any other non-empty result ends the
                // search with that text.
                if (result == "Wait") count--;
                else if (result != "") abnormal(result);
            }
            count++;
        }

        private void ackState(int state, int regAddr, byte[] data)
        {
            // State 0 means the device answered; other states do nothing here and the polling in
            // deviceConnect goes on.
            if (state == 0)
            {
                Timer.IsEnabled = false;
                // If the reply comes within 5 s of the window being built, closing is left to
                // winTimer; only a later reply writes the port and baud rate to the settings file
                // and closes at once.
                if (watch.ElapsedMilliseconds < 5000)
                {
                    winTimer.IsEnabled = true;
                    return;
                }

                Ini.Write("PortSeting.COM_PortComText", this.COM_Port.Content.ToString());
                Ini.Write("PortSeting." + MainWindow.CurDeviceType + "_defaultBuad", this.COM_Bandrate.Content.ToString());

                this.Dispatcher.Invoke(new Action(delegate { Close(); }), null);
            }
        }

        #endregion

        private void Search_Cancel_Click(object sender, RoutedEventArgs e)
        {
            ConnectClose();
        }

        private void COM_Seting_Click(object sender, RoutedEventArgs e)
        {
            // The settings window is created with the main window as owner, both communication
            // layers are closed, this window closes, and the new one is shown last.
            Window win = new PortSeting();
            win.Owner = (MainWindow)Application.Current.MainWindow;
            ModbusCommand.close();
            Newsletter.close();
            Close();
            win.Show();
        }


        /// <summary>
        /// 异常提示并关闭界面
        /// </summary>
        /// <param name="str"></param>
        private void abnormal(string str)
        {
            try
            {
                // Clearing Topmost keeps this window from covering the message box, and stopping
                // the polling timer keeps ticks from running while the box is open.
                this.Topmost = false;
                Timer.IsEnabled = false;
                MessageBox.Show(str);
                Close();
            }
            catch (Exception e)
            {
                Ini.WriteLog(("GetTabData: " + e.Message));
            }
        }

        private void DeviceConnect_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The polling timer is stopped on every close path, and focus then goes back to the
            // main window.
            Timer.IsEnabled = false;
            Timer = null;
            ((MainWindow)Application.Current.MainWindow).Focus();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }


    /// <summary>
    /// 串口参数设置类型 端口号、波特率、数据位、停止位、校验位
    /// </summary>
    public class PortPara
    {
        public string port { get; set; }
        public int bandrate { get; set; }
        public int dataBit { get; set; }
        public System.IO.Ports.StopBits stopBit { get; set; }
        public System.IO.Ports.Parity parity { get; set; }
    }
}
