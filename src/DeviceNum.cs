/*
 * Shows a table of the devices held in MainWindow.curConfigData, one row per configured device.
 * Each row holds the device's index, model and address, and a localized online or offline text
 * taken from deviceIsConnect. The rows are built when the window opens and rebuilt by the refresh
 * button.
 */
using BeldeRio.Comnunication;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;

namespace BeldeRio
{
    /// <summary>
    /// DeviceNum.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceNum : Window
    {
        private string className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        NetConfigData configData = new NetConfigData();
        private ObservableCollection<DeviceTab> deviceList = new ObservableCollection<DeviceTab>();
        /// <summary>
        /// Default texts, which OnSetLanguage replaces; the constructor calls it before InitWin so
        /// the rows get the localized words.
        /// </summary>
        private string online = "在线";
        private string offline = "离线";

        public DeviceNum()
        {
            InitializeComponent();

            OnSetLanguage();

            configData = MainWindow.curConfigData;
            InitWin();
            this.Closing += DeviceNum_Closing;
        }

        private void DeviceNum_Closing(object sender, EventArgs e)
        {
            deviceList = null;
            configData = null;
        }

        private void InitWin()
        {
            // Rows are read for indexes 0 to deviceNum - 1, so deviceID must hold at least
            // deviceNum entries.
            for (int i = 0; i < configData.deviceNum; i++)
            {
                deviceList.Add(new DeviceTab()
                {
                    number = i,
                    model = configData.deviceID[i].deviceModel,
                    address = configData.deviceID[i].deviceAddress,
                    isConnect = (configData.deviceID[i].deviceIsConnect ? online : offline)
                });
            }

            // The grid is bound to this one collection, so later changes to its content show up
            // without binding again.
            Attr_DeviceNum.DataContext = deviceList;
        }

        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText(className + ".DeviceNum");
            LanguageHelper.SetLanguage(GridDeviceNum.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);

            this.online = LanguageHelper.GetText(className + ".online");
            this.offline = LanguageHelper.GetText(className + ".offline");
        }

        private void btRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Reads MainWindow.curConfigData again so that a replaced config object is picked up.
            // Clearing and refilling the same collection keeps the binding made in InitWin.
            configData = MainWindow.curConfigData;
            deviceList.Clear();
            for (int i = 0; i < configData.deviceNum; i++)
            {
                deviceList.Add(new DeviceTab()
                {
                    number = i,
                    model = configData.deviceID[i].deviceModel,
                    address = configData.deviceID[i].deviceAddress,
                    isConnect = (configData.deviceID[i].deviceIsConnect ? online : offline)
                });
            }
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
