/*
 * Lets the user split the parameter list into a chosen set, stored as NUM values in the CUSTOMS
 * table, and the remaining parameters, by moving entries between two lists. At construction,
 * dataLoad reads the Parameter and CUSTOMS tables. It puts each parameter into selected when its
 * NUM appears in CUSTOMS and into toBeElected otherwise. tabShow then sorts both collections and
 * binds them to the Elect and Select lists. The four button handlers move entries between the two
 * collections and call tabShow after each move, and closing writes selected back to CUSTOMS when
 * the window shuts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Data;

using System.Reflection;

namespace BeldeRio.ParameterManage
{
    /// <summary>
    /// CustomSelect.xaml 的交互逻辑
    /// </summary>
    public partial class CustomSelect : Window
    {
        /// <summary>
        /// Parameters not yet chosen, bound to the Elect list; selected holds the chosen ones and
        /// is bound to Select.
        /// </summary>
        ObservableCollection<ParaSelect> toBeElected = new ObservableCollection<ParaSelect>();
        ObservableCollection<ParaSelect> selected = new ObservableCollection<ParaSelect>();
        /// <summary>
        /// Set true only after dataLoad has filled and bound both lists; closing checks it before
        /// touching CUSTOMS.
        /// </summary>
        bool loaded = false;
        public CustomSelect()
        {
            InitializeComponent();
            dataLoad();
            this.Closing += new System.ComponentModel.CancelEventHandler(closing);
            // Runs after dataLoad, so the lists are already bound when the texts are applied.
            OnSetLanguage();
        }
        public void OnSetLanguage()
        {
            // These MsgTip texts are the prompts that SelectAdd_Click and SelectSub_Click show
            // when nothing is highlighted.
            MsgTip.LeftSelectObj = LanguageHelper.GetText("CustomSelect.LeftSelectObj");
            MsgTip.RightSelectObj = LanguageHelper.GetText("CustomSelect.RightSelectObj");
            this.Title = LanguageHelper.GetText("CustomSelect.CustomSelect");
            LanguageHelper.SetLanguage(this.gridCustomSelect.Children, MethodInfo.GetCurrentMethod().DeclaringType.Name);
        }
        private void tabShow()
        {
            // New sorted collections replace the fields, so both lists must be rebound on every
            // call. Because number is a string, the order is by text, so "10" sorts before "9".
            toBeElected = new ObservableCollection<ParaSelect>(toBeElected.OrderBy(item => item.number));
            selected = new ObservableCollection<ParaSelect>(selected.OrderBy(item => item.number));
            Elect.DataContext = toBeElected;
            Select.DataContext = selected;
        }

        private void dataLoad()
        {
            try
            {
                DataTable dtc = ParaManageDB.GetTabData("CUSTOMS");
                DataTable dtp = ParaManageDB.GetTabData("Parameter");
                if (dtc != null || dtp != null)
                {
                    foreach (DataRow row in dtp.Rows)
                    {
                        // The display name comes from whichever column Common.Name_Lang names.
                        ParaSelect paraSelect = new ParaSelect { number = row["NUM"].ToString(), name = row[Common.Name_Lang].ToString() };
                        // Scans CUSTOMS for this NUM. On a match the entry goes to selected and
                        // paraSelect is set to null, so it is not also added to toBeElected.
                        foreach (DataRow row1 in dtc.Rows)
                        {
                            if (row["NUM"].ToString() == row1["NUM"].ToString())
                            {
                                selected.Add(paraSelect);
                                paraSelect = null;
                            }
                        }
                        if (paraSelect != null)
                        {
                            toBeElected.Add(paraSelect);
                        }
                    }
                    tabShow();
                    loaded = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged. loaded stays false and the lists are not bound, so
                // closing will not rewrite CUSTOMS.
                Ini.WriteLog("dataLoad：" + ex.Message + "\t" + DateTime.Now.ToString());
            }
        }
        private void AllAdd_Click(object sender, RoutedEventArgs e)
        {
            // Copies every entry first and clears the source after the loop, because removing
            // items inside the foreach would break the enumeration.
            foreach (var parasel in toBeElected)
            {
                selected.Add(parasel);

            }
            toBeElected.Clear();
            tabShow();
        }

        private void SelectAdd_Click(object sender, RoutedEventArgs e)
        {
            int selectCount = Elect.SelectedItems.Count;
            if (selectCount > 0)
            {
                // The highlighted items are copied into an array first, because removing an entry
                // from the bound toBeElected also changes Elect.SelectedItems.
                ParaSelect[] parasel = new ParaSelect[selectCount];
                for (int i = 0; i < selectCount; i++)
                {
                    parasel[i] = Elect.SelectedItems[i] as ParaSelect;
                }
                foreach (var item in parasel)
                {
                    // Looks up the entry by number. The break right after Remove stops the
                    // enumerator from moving on over a collection that has just changed.
                    foreach (var tobeadd in toBeElected)
                    {
                        if (item.number == tobeadd.number)
                        {
                            selected.Add(tobeadd);
                            toBeElected.Remove(tobeadd);
                            break;
                        }
                    }

                }
                tabShow();
            }
            else
            {
                MessageBox.Show(MsgTip.LeftSelectObj);
            }
        }

        private void AllSub_Click(object sender, RoutedEventArgs e)
        {
            foreach (var parasel in selected)
            {
                toBeElected.Add(parasel);
            }
            selected.Clear();
            tabShow();
        }

        private void SelectSub_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors SelectAdd_Click, moving highlighted entries from selected back to
            // toBeElected.
            int selectCount = Select.SelectedItems.Count;
            if (selectCount > 0)
            {
                ParaSelect[] parasel = new ParaSelect[selectCount];
                for (int i = 0; i < selectCount; i++)
                {
                    parasel[i] = Select.SelectedItems[i] as ParaSelect;
                }
                foreach (var item in parasel)
                {
                    foreach (var tobeadd in selected)
                    {
                        if (item.number == tobeadd.number)
                        {
                            toBeElected.Add(tobeadd);
                            selected.Remove(tobeadd);
                            break;
                        }
                    }

                }
                tabShow();
            }
            else
            {
                MessageBox.Show(MsgTip.RightSelectObj);
            }
        }
        /// <summary>
        /// The saved list is whatever is in selected when the window closes; closing is the only
        /// save point. A failed load saves nothing, so CUSTOMS is kept.
        /// </summary>
        private void closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!loaded) return;
            // CUSTOMS is emptied first, so an empty selected leaves the table empty. add is called
            // only when at least one number is present.
            ParaManageDB.clear("CUSTOMS");
            List<string> list = new List<string>();
            foreach (var sel in selected)
            {
                list.Add(sel.number);
            }
            if (list.Count > 0)
            {
                string[] strList = new string[list.Count];
                list.CopyTo(strList);
                ParaManageDB.add("CUSTOMS", "NUM", strList);
            }
        }
        
        protected override void OnSourceInitialized(EventArgs e)
        {
            IconHelper.RemoveIcon(this);
        }
    }

    /// <summary>
    /// Row model for both lists; number holds the NUM value and is the key used for matching and
    /// sorting.
    /// </summary>
    public class ParaSelect
    {
        public string number { get; set; }
        public string name { get; set; }
    }
}
