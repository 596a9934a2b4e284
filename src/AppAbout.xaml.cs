using System;
using System.Reflection;
using System.Windows;

namespace BeldeRio
{
    /// <summary>
    /// AppAbout.xaml 的交互逻辑
    /// </summary>
    public partial class AppAbout : Window
    {
        public AppAbout()
        {
            InitializeComponent();
            OnSetLanguage();
            // 程序名与版本号, the same as the main window's title
            AssemblyName name = Assembly.GetExecutingAssembly().GetName();
            lblAppName.Content = name.Name;
            lblVersion.Content = "V" + name.Version.ToString();
        }

        #region 多语言
        /// <summary>
        /// 多语言; the name and version labels carry a Tag, so they are not translated.
        /// </summary>
        public void OnSetLanguage()
        {
            this.Title = LanguageHelper.GetText("AppAbout.AppAbout");
            LanguageHelper.SetLanguage(this.gridAppAbout.Children, MethodBase.GetCurrentMethod().DeclaringType.Name);
        }
        #endregion

        private void btOK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }
}
