/*
 * Lets the user pick a drive kind and then one of the Access database files in the db folder that
 * belong to that kind, and publishes the choice to the rest of the program. The constructor
 * translates the texts before binding the kind list. InitWin hooks the selection handler before
 * restoring the saved kind, so restoring it already fills the database list through DBFileLoad.
 * Both choices are kept in the ini file under keys built from the class name and the control name.
 * Closing the window writes them back and points ParaManageDB.DBRoute at the chosen file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;

namespace BeldeRio
{
    /// <summary>
    /// DBSelect.xaml 的交互逻辑
    /// </summary>
    public partial class DBSelect : Window
    {
        /// <summary>
        /// Resolves to "DBSelect". It prefixes every ini key and names the text group used for
        /// translation.
        /// </summary>
        private string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        /// <summary>
        /// Display texts for the kind box. The selection handler reads position 0 as servo and 1 as
        /// inverter, so the order must stay.
        /// </summary>
        private List<string> MachineTypes = new List<string>{
            "servo Drive",
            "variable-frequency Drive"
        };
        public DBSelect()
        {
            InitializeComponent();
            OnSetLanguage();
            InitWin();
            Closing += new CancelEventHandler(DBSelect_Closing);
        }

        /// <summary>
        /// 修改语言适应界面控件
        /// </summary>
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("DBSelect.DBSelect");
            // The list is translated in place before InitWin binds it, so the box shows the
            // translated texts.
            LanguageHelper.SetLanguage(MachineTypes, className);
            LanguageHelper.SetLanguage(GridDBSelect.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
        }

        private void DBSelect_Closing(object sender, EventArgs e)
        {
            // Runs on every close, including the close that the OK button starts, so the chosen
            // file becomes the route however the window is closed.
            SetDBDirectory();
            Ini.Write(className + "." + this.combox_MachineType.Name, this.combox_MachineType.SelectedIndex.ToString());
            // With no database selected, for example when the db folder has no matching files,
            // the saved database and the device type stay as they were.
            if (this.DBItem.SelectedItem == null)
            {
                return;
            }
            Ini.Write(className + "." + this.DBItem.Name, this.DBItem.SelectedItem.ToString());
            int DBLen = this.DBItem.SelectedItem.ToString().Length;
            // The file name minus its eight-character suffix becomes the device type. For example,
            // "X - S.mdb" has 9 characters, so Substring(0, 1) leaves "X".
            MainWindow.CurDeviceType = this.DBItem.SelectedItem.ToString().Substring(0, DBLen - 8);     //__.mdb  = 8
        }

        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitWin()
        {

            combox_MachineType.ItemsSource = MachineTypes;
            // Hooked before SelectedIndex is set below, so restoring the saved index fires the
            // handler and loads the matching databases.
            combox_MachineType.SelectionChanged += new SelectionChangedEventHandler(combox_MachineType_SelectionChanged);
            combox_MachineType.SelectedIndex = Common.ToInt(Ini.Read(this.className + "." + combox_MachineType.Name));
        }

        private void combox_MachineType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any other index leaves CurMachineType as it was, and DBFileLoad then lists the files
            // for that earlier kind.
            if (combox_MachineType.SelectedIndex == 0)
            {
                MainWindow.CurMachineType = MachineTypeOpt.SERVO;
            }
            else if (combox_MachineType.SelectedIndex == 1)
            {
                MainWindow.CurMachineType = MachineTypeOpt.INVERTER;
            }
            DBFileLoad();
        }
        /// <summary>
        /// Loads the db file.
        /// </summary>
        private void DBFileLoad()
        {
            DirectoryInfo theFolder = new DirectoryInfo(MainWindow.StartupPath + "\\db");
            int count = 0;
            int selIndex = 0;
            // Name of the file saved at the last close. If it is not among the listed files,
            // selIndex stays 0 and the first file is chosen.
            string selDBName = Ini.Read(this.className + "." + DBItem.Name);

            if (MainWindow.CurMachineType == MachineTypeOpt.SERVO)
            {
                DBItem.Items.Clear();
                // Servo databases end in " - S.mdb" and inverter ones in " - I.mdb". The list is
                // emptied first so that switching kinds never mixes the two.
                foreach (FileInfo NextFile in theFolder.GetFiles("* - S.mdb"))
                {
                    if (selDBName == NextFile.Name)
                    {
                        selIndex = count;
                    }
                    count++;
                    DBItem.Items.Add(NextFile.Name);
                }

            }
            else if (MainWindow.CurMachineType == MachineTypeOpt.INVERTER)
            {
                DBItem.Items.Clear();
                foreach (FileInfo NextFile in theFolder.GetFiles("* - I.mdb"))
                {
                    if (selDBName == NextFile.Name)
                    {
                        selIndex = count;
                    }
                    count++;
                    DBItem.Items.Add(NextFile.Name);
                }
            }
            DBItem.SelectedIndex = selIndex;

            // With no matching files nothing is selected, and the device type stays as it was.
            if (DBItem.SelectedItem != null)
            {
                MainWindow.CurDeviceType = DBItem.SelectedItem.ToString().Substring(0, DBItem.SelectedItem.ToString().Length - 8);   //__.mdb  = 8
            }
        }

        /// <summary>
        /// 设置数据库目录
        /// </summary>
        private void SetDBDirectory()
        {
            // The route is the db folder plus the file name shown in DBItem.
            ParaManageDB.DBRoute = MainWindow.StartupPath + "\\db\\" + this.DBItem.Text;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            SetDBDirectory();
            // Close raises Closing, which saves both choices to the ini file.
            this.Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            // Runs once the native window exists and hands the window to IconHelper.RemoveIcon.
            IconHelper.RemoveIcon(this);
        }
    }
}
