/*
 * A window holding TempGrid; when it closes it gives focus back to the application's main window
 * and removes every child control from TempGrid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;//Debug
using System.Xml.Serialization;//Debug

namespace BeldeRio
{
    public partial class TempWin : Window
    {
        public TempWin()
        {
            InitializeComponent();
            Closing += TempWin_Closing;
        }

        private void TempWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).Focus();
            //清除此窗口中的控件
            TempGrid.Children.Clear();
        }
    }
}
