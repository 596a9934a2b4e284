/*
 * Runs the dialog that creates a new project. The constructor loads the translated texts, then
 * fills the name, path and device type from values saved when the window last closed. OK calls
 * newConfig, which checks the name, asks before replacing an existing project folder, and creates
 * the folder and project file through NetConfigFile. It then hands the data to MainWindow and
 * seeds default wave and trigger settings in the file. After that the dialog closes and opens
 * AddDevice. On every close, what configData holds is saved for the next opening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace BeldeRio
{
    /// <summary>
    /// NewNetConfig.xaml 的交互逻辑
    /// </summary>
    public partial class NewNetConfig : Window
    {
        /// <summary>
        /// The order matters: DeviceType_SelectionChanged maps index 0 to MachineTypeOpt.SERVO and
        /// index 1 to MachineTypeOpt.INVERTER, and the index itself is stored as deviceType.
        /// </summary>
        List<string> DeviceType = new List<string> { "servo Drive", "variable-frequency Drive"  };
        /// <summary>
        /// This class's name, used as the prefix of every settings and language key read or written
        /// here.
        /// </summary>
        string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        NetConfigData configData = new NetConfigData();
        /// <summary>
        /// These default texts are replaced by OnSetLanguage with the texts under the matching
        /// className keys.
        /// </summary>
        string configNameErr = "工程名称不合理！！！";

        string configIsReset = "设备工程已存在，是否覆盖？";
        string newconfigErr = "新建设备工程失败！！！";

        public NewNetConfig()
        {
            InitializeComponent();
            // OnSetLanguage hands the DeviceType list to LanguageHelper before InitWin binds that
            // list to the combo box.
            OnSetLanguage();
            // Edits go to the instance created at the field; newConfig hands it to
            // MainWindow.curConfigData only once the project is made.
            InitWin();
            this.Closing += new System.ComponentModel.CancelEventHandler(NewNetConfig_Closing);
        }

        /// <summary>
        /// Closing without OK, through Cancel or the title bar, creates nothing and leaves the
        /// current project as it is. The last name, type and path are saved for the next time the
        /// window opens.
        /// </summary>
        void NewNetConfig_Closing(object sender, EventArgs e)
        {
            // Only newConfig copies the text boxes into configData. After Cancel, the name and
            // path saved here are the ones InitWin read, not whatever was typed in the boxes.
            Ini.Write(className + "." + tbConfigName.Name, configData.configName);
            Ini.Write(className + "." + cbDeviceType.Name, configData.deviceType.ToString());
            Ini.Write(className + "." + tbConfigPath.Name, configData.configPath);
            // Clearing this field does not affect MainWindow.curConfigData, which keeps the
            // instance that newConfig handed over.
            configData = null;
        }


        private void InitWin()
        {
            configData.configName = Ini.Read(className + "." + tbConfigName.Name);
            configData.configPath = Ini.Read(className + "." + tbConfigPath.Name);
            configData.deviceType = Common.ToInt(Ini.Read(className + "." + cbDeviceType.Name));

            // When both saved values read as the text "NULL", defaults are shown instead: the name
            // NewConfigDemo, the user's Documents folder and the servo type.
            if (configData.configName == "NULL" && configData.configPath == "NULL")
            {
                tbConfigName.Text = "NewConfigDemo";
                tbConfigPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                configData.deviceType = SERVO_TYPE.SERVO;
                
            }
            else
            {

                tbConfigName.Text = configData.configName;
                tbConfigPath.Text = configData.configPath;
                
            }
            // The check is on the project folder path\name, not on the path alone. If that folder
            // is gone, the path falls back to Documents while the name stays.
            string configPath = tbConfigPath.Text + "\\" + tbConfigName.Text;
            DirectoryInfo configDir = new DirectoryInfo(configPath);
            if (!configDir.Exists)
            {
                tbConfigPath.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }


            cbDeviceType.ItemsSource = DeviceType;
            // The handler is attached before SelectedIndex is set, so the assignment below raises
            // it and MainWindow.CurMachineType follows the restored type.
            cbDeviceType.SelectionChanged += new SelectionChangedEventHandler(DeviceType_SelectionChanged);
            cbDeviceType.SelectedIndex = configData.deviceType;
         
            tbConfigName.Focus();
            tbConfigName.SelectAll();

        }

        public void OnSetLanguage()
        {
            Title = LanguageHelper.GetText(className + ".NewNetConfig");
            LanguageHelper.SetLanguage(DeviceType, className);
            LanguageHelper.SetLanguage(GridNewNetConfig.Children, className);
            configNameErr = LanguageHelper.GetText(className + ".configNameErr");
            configIsReset = LanguageHelper.GetText(className + ".configIsReset");
            newconfigErr = LanguageHelper.GetText(className + ".newconfigErr");




        }
        void DeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any other index, such as -1 when nothing is selected, leaves CurMachineType
            // unchanged.
            configData.deviceType = cbDeviceType.SelectedIndex;
            if (cbDeviceType.SelectedIndex == 0)
            {
                MainWindow.CurMachineType = MachineTypeOpt.SERVO;
            }
            else if (cbDeviceType.SelectedIndex == 1)
            {
                MainWindow.CurMachineType = MachineTypeOpt.INVERTER;
            }
        }

        /// <summary>
        /// The dialog opens at the current path text; cancelling it leaves the text as it was.
        /// </summary>
        private void btOpenPath_Click(object sender, RoutedEventArgs e)
        {
            // 创建文件夹浏览器
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.Description = "选择设备工程的保存路径";
            dialog.SelectedPath = tbConfigPath.Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // 赋值保存文件夹路径
                tbConfigPath.Text = dialog.SelectedPath;
            }

        }
        /// <summary>
        /// Deletes dirPath with all its files and subfolders, setting attributes to Normal first so
        /// read-only entries can be removed. Nested folders go through this same method. Returns
        /// false after showing and logging the first exception it catches.
        /// </summary>
        private bool deleteDir(string dirPath)
        {
            try
            {
                //去除文件夹和子文件的只读属性 
                //去除文件夹的只读属性 
                System.IO.DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                dirInfo.Attributes = FileAttributes.Normal;
                //去除文件的只读属性 
                System.IO.File.SetAttributes(dirPath, System.IO.FileAttributes.Normal);

                //判断文件夹是否还存在 
                if (Directory.Exists(dirPath))
                {
                    foreach (string f in Directory.GetFileSystemEntries(dirPath))
                    {
                        if (File.Exists(f))
                        {
                            //如果有子文件删除文件 
                            File.SetAttributes(f, System.IO.FileAttributes.Normal);
                            File.Delete(f);
                        }
                        else
                        {
                            //循环递归删除子文件夹 
                            deleteDir(f);
                        }
                    }

                    //删除空文件夹 
                    Directory.Delete(dirPath);
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                string methodInfo = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name +
                                    "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodInfo + ": " + e.Message + "\t" + DateTime.Now.ToString());
                return false;

            }
        }

       /// <summary>
       /// Returns true only at the end, once the folder and file exist and MainWindow.curConfigData
       /// holds the new data. Every false path has already shown a message, so btOK_Click just
       /// keeps the window open.
       /// </summary>
       private bool newConfig()
        {
            try
            {
                // "NULL" is refused because InitWin treats that saved text as having no stored
                // name.
                if (tbConfigName.Text == "" || tbConfigName.Text == "NULL")
                {
                    MessageBox.Show(configNameErr, "Error");
                    return false;
                }
                configData.configName = tbConfigName.Text;
                configData.configPath = tbConfigPath.Text;
                configData.deviceType = cbDeviceType.SelectedIndex;
                // A new project starts with no devices, so NewConfigFile writes a device count of
                // 0.
                configData.deviceNum = 0;
                string configPath = configData.configPath + "\\" + configData.configName;
                DirectoryInfo configDir = new DirectoryInfo(configPath);
                // An existing project is replaced by deleting its whole folder, but only after the
                // user confirms; Cancel returns false with the folder untouched.
                if (configDir.Exists)
                {
                        if (MessageBox.Show(configIsReset, "Warning", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        {
                            return false;
                        }
                        else if (!deleteDir(configPath))
                        {
                            // deleteDir has shown the error; the project is not made.
                            return false;
                        }    
                }

                configDir.Create();
                if (!NetConfigFile.NewConfigFile(configData))
                {
                    MessageBox.Show(newconfigErr, "Error");
                    // Removes the folder just created, with anything NewConfigFile wrote into it,
                    // so the failed attempt leaves no project folder behind.
                    configDir.Delete(true);
                    return false;
                }
                // Records the new project's name and path under MainWindow keys in the settings
                // file, alongside the shared reference set next.
                Ini.Write("MainWindow.NetConfigName", configData.configName);
                Ini.Write("MainWindow.NetConfigPath", configData.configPath);
                MainWindow.curConfigData = configData;
                string configFile = configData.configPath + "\\" +
                     configData.configName + "\\" + configData.configName + ".encpj";

                // The RunWave and TriggerSetting defaults go into the project file only after
                // NewConfigFile has created it.
                Ini.IniWriteValue("RunWave.tbFreq", "48", configFile);
                Ini.IniWriteValue("RunWave.EachXCell", "2", configFile);
                Ini.IniWriteValue("RunWave.cmbColor1", "61", configFile);
                Ini.IniWriteValue("RunWave.cmbColor2", "54", configFile);
                Ini.IniWriteValue("RunWave.cmbColor3", "49", configFile);
                Ini.IniWriteValue("RunWave.cmbColor4", "2", configFile);


                Ini.IniWriteValue("RunWave.Hide1", "1", configFile);
                Ini.IniWriteValue("RunWave.Hide2", "1", configFile);
                Ini.IniWriteValue("RunWave.Hide3", "1", configFile);
                Ini.IniWriteValue("RunWave.Hide4", "1", configFile);

                Ini.IniWriteValue("RunWave.cmbPara1", "0", configFile);
                Ini.IniWriteValue("RunWave.cmbPara2", "0", configFile);
                Ini.IniWriteValue("RunWave.cmbPara3", "0", configFile);
                Ini.IniWriteValue("RunWave.cmbPara4", "0", configFile);
                Ini.IniWriteValue("RunWave.cmbCellY1", "10", configFile);
                Ini.IniWriteValue("RunWave.cmbCellY2", "10", configFile);
                Ini.IniWriteValue("RunWave.cmbCellY3", "10", configFile);
                Ini.IniWriteValue("RunWave.cmbCellY4", "10", configFile);
                //"TriggerSetting"
                Ini.IniWriteValue("TriggerSetting.cmbtrObject1", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.cmbtrCondition1", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.cmbtrObject2", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.cmbtrCondition2", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.tbtrLevel1", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.tbtrLevel2", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.cmbtrCondSelect", "0", configFile);

                Ini.IniWriteValue("TriggerSetting.lblCoefficient1", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.lblCoefficient2", "0", configFile);

                Ini.IniWriteValue("TriggerSetting.lbltrMax1", "65535", configFile);
                Ini.IniWriteValue("TriggerSetting.lbltrMax2", "65535", configFile);
                Ini.IniWriteValue("TriggerSetting.lbltrMin1", "0", configFile);
                Ini.IniWriteValue("TriggerSetting.lbltrMin2", "0", configFile);

                configDir = null;
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Ini.WriteLog("NewNetConfig.btOK_Click：" + e.Message + "\t" + DateTime.Now.ToString());
                return false;
            }

        }

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open when the project was not made.
            if (!newConfig())
                return;
            // Closing first raises NewNetConfig_Closing, which saves the name, type and path now
            // held in configData. AddDevice is then shown modally from here.
            base.Close();
            Window device = new AddDevice();
            device.ShowDialog();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Runs after WPF creates the window's native handle, and hands this window to
        /// IconHelper.RemoveIcon at that point.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
