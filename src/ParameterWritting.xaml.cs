/*
 * Loads a saved parameter text file, checks that its model line matches the current device, and
 * keeps its number/name/value lines in saveItem. dataGridLoad then matches those numbers against
 * the "Parameter" table and builds savedParaTab, one selectable row per parameter with its
 * address, limits and saved value, bound to the grid. The header checkbox, the row clicks and the
 * cell selections all toggle each row's state flag. The OK button refuses to act while the motor
 * is running or the servo is on, asks for confirmation and checks the connection. It then opens
 * ParaSynch in WRITE mode on savedParaTab.
 */
using BeldeRio.Comnunication;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
namespace BeldeRio
{
    /// <summary>
    /// ParameterWritting.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterWritting : Window
    {
        /// <summary>
        /// The declaring type's name, found by reflection, is passed to LanguageHelper.SetLanguage
        /// as the context for translating this window's controls and ListRW.
        /// </summary>
        private string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Indexed by a row's RW value minus one, so RW 1, 2 and 3 map to these three entries in
        /// order.
        /// </summary>
        public static List<string> ListRW = new List<string>(){
            "Read-only",
            "Write-only",
            "Read-write"
        };
        public ParameterWritting()
        {
            InitializeComponent();
            OnSetLanguage();
            initWin();

            // Returns focus to the main window when this window closes.
            this.Closing += ParameterWritting_Closing;
        }

        private void ParameterWritting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Focus();
        }

        // 多語系設置
        public void OnSetLanguage()
        {
            MsgTip.SelectFile = LanguageHelper.GetText("ParameterWritting.SelectFile");
            MsgTip.CheckIsWrite = LanguageHelper.GetText("ParameterWritting.CheckIsWrite");
            Title = LanguageHelper.GetText("ParameterWritting.ParameterWritting");

            LanguageHelper.SetLanguage(gridParaWrite.Children, className);
            LanguageHelper.SetLanguage(ListRW,className);
        }


        /// <summary>
        /// 初始化界面
        /// </summary>
        private void initWin()
        {
            // Starts with an empty collection so dataGridLoad's first Clear and the OK button work
            // before any file has been loaded.
            savedParaTab = new ObservableCollection<ParaTab>();
        }

        /// <summary>
        /// 参数写入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Writing is blocked for the selected device while its motor runs or its servo is on.
            if (MainWindow.curConfigData.deviceID[ParaManage.curDeviceSelectIndex].MotorState||
                MainWindow.curConfigData.deviceID[ParaManage.curDeviceSelectIndex].Servo_On)
            {
                MessageBox.Show(MsgTip.NonWritePara);
                return;
            }
            // Only a Yes answer goes on to the connection check.
            if (MessageBox.Show(MsgTip.CheckIsWrite,MsgTip.Prompt, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
            }
            else
            {
                return;
            }
            if (ParaManage.connectCheck())
            {
                // The dialog gets the grid's rows, with their state flags and saved values, in
                // write mode.
                ParaSynch synch = new ParaSynch(ref savedParaTab, ParaOpt.WRITE);
                synch.Owner = this;
                synch.Show();

            }
        }

        /// <summary>
        /// 加载数据
        /// </summary>
        private void dataGridLoad()
        {
            //清空数据
            savedParaTab.Clear();
            DataRow[] dataRows = null;
            // Reloads the whole parameter table on every call.
            paraTable = ParaManageDB.GetTabData("Parameter");
            string NumFilter = "";
            // saveItem stays null until some loaded file has at least one three-field line.
            if (saveItem == null)
            {             
                MessageBox.Show(MsgTip.SelectFile);
                return;
            }
            foreach (FileSavedItem item in saveItem)
            {
                // Builds a quoted, comma-separated list with a trailing comma; entries A and B
                // give 'A','B',.
                NumFilter += ("'" + item.number + "'" + ",");
            }
           
            string strfilter ="Num in (" + NumFilter + ")";
            dataRows = paraTable.Select(strfilter);
            if (dataRows != null)
            {
                if (savedParaTab != null)
                {
                    savedParaTab.Clear();
                }
                else
                {
                    savedParaTab = new ObservableCollection<ParaTab>();
                }
                foreach (DataRow row in dataRows)
                {
                    string groupno = row["GroupNO"].ToString();

                    // For an inverter number whose characters 1–2 are "01" and 4–5 are "05", addr
                    // = (1 << 8) | 5 = 261; servo reads characters 3–4 instead; other device types
                    // keep 0.
                    int addr = 0;
                    if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
                    { 
                        addr = ((int.Parse(row["NUM"].ToString().Substring(1, 2)) << 8) |
                            int.Parse(row["NUM"].ToString().Substring(4, 2)));
                    }
                    else if(MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
                    {
                        addr = ((int.Parse(row["NUM"].ToString().Substring(1, 2)) << 8) |
                            int.Parse(row["NUM"].ToString().Substring(3, 2)));
                    }
                    // Each row starts selected, and the numeric columns are parsed strictly, so a
                    // non-numeric cell throws into select_Click's catch.
                    savedParaTab.Add(new ParaTab
                    {
                        state = true,
                        number = row["NUM"].ToString(),
                        groupNo = groupno,
                        name = row[Common.Name_Lang].ToString(),
                        addr = addr,

                        defaultVal = long.Parse(row["DefaultValue"].ToString()),
                        maxVal = long.Parse(row["Max"].ToString()),
                        minVal = long.Parse(row["Min"].ToString()),
                        unit = row["Unit"].ToString(),
                        valSize = int.Parse(row["Width"].ToString()),
                        auth = int.Parse(row["RW"].ToString()),
                        userCnf = row["Input"].ToString(),
                        setCnf = row["Effect"].ToString(),
                        get = ValueConversion.get(long.Parse(row["Min"].ToString()),int.Parse(row["Width"].ToString()))
                    });
                }

                // Copies each file value onto rows with the same number and sets their authority
                // text; an RW value outside 1–3 throws on the ListRW index.
                foreach (FileSavedItem item in saveItem)
                {
                    foreach (ParaTab ptab in savedParaTab)
                    {
                        if (ptab.number == item.number)
                        {
                            ptab.savedVal = item.value;
                            ptab.Authority = ListRW[ptab.auth - 1];
                        }
                    }
                }
                // Ticks the header box to match the all-selected rows, then binds them to the
                // grid.
                checkBox.IsChecked = true;
                AttrWrite.DataContext = savedParaTab;
            }
        }
        /// <summary>
        /// 选择文件来加载数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void select_Click(object sender, RoutedEventArgs e)
        {


            OpenFileDialog dlg = new OpenFileDialog();
            // Opens the dialog in the configured path joined with the configuration name.
            dlg.InitialDirectory = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName;
            dlg.Filter = "Txt Files(*.txt)|*.txt";

            if (dlg.ShowDialog() == true)
            {
                string temp;

                try
                {
                    // FileShare.ReadWrite lets a file be read even while another process holds it
                    // open for writing.
                    FileStream fs = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader sr = new StreamReader(fs);
                    textPath.Text = dlg.FileName;
                    // Drops the previous file's entries before reading this one.
                    if (saveItem != null)
                    {
                        saveItem.Clear();
                    }

                    while ((temp = sr.ReadLine()) != null)
                    {
                        string[] strLine = temp.Split(',');
                        // A two-field line carries the device model; a mismatch stops reading and
                        // leaves the grid unchanged. Lines with other field counts are skipped.
                        if (strLine.Count() == 2 && strLine[0] != ParaManage.curDeviceModel)
                        {
                            MessageBox.Show("保存参数的设备型号与当前设备型号不一致！！！", "Error");
                            return;
                        }
                        else if (strLine.Count() == 3)
                        {
                            // saveItem is emptied above for each file, so an earlier file's
                            // entries do not mix with this one's.
                            if(saveItem == null)
                            {
                                saveItem = new System.Collections.ObjectModel.ObservableCollection<FileSavedItem>();
                            }
                            // A non-integer value throws and is reported by the catch below.
                            saveItem.Add(new FileSavedItem
                            {
                                number = strLine[0].Trim(),
                                name = strLine[1].Trim(),
                                value = int.Parse(strLine[2].Trim())
                            });
                        }
                    }
                   
                    // The grid is rebuilt only after the whole file has been read.
                    dataGridLoad();
                }
                catch (Exception ae)
                {
                    MessageBox.Show(ae.Message);
                    Ini.WriteLog("ParameterWriting select_Click: " + ae.Message + "\t" + DateTime.Now.ToString());
                    // The path box is cleared only if no entries were ever collected; otherwise it
                    // keeps the chosen file name.
                    if(saveItem == null)
                    {
                        textPath.Text = "";
                    }
                }
            }

        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the window handle exists, which removing the icon needs.
            IconHelper.RemoveIcon(this);
        }


        /// <summary>
        /// Selecting any cell outside the first column flips that row's selection state.
        /// </summary>
        private void AttrWrite_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParaTab temp = AttrWrite.CurrentCell.Item as ParaTab ;
            DataGrid dg = sender as DataGrid;
            if (temp != null && dg.CurrentColumn.DisplayIndex != 0)
            {
                if (temp.state == true)
                {
                    temp.state = false;
                }
                else
                {
                    temp.state = true;
                }
            }

                    
        }

        /// <summary>
        /// Sets every row's state to the header checkbox's new value.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox.IsChecked == true)
            {
                if(savedParaTab != null)
                {
                    foreach (ParaTab tab in savedParaTab)
                    {
                        tab.state = true;
                    }
                }

            }
            else
            {
                if (savedParaTab != null)
                {
                    foreach (ParaTab tab in savedParaTab)
                    {
                        tab.state = false;
                    }
                }
            }
        }

        /// <summary>
        /// Flips the current row's state on a mouse click, without the column check the selection
        /// handler makes.
        /// </summary>
        private void SelectRow_Click(object sender, MouseButtonEventArgs e)
        {
            ParaTab temp = AttrWrite.CurrentCell.Item as ParaTab;
            if (temp != null)
            {
                if (temp.state == true)
                {
                    temp.state = false;
                }
                else
                {
                    temp.state = true;
                }
            }
        }
        /// <summary>
        /// saveItem holds the loaded file's lines, savedParaTab the grid rows handed to ParaSynch,
        /// and paraTable the last loaded table.
        /// </summary>
        private ObservableCollection < FileSavedItem > saveItem;
        private ObservableCollection < ParaTab > savedParaTab;
        private DataTable paraTable;
    }

    /// <summary>
    /// 文件保存选项
    /// </summary>
    public class FileSavedItem
    {
        /// <summary>
        /// One three-field file line; number is matched against the table's Num column.
        /// </summary>
        public string number { get; set; }
        public string name { get; set; }
        public int value { get; set; }
    }
}
