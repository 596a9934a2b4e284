/*
 * Holds one language entry's file name, path, display name and menu item.
 */
namespace BeldeRio {
    using System.Windows.Controls;

    public class MenuLangItem {
        public string fileName;
        public string filePath;
        public string langName;
        public MenuItem mItem = new MenuItem();
    }
}
