/*
 * Translates user-interface text by looking up keys of the form className.elementName in an INI
 * language file chosen from menuLangItems. GetText picks the file, points the shared langPath and
 * Ini.path at it on every call, and reads the key. On a missing file or an exception it logs and
 * returns the key unchanged. The SetLanguage overloads and setItemColLanguage walk a string list,
 * a panel's children or an items control's items. For each named element they build the key and
 * write the looked-up text back into Content, Text, Header or ToolTip. menuLangItems and
 * defaultLangItem need filling before lookups give translated text.
 */
using BeldeRio;
using System;
using System.IO;
using System.Windows.Controls;

namespace BeldeRio
{
    /// <summary>
    /// All members are static, so the chosen language and current file path are shared by every
    /// window that calls into this class.
    /// </summary>
    public static class LanguageHelper
    {
     
        /// <summary>
        /// Languages known to the helper. GetText searches this list for defaultLangItem and, when
        /// none matches, falls back to the entry at index 0, so the order of entries matters.
        /// </summary>
        public static System.Collections.Generic.List<MenuLangItem> menuLangItems = new System.Collections.Generic.List<MenuLangItem>();
        /// <summary>
        /// The entry GetText looks for in menuLangItems using == comparison; assigning a different
        /// item changes which file later lookups read.
        /// </summary>
        public static MenuLangItem defaultLangItem = new MenuLangItem(); //默认语言项
        /// <summary>
        /// Copied from defaultLangItem.langName once, during static initialization; assigning a new
        /// defaultLangItem later does not update this string.
        /// </summary>
        public static string defaultLang = defaultLangItem.langName;   //默认语言
        /// <summary>
        /// Built once from MainWindow.StartupPath at static initialization. GetText builds its
        /// paths from the same folder literal rather than from this field, so changing langDir does
        /// not move where lookups read.
        /// </summary>
        public static string langDir = MainWindow.StartupPath+ "\\Lang\\LangFile\\"; //目录：Lang\\
        /// <summary>
        /// Starts at zh_cn.ini inside langDir but is overwritten with the chosen file by every
        /// GetText call that reaches a lookup.
        /// </summary>
        public static string langPath = langDir + "zh_cn.ini";  //完整路径：Lang\\zh_cn.ini

        /// <summary>
        /// 根据键查找对应的文本
        /// return 找到则返回对应的文本，未找到返回键本身
        /// </summary>
        public static string GetText(string str)
        {
            // Any exception in the search or the read is caught below, so callers get the key back
            // instead of an exception.
            try
            {
                int num = 0;
                //循环遍历文件名
                for (int k = 0; k < menuLangItems.Count; k++)
                {
                    //如果默认语言==选中的(窗口加载时就已经算好了)
                    if (defaultLangItem == menuLangItems[k])  
                    {
                        num++;
                        // Rebuilds the full path from StartupPath and the entry's fileName, e.g.
                        // fileName en_us.ini gives StartupPath\Lang\LangFile\en_us.ini; Ini.path
                        // is set to it too and stays pointing at this file after the call.
                        langPath = MainWindow.StartupPath + "\\Lang\\LangFile\\" + menuLangItems[k].fileName;
                        Ini.path = langPath;
                        // A missing file is not treated as an error: the method logs it and
                        // returns the key, so callers end up assigning raw keys such as
                        // MainWindow.btnOk as the control text.
                        if (System.IO.File.Exists(langPath))   //存在则执行
                        {
                            // The whole str, e.g. MainWindow.btnOk, is the key passed to
                            // IniReadValue together with the chosen file path.
                            return Ini.IniReadValue(str, langPath); 
                        }
                        Ini.WriteLog("GetText: The language file don't exist：" + langPath); // 否则记录日志
                        return str;
                    }
                }
                // Reached only when no entry matched, because a match always returns inside the
                // loop; the first entry's file then serves as the fallback language.
                if (num == 0 && menuLangItems.Count>0)
                {
                    langPath = MainWindow.StartupPath + "\\Lang\\LangFile\\" +   menuLangItems[0].fileName;
                    Ini.path = langPath;
                    if (System.IO.File.Exists(langPath))  //如果默认语言不存在则根据第一条语言选项文件
                    {
                        return Ini.IniReadValue(str, langPath);  
                    }
                    Ini.WriteLog("GetText: The selected language file is non-existent：" + langPath); //记录日志
                    return str;
                }
                // Reached only when menuLangItems is empty; the logged path is whatever langPath
                // last held, and the key comes back unchanged.
                Ini.WriteLog("GetText: All of language files is non-existent：" + langPath); //记录日志
                return str;
            }
            catch (Exception ex)
            {
                // Logs the exception message with the local time and hands back the key so the
                // caller still has text to assign.
                Ini.WriteLog("GetText: ex:" + ex.Message + "\t" + DateTime.Now.ToString());
                return str;
            }
        }
        /// <summary>
        /// 根据类名和控件名修改集合对应的语言
        /// </summary>
        public static void SetLanguage(System.Collections.Generic.List<string> Li, string className)
        {
            // The try wraps the whole loop, so an exception stops translation at that element:
            // earlier entries stay translated and later ones keep their original names.
            try
            {
                // A null or empty list is left as it is.
                if (Li != null && Li.Count > 0)
                {
                    
                    for (int i = 0; i < Li.Count; i++)
                    {
                        // Replaces the element in place, e.g. className MsgForm and element Save
                        // give the key MsgForm.Save, so the caller's list holds translated text
                        // afterwards rather than names.
                        Li[i] = LanguageHelper.GetText(className + "." + Li[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                Ini.WriteLog("SetLanguage List: className: " + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        /// <summary>
        /// 根据类名和控件名修改界面对应的语言
        /// </summary>
        public static void SetLanguage(System.Windows.Controls.UIElementCollection uiControls, string className)
        {
            // With no languages loaded GetText could only echo keys, so the walk is skipped and
            // every control keeps its current text.
            if (menuLangItems.Count < 1)
            {
                return;
            }
            // Each container case below calls back into this method or into setItemColLanguage on
            // its children, so passing a root panel's Children covers the whole tree beneath it.
            foreach (System.Windows.UIElement uIElement in uiControls)
            {
                // The try is per element, so one failing control is logged and the walk continues
                // with its siblings.
                try
                {
                    
                    // The Label, TextBlock and RadioButton checks are separate ifs, not part of
                    // the chain that starts at TextBox. For these a non-null Tag opts the control
                    // out, and unnamed controls are skipped because their key would have no name
                    // part.
                    if (uIElement is System.Windows.Controls.Label && (uIElement as System.Windows.Controls.Label).Name != "" && (uIElement as System.Windows.Controls.Label).Tag == null)
                    {
                        (uIElement as System.Windows.Controls.Label).Content = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.Label).Name);
                    }
                    if (uIElement is System.Windows.Controls.TextBlock && (uIElement as System.Windows.Controls.TextBlock).Name != "" && (uIElement as System.Windows.Controls.TextBlock).Tag == null)
                    {
                        (uIElement as System.Windows.Controls.TextBlock).Text = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.TextBlock).Name);
                    }
                    if (uIElement is System.Windows.Controls.RadioButton && (uIElement as System.Windows.Controls.RadioButton).Name != "" && (uIElement as System.Windows.Controls.RadioButton).Tag == null)
                    {
                        (uIElement as System.Windows.Controls.RadioButton).Content = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.RadioButton).Name);
                    }
                    // Unlike the other leaf controls, a TextBox is translated only when its Tag is
                    // the string 0, so text boxes keep their text unless marked. This if also
                    // begins the else-if chain for every case below.
                    if (uIElement is System.Windows.Controls.TextBox && (uIElement as System.Windows.Controls.TextBox).Name != "" && (uIElement as System.Windows.Controls.TextBox).Tag != null && (uIElement as System.Windows.Controls.TextBox).Tag.ToString() == "0")
                    {
                        (uIElement as System.Windows.Controls.TextBox).Text = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.TextBox).Name);
                    }
                    else if (uIElement is System.Windows.Controls.Button && (uIElement as System.Windows.Controls.Button).Name != "" && (uIElement as System.Windows.Controls.Button).Tag == null)
                    {
                        (uIElement as System.Windows.Controls.Button).Content = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.Button).Name);
                    }
                    else if (uIElement is System.Windows.Controls.CheckBox && (uIElement as System.Windows.Controls.CheckBox).Name != "" && (uIElement as System.Windows.Controls.CheckBox).Tag == null)
                    {
                        (uIElement as System.Windows.Controls.CheckBox).Content = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.CheckBox).Name);
                    }
                    else if (uIElement is System.Windows.Controls.Grid)
                    {
                        // Grid children are always visited; there is no Tag opt-out for Grid here,
                        // unlike StackPanel, Canvas and DockPanel.
                        LanguageHelper.SetLanguage((uIElement as System.Windows.Controls.Grid).Children, className);
                    }
                    else if (uIElement is System.Windows.Controls.Expander)
                    {
                        // Only the Expander's content is walked, and only when it is a StackPanel
                        // or a Grid; the Expander's own header is not translated.
                        if ((uIElement as System.Windows.Controls.Expander).Content is System.Windows.Controls.StackPanel)
                        {
                            System.Windows.Controls.StackPanel stackPanel = (uIElement as System.Windows.Controls.Expander).Content as System.Windows.Controls.StackPanel;
                            LanguageHelper.SetLanguage(stackPanel.Children, className);
                        }
                        else if ((uIElement as System.Windows.Controls.Expander).Content is System.Windows.Controls.Grid)
                        {
                            System.Windows.Controls.Grid grid = (uIElement as System.Windows.Controls.Expander).Content as System.Windows.Controls.Grid;
                            LanguageHelper.SetLanguage(grid.Children, className);
                        }
                    }
                    else if (uIElement is System.Windows.Controls.StackPanel && (uIElement as System.Windows.Controls.StackPanel).Tag == null)
                    {
                        LanguageHelper.SetLanguage((uIElement as System.Windows.Controls.StackPanel).Children, className);
                    }
                    else if (uIElement is System.Windows.Controls.ScrollViewer)
                    {
                        // A ScrollViewer's content is visited only when it is a StackPanel; any
                        // other content is left untranslated.
                        if ((uIElement as System.Windows.Controls.ScrollViewer).Content is System.Windows.Controls.StackPanel)
                        {
                            System.Windows.Controls.StackPanel stackPanel2 = (uIElement as System.Windows.Controls.ScrollViewer).Content as System.Windows.Controls.StackPanel;
                            LanguageHelper.SetLanguage(stackPanel2.Children, className);
                        }
                    }
                    else if (uIElement is System.Windows.Controls.GroupBox)
                    {
                        // A named GroupBox gets its Header translated without any Tag check. Its
                        // content is then walked if it is a Grid, a StackPanel, or a Canvas with a
                        // null Tag.
                        if ((uIElement as System.Windows.Controls.GroupBox).Name != "")
                        {
                            (uIElement as System.Windows.Controls.GroupBox).Header = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.GroupBox).Name);
                        }
                        if (!((uIElement as System.Windows.Controls.GroupBox).Content is System.Nullable))
                        {
                            if ((uIElement as System.Windows.Controls.GroupBox).Content is System.Windows.Controls.Grid)
                            {
                                LanguageHelper.SetLanguage(((uIElement as System.Windows.Controls.GroupBox).Content as System.Windows.Controls.Grid).Children, className);
                            }
                            else if ((uIElement as System.Windows.Controls.GroupBox).Content is System.Windows.Controls.StackPanel)
                            {
                                LanguageHelper.SetLanguage(((uIElement as System.Windows.Controls.GroupBox).Content as System.Windows.Controls.StackPanel).Children, className);
                            }
                            else if ((uIElement as System.Windows.Controls.GroupBox).Content is System.Windows.Controls.Canvas && ((uIElement as System.Windows.Controls.GroupBox).Content as System.Windows.Controls.Canvas).Tag == null)
                            {
                                LanguageHelper.SetLanguage(((uIElement as System.Windows.Controls.GroupBox).Content as System.Windows.Controls.Canvas).Children, className);
                            }
                        }
                    }
                    else if (uIElement is System.Windows.Controls.DataGrid)
                    {
                        // Column keys use the grid's Name plus a 1-based column index, e.g. column
                        // 3 of dgList in MainWindow reads MainWindow.dgList_3. Columns with a null
                        // or empty header are skipped but still count toward the index.
                        for (int i = 0; i < (uIElement as System.Windows.Controls.DataGrid).Columns.Count; i++)
                        {
                            System.Windows.Controls.DataGridColumn dataGridColumn = (uIElement as System.Windows.Controls.DataGrid).Columns[i];
                            if (dataGridColumn.Header != null && dataGridColumn.Header.ToString() != "")
                            {
                                dataGridColumn.Header = LanguageHelper.GetText(className + "." + (uIElement as System.Windows.Controls.DataGrid).Name + "_" + (i + 1).ToString());
                            }
                        }
                    }
                    else if (uIElement is System.Windows.Controls.Canvas && (uIElement as System.Windows.Controls.Canvas).Tag == null)
                    {
                        LanguageHelper.SetLanguage((uIElement as System.Windows.Controls.Canvas).Children, className);
                    }
                    else if (uIElement is System.Windows.Controls.DockPanel && (uIElement as System.Windows.Controls.DockPanel).Tag == null)
                    {
                        LanguageHelper.SetLanguage((uIElement as System.Windows.Controls.DockPanel).Children, className);
                    }
                    else if (uIElement is System.Windows.Controls.ToolBar)
                    {
                        // Items controls hold their entries in Items rather than Children, so
                        // ToolBar, Menu, TreeView and StatusBar are handed to setItemColLanguage.
                        LanguageHelper.setItemColLanguage((uIElement as System.Windows.Controls.ToolBar).Items, className);
                    }
                    else if (uIElement is System.Windows.Controls.Menu)
                    {
                        LanguageHelper.setItemColLanguage((uIElement as System.Windows.Controls.Menu).Items, className);
                    }
                    else if (uIElement is System.Windows.Controls.TreeView)
                    {
                        LanguageHelper.setItemColLanguage((uIElement as System.Windows.Controls.TreeView).Items, className);
                    }
                    else if (uIElement is System.Windows.Controls.Primitives.StatusBar)
                    {
                        LanguageHelper.setItemColLanguage((uIElement as System.Windows.Controls.Primitives.StatusBar).Items, className);
                    }
                }
                catch (System.Exception ex)
                {
                    // The log names the failing control through its ToString, along with the class
                    // name and the exception message.
                    Ini.WriteLog("SetLanguage: className: " + className + ";   control: " + uIElement.ToString() + ";   ex:" + ex.Message + "\t" + System.DateTime.Now.ToString());
                }
            }
        }
        /// <summary>
        /// 修改按钮或菜单项的语言
        /// </summary>
        public static void setItemColLanguage(System.Windows.Controls.ItemCollection items, string className)
        {

            // Entries that match none of the cases below, such as plain strings, are passed over
            // without change.
            foreach (object current in items)
            {
                // The try is per item, so one failure is logged and the rest of the collection is
                // still processed.
                try
                {
                    // Rules here differ from the panel walk: a TextBox is translated whatever its
                    // Tag, a Button receives the text as its ToolTip rather than its Content, and
                    // only StatusBarItem treats a non-null Tag as an opt-out.
                    if (current is System.Windows.Controls.MenuItem && (current as System.Windows.Controls.MenuItem).Name != "")
                    {
                        // The menu item named menuLang gets only its own header; its sub-items are
                        // not visited, so entries listed under it keep the text they already have.
                        if ((current as System.Windows.Controls.MenuItem).Name == "menuLang")
                        {
                            (current as System.Windows.Controls.MenuItem).Header = LanguageHelper.GetText(className + "." + (current as System.Windows.Controls.MenuItem).Name);
                        }
                        else
                        {
                            (current as System.Windows.Controls.MenuItem).Header = LanguageHelper.GetText(className + "." + (current as System.Windows.Controls.MenuItem).Name);
                            // Sub-menus are walked recursively with the same className, so a
                            // nested item's key is className plus the item's own name, not its
                            // parent path.
                            LanguageHelper.setItemColLanguage((current as System.Windows.Controls.MenuItem).Items, className);
                        }
                    }
                    else if (current is System.Windows.Controls.TreeViewItem && (current as System.Windows.Controls.TreeViewItem).Name != "")
                    {
                        (current as System.Windows.Controls.TreeViewItem).Header = LanguageHelper.GetText(className + "." + (current as System.Windows.Controls.TreeViewItem).Name);
                        // TreeViewItem children are walked the same way, to any depth.
                        LanguageHelper.setItemColLanguage((current as System.Windows.Controls.TreeViewItem).Items, className);
                    }
                    else if (current is System.Windows.Controls.Primitives.StatusBarItem && (current as System.Windows.Controls.Primitives.StatusBarItem).Name != "" && (current as System.Windows.Controls.Primitives.StatusBarItem).Tag == null)
                    {
                        (current as System.Windows.Controls.Primitives.StatusBarItem).Content = LanguageHelper.GetText(className + "." + (current as System.Windows.Controls.Primitives.StatusBarItem).Name);
                    }
                    else if (current is System.Windows.Controls.TextBox && (current as System.Windows.Controls.TextBox).Name != "")
                    {
                        (current as System.Windows.Controls.TextBox).Text = LanguageHelper.GetText(className + "." + (current as System.Windows.Controls.TextBox).Name);
                    }
                    else if (current is System.Windows.Controls.Button && (current as System.Windows.Controls.Button).Name != "")
                    {
                        (current as System.Windows.Controls.Button).ToolTip = LanguageHelper.GetText(className + "." + (current as System.Windows.Controls.Button).Name);
                    }
                }
                catch (System.Exception ex)
                {
                    // The log records the whole collection's ToString rather than the item that
                    // failed.
                    Ini.WriteLog("setItemColLanguage: className: " + className + ";   control: " + items.ToString() + ";   ex:" + ex.Message + "\t" + System.DateTime.Now.ToString());
                }
            }
        }
    }
}
