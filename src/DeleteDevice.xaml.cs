/*
 * Shows the configured devices as a checklist and deletes the checked ones. The constructor copies
 * the device entries of MainWindow.curConfigData into DeviceTab rows bound to Attr_DeviceID. The
 * select buttons set or clear every row's state. Delete removes each checked device's folder and
 * its entry in that config data, then writes the device list with
 * NetConfigFile.ConfigDeviceIDWrite and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;

namespace BeldeRio
{
    /// <summary>
    /// DeleteDevice.xaml 的交互逻辑
    /// </summary>
    public partial class DeleteDevice : Window
    {
        private string className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;
        private NetConfigData configData = new NetConfigData();
        private ObservableCollection<DeviceTab> deviceList = new ObservableCollection<DeviceTab>();

        /// <summary>
        /// Default text for the failure box. OnSetLanguage replaces it with the translated text.
        /// </summary>
        private string deleteErr = "删除设备失败！！！";

        public DeleteDevice()
        {
            InitializeComponent();
            OnSetLanguage();
            // Assigned after OnSetLanguage and before InitWin, which reads deviceNum and deviceID
            // from it.
            configData = MainWindow.curConfigData;
            InitWin();
            Closing += new CancelEventHandler(DeleteDevice_Closing);
        }

        private void DeleteDevice_Closing(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 初始化界面
        /// </summary>
        private void InitWin()
        {

            // One row per configured device. number keeps the index into deviceID, and every row
            // starts unchecked.
            for (int num = 0; num < configData.deviceNum; num++)
            {
                DeviceTab device = new DeviceTab
                {
                    state = false,
                    number = num,
                    model = configData.deviceID[num].deviceModel,
                    address = configData.deviceID[num].deviceAddress
                };
                deviceList.Add(device);
            }

            Attr_DeviceID.DataContext = deviceList;
        }

        /// <summary>
        /// 修改语言适应界面控件
        /// </summary>
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText(className + ".DeleteDevice");
            LanguageHelper.SetLanguage(GridDeleteDevice.Children, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);
            this.deleteErr = LanguageHelper.GetText(className + ".deleteErr");
        }

        private void btAllSelect_Click(object sender, RoutedEventArgs e)
        {
            foreach (DeviceTab device in deviceList)
            {
                // Sets the state that btDelete_Click reads to pick which rows to delete.
                device.state = true;
            }
        }

        private void btAllCancel_Click(object sender, RoutedEventArgs e)
        {
            foreach (DeviceTab device in deviceList)
            {
                device.state = false;
            }
        }

        private void btDelete_Click(object sender, RoutedEventArgs e)
        {
            foreach (DeviceTab device in deviceList)
            {
                if (device.state)
                {
                    deleteDevice(device);
                }
            }
            // Written after the loop whether or not each deletion worked, so entries that were
            // removed are saved even if another device failed.
            NetConfigFile.ConfigDeviceIDWrite(configData);
            Close();
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 删除文件夹
        /// </summary>
        private bool deleteDir(string dirPath)
        {
            try
            {
                // A folder that does not exist skips the deletion.
                if (Directory.Exists(dirPath))
                {
                    //去除文件夹和子文件的只读属性
                    //去除文件夹的只读属性
                    DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                    dirInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                    // Clears the read-only attribute on the folder itself so it can be deleted.
                    File.SetAttributes(dirPath, FileAttributes.Normal);

                    // Files are made writable and deleted. Entries that are not files are folders,
                    // which this method empties and removes in turn before Directory.Delete
                    // removes this one.
                    foreach (string f in Directory.GetFileSystemEntries(dirPath))
                    {
                        if (File.Exists(f))
                        {
                            //去除文件的只读属性
                            File.SetAttributes(f, FileAttributes.Normal);
                            File.Delete(f);
                        }
                        else
                        {
                            deleteDir(f);
                        }
                    }
                    Directory.Delete(dirPath);
                }
                // A folder that does not exist counts as success.
                return true;
            }
            catch (Exception Exp)
            {
                // Any failure shows the message, logs it with the class and method name, and
                // returns false.
                MessageBox.Show(Exp.Message);
                string methodName = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
                Ini.WriteLog(methodName + ": " + Exp.Message + "\t" + DateTime.Now.ToString());
                return false;
            }
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        private void deleteDevice(DeviceTab device)
        {
            // For example, configPath C:\cfg, configName lineA, model M1 and address 3 give
            // C:\cfg\lineA\M1-3.
            string deviceDir = configData.configPath + "\\" + configData.configName + "\\" + device.model + "-" + device.address;
            //删除本地的配置文件, 再删除配置文件中的设备
            if (deleteDir(deviceDir) && NetConfigData.deleteDevice(device.address, configData))
            {
                // The && short-circuits, so the config entry is removed only after the folder
                // deletion succeeded.
                return;
            }

            // Reached when either step fails. After a failed folder deletion, this box follows the
            // message that deleteDir already showed.
            MessageBox.Show(this.deleteErr, "Error");
        }



        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }

    }
}
