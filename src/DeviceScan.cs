/*
 * Checks each device listed in MainWindow.curConfigData by sending one Modbus read to its address
 * over the serial port described in the same config. InitWin opens the port and starts a 100 ms
 * timer. Each tick sends a read for the device at curDeviceIndex, and ackState records the answer,
 * appends a line to the log box, moves the progress bar and advances the index. When every device
 * is done a stopwatch starts and the window closes about a second later. A port that fails to open
 * ends the scan with a message box.
 */
using BeldeRio.Comnunication;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace BeldeRio
{
    /// <summary>
    /// DeviceScan.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceScan : Window
    {
        DispatcherTimer Timer;
        Stopwatch watch;
        private int curDeviceIndex = 0;
        private string className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Result of Newsletter.open: empty means the port opened, and any other text is shown by
        /// tick as the error.
        /// </summary>
        private string portOpenRet = "";
        /// <summary>
        /// Failed replies still allowed for the current device before it is marked offline.
        /// </summary>
        private int rescanCnt = 3;
        private string connect_success = "连接成功";
        private string connect_failure = "连接失败";
        private string scanErr = "扫描失败！！！";

        public DeviceScan()
        {
            InitializeComponent();

            OnSetLanguage();

            InitWin();
            this.Closing += DeviceScan_Closing;
        }

        private void DeviceScan_Closing(object sender, EventArgs e)
        {
            // Stops the timer so no reads are sent after the window closes.
            Timer.IsEnabled = false;
        }

        private void InitWin()
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.1);
            Timer.Tick += tick;
            Timer.IsEnabled = true;

            watch = new Stopwatch();

            System.IO.Ports.StopBits stopBits;
            // Stop bits value 2 maps to Two; 1 and any other value fall back to One.
            switch (MainWindow.curConfigData.portInfo.portStopBit)
            {
                case 1:
                    stopBits = System.IO.Ports.StopBits.One;
                    break;
                case 2:
                    stopBits = System.IO.Ports.StopBits.Two;
                    break;
                default:
                    stopBits = System.IO.Ports.StopBits.One;
                    break;
            }

            System.IO.Ports.Parity parity;
            // Parity letters N, O and E map to None, Odd and Even; any other value becomes None.
            switch (MainWindow.curConfigData.portInfo.portParity)
            {
                case "N":
                    parity = System.IO.Ports.Parity.None;
                    break;
                case "O":
                    parity = System.IO.Ports.Parity.Odd;
                    break;
                case "E":
                    parity = System.IO.Ports.Parity.Even;
                    break;
                default:
                    parity = System.IO.Ports.Parity.None;
                    break;
            }

            PortPara portCfg = new PortPara
            {
                port = MainWindow.curConfigData.portInfo.portName,
                bandrate = MainWindow.curConfigData.portInfo.portBaud,
                dataBit = MainWindow.curConfigData.portInfo.portDataBit,
                stopBit = stopBits,
                parity = parity
            };
            portOpenRet = Newsletter.open(portCfg);

            // The bar counts devices rather than percent; the label shows the share done, so 1 of
            // 3 devices gives 33.33%.
            this.proBar.Maximum = MainWindow.curConfigData.deviceNum;
            this.proBar.Value = 0;
            this.proBarlbl.Content = ((this.proBar.Value / this.proBar.Maximum) * 100).ToString("0.00") + "%";
        }

        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText(className + ".DeviceScan");
            LanguageHelper.SetLanguage(GridDeviceScan.Children, className);

            connect_success = LanguageHelper.GetText(className + ".connect_success");
            connect_failure = LanguageHelper.GetText(className + ".connect_failure");
            scanErr = LanguageHelper.GetText(className + ".scanErr");
        }

        private void tick(object sender, EventArgs e)
        {
            // The stopwatch only runs after the last device has been handled, so this closes the
            // window a second later.
            if (watch.ElapsedMilliseconds > 1000)
            {
                watch.Stop();
                this.Close();
                return;
            }
            // A failed open is reported on the first tick and ends the scan.
            if (portOpenRet != "")
            {
                abnormal(scanErr + "\r\n" + portOpenRet);
                return;
            }

            if (curDeviceIndex < MainWindow.curConfigData.deviceNum)
            {
                // The read is sent again on every tick for the current device, because only
                // ackState moves the index; the device's disconnect counter is cleared before each
                // request.
                MainWindow.curConfigData.deviceID[curDeviceIndex].disconnectCNT = 0;
                ModbusCommand.addr = (byte)MainWindow.curConfigData.deviceID[curDeviceIndex].deviceAddress;
                ModbusCommand.read(ackState, 0, 1);
            }
            else
                watch.Start();
        }

        private void ackState(int state, int regAddr, byte[] data)
        {
            // State 0 is a valid reply, so the device is marked connected and the scan moves to
            // the next one.
            if (state == 0)
            {
                // Invoke runs the update synchronously, so the log line names the device at
                // curDeviceIndex before the index is advanced below.
                this.proBar.Dispatcher.Invoke(new Action(delegate
                {
                    //显示扫描进度
                    this.proBar.Value += 1;
                    this.proBarlbl.Content = ((this.proBar.Value / this.proBar.Maximum) * 100).ToString("0.00") + "%";
                    this.tbDeviceID.Text += MainWindow.curConfigData.deviceID[curDeviceIndex].deviceModel + "-" 
                        + MainWindow.curConfigData.deviceID[curDeviceIndex].deviceAddress + "："
                        + connect_success + "\r\n";
                    this.tbDeviceID.ScrollToEnd();
                }), null);

                MainWindow.curConfigData.deviceID[curDeviceIndex].deviceIsConnect = true;
                curDeviceIndex++;
            }
            else
            {
                // Each non-zero state uses up one retry; when the count reaches 0 the device is
                // logged and marked offline, the index advances and the count goes back to 3.
                rescanCnt--;
                if (rescanCnt <= 0)
                {
                    this.proBar.Dispatcher.Invoke(new Action(delegate
                    {
                        //显示扫描进度
                        this.proBar.Value += 1;
                        this.proBarlbl.Content = ((this.proBar.Value / this.proBar.Maximum) * 100).ToString("0.00") + "%";
                        this.tbDeviceID.Text += MainWindow.curConfigData.deviceID[curDeviceIndex].deviceModel + "-" 
                            + MainWindow.curConfigData.deviceID[curDeviceIndex].deviceAddress + "："
                            + connect_failure + "\r\n";
                        this.tbDeviceID.ScrollToEnd();
                    }), null);

                    MainWindow.curConfigData.deviceID[curDeviceIndex].deviceIsConnect = false;
                    curDeviceIndex++;
                    rescanCnt = 3;
                }
            }
        }

        /// <summary>
        /// 异常提示并关闭界面
        /// </summary>
        /// <param name="str"></param>
        private void abnormal(string str)
        {
            try
            {
                // The scan timer is stopped before the modal message so no further reads are sent
                // while it is open; an exception here is shown and logged with the method name and
                // the time.
                this.Topmost = false;
                Timer.IsEnabled = false;
                MessageBox.Show(str);
                Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                string strName = MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(strName + ": " + e.Message + "\t" + DateTime.Now.ToString());
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
