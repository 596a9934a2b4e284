/*
 * Edits two triggers, A and B, and how they combine, then stores them in the static trSelect state
 * that the rest of the program reads. Each trigger is tied to one of four channels or to none. The
 * constructor fills the channel lists and translates the texts through OnSetLanguage.
 * TrSettingInit then restores the last choices from the project's .encpj file. Picking a channel
 * copies its coefficient, unit and limits into labels. OK checks the step counts, fills empty
 * fields with defaults, scales each level by its channel coefficient into trSelect, and writes the
 * choices back to the same file under keys named after this class and each control.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace BeldeRio
{
    /// <summary>
    /// TriggerSetting.xaml 的交互逻辑
    /// </summary>
    public partial class TriggerSetting : Window
    {
        private CH_Select ch1;
        private CH_Select ch2;
        private CH_Select ch3;
        private CH_Select ch4;
        /// <summary>
        /// Channels in combo order: listCh entry i belongs to object combo index i+1, because index
        /// 0 of those combos is the NULL entry.
        /// </summary>
        private List<CH_Select> listCh;
        /// <summary>
        /// Texts of the condition combos, rebuilt and translated on each OnSetLanguage call. A
        /// stored trCondition or trCondSelect is a position in these lists, so their order must not
        /// change.
        /// </summary>
        public static List<string> ListTrCondition;
        public static List<string> ListtrCondSelect;
        /// <summary>
        /// The instance carries no data. triggerA, triggerB and the flags are static, so trSelect.x
        /// in this class reaches program-wide state that outlives this window.
        /// </summary>
        private trSelect trSelect = new trSelect();

        public TriggerSetting(CH_Select ch1, CH_Select ch2, CH_Select ch3, CH_Select ch4)
        {
            InitializeComponent();
            listCh = new List<CH_Select>() { ch1, ch2, ch3, ch4 };
            this.ch1 = ch1;
            this.ch2 = ch2;
            this.ch3 = ch3;
            this.ch4 = ch4;
            // Both object combos share one list: slot 0 is NULL and slots 1–4 are the channel
            // names.
            List<string> source = new List<string>() { "NULL", ch1.name, ch2.name, ch3.name, ch4.name };
            this.cmbtrObject1.ItemsSource = source;
            this.cmbtrObject2.ItemsSource = source;

            // Language runs first so the condition combos have items before TrSettingInit selects
            // indices in them.
            OnSetLanguage();
            TrSettingInit();
            this.Closing += new CancelEventHandler(TriggerSetting_Closing);
        }

        /// <summary>
        /// Returns focus to the main window whenever this one closes, whether through OK, Cancel or
        /// the title bar.
        /// </summary>
        private void TriggerSetting_Closing(object sender, CancelEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Focus();
        }
        #region Language
        /// <summary>
        /// Resolves to the declaring type's name. It prefixes both the language keys and the .encpj
        /// keys, so renaming the class changes every key.
        /// </summary>
        string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Can be called again after a language switch. It re-translates the grid and both static
        /// lists while keeping the current selections.
        /// </summary>
        public void OnSetLanguage()
        {
            LanguageHelper.SetLanguage(this.GridTrigger.Children, className);
            TriggerSetting.ListTrCondition = new List<string>() { "Trigger at rising edge", "Trigger at falling edge", "Trigger above level", "Trigger below level" };
            TriggerSetting.ListtrCondSelect = new List<string>() { "NULL", "Meeting condition A", "Meeting condition B", "Meeting conditions A&&B", "Meeting conditions A||B" };
            // Selections are captured before the item lists are replaced and put back afterwards,
            // so swapping in translated items keeps the same positions.
            int cmbIndex1 = this.cmbtrCondition1.SelectedIndex;
            int cmbIndex2 = this.cmbtrCondition2.SelectedIndex;
            int cmbSelIndex = this.cmbtrCondSelect.SelectedIndex;
            this.Title = LanguageHelper.GetText(className + ".TriggerSetting");//Set title
            // Translated message shown by btnOk_Click when a step count is not an even number of
            // at least 2.
            MsgTip.PositiveEven = LanguageHelper.GetText(className + ".PositiveEven");
            LanguageHelper.SetLanguage(TriggerSetting.ListTrCondition, className);
            LanguageHelper.SetLanguage(TriggerSetting.ListtrCondSelect, className);
            this.cmbtrCondition1.ItemsSource = TriggerSetting.ListTrCondition;
            this.cmbtrCondition2.ItemsSource = TriggerSetting.ListTrCondition;
            this.cmbtrCondSelect.ItemsSource = TriggerSetting.ListtrCondSelect;
            this.cmbtrCondition1.SelectedIndex = cmbIndex1;
            this.cmbtrCondition2.SelectedIndex = cmbIndex2;
            this.cmbtrCondSelect.SelectedIndex = cmbSelIndex;
            // Step counts are never written to the .encpj file; they live only in the static
            // triggers. A nonzero stored count is shown again, while zero, meaning nothing has
            // been confirmed yet, keeps the box's current text.
            tbGradCount1.Text = trSelect.triggerA.GradCount == 0 ? this.tbGradCount1.Text : trSelect.triggerA.GradCount.ToString();
            tbGradCount2.Text = trSelect.triggerA.GradCount == 0 ? this.tbGradCount2.Text : trSelect.triggerB.GradCount.ToString();
        }
        #endregion
        private void TrSettingInit()
        {
            // Project file path: for example, configPath D:\data and configName run give
            // D:\data\run\run.encpj.
            string filePath = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + MainWindow.curConfigData.configName + ".encpj";
            // Keys mirror the writes in btnOk_Click exactly, so a control renamed in XAML changes
            // both the key read here and the key written there.
            this.cmbtrObject1.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + this.cmbtrObject1.Name, filePath));
            this.cmbtrObject2.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + this.cmbtrObject2.Name, filePath));
            this.cmbtrCondition1.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + this.cmbtrCondition1.Name, filePath));
            this.cmbtrCondition2.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + this.cmbtrCondition2.Name, filePath));
            this.tbtrLevel1.Text = Common.ToDouble(Ini.IniReadValue(className + "." + this.tbtrLevel1.Name, filePath)).ToString();
            this.tbtrLevel2.Text = Common.ToDouble(Ini.IniReadValue(className + "." + this.tbtrLevel2.Name, filePath)).ToString();
            this.cmbtrCondSelect.SelectedIndex = Common.ToInt(Ini.IniReadValue(className + "." + this.cmbtrCondSelect.Name, filePath));
            this.lblCoefficient1.Content = Common.ToDouble(Ini.IniReadValue(className + "." + this.lblCoefficient1.Name, filePath)).ToString();
            this.lblCoefficient2.Content = Common.ToDouble(Ini.IniReadValue(className + "." + this.lblCoefficient2.Name, filePath)).ToString();
            this.lbltrMax1.Content = Common.ToDouble(Ini.IniReadValue(className + "." + this.lbltrMax1.Name, filePath)).ToString();
            this.lbltrMax2.Content = Common.ToDouble(Ini.IniReadValue(className + "." + this.lbltrMax2.Name, filePath)).ToString();
            this.lbltrMin1.Content = Common.ToDouble(Ini.IniReadValue(className + "." + this.lbltrMin1.Name, filePath)).ToString();
            this.lbltrMin2.Content = Common.ToDouble(Ini.IniReadValue(className + "." + this.lbltrMin2.Name, filePath)).ToString();
            // An index of -1 (nothing selected) falls back to 0, the NULL entry.
            cmbtrObject1.SelectedIndex = cmbtrObject1.SelectedIndex == -1 ? 0 : cmbtrObject1.SelectedIndex;
            cmbtrObject2.SelectedIndex = cmbtrObject2.SelectedIndex == -1 ? 0 : cmbtrObject2.SelectedIndex;
            // Called by hand to refresh the coefficient, min and max labels from the chosen
            // channel, replacing the values just read for them; with NULL selected, the file
            // values stay. The handler ignores its event argument, so null is passed.
            TrObject_SelectionChanged(cmbtrObject1, null);
            TrObject_SelectionChanged(cmbtrObject2, null);

            // Mirrors the restored choices into the shared triggers, which happens even if the
            // user then cancels.
            trSelect.triggerA.indexTrObject = cmbtrObject1.SelectedIndex;
            trSelect.triggerB.indexTrObject = cmbtrObject2.SelectedIndex;
        }
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            int step1, step2;
            int.TryParse(tbGradCount1.Text, out step1);
            int.TryParse(tbGradCount2.Text, out step2);
            // A step count must be even and at least 2. "4" passes, "5" is odd, and empty or
            // non-numeric text parses to 0, which is below 2. On failure the window stays open and
            // nothing is stored or saved.
            if (step1 % 2 != 0 || step1 < 2)
            {
                MessageBox.Show(MsgTip.PositiveEven);
                return;
            }
            if (step2 % 2 != 0 || step2 < 2)
            {
                MessageBox.Show(MsgTip.PositiveEven);
                return;
            }
            this.Close();
            // Empty fields get defaults before they are stored: no selection becomes index 0,
            // level 0, coefficient 1.00, min 0 and max 65535.
            cmbtrObject1.SelectedIndex = cmbtrObject1.SelectedIndex == -1 ? 0 : cmbtrObject1.SelectedIndex;
            cmbtrCondition1.SelectedIndex = cmbtrCondition1.SelectedIndex == -1 ? 0 : cmbtrCondition1.SelectedIndex;
            tbtrLevel1.Text = tbtrLevel1.Text == "" ? "0" : tbtrLevel1.Text;
            lblCoefficient1.Content = lblCoefficient1.Content.ToString() == "" ? "1.00" : lblCoefficient1.Content.ToString();
            lbltrMin1.Content = lbltrMin1.Content.ToString() == "" ? "0" : lbltrMin1.Content.ToString();
            lbltrMax1.Content = lbltrMax1.Content.ToString() == "" ? "65535" : lbltrMax1.Content.ToString();

            cmbtrObject2.SelectedIndex = cmbtrObject2.SelectedIndex == -1 ? 0 : cmbtrObject2.SelectedIndex;
            cmbtrCondition2.SelectedIndex = cmbtrCondition2.SelectedIndex == -1 ? 0 : cmbtrCondition2.SelectedIndex;
            tbtrLevel2.Text = tbtrLevel2.Text == "" ? "0" : tbtrLevel2.Text;
            lblCoefficient2.Content = lblCoefficient2.Content.ToString() == "" ? "1.00" : lblCoefficient2.Content.ToString();
            lbltrMin2.Content = lbltrMin2.Content.ToString() == "" ? "0" : lbltrMin2.Content.ToString();
            lbltrMax2.Content = lbltrMax2.Content.ToString() == "" ? "65535" : lbltrMax2.Content.ToString();
            cmbtrCondSelect.SelectedIndex = cmbtrCondSelect.SelectedIndex == -1 ? 0 : cmbtrCondSelect.SelectedIndex;
            // 0 means NULL, 1 only A, 2 only B, 3 both and 4 either, following the order of
            // ListtrCondSelect.
            trSelect.trCondSelect = cmbtrCondSelect.SelectedIndex;
            #region Trigger A
            trSelect.triggerA.indexTrObject = cmbtrObject1.SelectedIndex;
            trSelect.triggerA.trObject = cmbtrObject1.SelectedValue.ToString();
            trSelect.triggerA.trCondition = cmbtrCondition1.SelectedIndex;
            // Stores the label text, which joins the channel's coefficient and unit. It is not the
            // number used for scaling below.
            trSelect.triggerA.trCoefficient = lblCoefficient1.Content.ToString();
            // With NULL as object there is no channel coefficient, so the level is 0. Otherwise
            // the typed level is scaled by the channel coefficient: for example, 2.5 with
            // coefficient 10 gives 25.
            if (cmbtrObject1.SelectedIndex == 0)
            {
                trSelect.triggerA.trLevel = 0;
            }
            else
            {
                trSelect.triggerA.trLevel = Common.ToDouble(tbtrLevel1.Text) * listCh[cmbtrObject1.SelectedIndex - 1].coefficient;
            }
            trSelect.triggerA.trMin = Common.ToDouble(lbltrMin1.Content);
            trSelect.triggerA.trMax = Common.ToDouble(lbltrMax1.Content);
            trSelect.triggerA.GradCount = Common.ToInt(tbGradCount1.Text);
            // Clearing the triggered flag, triggered index and tooltip flag makes the new settings
            // start from an untriggered state.
            trSelect.triggerA.Triggered = false;
            trSelect.triggerA.triggeredIndex = 0;
            trSelect.tooltiped = false;
            trSelect.triggerA.Triggered = false;
            #endregion
            #region Trigger B

            trSelect.triggerB.Triggered = false;

            trSelect.triggerB.indexTrObject = cmbtrObject2.SelectedIndex;
            trSelect.triggerB.trObject = cmbtrObject2.SelectedValue.ToString();
            trSelect.triggerB.trCondition = cmbtrCondition2.SelectedIndex;
            trSelect.triggerB.trCoefficient = lblCoefficient2.Content.ToString();
            if (cmbtrObject2.SelectedIndex == 0)
            {
                trSelect.triggerB.trLevel = 0;
            }
            else
            {
                trSelect.triggerB.trLevel = Common.ToDouble(tbtrLevel2.Text) * listCh[cmbtrObject2.SelectedIndex - 1].coefficient;
            }
            trSelect.triggerB.trMin = Common.ToDouble(lbltrMin2.Content);
            trSelect.triggerB.trMax = Common.ToDouble(lbltrMax2.Content);
            trSelect.triggerB.GradCount = Common.ToInt(tbGradCount2.Text);
            trSelect.triggerB.Triggered = false;
            trSelect.triggerB.triggeredIndex = 0;
            #endregion
            string filePath = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + MainWindow.curConfigData.configName + ".encpj";
            // Level boxes are saved as raw text, so the typed value is restored next time, not the
            // scaled trLevel.
            Ini.IniWriteValue(className + "." + this.cmbtrObject1.Name, this.cmbtrObject1.SelectedIndex.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.cmbtrCondition1.Name, this.cmbtrCondition1.SelectedIndex.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.cmbtrObject2.Name, this.cmbtrObject2.SelectedIndex.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.cmbtrCondition2.Name, this.cmbtrCondition2.SelectedIndex.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.tbtrLevel1.Name, this.tbtrLevel1.Text, filePath);
            Ini.IniWriteValue(className + "." + this.tbtrLevel2.Name, this.tbtrLevel2.Text, filePath);
            Ini.IniWriteValue(className + "." + this.cmbtrCondSelect.Name, this.cmbtrCondSelect.SelectedIndex.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.lblCoefficient1.Name, this.lblCoefficient1.Content.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.lblCoefficient2.Name, this.lblCoefficient2.Content.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.lbltrMax1.Name, this.lbltrMax1.Content.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.lbltrMax2.Name, this.lbltrMax2.Content.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.lbltrMin1.Name, this.lbltrMin1.Content.ToString(), filePath);
            Ini.IniWriteValue(className + "." + this.lbltrMin2.Name, this.lbltrMin2.Content.ToString(), filePath);

        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Serves both object combos. For channels 1–4 it records the index on the matching trigger
        /// and copies that channel's coefficient with unit, min and max into its labels. NULL (0)
        /// or no selection leaves the labels as they are.
        /// </summary>
        private void TrObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmbBox = sender as ComboBox;
            int index = cmbBox.SelectedIndex;
            if (cmbBox.SelectedItem != null)
            {
                switch (index)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        {
                            if (cmbBox == cmbtrObject1)
                            {
                                // The index reaches the shared trigger at once, not only when OK
                                // is pressed.
                                trSelect.triggerA.indexTrObject = index;
                                cmbBox.SelectedIndex = index;
                                lblCoefficient1.Content = listCh[index - 1].coefficient + listCh[index - 1].unit;
                                lbltrMin1.Content = listCh[index - 1].min;
                                lbltrMax1.Content = listCh[index - 1].max;
                            }
                            if (cmbBox == cmbtrObject2)
                            {
                                trSelect.triggerB.indexTrObject = index;
                                cmbBox.SelectedIndex = index;
                                lblCoefficient2.Content = listCh[index - 1].coefficient + listCh[index - 1].unit;
                                lbltrMin2.Content = listCh[index - 1].min;
                                lbltrMax2.Content = listCh[index - 1].max;
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

            }
        }
    }
    /// <summary>
    /// Settings and run state of one trigger. indexTrObject uses combo positions (0 NULL, 1–4
    /// channels), and trCondition is a position in ListTrCondition.
    /// </summary>
    public class triggerPara
    {
        public string trObject { get; set; }
        public int trCondition { get; set; }
        /// <summary>
        /// Level already multiplied by the channel coefficient; 0 when no channel is chosen.
        /// </summary>
        public double trLevel { get; set; }
        public string trCoefficient { get; set; }
        public double? trMin { get; set; }
        public double? trMax { get; set; }
        public int indexTrObject { get; set; }
        public bool Triggered { get; set; }
        public double triggeredIndex { get; set; }
        public int GradCount { get; set; }
    }
    /// <summary>
    /// Program-wide trigger state held in static members, so every window and every trSelect
    /// instance sees the same two triggers.
    /// </summary>
    public class trSelect
    {
        public static triggerPara triggerA = new triggerPara();
        public static triggerPara triggerB = new triggerPara();
        /// <summary>
        /// Position in ListtrCondSelect that says how triggers A and B combine.
        /// </summary>
        public static int trCondSelect = 0;
        public static bool tooltiped = false;
        public static bool IsTriggeredCondSelect = false;
        public static double preTrVal = 0;
        public static double currentTriggeredIndex = 0;
    }
}
