/*
 * A WPF dialog for editing one device parameter. It shows the parameter in one of three layouts: a
 * free numeric value with its range, one list of named choices, or up to five per-digit choice
 * lists. The layout depends on which rows of the SELECTS and SELECTS_2 tables match the parameter
 * number. The constructor keeps the ParaTab and starts a 0.2 s timer; its tick builds the layout
 * in widosInit and then shows the window. OK_Click, also run by the Return key, builds the new
 * value from the controls that were filled, checks it, packs it into bytes and sends it through
 * ModbusCommand.write with setingResult as the callback. setingResult records the outcome and
 * starts a 0.3 s timer, whose tick either closes the dialog or shows the error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using BeldeRio.Comnunication;


namespace BeldeRio.ParameterManage
{
    /// <summary>
    /// ParameterSeting.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterSeting : Window
    {
        /// <summary>
        /// The parameter being edited. widosInit reads its number, auth, range and current value;
        /// OK_Click reads its limits, addr, valSize, userCnf and setCnf; setingResult writes the
        /// new currentVal back into it on success.
        /// </summary>
        ParaTab optPara = null;
        /// <summary>
        /// Choices for the single-list layout. It is non-null only when SELECTS had rows for this
        /// parameter, and OK_Click tests it first to decide that selectItemValue supplies the
        /// value.
        /// </summary>
        private List<selectItem> item;
        /// <summary>
        /// Per-digit choice lists built from SELECTS_2. Each list stays null when its BITS group
        /// had no rows, so the checks in OK_Click and select2ItemValue skip that digit.
        /// </summary>
        private List<selectItem> ge_item;
        private List<selectItem> shi_item;
        private List<selectItem> bai_item;
        private List<selectItem> qian_item;
        private List<selectItem> wan_item;
        /// <summary>
        /// Row counts per BITS label in SELECTS_2. They also act as offsets, because the groups are
        /// read as consecutive blocks in ge, shi, bai, qian, wan order. A nonzero wan_num switches
        /// all digit arithmetic from hex nibbles to decimal digits.
        /// </summary>
        private int ge_num = 0, shi_num = 0, bai_num = 0, qian_num = 0, wan_num = 0;
        /// <summary>
        /// One-shot timer that setingResult starts after a write reply; its tick decides whether to
        /// close or to report.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer Timer;
        /// <summary>
        /// One-shot timer that delays widosInit and Show until after the constructor has returned.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer Timer1;
        /// <summary>
        /// Outcome of the last write reply; tick reads it to choose between closing and showing an
        /// error.
        /// </summary>
        private bool result = false;
        /// <summary>
        /// Pending message text, where an empty string means no error. Whoever shows the message
        /// clears it again, so an old message is not shown twice.
        /// </summary>
        private string msg = "";
        /// <summary>
        /// Value built by the last OK_Click. setingResult copies it into optPara.currentVal when
        /// the device confirms the write.
        /// </summary>
        private long val;


        public ParameterSeting(ref ParaTab para)
        {
            InitializeComponent();
            // Return is caught before any control handles it, so pressing Enter anywhere in the
            // dialog acts as OK.
            PreviewKeyDown += ParameterSeting_PreviewKeyDown;

            // OnSetLanguage, called next, replaces this title with the localized dialog title.
            this.Title = para.name;
            OnSetLanguage();

            optPara = para;

            // Created stopped; only setingResult starts it, once per write reply.
            Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(0.3);
            Timer.Tick += new EventHandler(tick);
            Timer.Stop();

            Timer1 = new System.Windows.Threading.DispatcherTimer();
            Timer1.Interval = TimeSpan.FromSeconds(0.2);
            Timer1.Tick += new EventHandler(tick1);
            // The window is not shown here. tick1 shows it once widosInit has laid out the
            // controls.
            Timer1.Start();
        }

        private void tick1(object sender, EventArgs e)
        {
            // Stopped first so the init runs once.
            Timer1.Stop();

            widosInit();

            // widosInit may call windosClose, which nulls both timers and closes the window. The
            // check then skips Show for a dialog that has already been closed.
            if ((Timer != null) && (Timer1 != null))
            {
                Show();
            }
        }

        /// <summary>
        /// Copies localized message strings into the static MsgTip fields used by the handlers
        /// below. It then localizes the children of gridTab.
        /// </summary>
        public void OnSetLanguage()
        {
            MsgTip.TimeErrorInput = LanguageHelper.GetText("ParameterSeting.TimeErrorInput");
            MsgTip.ParaCannotWrite = LanguageHelper.GetText("ParameterSeting.ParaCannotWrite");
            MsgTip.InputValid = LanguageHelper.GetText("ParameterSeting.InputValid");
            MsgTip.ValueOutOfRange = LanguageHelper.GetText("ParameterSeting.ValueOutOfRange");
            MsgTip.RestartEffect = LanguageHelper.GetText("ParameterSeting.RestartEffect");
            MsgTip.StopedSetting = LanguageHelper.GetText("ParameterSeting.StopedSetting");
            this.Title = LanguageHelper.GetText("ParameterSeting.ParameterSeting");

            // The key passed is the declaring type's name, "ParameterSeting", so the text lookup
            // is tied to this class name.
            LanguageHelper.SetLanguage(gridTab.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        private void ParameterSeting_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Null arguments are fine here, because OK_Click never reads sender or e.
                OK_Click(null, null);
            }
        }

        /// <summary>
        /// Picks the layout. With no matching rows in either table, it shows a plain numeric input
        /// with a range. SELECTS rows give a single choice list. SELECTS_2 rows give per-digit
        /// lists. Each branch first checks write permission and closes the dialog with
        /// ParaCannotWrite if it is missing. Any exception, for example a VALUE cell that int.Parse
        /// cannot read, is logged and leaves the dialog partly built.
        /// </summary>
        private void widosInit()
        {
            try
            {
                // Row filter on the NUM column, as a quoted string; for example, number 5 gives
                // NUM = '5'.
                string fun = "NUM = '" + optPara.number + "'";
                System.Data.DataTable funDBCalibra = null;
                System.Data.DataTable funDBCalibra_2 = null;
                System.Data.DataRow[] funRowsCalib = null;
                System.Data.DataRow[] funRowsCalib_2 = null;

                funDBCalibra = ParaManageDB.GetTabData("SELECTS");
                funRowsCalib = funDBCalibra.Select(fun);

                // SELECTS_2 is consulted only for inverter devices. Otherwise funRowsCalib_2 stays
                // null, which the conditions below treat the same as "no digit rows".
                if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                {
                    funDBCalibra_2 = ParaManageDB.GetTabData("SELECTS_2");
                    funRowsCalib_2 = funDBCalibra_2.Select(fun);
                }

                number_label_2.Content = optPara.number.ToString();
                name_label_2.Content = optPara.name.ToString();

                Note.Visibility = Visibility.Hidden;

                // True when neither table has rows for this parameter, whether or not SELECTS_2
                // was consulted; this selects the plain numeric layout.
                if (((funRowsCalib_2 != null) && (funRowsCalib.Count() == 0) && (funRowsCalib_2.Count() == 0)) ||
                    ((funRowsCalib_2 == null) && (funRowsCalib.Count() == 0)))
                {
                    // Bit 0x02 of auth marks the parameter as writable; for example, auth 3 gives
                    // 3 & 2 = 2, so it is writable, while auth 1 gives 0 and the dialog closes.
                    if ((optPara.auth & 0x02) == 0x02)
                    {
                        selectItem.Visibility = Visibility.Hidden;
                        select_label.Visibility = Visibility.Hidden;
                        ge_label.Visibility = Visibility.Hidden;
                        ge_name.Visibility = Visibility.Hidden;
                        ge_combox.Visibility = Visibility.Hidden;
                        shi_label.Visibility = Visibility.Hidden;
                        shi_name.Visibility = Visibility.Hidden;
                        shi_combox.Visibility = Visibility.Hidden;
                        bai_label.Visibility = Visibility.Hidden;
                        bai_name.Visibility = Visibility.Hidden;
                        bai_combox.Visibility = Visibility.Hidden;
                        qian_label.Visibility = Visibility.Hidden;
                        qian_name.Visibility = Visibility.Hidden;
                        qian_combox.Visibility = Visibility.Hidden;

                        // The hidden list rows occupy 240 units (160 + 80), so the buttons move up
                        // and the window shrinks by the same amount to remove the gap.
                        OK.Margin = new Thickness(OK.Margin.Left, OK.Margin.Top - 160 - 80, 0, 0);
                        Cancel.Margin = new Thickness(0, Cancel.Margin.Top - 160 - 80, Cancel.Margin.Right, 0);
                        this.Height -= 240; // 标准量程

                        // Shows the allowed range; for example, minVal 0, maxVal 100 and unit ms
                        // display as "0 ~ 100 (ms)".
                        rang.Content = optPara.minVal.ToString() + " ~ " + optPara.maxVal.ToString() + " (" + optPara.unit + ")"; // show min and maxval
                        SetingValue.Text = optPara.currentVal.ToString();
                    }
                    else
                    {
                        msg = MsgTip.ParaCannotWrite;
                        windosClose();
                    }
                }

                if (funRowsCalib.Count() != 0)
                {
                    if ((optPara.auth & 0x02) == 0x02)
                    {
                        #region 枚举值显示
                        rang.Visibility = Visibility.Hidden;
                        rangName.Visibility = Visibility.Hidden;
                        SetingValue.Visibility = Visibility.Hidden;
                        input_label.Visibility = Visibility.Hidden;
                        ge_label.Visibility = Visibility.Hidden;
                        ge_name.Visibility = Visibility.Hidden;
                        ge_combox.Visibility = Visibility.Hidden;
                        shi_label.Visibility = Visibility.Hidden;
                        shi_name.Visibility = Visibility.Hidden;
                        shi_combox.Visibility = Visibility.Hidden;
                        bai_label.Visibility = Visibility.Hidden;
                        bai_name.Visibility = Visibility.Hidden;
                        bai_combox.Visibility = Visibility.Hidden;
                        qian_label.Visibility = Visibility.Hidden;
                        qian_name.Visibility = Visibility.Hidden;
                        qian_combox.Visibility = Visibility.Hidden;

                        // Single-list layout: the hidden rows occupy 270 units, so the buttons and
                        // the window height are shifted by 270.
                        OK.Margin = new Thickness(OK.Margin.Left, OK.Margin.Top - 270, 0, 0);
                        Cancel.Margin = new Thickness(0, Cancel.Margin.Top - 270, Cancel.Margin.Right, 0);
                        this.Height -= 270;
                        #endregion

                        item = new List<selectItem>();
                        // The list text starts with the first row's name; the loop below then
                        // selects the row whose VALUE equals the current value.
                        this.selectItem.Text = funRowsCalib[0][Common.Name_Lang].ToString();

                        foreach (System.Data.DataRow Items in funRowsCalib)
                        {
                            selectItem items = new selectItem();
                            items.name = Items[Common.Name_Lang].ToString();
                            items.value = int.Parse(Items["VALUE"].ToString());

                            this.selectItem.Items.Add(items.name);
                            // Compares parsed ints with the stored current value, so the selection
                            // only appears when the device value exactly matches one of the table
                            // values.
                            if (items.value == optPara.currentVal)
                            {
                                this.selectItem.SelectedValue = items.name;
                            }

                            item.Add(items);
                        }
                    }
                    else
                    {
                        msg = MsgTip.ParaCannotWrite;
                        windosClose();
                    }
                }

                // 高级枚举值显示
                if ((funRowsCalib_2 != null) && (funRowsCalib_2.Count() != 0))
                {
                    // Per-digit layout; it needs the same writable bit as the other two layouts.
                    if ((optPara.auth & 0x02) == 0x02)
                    {
                        rang.Visibility = Visibility.Hidden;
                        rangName.Visibility = Visibility.Hidden;
                        SetingValue.Visibility = Visibility.Hidden;
                        input_label.Visibility = Visibility.Hidden;
                        selectItem.Visibility = Visibility.Hidden;
                        select_label.Visibility = Visibility.Hidden;

                        #region 读取功能码个位十位百位
                        // Counts rows per BITS label. A row with any other label is counted in no
                        // group, and the block offsets below do not include it.
                        foreach (var Row in funRowsCalib_2)
                        {
                            if (Row["BITS"].ToString() == "个位")
                                ge_num++;
                            if (Row["BITS"].ToString() == "十位")
                                shi_num++;
                            if (Row["BITS"].ToString() == "百位")
                                bai_num++;
                            if (Row["BITS"].ToString() == "千位")
                                qian_num++;
                            if (Row["BITS"].ToString() == "万位")
                                wan_num++;
                        }
                        #endregion

                        #region 个位
                        // The ge group is taken from rows 0 to ge_num-1, so this assumes the
                        // selected rows come back grouped in ge, shi, bai, qian, wan order.
                        if (ge_num != 0)
                        {
                            ge_item = new List<selectItem>();
                            ge_name.Content = funRowsCalib_2[0]["BITS_" + Common.Name_Lang].ToString();
                            ge_combox.Text = funRowsCalib_2[0][Common.Name_Lang].ToString();

                            for (int i = 0; i < ge_num; i++)
                            {
                                selectItem items = new selectItem();
                                items.name = funRowsCalib_2[i][Common.Name_Lang].ToString();
                                items.value = int.Parse(funRowsCalib_2[i]["VALUE"].ToString());
                                ge_combox.Items.Add(items.name);

                                // Digit extraction depends on wan_num. With wan rows present the
                                // value is decimal, so 12345 % 10 = 5. Without them it is hex
                                // nibbles, so 0x1234 & 0xF = 4.
                                if (wan_num != 0)
                                {
                                    if (items.value == (optPara.currentVal % 10))
                                    {
                                        ge_combox.SelectedValue = items.name;
                                    }
                                }
                                else
                                {
                                    if (items.value == (optPara.currentVal & 0x000F))
                                    {
                                        ge_combox.SelectedValue = items.name;
                                    }
                                }

                                ge_item.Add(items);
                            }
                        }
                        else
                        {
                            ge_combox.IsEnabled = false;
                        }
                        #endregion

                        #region 十位
                        if (shi_num != 0)
                        {
                            shi_item = new List<selectItem>();
                            // The shi block starts right after the ge rows. Decimal: (12345 % 100)
                            // / 10 = 4. Hex: (0x1234 & 0xF0) >> 4 = 3.
                            shi_name.Content = funRowsCalib_2[ge_num]["BITS_" + Common.Name_Lang].ToString();
                            shi_combox.Text = funRowsCalib_2[ge_num][Common.Name_Lang].ToString();

                            for (int i = ge_num; i < ge_num + shi_num; i++)
                            {
                                selectItem items = new selectItem();
                                items.name = funRowsCalib_2[i][Common.Name_Lang].ToString();
                                items.value = int.Parse(funRowsCalib_2[i]["VALUE"].ToString());
                                shi_combox.Items.Add(items.name);

                                if (wan_num != 0)
                                {
                                    if (items.value == ((optPara.currentVal % 100) / 10))
                                    {
                                        shi_combox.SelectedValue = items.name;
                                    }
                                }
                                else
                                {
                                    if (items.value == (optPara.currentVal & 0x00F0) >> 4)
                                    {
                                        shi_combox.SelectedValue = items.name;
                                    }
                                }

                                shi_item.Add(items);
                            }
                        }
                        else
                        {
                            shi_combox.IsEnabled = false;
                        }
                        #endregion

                        #region 百位
                        if (bai_num != 0)
                        {
                            bai_item = new List<selectItem>();
                            // The bai block follows ge and shi. Decimal: (12345 % 1000) / 100 = 3.
                            // Hex: (0x1234 & 0xF00) >> 8 = 2.
                            bai_name.Content = funRowsCalib_2[ge_num + shi_num]["BITS_" + Common.Name_Lang].ToString();
                            bai_combox.Text = funRowsCalib_2[ge_num + shi_num][Common.Name_Lang].ToString();

                            for (int i = ge_num + shi_num; i < ge_num + shi_num + bai_num; i++)
                            {
                                selectItem items = new selectItem();
                                items.name = funRowsCalib_2[i][Common.Name_Lang].ToString();
                                items.value = int.Parse(funRowsCalib_2[i]["VALUE"].ToString());
                                bai_combox.Items.Add(items.name);

                                if (wan_num != 0)
                                {
                                    if (items.value == ((optPara.currentVal % 1000) / 100))
                                    {
                                        bai_combox.SelectedValue = items.name;
                                    }
                                }
                                else
                                {
                                    if (items.value == (optPara.currentVal & 0x0F00) >> 8)
                                    {
                                        bai_combox.SelectedValue = items.name;
                                    }
                                }

                                bai_item.Add(items);
                            }
                        }
                        else
                        {
                            bai_combox.IsEnabled = false;
                        }
                        #endregion

                        #region 千位
                        if (qian_num != 0)
                        {
                            qian_item = new List<selectItem>();
                            // The qian block follows the first three. Decimal: (12345 % 10000) /
                            // 1000 = 2. Hex: (0x1234 & 0xF000) >> 12 = 1.
                            qian_name.Content = funRowsCalib_2[ge_num + shi_num + bai_num]["BITS_" + Common.Name_Lang].ToString();
                            qian_combox.Text = funRowsCalib_2[ge_num + shi_num + bai_num][Common.Name_Lang].ToString();

                            for (int i = ge_num + shi_num + bai_num; i < ge_num + shi_num + bai_num + qian_num; i++)
                            {
                                selectItem items = new selectItem();
                                items.name = funRowsCalib_2[i][Common.Name_Lang].ToString();
                                items.value = int.Parse(funRowsCalib_2[i]["VALUE"].ToString());
                                qian_combox.Items.Add(items.name);

                                if (wan_num != 0)
                                {
                                    if (items.value == ((optPara.currentVal % 10000) / 1000))
                                    {
                                        qian_combox.SelectedValue = items.name;
                                    }
                                }
                                else
                                {
                                    if (items.value == (optPara.currentVal & 0xF000) >> 12)
                                    {
                                        qian_combox.SelectedValue = items.name;
                                    }
                                }

                                qian_item.Add(items);
                            }
                        }
                        else
                        {
                            qian_combox.IsEnabled = false;
                        }
                        #endregion

                        #region 万位
                        // The wan list is built only when its first row's BITS_ label is not
                        // "Reserved". Otherwise wan_item stays null and the list is disabled, but
                        // wan_num is still nonzero, so the other digits keep using decimal
                        // arithmetic. Decimal example: (12345 % 100000) / 10000 = 1.
                        if ((wan_num != 0) && (funRowsCalib_2[ge_num + shi_num + bai_num + qian_num]["BITS_" + Common.Name_Lang].ToString() != "Reserved"))
                        {
                            wan_item = new List<selectItem>();
                            wan_name.Content = funRowsCalib_2[ge_num + shi_num + bai_num + qian_num]["BITS_" + Common.Name_Lang].ToString();
                            wan_combox.Text = funRowsCalib_2[ge_num + shi_num + bai_num + qian_num][Common.Name_Lang].ToString();

                            for (int i = ge_num + shi_num + bai_num + qian_num; i < ge_num + shi_num + bai_num + qian_num + wan_num; i++)
                            {
                                selectItem items = new selectItem();
                                items.name = funRowsCalib_2[i][Common.Name_Lang].ToString();
                                items.value = int.Parse(funRowsCalib_2[i]["VALUE"].ToString());
                                wan_combox.Items.Add(items.name);

                                // The wan digit exists only in decimal mode, so no hex branch is
                                // needed here.
                                if (items.value == ((optPara.currentVal % 100000) / 10000))
                                {
                                    wan_combox.SelectedValue = items.name;
                                }

                                wan_item.Add(items);
                            }
                        }
                        else
                        {
                            wan_combox.IsEnabled = false;
                        }
                        #endregion
                    }
                    else
                    {
                        msg = MsgTip.ParaCannotWrite;
                        windosClose();
                    }
                }

                // Rows in both tables for one number cannot be shown in one layout, so the dialog
                // reports "DB ERROR!!!" and closes.
                if ((funRowsCalib.Count() != 0) && ((funRowsCalib_2 != null) && (funRowsCalib_2.Count() != 0)))
                {
                    msg = "DB ERROR!!!";
                    windosClose();
                }

                funDBCalibra.Clear(); //clear用于清除DataTable中的所有数据行，但仍然保留表的结构和列的定义
                if (funDBCalibra_2 != null)
                {
                    funDBCalibra_2.Clear();
                }
                funDBCalibra = null; // funDBCalibra为DataTable对象的引用，赋值null切断引用
                funDBCalibra_2 = null;

            }
            catch (Exception ex)
            {
                // Errors are only logged with a timestamp; no message box is shown to the user
                // here.
                Ini.WriteLog("widosInit：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        /// <summary>
        /// Shows any pending message and clears it. It then nulls both timers, which tick1 uses as
        /// the "already closed" signal, and closes the window.
        /// </summary>
        private void windosClose()
        {
            if (msg != null && msg != "")
            {
                System.Windows.MessageBox.Show(msg);
                msg = "";
            }

            Timer = null;
            Timer1 = null;
            Close();
        }

        /// <summary>
        /// Builds the value to send, checks it, and sends it. If any check sets msg, the input box
        /// is reset to the current value, the message is shown, and nothing is written. The
        /// device's reply arrives later through setingResult.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // A parameter with userCnf "1" cannot be changed while the selected device reports
            // MotorState or Servo_On.
            if ((optPara.userCnf == "1") &&
                ((MainWindow.curConfigData.deviceID[ParaManage.curDeviceSelectIndex].MotorState == true) ||
                 (MainWindow.curConfigData.deviceID[ParaManage.curDeviceSelectIndex].Servo_On == true)))
            {
                msg = MsgTip.StopedSetting;
            }
            else
            {
                // Sources in priority order: the single choice list, then the per-digit lists,
                // then the typed text. When long.TryParse fails, it sets the InputValid message.
                if (item != null) //枚举值
                {
                    val = selectItemValue();
                }
                else if (ge_item != null || shi_item != null || bai_item != null || qian_item != null)
                {
                    val = select2ItemValue();
                }
                else if (!long.TryParse(SetingValue.Text, out val))
                {
                    msg = MsgTip.InputValid;
                }

                // Applied to the value from every source; for example, with range 0 to 100, a
                // typed 150 gives ValueOutOfRange.
                if ((val > optPara.maxVal) || (val < optPara.minVal))
                {
                    msg = MsgTip.ValueOutOfRange;
                }
            }

            if (msg != null && msg != "")
            {
                SetingValue.Text = optPara.currentVal.ToString();
                System.Windows.MessageBox.Show(msg);
                msg = "";
                return;
            }

            byte[] val1 = null;
            // valSize 1 sends one 16-bit word, high byte first: 0x1234 becomes {0x12, 0x34}.
            if (optPara.valSize == 1)
            {
                val1 = new byte[2];
                val1[0] = (byte)(val >> 8);
                val1[1] = (byte)(val);
            }
            else
            {
                // Any other size sends two words with the low word first, each high byte first:
                // 0x12345678 becomes {0x56, 0x78, 0x12, 0x34}.
                val1 = new byte[4];
                val1[0] = (byte)(val >> 8);
                val1[1] = (byte)(val);
                val1[2] = (byte)(val >> 24);
                val1[3] = (byte)(val >> 16);
            }

            // The target device address is set on the static ModbusCommand before the write.
            // optPara.addr is the register address, and setingResult receives the reply code.
            ModbusCommand.addr = (byte)ParaManage.curDeviceAddress;
            string res = ModbusCommand.write(setingResult, (ushort)optPara.addr, val1);
            // A "Wait" reply resends at once by calling OK_Click again, which repeats every check.
            // ModbusCommand answers "Wait" at most five times in a row, so this recursion ends.
            if (res == "Wait")
            {
                OK_Click(null, null);
            }
        }

        /// <summary>
        /// Handles the write reply. It always starts Timer, so the window is closed or the message
        /// shown on the timer tick rather than here. ret 0 commits val into optPara and builds the
        /// success text, adding RestartEffect when setCnf is "1". Any other code is appended to the
        /// failure text; for example, ret 3 gives FailureGetPara followed by "3".
        /// </summary>
        private void setingResult(int ret)
        {
            Timer.Start();
            if (ret == 0)
            {
                result = true;
                optPara.currentVal = val;
                msg = MsgTip.SettingSuccess;

                if (optPara.setCnf == "1")
                {
                    msg += MsgTip.RestartEffect;
                }
            }
            else
            {
                result = false;
                msg = MsgTip.FailureGetPara + ret;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without writing, so optPara keeps its old currentVal.
            Close();
        }

        /// <summary>
        /// 枚举值
        /// </summary>
        /// <returns></returns>
        private long selectItemValue()
        {
            long ret = 0;

            foreach (selectItem Item in item)
            {
                if (Item.name == selectItem.Text)
                {
                    ret = Item.value;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// 高级枚举值
        /// </summary>
        /// <returns></returns>
        private long select2ItemValue()
        {
            // The value is handled as an int from here on, and the long result is widened from it
            // on return.
            int ret = (int)optPara.currentVal;

            #region 个位
            if (ge_item != null)
            {
                foreach (selectItem gItem in ge_item)
                {
                    if (gItem.name == ge_combox.Text)
                    {
                        if (wan_num != 0)
                        {
                            // Dividing by 1 leaves the last decimal digit; subtracting it and
                            // adding the choice replaces that digit.
                            ret = ret - ((ret % 10) / 1);
                            ret = ret + gItem.value;
                            break;
                        }

                        // In hex mode the mask keeps only bits 4 to 15, so any bits above bit 15
                        // of the current value are cleared as well.
                        ret = ret & 0XFFF0;
                        ret = ret | (gItem.value & 0X000F);
                        break;
                    }
                }
            }
            #endregion

            #region 十位
            if (shi_item != null)
            {
                foreach (selectItem sItem in shi_item)
                {
                    if (sItem.name == shi_combox.Text)
                    {
                        if (wan_num != 0)
                        {
                            // Removes the tens digit and adds the choice times 10; for example,
                            // 12345 with choice 0 gives 12345 - 40 + 0 = 12305.
                            ret = ret - (((ret % 100) / 10) * 10);
                            ret = ret + sItem.value * 10;
                            break;
                        }

                        // Clears bits 4 to 7 and ORs in the choice's low nibble shifted into
                        // place.
                        ret = ret & 0XFF0F;
                        ret = ret | ((sItem.value & 0x000F) << 4);
                        break;
                    }
                }
            }
            #endregion

            #region 百位
            if (bai_item != null)
            {
                foreach (selectItem bItem in bai_item)
                {
                    if (bItem.name == bai_combox.Text)
                    {
                        if (wan_num != 0)
                        {
                            ret = ret - (((ret % 1000) / 100) * 100);
                            ret = ret + bItem.value * 100;
                            break;
                        }

                        // Clears bits 8 to 11 for the bai nibble.
                        ret = ret & 0xF0FF;
                        ret = ret | ((bItem.value & 0x000F) << 8);
                        break;
                    }
                }
            }
            #endregion

            #region 千位
            if (qian_item != null)
            {
                foreach (selectItem qItem in qian_item)
                {
                    if (qItem.name == qian_combox.Text)
                    {
                        if (wan_num != 0)
                        {
                            ret = ret - (((ret % 10000) / 1000) * 1000);
                            ret = ret + qItem.value * 1000;
                            break;
                        }

                        // Clears bits 12 to 15 for the qian nibble.
                        ret = ret & 0x0FFF;
                        ret = ret | ((qItem.value & 0x000F) << 12);
                        break;
                    }
                }
            }
            #endregion

            #region 万位
            // wan is decimal only; it returns as soon as it finds a match, because it is the last
            // group.
            if (wan_item != null)
            {
                foreach (selectItem wItem in wan_item)
                {
                    if (wItem.name == wan_combox.Text)
                    {
                        ret = ret - (((ret % 100000) / 10000) * 10000);
                        ret = ret + wItem.value * 10000;
                        return ret;
                    }
                }
            }
            #endregion

            return ret;
        }

        /// <summary>
        /// Runs once per write reply. On success, windosClose shows the success text and closes the
        /// dialog. On failure, the message is shown and the dialog stays open so the user can try
        /// again.
        /// </summary>
        private void tick(object sender, EventArgs e)
        {
            Timer.Stop();

            if (result)
            {
                windosClose();
                return;
            }

            System.Windows.MessageBox.Show(msg);
            msg = "";
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            // Removes the window's title bar icon once the native window exists.
            IconHelper.RemoveIcon(this);
        }
        
    }

    /// <summary>
    /// A display name paired with its numeric value, as read from the SELECTS tables. The static
    /// helpers map between the two forms.
    /// </summary>
    public class selectItem
    {
        public string name { get; set; }
        public int value { get; set; }

        /// <summary>
        /// Returns the name of the first entry with this value, or the number as text when none
        /// matches; for example, no entry for 7 gives "7".
        /// </summary>
        public static string enumVal(List<selectItem> item, long value)
        {
            foreach (selectItem Item in item)
            {
                if (Item.value == value)
                {
                    return Item.name;
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Returns the value of the first entry with this name, or 0 when none matches. A result of
        /// 0 therefore does not show whether a match was found.
        /// </summary>
        public static int getValue(List<selectItem> item, string str)
        {
            foreach (selectItem Item in item)
            {
                if (Item.name == str)
                {
                    return Item.value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds the choice list for one parameter number from SELECTS. If an error occurs, for
        /// example a VALUE cell that int.Parse cannot read, it is logged and the entries gathered
        /// so far are returned, possibly none.
        /// </summary>
        public static List<selectItem> Get(string fun)
        {
            List<selectItem> item = new List<selectItem>();

            try
            {
                System.Data.DataTable funDB = ParaManageDB.GetTabData("SELECTS");

                System.Data.DataRow[] funRows = null;
                string fun1 = "NUM = '" + fun + "'";
                funRows = funDB.Select(fun1);

                foreach (System.Data.DataRow fun_Item in funRows)
                {
                    item.Add(new selectItem { name = fun_Item[Common.Name_Lang].ToString(), value = int.Parse(fun_Item["VALUE"].ToString()) });
                }

                funDB.Clear();
                funDB = null;

            }
            catch (Exception ex)
            {
                Ini.WriteLog("selectItem, Get：" + ex.Message + "\t" + DateTime.Now.ToString());
            }

            return item;

        }
    }
}
