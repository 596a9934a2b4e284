/*
 * Lists the parameters whose values differ between two sources, chosen in comboBox_select: current
 * vs default (index 0), a saved text file vs current (1), or the file vs default (2). The caller
 * passes in the live parameter list. For the file modes, select_Click picks a .txt file and checks
 * its device model, and button_OK_Click calls GetSaveItem to parse the file into saveItem, then
 * matches entries by number. Differing rows are collected in cmpParaTab and bound to AttrG, whose
 * two value columns are retitled by the selection handler. The chosen mode index is written to the
 * ini file on close and restored by initWin.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Reflection;

namespace BeldeRio.ParameterManage
{
    /// <summary>
    /// ParameterCompare.xaml 的交互逻辑
    /// </summary>
    public partial class ParameterCompare : Window
    {
        /// <summary>
        /// Used as the prefix of ini keys and as the language section name.
        /// </summary>
        private string className = MethodInfo.GetCurrentMethod().DeclaringType.Name;
        private ObservableCollection<ParaTab> currentPara;
        private ObservableCollection<FileSaveItem> saveItem;
        /// <summary>
        /// The list order fixes the indexes 0 to 2 that button_OK_Click and the selection handler
        /// switch on.
        /// </summary>
        List<string> CmpMethod = new List<string>
        {
          "Parameter values VS default",
          "Parameter values VS file",
          "Default values VS file"
        };
        /// <summary>
        /// One row per difference. currenVal holds the first source of the pair (the file value in
        /// modes 1 and 2), and defaultVal holds the second.
        /// </summary>
        ObservableCollection<cmpPara> cmpParaTab;
        public ParameterCompare(ObservableCollection<ParaTab> para)
        {
            currentPara = para;
            InitializeComponent();

            OnSetLanguage();
            initWin();
            this.Closing += new System.ComponentModel.CancelEventHandler(ParameterCompare_Closing);
        }
        private void ParameterCompare_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Focus();
            // Stored under "ParameterCompare.comboBox_select" and read back in initWin.
            Ini.Write(className + "." + this.comboBox_select.Name, comboBox_select.SelectedIndex.ToString());
        }
        public void OnSetLanguage()
        {
            MsgTip.SelectCmpFile = LanguageHelper.GetText("ParameterCompare.SelectCmpFile");
            MsgTip.SavedValue = LanguageHelper.GetText("ParameterCompare.SavedValue");
            MsgTip.ParaValue = LanguageHelper.GetText("ParameterCompare.ParaValue");
            MsgTip.DefaultValue = LanguageHelper.GetText("ParameterCompare.DefaultValue");
            MsgTip.SelectSavedFile = LanguageHelper.GetText("ParameterCompare.SelectSavedFile");
            MsgTip.SelectCmpItem = LanguageHelper.GetText("ParameterCompare.SelectCmpItem");

            LanguageHelper.SetLanguage(CmpMethod, className);
            this.Title = LanguageHelper.GetText("ParameterCompare.ParameterCompare");
            LanguageHelper.SetLanguage(this.gridParaCmp.Children, className);
        }
        private void initWin()
        {
            this.comboBox_select.ItemsSource = CmpMethod;
            // The handler is attached before SelectedIndex is restored, so the restore itself sets
            // the column headers and the path controls for the saved mode.
            this.comboBox_select.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ComboBox_select_SelectionChanged);
            this.comboBox_select.SelectedIndex = Common.ToInt(Ini.Read(className + "." + this.comboBox_select.Name));
            this.cmpParaTab = new ObservableCollection<cmpPara>();
        }
        private void ComboBox_select_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Mode 0 uses no file, so the path label, the browse button and the text box are
            // disabled; the other indexes enable them.
            if (this.comboBox_select.SelectedIndex == 0)
            {
                this.ParaItem.Header = MsgTip.ParaValue;
                this.DefaultValue.Header = MsgTip.DefaultValue;
                this.label_path.IsEnabled = false;
                this.select.IsEnabled = false;
                this.textPath.IsEnabled = false;
            }
            else
            {
                if (this.comboBox_select.SelectedIndex == 1)
                {
                    this.ParaItem.Header = MsgTip.SavedValue;
                    this.DefaultValue.Header = MsgTip.ParaValue;
                }
                else if (this.comboBox_select.SelectedIndex == 2)
                {
                    this.ParaItem.Header = MsgTip.SavedValue;
                    this.DefaultValue.Header = MsgTip.DefaultValue;
                }
                this.label_path.IsEnabled = true;
                this.select.IsEnabled = true;
                this.textPath.IsEnabled = true;
            }
        }

        private void button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Results are cleared first. Once the collection has been bound, an early return below
            // leaves the grid showing it empty.
            cmpParaTab.Clear();
            int cBSel = this.comboBox_select.SelectedIndex;
            switch (cBSel)
            {
                case 0:
                    foreach (var item in currentPara)
                    {
                        // For example, a current value of 5 with a default of 3 gives one row
                        // showing 5 and 3.
                        if (item.currentVal != item.defaultVal)
                        {
                            cmpParaTab.Add(new cmpPara
                            {
                                name = item.name,
                                number = item.number,
                                currenVal = item.currentVal,
                                defaultVal = item.defaultVal,
                                unit = item.unit
                            });
                        }
                    }
                    break;
                case 1:
                    // An empty path stops here without rebinding. Otherwise the file is parsed
                    // again on each click, so changes to it are picked up.
                    if (textPath.Text == "")
                    {
                        MessageBox.Show(MsgTip.SelectSavedFile);
                        return;
                    }
                    this.GetSaveItem();
                    // saveItem is null only after GetSaveItem caught an exception. After a model
                    // mismatch it holds just the lines read before the model line.
                    if (saveItem == null)
                    {
                        MessageBox.Show(MsgTip.SelectCmpFile);
                        break;
                    }
                    else
                    {
                        // Joins file rows to parameters on number; file rows with no matching
                        // parameter produce nothing. For example, a file value of 10 against a
                        // current value of 12 gives currenVal 10 and defaultVal 12.
                        foreach (var item1 in saveItem)
                        {
                            foreach (var item in currentPara)
                            {
                                if (item.number == item1.number && item.currentVal != item1.value)
                                {
                                    cmpParaTab.Add(new cmpPara
                                    {
                                        name = item.name,
                                        number = item.number,
                                        currenVal = item1.value,
                                        defaultVal = item.currentVal,
                                        unit = item.unit
                                    });
                                }
                            }
                        }
                        break;
                    }
                case 2:
                    if (textPath.Text == "")
                    {
                        MessageBox.Show(MsgTip.SelectSavedFile);
                        return;
                    }
                    this.GetSaveItem();
                    if (saveItem == null)
                    {
                        MessageBox.Show(MsgTip.SelectCmpFile);
                        break;
                    }
                    else
                    {
                        foreach (var item1 in saveItem)
                        {
                            foreach (var item in currentPara)
                            {
                                // Same join as mode 1, but the file value is checked against the
                                // default instead of the current value.
                                if (item.number == item1.number && item.defaultVal != item1.value)
                                {
                                    cmpParaTab.Add(new cmpPara
                                    {
                                        name = item.name,
                                        number = item.number,
                                        currenVal = item1.value,
                                        defaultVal = item.defaultVal,
                                        unit = item.unit
                                    });
                                }
                            }
                        }
                        break;
                    }
                // Reached when nothing is chosen (SelectedIndex -1) or for any index outside 0 to
                // 2.
                default:
                    MessageBox.Show(MsgTip.SelectCmpItem);
                    break;
            }
            this.AttrG.DataContext = cmpParaTab;
        }

        public void GetSaveItem()
        {
            try
            {
                // A line with two comma-separated fields is a header whose first field must equal
                // ParaManage.curDeviceModel. Lines with three fields are number,name,value, and
                // all other lines are ignored.
                FileStream fs = new System.IO.FileStream(textPath.Text, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite);
                StreamReader sr = new System.IO.StreamReader(fs);
                // The same collection is reused and emptied, so rows from an earlier file do not
                // carry over.
                if (saveItem == null)
                {
                    saveItem = new ObservableCollection<FileSaveItem>();
                }
                else
                {
                    saveItem.Clear();
                }
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] strs = line.Split(',');
                    // On a model mismatch the path is cleared, a warning is shown and the method
                    // returns, keeping any rows already read.
                    if (strs.Count() == 2 && strs[0] != ParaManage.curDeviceModel)
                    {
                        this.textPath.Text = "";
                        MessageBox.Show("保存参数的设备型号与当前设备型号不一致！！！", "Error");
                        return;
                    }
                    else if (strs.Count() == 3)
                    {
                        // int.Parse throws on a non-numeric value, which ends in the catch block.
                        // For example, "P01, Speed, 1500" gives number "P01", name "Speed" and
                        // value 1500.
                        saveItem.Add(new FileSaveItem { number = strs[0].Trim(), name = strs[1].Trim(), value = int.Parse(strs[2].Trim()) });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any open or parse error shows the prompt, is logged and sets saveItem to null,
                // which is the signal button_OK_Click checks. The path is cleared as well.
                MessageBox.Show(MsgTip.SelectSavedFile);
                Ini.WriteLog("ParameterCompare select_Click: " + ex.Message + "\t" + DateTime.Now.ToString());
                saveItem = null;
                if (saveItem == null)
                {
                    this.textPath.Text = "";
                }
            }
        }

        private void select_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDlg = new Microsoft.Win32.OpenFileDialog();
            // Browsing starts in the WaveDatas folder under the startup path and shows only .txt
            // files.
            fileDlg.InitialDirectory = MainWindow.StartupPath + "\\WaveDatas";
            fileDlg.Filter = "Txt Files(*.txt)|*.txt";
            if (fileDlg.ShowDialog() == true)
            {
                this.textPath.Text = fileDlg.FileName;
                FileStream fs = new System.IO.FileStream(textPath.Text, FileMode.Open, FileAccess.Read, System.IO.FileShare.ReadWrite);
                StreamReader sr = new System.IO.StreamReader(fs);
                string line;
                // Runs only the header model check from GetSaveItem right after a file is picked,
                // so a file from another model is rejected before OK. Values are not parsed here.
                while ((line = sr.ReadLine()) != null)
                {
                    string[] strs = line.Split(',');
                    if (strs.Count() == 2 && strs[0] != ParaManage.curDeviceModel)
                    {
                        this.textPath.Text = "";
                        MessageBox.Show("保存参数的设备型号与当前设备型号不一致！！！", "Error");
                        return;
                    }
                }
            }
        }
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }

    /// <summary>
    /// Row shown in AttrG. Values are Int64, while FileSaveItem.value is an int.
    /// </summary>
    public class cmpPara
    {
        public string number { get; set; }
        public string name { get; set; }
        public Int64 currenVal { get; set; }
        public Int64 defaultVal { get; set; }
        public string unit { get; set; }
    }

    /// <summary>
    /// One number,name,value line from a saved parameter file.
    /// </summary>
    public class FileSaveItem
    {
        public string number { get; set; }
        public string name { get; set; }
        public int value { get; set; }
    }
}
