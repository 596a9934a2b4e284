/*
 * Runs a firmware update over a serial port from a WPF window. The start button validates the form
 * and asks for confirmation. It then builds an RS232 port, opens it and packs the file through
 * UpdateReady and FWPackge.bin, repacks it with bin_Xmodem at the chosen packet size, and wraps
 * everything in an Xmodem object held in update. An 80 ms timer calls update.run() on each tick
 * and shows progress. Once update.end is set, it calls update.stop until that reports done; then
 * UpdateEnd stops the timer, disposes update and the package, closes the port and unlocks the
 * settings. The stop button only sets update.end and leaves the shutdown to the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Media;
using System.Reflection;
using System.ComponentModel;
using System.Security.Cryptography;

namespace BeldeRio
{ 
    /// <summary>
    /// Firmware_Update.xaml 的交互逻辑
    /// </summary>
    public partial class FirmwareUpdate : Window
    {
        /// <summary>
        /// Payload size for the framed packing done in UpdateReady; the packet size picked by the
        /// user is applied later through bin_Xmodem.
        /// </summary>
        private const int PACKGESIZE = 512;
        /// <summary>
        /// Resolves to this class's name and is the prefix of every LanguageHelper key here, such
        /// as className + ".Prompt".
        /// </summary>
        private string className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        private WareCommunication commPort;
        private FWPackge packge;
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so its handler can update the
        /// window's controls directly.
        /// </summary>
        private System.Windows.Forms.Timer updateTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The tick handler uses this object directly, so it must be set before the first tick
        /// arrives and is nulled by UpdateEnd.
        /// </summary>
        private Update update;
        /// <summary>
        /// Being static, the size chosen in cmbPackSize is shared by every instance of the window;
        /// it is replaced from the combo box on each start.
        /// </summary>
        public static int packSize = 1024;
        public FirmwareUpdate()
        {
            InitializeComponent();
            // Ticks every 80 ms; each tick drives one step of the transfer or of its shutdown.
            updateTimer.Interval = 80;
            updateTimer.Tick += new EventHandler(updateTimer_Tick);
            OnSetLanguage();
            this.Closing += FirmwareUpdate_Closing;
        }
        /// <summary>
        /// 窗口关闭事件：提示：后台是否正在通信！
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FirmwareUpdate_Closing(object sender, CancelEventArgs e)
        {
            // The user is asked only when a port object exists and is open; otherwise the window
            // closes without a prompt.
            if (null != commPort && commPort.isOpen())
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(MsgTip.PortNonClose,MsgTip.Prompt, MessageBoxButton.YesNo,MessageBoxImage.Question);
                // Yes closes the port and lets the window close; any other answer cancels the
                // close and leaves the window as it was.
                if (result == MessageBoxResult.Yes)
                {
                    commPort.Close();
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                e.Cancel = false;
            }
        }
        /// <summary>
        /// 语言国际化设置
        /// </summary>
        public void OnSetLanguage()
        {
            // The controls inside the grid are localized first; the MsgTip strings below are
            // static, so all code reading them sees the language set here.
            LanguageHelper.SetLanguage(gridFirmwareUpdate.Children, className);
            List<string> WareTypeList = new List<string>() {
                "Universal Firmware",
                "Communication Board Firmware",
                "Control Board Firmware1",
                "Control Board Firmware2"
            };
            // This must be set before UpdateRateList is built, because it becomes entry 0, the
            // keep-the-rate choice that StartUART_Click turns into updateRate 0.
            MsgTip.RemainUnchanged = LanguageHelper.GetText(className + ".Remain Unchanged"); 
            List<string> UpdateRateList = new List<string>() { MsgTip.RemainUnchanged,
                    "460800",
                    "256000",
                    "194000",
                    "115200",
                    "57600",
                    "56000",
                    "38400",
                    "19200",
                    "14400",
                    "9600",
                    "4800",
                    "2400",
                    "1200"
            };
            this.Title = LanguageHelper.GetText(className + ".FirmwareUpdate");
            MsgTip.PortNonClose = LanguageHelper.GetText(className + ".PortNonClose");
            MsgTip.UpdateSuccess = LanguageHelper.GetText(className + ".UpdateSuccess");
            MsgTip.IsUpdateFirmWare = LanguageHelper.GetText(className + ".IsUpdateFirmWare");
            MsgTip.Prompt = LanguageHelper.GetText(className + ".Prompt");
            MsgTip.ForceStopUpdate = LanguageHelper.GetText(className + ".ForceStopUpdate");
            MsgTip.SysPrompt = LanguageHelper.GetText(className + ".SysPrompt");
            MsgTip.SystemInfo = LanguageHelper.GetText(className + ".SystemInfo");
            MsgTip.PortOpend = LanguageHelper.GetText(className + ".PortOpend");
            MsgTip.ObjFirmWare = LanguageHelper.GetText(className + ".ObjFirmWare");
            MsgTip.OccupiedSpace = LanguageHelper.GetText(className + ".OccupiedSpace");
            MsgTip.ObjFileErr = LanguageHelper.GetText(className + ".ObjFileErr");
            MsgTip.SelectPort = LanguageHelper.GetText(className + ".SelectPort");
            MsgTip.SelectBaud = LanguageHelper.GetText(className + ".SelectBaud");
            MsgTip.SelectWareType = LanguageHelper.GetText(className + ".SelectWareType");
            MsgTip.SelectUpdateRate = LanguageHelper.GetText(className + ".SelectUpdateRate");
            MsgTip.SelectAddr = LanguageHelper.GetText(className + ".SelectAddr");
            MsgTip.SelectWareFile = LanguageHelper.GetText(className + ".SelectWareFile");
            MsgTip.Pause = LanguageHelper.GetText(className + ".Pause");
            MsgTip.ForcedStopUpdate = LanguageHelper.GetText(className + ".ForcedStopUpdate");
            this.btnStartText.Text = LanguageHelper.GetText(className + ".btnStartText");
            MsgTip.OutOfTime = LanguageHelper.GetText(className + ".OutOfTime");
            MsgTip.WareMD5 = LanguageHelper.GetText(className + ".WareMD5");
            MsgTip.WareReInput = LanguageHelper.GetText(className + ".WareReInput");
            MsgTip.WareNoMD5ReTrans = LanguageHelper.GetText(className + ".WareNoMD5ReTrans");
            MsgTip.WareReTrans = LanguageHelper.GetText(className + ".WareReTrans");
            MsgTip.TypeResponseError = LanguageHelper.GetText(className + ".TypeResponseError");
            MsgTip.CheckCompleted = LanguageHelper.GetText(className + ".CheckCompleted");
            MsgTip.WareTransferring = LanguageHelper.GetText(className + ".WareTransferring");
            MsgTip.BusyWait = LanguageHelper.GetText(className + ".BusyWait");
            MsgTip.WareReDownload = LanguageHelper.GetText(className + ".WareReDownload");
            MsgTip.PackOutofLength = LanguageHelper.GetText(className + ".PackOutofLength");
            MsgTip.PackUnacceptable = LanguageHelper.GetText(className + ".PackUnacceptable");
            MsgTip.MarkZoneUndersize = LanguageHelper.GetText(className + ".MarkZoneUndersize");
            MsgTip.PackReceiveState = LanguageHelper.GetText(className + ".PackReceiveState");
            MsgTip.StoreError = LanguageHelper.GetText(className + ".StoreError");
            MsgTip.CheckFailure = LanguageHelper.GetText(className + ".CheckFailure");
            MsgTip.TransCompletedWaitExit = LanguageHelper.GetText(className + ".TransCompletedWaitExit");
            MsgTip.UpdateError = LanguageHelper.GetText(className + ".UpdateError");
            MsgTip.ForcedStopTrans = LanguageHelper.GetText(className + ".ForcedStopTrans");
            MsgTip.FuncNonSupport = LanguageHelper.GetText(className + ".FuncNonSupport");
            MsgTip.DataAddrLenMismatch = LanguageHelper.GetText(className + ".DataAddrLenMismatch");
            MsgTip.ValueIllegal = LanguageHelper.GetText(className + ".ValueIllegal");
            MsgTip.ReadWriteError = LanguageHelper.GetText(className + ".ReadWriteError");
            MsgTip.PriorTaskExist = LanguageHelper.GetText(className + ".PriorTaskExist");
            MsgTip.NonSupportWareType = LanguageHelper.GetText(className + ".NonSupportWareType");
            MsgTip.NonSupportWareBaud = LanguageHelper.GetText(className + ".NonSupportWareBaud");
            MsgTip.UnknownFunc = LanguageHelper.GetText(className + ".UnknownFunc");
            MsgTip.WarningErrorChar = LanguageHelper.GetText(className + ".WarningErrorChar"); ;
            MsgTip.ReturnErrorChar = LanguageHelper.GetText(className + ".ReturnErrorChar"); ;
            MsgTip.UpdateFinished = LanguageHelper.GetText(className + ".UpdateFinished");
            MsgTip.NormalExit = LanguageHelper.GetText(className + ".NormalExit");
            MsgTip.DataPackError = LanguageHelper.GetText(className + ".DataPackError");
            MsgTip.TransSuccess = LanguageHelper.GetText(className + ".TransSuccess");
            MsgTip.StartWareTrans = LanguageHelper.GetText(className + ".StartWareTrans");
            MsgTip.UpdateCancel = LanguageHelper.GetText(className + ".UpdateCancel");
            MsgTip.DeviceUpdating = LanguageHelper.GetText(className + ".DeviceUpdating");
            MsgTip.NonCancelUpdate = LanguageHelper.GetText(className + ".NonCancelUpdate");
            MsgTip.UserStopTrans = LanguageHelper.GetText(className + ".UserStopTrans");
            MsgTip.DeviceErrStopTrans = LanguageHelper.GetText(className + ".DeviceErrStopTrans");
            MsgTip.WareTransCompletedWaitExit = LanguageHelper.GetText(className + ".WareTransCompletedWaitExit");
            MsgTip.UpdateCompleted = LanguageHelper.GetText(className + ".UpdateCompleted");
            MsgTip.TransCompletedWaitUpdate = LanguageHelper.GetText(className + ".TransCompletedWaitUpdate");
            MsgTip.CheckOKWaitTrans = LanguageHelper.GetText(className + ".CheckOKWaitTrans");
            MsgTip.Restart = LanguageHelper.GetText(className + ".Restart");

            // The list goes through LanguageHelper before it is bound. Its order matters, because
            // StartUART_Click passes the selected index, not the text, to Xmodem as selIndex.
            LanguageHelper.SetLanguage(WareTypeList, className);
            // This reuses the drop-down handler to fill the port list at start-up; if there are no
            // ports, a message box appears while the window is being built.
            cmbPort_DropDownOpened(null, null);
            cmbPort.SelectedIndex = 0;
            // Baud choices come from MainWindow.bandrate, and the first entry is preselected.
            cmbBaud.ItemsSource = MainWindow.bandrate;
            cmbBaud.SelectedIndex = 0;
            cmbUpdateRate.ItemsSource = UpdateRateList;
            cmbWareType.ItemsSource = WareTypeList;
            cmbUpdateRate.SelectedIndex = 0;
            cmbWareType.SelectedIndex = 0;
            List<string> PackSizeList = new List<string>()
            {
                "2048",
                "1024",
                "512"
            };
            cmbPackSize.ItemsSource = PackSizeList;
            // The default packet size is the first entry, 2048.
            cmbPackSize.SelectedIndex = 0;
        }
        /// <summary>
        /// 更新，执行定时器
        /// </summary>
        private void UpdateRS232()
        {
            // This only starts the timer; update must be assigned before the first tick is
            // handled.
            updateTimer.Enabled = true;
        }
        /// <summary>
        /// 更新完成：清理资源！
        /// </summary>
        private void UpdateEnd()
        {
            try
            {
                // The timer is stopped first so that no tick reaches update after it is disposed
                // and nulled below.
                updateTimer.Enabled = false;
                if (null != update)
                {
                    update.Dispose();
                    update = null;
                }
                if (null != packge)
                {
                    packge.Dispose();
                    packge = null;
                }
                if (null != commPort)
                {
                    commPort.Close();
                    commPort = null;
                }
                // Swapping the buttons back and re-enabling the group returns the window to the
                // state it had before the start click.
                btnStopUART.Visibility = System.Windows.Visibility.Hidden;
                btnStartUART.Visibility = System.Windows.Visibility.Visible;
                WinEnable();
            }
            catch (Exception er)
            {
                // A failure during cleanup is only logged, and the steps after the failing one are
                // skipped.
                Ini.WriteLog("UpdateEnd：" + er.Message + "\t" + DateTime.Now.ToString());
            }
        }
        /// <summary>
        /// 根据运行状态与完成状态，结束更新！
        /// </summary>
        /// <param name="sender"> 定时器</param>
        /// <param name="e"></param>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            string msg = ""; bool bstate = true;
            // There are two phases. While update.end is false, each tick runs one transfer step;
            // once it is true, each tick asks update.stop to finish, retrying on later ticks while
            // stop returns false.
            if (update.end)
            {
                bool bok = update.stop(ref msg);
                if (bok)//正常结束
                {
                    // Success needs both an empty message from stop and progress at 100; anything
                    // else is shown in red as a failure.
                    if ("" == msg && 100 == update.progress)
                    {
                        msg = MsgTip.UpdateSuccess;
                    }
                    else
                    {
                        bstate = false;
                    }
                    UpdateEnd();
                }//如果没有结束则什么不操作，等待结束！
            }
            else
            {
                // Stopping and restarting the timer around run() restarts the 80 ms interval, so
                // the next tick comes a full interval after run() returns.
                updateTimer.Enabled = false;
                msg = update.run();
                updateTimer.Enabled = true;
                // A true status means the step went well, and progress goes straight to the bar
                // and label.
                if (update.status)
                {
                    Update_progressBar.Value = update.progress;
                    Update_label.Content = update.progress.ToString() + "%";
                }
                else if (100 == update.progress)//未接收到单元确认，但传输实际已经100%
                {
                    Update_progressBar.Value = 100;
                    Update_label.Content = "100%";
                    update.end = true;
                }
                else//出现错误：
                {
                    // On any other failure, end is set so that the next tick takes the stop
                    // branch, while the message from run() is shown now.
                    update.end = true;
                }
            }
            // An empty message means there is nothing to report, so quiet ticks add no line to the
            // log.
            if ("" != msg)
            {
                DispSysInfo(bstate, msg);
            }
            // The check compares against the localized success text itself, so the restart prompt
            // appears only on the success path above.
            if (MsgTip.UpdateSuccess == msg)
            {
                System.Windows.MessageBox.Show(this, MsgTip.Restart);
            }
        }
        /// <summary>
        /// 提示系统提示框：系统消息
        /// </summary>
        /// <param name="strInfo">系统消息</param>
        private void DispSysInfo(bool state, string strInfo)
        {
            DateTime now = DateTime.Now;
            // The time is built as HH:mm:ss with zero padding, so 9:05:03 becomes 09:05:03.
            string strTime = System.Convert.ToString(now.Hour, 10).PadLeft(2, '0') + ":";
            strTime += System.Convert.ToString(now.Minute, 10).PadLeft(2, '0') + ":";
            strTime += System.Convert.ToString(now.Second, 10).PadLeft(2, '0');
            // Dispatcher.Invoke lets the append work from any thread; called on the UI thread, it
            // runs at once.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Update_richTextBox.AppendText("【" + MsgTip.SystemInfo + " " + strTime + "】" + strInfo + "\r\n");
                Update_richTextBox.ScrollToEnd();
            }));
            // Foreground is set on the whole box, not on the new line, so earlier lines take the
            // color of the latest message too.
            if (state)
            {
                this.Update_richTextBox.Foreground = Brushes.Green;
            }
            else
            {
                this.Update_richTextBox.Foreground = Brushes.Red;
            }
        }
        /// <summary>
        /// 选择更新包文件：单片机程序文件.bin
        /// </summary> 
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog OpenFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            // Only .bin files are listed. The chosen path goes into tbWareFile, and nothing is
            // read until the start click.
            OpenFileDialog1.Filter = "MCU Files(*.bin)|*.bin";
            if (OpenFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.tbWareFile.Text = OpenFileDialog1.FileName;
            }
        }
        /// <summary>
        /// 更新准备；
        /// </summary>
        /// <param name="comm">通信对象</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="type">0:控制板，校验文件中的 MD5；其他：直接计算文件 MD5</param>
        /// <param name="msg">系统输出消息！</param>
        /// <returns></returns>
        private bool UpdateReady(WareCommunication comm, string filePath, byte type, ref string msg)
        {
            // The port reports success with an empty string; any other text is its error message,
            // which stays in msg while the method returns false.
            msg = comm.Open();
            if ("" == msg)
            {
                msg = MsgTip.PortOpend;
                // Packing uses the fixed 512-byte payload; the type argument selects whether bin
                // checks a hash stored inside the file.
                packge = new FWPackge(PACKGESIZE);
                if (packge.bin(filePath, type))//文件读取打包成功！
                {
                    // The message shows the file's directory from Path.GetDirectoryName, the size
                    // in bytes and the whole-file MD5.
                    msg = MsgTip.ObjFirmWare + Path.GetDirectoryName(filePath) + ": " + MsgTip.OccupiedSpace + ":（" + packge.size + "）, MD5: " + packge.MD5;
                    // The settings stay locked until UpdateEnd calls WinEnable.
                    WinDisable();
                    return true;
                }
                else
                {
                    // A packing failure closes the port just opened, so a later attempt can open
                    // it again.
                    comm.Close();
                    msg = MsgTip.ObjFileErr;
                }
            }
            return false;
        }
        /// <summary>
        /// 窗口参数设置功能：启用
        /// </summary>
        private void WinEnable()
        {
            this.gbUpdatePara.IsEnabled = true;
        }
        /// <summary>
        /// 窗口参数设置功能：禁用
        /// </summary>
        private void WinDisable()
        {
            this.gbUpdatePara.IsEnabled = false;
        }

        /// <summary>
        /// 点击：开始或停止更新！
        /// </summary>
        /// <param name="sender">开始、停止</param>
        /// <param name="e"></param>
        private void StartUART_Click(object sender, RoutedEventArgs e)
        {
            // Both are closed before either the start path or the stop path runs.
            BeldeRio.Comnunication.ModbusCommand.close();
            BeldeRio.Comnunication.Newsletter.close();
            string msg = ""; bool updateReady = false;
            System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
            // The start and stop buttons share this handler, and the sender decides which path
            // runs.
            if (btn == btnStartUART)
            {
                byte selIndex = 0;
                byte targetAddr = 0;
                int updateRate = 0;
                // Fields are checked in form order and only the first empty one is reported, both
                // in a message box and, through msg, in the log at the end.
                if ("" == cmbPort.Text)
                {
                    msg = MsgTip.SelectPort;
                    System.Windows.MessageBox.Show(msg);
                }
                else if ("" == cmbBaud.Text)
                {
                    msg = MsgTip.SelectBaud;
                    System.Windows.MessageBox.Show(msg);
                }
                else if ("" == cmbWareType.Text)
                {
                    msg = MsgTip.SelectWareType;
                    System.Windows.MessageBox.Show(msg);
                }
                else if ("" == cmbUpdateRate.Text)
                {
                    msg = MsgTip.SelectUpdateRate;
                    System.Windows.MessageBox.Show(msg);
                }
                else if ("" == tbAddress.Text)
                {
                    msg = MsgTip.SelectAddr;
                    System.Windows.MessageBox.Show(msg);
                }
                else if ("" == tbWareFile.Text)
                {
                    msg = MsgTip.SelectWareFile;
                    System.Windows.MessageBox.Show(msg);
                }
                else
                {
                    try
                    {
                        if (System.Windows.MessageBox.Show(MsgTip.IsUpdateFirmWare,
                            MsgTip.Prompt, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            return;//用户取消
                        }
                        // The ware type index goes to Xmodem as a byte: 0 for the first entry, 3
                        // for the last.
                        selIndex = (byte)cmbWareType.SelectedIndex;
                        // Index 0 is the localized keep entry, so updateRate stays 0; otherwise
                        // the text, such as "115200", is parsed.
                        if (cmbUpdateRate.SelectedIndex != 0)//更新速率：
                        {
                            updateRate = int.Parse(cmbUpdateRate.Text);
                        }
                        // A non-numeric or out-of-range address such as "300" parses to 0. Writing
                        // it back shows the user the address actually used.
                        byte.TryParse(tbAddress.Text, out targetAddr);
                        tbAddress.Text = targetAddr.ToString();
                        // The RS232 constructor parses the baud text; a parse error lands in the
                        // catch below and leaves updateReady false.
                        commPort = new RS232(cmbPort.Text, cmbBaud.Text);
                        // Type 1 makes bin skip the check of a hash stored inside the file.
                        updateReady = UpdateReady(commPort, tbWareFile.Text, 1, ref msg);
                    }
                    catch (Exception er)
                    {
                        Ini.WriteLog(er.Message + "\t" + DateTime.Now.ToString());
                    }
                }
                if (updateReady)
                {
                    try
                    {
                        UpdateRS232();
                        // TryParse writes the chosen size, e.g. 2048, into the static packSize.
                        // bin_Xmodem then replaces the 512-byte framed packets from UpdateReady
                        // with bare slices of that size.
                        int.TryParse(cmbPackSize.Text, out packSize);
                        packge.bin_Xmodem(tbWareFile.Text, packSize);
                        // The baud text is parsed again as an int, and updateRate 0 carries the
                        // keep choice.
                        update = new Xmodem(packge, commPort, selIndex, targetAddr, int.Parse(cmbBaud.Text), updateRate);
                        btnStartUART.Visibility = System.Windows.Visibility.Hidden;
                        btnStopUART.Visibility = System.Windows.Visibility.Visible;
                        // The log is cleared before the ready message below, so that message
                        // becomes its first line.
                        Update_richTextBox.Document.Blocks.Clear();
                    }
                    catch (Exception er)
                    {
                        // If setup fails after the port was opened, UpdateEnd stops the timer,
                        // releases the package and closes the port.
                        UpdateEnd();
                        Ini.WriteLog(er.Message + "\t" + DateTime.Now.ToString());
                    }
                }
                // This is also reached after a validation failure, which then shows the prompt
                // text in red.
                DispSysInfo(updateReady, msg);
            }
            else
            {
                // Any other sender is treated as the stop button.
                UpdateStop();
            }
        }
        /// <summary>
        /// 手动停止更新！
        /// </summary>
        private void UpdateStop()
        {
            System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(MsgTip.ForceStopUpdate,
                MsgTip.SysPrompt, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question);
            // Cancel, or the lack of a running transfer, does nothing. OK only flags end; the next
            // timer tick then calls stop and UpdateEnd.
            if (dr == System.Windows.Forms.DialogResult.OK && null != update)
            {
                DispSysInfo(false, MsgTip.ForcedStopUpdate);
                update.end = true;
            }
        }
        /// <summary>
        /// 端口值初始化：可用端口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbPort_DropDownOpened(object sender, EventArgs e)
        {
            // The previous selection is remembered before ItemsSource is replaced.
            string chosen = this.cmbPort.SelectedItem as string;
            //可用串口号排序
            string[] ports = SerialPort.GetPortNames();
            // The sort compares port names as text, so COM10 comes before COM3.
            Array.Sort(ports);
            this.cmbPort.ItemsSource = ports;
            if (this.cmbPort.Items.Count == 0)
            {
                // The text comes from the shared "PortSeting.NoPort" key, not from this window's
                // prefix.
                string strInfo = LanguageHelper.GetText("PortSeting.NoPort");
                System.Windows.MessageBox.Show(strInfo);
            }
            else
            {
                // The port chosen so far stays selected while it is present, else the first port.
                this.cmbPort.SelectedIndex = Math.Max(0, Array.IndexOf(ports, chosen));
            }
        }
    }
}
