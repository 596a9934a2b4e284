/*
 * Manages device parameters in a WPF panel: the device combo box picks a configured device and
 * derives the path of its parameter database, and a group tree and a parameter grid are loaded
 * from that database. Grid rows are ParaTab objects built from the Parameter table. Live values
 * sit in an added CurValue column and are copied back into that table whenever the shown list is
 * replaced. Toolbar handlers check the device and link state, then open windows that read, write,
 * compare, export or customize the checked rows. A double-click reads one parameter over Modbus
 * and opens an edit window on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BeldeRio.Comnunication;
using System.IO;
using System.Data;
using System.ComponentModel;
using System.Windows.Input;

namespace BeldeRio
{	
	public partial class ParaManage : UserControl
	{
        /// <summary>
		/// 控制参数
		/// </summary>
        public static string curDeviceModel = "";
		/// <summary>
		/// Set from the selected combo entry in cbCurDevice_SelectionChanged; used as the Modbus
		/// slave address on double-click and written into the export file header.
		/// </summary>
		public static int curDeviceAddress = 0;
        public static int curDeviceSelectIndex = 0;

        /// <summary>
        /// 参数树等
        /// </summary>
		public ObservableCollection<ParaTab> paraTree;
       
		/// <summary>
		/// Root node of AttrTree; its children are the parameter groups, and it is rebuilt on every
		/// paraTreeLoad.
		/// </summary>
		public TreeViewItem Item;

		/// <summary>
		/// 参数表等
		/// </summary>
		private DataTable paraTable;
		
        /// <summary>
        /// 离线
        /// </summary>
        private string disConnect = "设备未连接！！！";
        /// <summary>
        /// These defaults are replaced by localized text in OnSetLanguage; they form the suffix
        /// after "：" in each combo entry.
        /// </summary>
        private string online = "在线";
        private string offline = "离线";

        //是否选中
        private bool IsAttrGDoubleClicked;
        //用于双击之后是否选中
        private ParaTab DoubleClickPara;
        /// <summary>
		/// 参数编辑工具条
		/// </summary>
		public static ParameterWritting paraWrite = null;

        /// <summary>
        /// Used as Owner for every child window opened from this panel; it is still null during the
        /// constructor's first fill, which opens no windows.
        /// </summary>
        private MainWindow win;


        /// <summary>
        /// Order matters: controls must exist before the combo is filled and the first device's
        /// database is loaded, and OnSetLanguage then localizes the texts and reloads through
        /// Update.
        /// </summary>
        public ParaManage()
		{
			this.InitializeComponent();
            this.cbCurDevice_DropDownOpened(null, null);
            this.cbCurDevice_SelectionChanged(null, null);

            OnSetLanguage();
            

            win = Application.Current.MainWindow as MainWindow;

            // Subscribed only after the initial fill, so later openings of the list rebuild the
            // entries with current online state and sender non-null.
            cbCurDevice.DropDownOpened += cbCurDevice_DropDownOpened; 

		}

		/// <summary>
		/// Reloads the tree and grid from ParaManageDB.DBRoute, leaving both empty when no device
		/// is configured.
		/// </summary>
		public void Update()
		{
			if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
			{
				btnGetF0F1.Visibility = Visibility.Hidden;
			}
			if (paraTree != null)//Update会在窗体加载器之前被调用
			{
				paraTree.Clear();
			}
			if (Item != null)
			{
				Item.Items.Clear();
			}
			if (MainWindow.curConfigData.deviceNum == 0)
			{
				return;
			}
			// paraTreeLoad must run first, since it rebuilds paraTable, which paraTabAdd(null)
			// then lists in full.
			paraTreeLoad();
			paraTabAdd(null);
		}

        /// <summary>
        /// Rebuilds the combo entries as "model-address：state" in deviceID order, so SelectedIndex
        /// later indexes deviceID directly.
        /// </summary>
        public void cbCurDevice_DropDownOpened(object sender, EventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0)
            {
                cbCurDevice.Items.Clear();

                if (paraTree != null)//Update会在窗体加载器之前被调用
                {
                    paraTree.Clear();
                }
                if (Item != null)
                {
                    Item.Items.Clear();
                }
                return;
            }

            // Unhooked while the items are cleared and refilled, so the intermediate selection
            // changes do not reload the database for each step.
            cbCurDevice.SelectionChanged -= cbCurDevice_SelectionChanged;


            string tempStr = "";
            string oldSelectedItem = "";
            if (cbCurDevice.SelectedItem != null)
                oldSelectedItem = cbCurDevice.SelectedItem.ToString();
            cbCurDevice.Items.Clear();
            for (int i = 0; i < MainWindow.curConfigData.deviceNum; i++)
            {
                tempStr = MainWindow.curConfigData.deviceID[i].deviceModel + "-" + MainWindow.curConfigData.deviceID[i].deviceAddress.ToString() + "：";
                if (MainWindow.curConfigData.deviceID[i].deviceIsConnect == true)
                {
                    tempStr += online;
                    cbCurDevice.Items.Add(tempStr);
                }
                else
                {
                    tempStr += offline;
                    cbCurDevice.Items.Add(tempStr);
                }

                // Keeps the previous choice when its text up to "：" is unchanged, so a device
                // whose online/offline state flipped stays selected.
                if (oldSelectedItem.StartsWith(tempStr.Substring(0, tempStr.LastIndexOf("：") + 1)))
                {
                    cbCurDevice.SelectedItem = tempStr;
                }
            }
            // Falls back to the first device when the previous entry no longer matches any device;
            // the list is non-empty here because deviceNum is above zero.
            if (cbCurDevice.SelectedItem == null)
                cbCurDevice.SelectedIndex = 0;

            cbCurDevice.SelectionChanged += cbCurDevice_SelectionChanged;

            // A null sender means a direct call rather than the opened event, so the selection is
            // applied explicitly since the unhooked handler missed it.
            if (sender == null)
            {
                cbCurDevice_SelectionChanged(null, null);
            }
        }

		/// <summary>
		/// Derives the database path from the entry text, e.g. "M-3：state" for a servo gives
		/// curPath "M-3", curDeviceID "M" and DBRoute configPath\configName\M-3\M - S.mdb.
		/// </summary>
		private void cbCurDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            if (cbCurDevice.SelectedItem == null)
                return;

            string curPath = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("："));
            string curDeviceID = cbCurDevice.SelectedItem.ToString().Substring(0, cbCurDevice.SelectedItem.ToString().LastIndexOf("-"));

            ParaManageDB.DBRoute = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName + "\\" + curPath + "\\" + curDeviceID;
            if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
            {
                ParaManageDB.DBRoute += " - S.mdb";
            }
            else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
            {
                ParaManageDB.DBRoute += " - I.mdb";
            }

			// SelectedIndex matches the deviceID index because the entries are added in that
			// order.
			curDeviceAddress = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceAddress;
            curDeviceModel = MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceModel;
            curDeviceSelectIndex = cbCurDevice.SelectedIndex;
			this.Update();

			
		}

		//获取参数相关信息
		public ParaTab Get_ParaItem(string fun)
		{
			DataRow[] rows = null;
			ParaTab item = null;

			if (fun.Substring(0, 2) == "C-")
			{
				item = new ParaTab
				{
					number = fun,
					name = fun,
					addr = 7168 + int.Parse(fun.Substring(2, 2)),
					currentVal = 0,
					defaultVal = 0,
					maxVal = 0,
					minVal = 0,
					unit = "--",
					valSize = 1,
					auth = 1,
					userCnf = "0",
					setCnf = "0",
					get = ValueConversion.get(0,1)
				};
				return item;
			}

			string strFilter = "NUM = '" + fun + "'";
			rows = paraTable.Select(strFilter);

			if(rows != null)
			{
				try
				{
					// When the filter matches nothing this throws, and the catch then shows the
					// "not in database" message because rows.Length is 0; other parse failures are
					// only logged.
					DataRow dr = rows[0];
					int addr = 0;
					if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
					{
						// For an inverter, NUM characters 1–2 form the high byte and characters
						// 4–5 the low byte, e.g. "01" and "05" give (1 << 8) | 5 = 261. The servo
						// branch reads characters 3–4 instead.
						addr = ((int.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(dr["NUM"].ToString().Substring(4, 2)));
					}
					else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
					{
						addr = ((int.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(dr["NUM"].ToString().Substring(3, 2)));
					}

					item = new ParaTab
					{
						number = dr["NUM"].ToString(),
						name = dr[Common.Name_Lang].ToString(),
						addr = addr,
						currentVal = long.Parse(dr["CurValue"].ToString()),
						defaultVal = long.Parse(dr["DefaultValue"].ToString()),
						maxVal = long.Parse(dr["Max"].ToString()),
						minVal = long.Parse(dr["Min"].ToString()),
						unit = dr["Unit"].ToString(),
						valSize = int.Parse(dr["Width"].ToString()),
						auth = int.Parse(dr["RW"].ToString()),
						userCnf = dr["Input"].ToString(),
						setCnf = dr["Effect"].ToString(),
						get = ValueConversion.get(long.Parse(dr["Min"].ToString()), int.Parse(dr["Width"].ToString()))
					};
				}
				catch (Exception ex)
				{
					if (rows.Length == 0)
						System.Windows.MessageBox.Show(MsgTip.DBNoAdd + fun + MsgTip.DBAddData);
					Ini.WriteLog("Get_ParaItem: " + MsgTip.DBNoAdd + fun + MsgTip.DBAddData + "；   ex: " + ex.Message + "\t" + System.DateTime.Now.ToString());
				}
			}

			return item;
		}

        /// <summary>
        /// Loads all localized message texts, relabels the panel's controls, then reloads so the
        /// tree headers pick up the language.
        /// </summary>
        public void OnSetLanguage()
        {
            MsgTip.ParaSettingSuccess = LanguageHelper.GetText("ParaManage.ParaSettingSuccess");
            MsgTip.ParaReadSuccess = LanguageHelper.GetText("ParaManage.ParaReadSuccess");
            MsgTip.FailureGetPara = LanguageHelper.GetText("ParaManage.FailureGetPara");
            MsgTip.SettingSuccess = LanguageHelper.GetText("ParaManage.SettingSuccess");
            MsgTip.DBNoAdd = LanguageHelper.GetText("ParaManage.DBNoAdd");
            MsgTip.DBAddData = LanguageHelper.GetText("ParaManage.DBAddData");
            MsgTip.NoEquipment = LanguageHelper.GetText("ParaManage.NoEquipment");
            MsgTip.NoPort = LanguageHelper.GetText("ParaManage.NoPort");
            MsgTip.Disconnected = LanguageHelper.GetText("ParaManage.Disconnected");
            MsgTip.SyncCompleted = LanguageHelper.GetText("ParaManage.SyncCompleted");
            MsgTip.Start = LanguageHelper.GetText("ParaManage.Start");
            MsgTip.NonFactoryReset = LanguageHelper.GetText("ParaManage.NonFactoryReset");
            MsgTip.NonWritePara = LanguageHelper.GetText("ParaManage.NonWritePara");

            LanguageHelper.SetLanguage((this.panelParaManage.Children), System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name);

            // Read after SetLanguage; existing combo entries keep their old suffix until the list
            // is next opened, and the prefix match in DropDownOpened keeps the selection across
            // that change.
            disConnect = LanguageHelper.GetText("ParaManage.disConnect");
            online = LanguageHelper.GetText("ParaManage.online");
            offline = LanguageHelper.GetText("ParaManage.offline");
            
            
            this.Update();
        }

        /// <summary>
        /// 加载参数树、参数表
        /// </summary>
		private void paraTreeLoad()
		{
			try
			{
				DataTable group = ParaManageDB.GetTabData("GROUPS");
				group.DefaultView.Sort = "GroupNo";
				if (paraTable != null)
				{
					paraTable.Clear();
					paraTable = null;
				}

				paraTable = ParaManageDB.GetTabData("Parameter");
				paraTable.DefaultView.Sort = "NUM";
				

				// The database holds no live values, so this column carries each parameter's
				// current value, starting at "0", and paraSync writes displayed values back into
				// it.
				paraTable.Columns.Add("CurValue");
				foreach(DataRow dr in paraTable.Rows)
				{
				    dr["CurValue"] = "0";
				}

                if (Item != null)
                {
                    Item.Items.Clear();
                    Item = null;
                    AttrTree.Items.Clear();
                }

				Item = new TreeViewItem();
				Item.Header = LanguageHelper.GetText("ParaManage.ParaTable");
				Item.Selected += Item_Selected;
				foreach (DataRow dr in group.Rows)
				{
					TreeViewItem item = new TreeViewItem();
					// The header is "GroupNO-name"; Item_Selected splits on '-' and uses the first
					// part as the group filter.
					item.Header = dr["GroupNO"] + "-" + dr[Common.Name_Lang];
					item.Selected += Item_Selected;
					item.Height = 18;
					Item.Items.Add(item);
				}
				Item.ExpandSubtree();
				AttrTree.Items.Add(Item);
				group.Clear();
				group = null;
               

			}
			catch (Exception ex)
			{
				Ini.WriteLog("paraTreeLoad: " + ex.Message + "\t" + System.DateTime.Now.ToString());
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// e.Source is the node actually clicked, so the handler registered on both root and
		/// children reacts to the same header when the event bubbles. A header without '-' (the
		/// root) lists every parameter.
		/// </summary>
		private void Item_Selected(object sender, RoutedEventArgs e)
		{
		    
			TreeViewItem temp = (TreeViewItem)e.Source;
			string[] head = temp.Header.ToString().Split('-');
			
			if (head.Count() > 1)
			{
				paraTabAdd(head[0]);
			}
			else if (head.Count() == 1)
			{
				paraTabAdd(null);
			}
		    
		}

		//参数同步
		private void paraSync()
		{
			foreach (ParaTab tab in paraTree)
			{
				foreach (DataRow dr in paraTable.Rows)
				{
					if (tab.number == dr["NUM"].ToString())
					{
						dr["CurValue"] = tab.currentVal;
					}
				}
			}
		}

		//添加参数（H0H1）
		private void SelectH0H1()
		{
			var tempTree = new ObservableCollection<ParaTab>();

			paraTabAdd("F01");

			foreach (ParaTab item in paraTree)
			{
				tempTree.Add(item);
			}

			paraTabAdd("F00");

			foreach (ParaTab item in tempTree)
			{
				paraTree.Add(item);
			}

			checkBox.IsChecked = true;
			this.CheckBox_Click(null, null);

			AttrG.DataContext = paraTree;
		}

		/// <summary>
		/// Refills paraTree from paraTable: "F**" takes the CUSTOMS list in its stored order, a
		/// group number filters on GroupNO, and null takes every row. Exceptions are only logged,
		/// so the list may be partly filled.
		/// </summary>
		private void paraTabAdd(string str)
		{
			try
			{
				DataRow[] rows = null;
			    paraTable.DefaultView.Sort = "NUM";
				if (str != null)
				{
					if (str == "F**")
					{
						List<DataRow> dataRowList = new List<DataRow>();
						DataTable custom = ParaManageDB.GetTabData("CUSTOMS");
						foreach (DataRow crow in custom.Rows)
						{
							foreach (DataRow prow in paraTable.Rows)
							{
								if (prow["NUM"].ToString() == crow["NUM"].ToString())
								{
									dataRowList.Add(prow);
								}
							}
						}
						rows = new DataRow[dataRowList.Count];
						dataRowList.CopyTo(rows);
					}
					else
					{
						string strFilter = "GroupNO = '" + str + "'";
						rows = paraTable.Select(strFilter);
					}
				}
				else
				{
					rows = paraTable.Select();
				}

				// The existing collection is synced and cleared rather than replaced, so bindings
				// already holding this instance see the new rows.
				if (paraTree != null)
				{
					paraSync();
					paraTree.Clear();
				}
				else
				{
					paraTree = new ObservableCollection<ParaTab>();
				}

				foreach (DataRow dr in rows)
				{
					int addr = 0;
					if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
					{
						addr = ((int.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(dr["NUM"].ToString().Substring(4, 2)));
					}
					else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
					{
						addr = ((int.Parse(dr["NUM"].ToString().Substring(1, 2)) << 8) | int.Parse(dr["NUM"].ToString().Substring(3, 2)));
					}

					paraTree.Add(new ParaTab
					{
						number = dr["NUM"].ToString(),
						name = dr[Common.Name_Lang].ToString(),
						addr = addr,
						currentVal = long.Parse(dr["CurValue"].ToString()),
						defaultVal = long.Parse(dr["DefaultValue"].ToString()),
						maxVal = long.Parse(dr["Max"].ToString()),
						minVal = long.Parse(dr["Min"].ToString()),
						unit = dr["Unit"].ToString(),
						valSize = int.Parse(dr["Width"].ToString()),
						auth = int.Parse(dr["RW"].ToString()),
						userCnf = dr["Input"].ToString(),
						setCnf = dr["Effect"].ToString(),
						get = ValueConversion.get(long.Parse(dr["Min"].ToString()), int.Parse(dr["Width"].ToString()))
					});
				}
				// Newly built rows start unchecked, so the select-all box is reset to match.
				checkBox.IsChecked = false;
				AttrG.DataContext = paraTree;
				if (AttrG.Items.Count != 0)
				{
					AttrG.ScrollIntoView(AttrG.Items[0]);
				}
			}
			catch(Exception ex)
			{
				Ini.WriteLog("paraTabAdd：" + ex.Message + "\t" + System.DateTime.Now.ToString());
			}
		}

		/// <summary>
		/// Applies the select-all box to every shown row; SelectH0H1 calls it directly with null
		/// arguments after setting the box.
		/// </summary>
		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			if (checkBox.IsChecked == true)
			{
                if (paraTree != null)
                {
                    foreach (ParaTab item in paraTree)
                    {
                        item.state = true;
                    }
                }
			}
			else
			{
                if (paraTree != null)
				{
					foreach (ParaTab item in paraTree)
					{
						item.state = false;
					}
				}
			}
		}
        
		//通讯状态验证
		public static bool connectCheck()
		{
			if (Newsletter.state != true)
			{
				MessageBox.Show(MsgTip.Disconnected);
			}
			return Newsletter.state;
		}

		//------------------------------数据库操作-----------------------

        /// <summary>
        /// 打开数据库
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void OpenDbSelect_Click(object sender, RoutedEventArgs e)
		{
			OpenDbSelect();
		}
		/// <summary>
		/// Lets the user pick a database file matching the device type; the type name is the file
		/// name minus the 8-character " - S.mdb" or " - I.mdb" suffix, e.g. "ABC - S.mdb" gives
		/// "ABC". Update runs even when the dialog is cancelled.
		/// </summary>
		public void OpenDbSelect()
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			if (MainWindow.curConfigData.deviceType == SERVO_TYPE.SERVO)
			{
				fileDialog.Filter = "DB Files(*.mdb)|* - S.mdb";
			}
			else if (MainWindow.curConfigData.deviceType == SERVO_TYPE.INVERTER)
			{
				fileDialog.Filter = "DB Files(*.mdb)|* - I.mdb";
			}
			//默认路径：当前路径+db
			fileDialog.InitialDirectory = MainWindow.StartupPath + "\\db\\";

			if (fileDialog.ShowDialog() == true)
			{
				ParaManageDB.DBRoute = fileDialog.FileName;
				int start = fileDialog.FileName.LastIndexOf("\\") + 1;
				int end = fileDialog.FileName.Length - start - 8;
				MainWindow.CurDeviceType = fileDialog.FileName.Substring(start, end);
			}
			this.Update();
		}

        /// <summary>
        /// 从控制器上读取选中的参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void GetSelect_Click(object sender, RoutedEventArgs e)
		{
            // Three checks run in order: a device is configured and selected, that device is
            // marked connected, and the shared link is up.
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect);
                return;
            }
			if (connectCheck())
			{
				// The synch window is shown non-modally and works on the current paraTree rows;
				// the checked state of each row travels with it.
				new ParaSynch(ref paraTree, ParaOpt.READ) { Owner = win }.Show();
			}
		}

        /// <summary>
        /// 设置控制器上选中的参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void SetSelect_Click(object sender, RoutedEventArgs e)
		{
			// Unlike the read path, only the shared link state is checked here before writing.
			if (connectCheck())
			{
				new ParaSynch(ref paraTree, ParaOpt.WRITE) { Owner = win }.Show();
			}
		}

        /// <summary>
        /// 选中H0H1/以上选中参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void GetH0H1_Click(object sender, RoutedEventArgs e)
		{
			if (connectCheck())
			{
				// Replaces the shown list with groups F00 and F01, all checked, before the read
				// window is opened on it.
				SelectH0H1();
				new ParaSynch(ref paraTree, ParaOpt.READ) { Owner = win }.Show();
			}
		}

		private void SetH0H1_Click(object sender, RoutedEventArgs e)
		{
			if (connectCheck())
			{
				SelectH0H1();
				new ParaSynch(ref paraTree, ParaOpt.WRITE) { Owner = win }.Show();
			}
		}

        /// <summary>
        /// 导出选中的参数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ParaSave_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect, "Error");
                return;
            }
            List<ParaSaveItem> select = new List<ParaSaveItem>();
            foreach (ParaTab item in paraTree)
            {
                if (item.state)
                {
                    select.Add(new ParaSaveItem() { number = item.number, name = item.name, value = item.currentVal.ToString() });
                }
            }
            // With no checked row, a prompt is shown and no dialog opens.
            if (select.Count == 0)
            {
                string SaveNull = LanguageHelper.GetText("ParaManage.checkedObject");
                MessageBox.Show(SaveNull);
                return;
            }

            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();

            sfd.Filter = "文本文件|*.txt";
			sfd.InitialDirectory = MainWindow.curConfigData.configPath + "\\" + MainWindow.curConfigData.configName;
            sfd.FileName = System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";

            if (sfd.ShowDialog().Value)
            {
                string fileName = sfd.FileName;

                string temp = Path.GetFileName(ParaManageDB.DBRoute) + "\r\n";
                temp += curDeviceModel + "," + curDeviceAddress.ToString() + "\r\n";
                foreach (ParaSaveItem item in select)
                {
                    temp += item.number + "," + item.name + "," + item.value + "\r\n";
                }
                File.WriteAllText(fileName, temp);
            }
        }

        /// <summary>
        /// 文件写入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ParaWrite_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect, "Error");
                return;
            }

            // Kept in the static paraWrite field, replacing any earlier reference; the window is
            // non-modal.
            paraWrite = new ParameterWritting() { Owner = win };

            paraWrite.Show();
        }

        /// <summary>
        /// 文件对比
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ParaCmp_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect, "Error");
                return;
            }
            new ParameterManage.ParameterCompare(paraTree) { Owner = win }.Show();
        }
        public void custom_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect, "Error");
                return;
            }

            Window tempWin = new ParameterManage.CustomSelect() { Owner = win };
            // Modal, so this handler blocks until the custom selection window closes.
            tempWin.ShowDialog();
        }

        //----------------表格操作----------------
        /// <summary>
        /// 表格选中行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AttrG_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (MainWindow.curConfigData.deviceNum == 0 || cbCurDevice.SelectedIndex == -1)
            {
                MessageBox.Show(disConnect);
                return;
            }
            if (MainWindow.curConfigData.deviceID[cbCurDevice.SelectedIndex].deviceIsConnect == false)
            {
                MessageBox.Show(disConnect, "Error");
                return;
            }
            // Lets the SelectRow_Click that follows keep this row checked instead of toggling it
            // off.
            IsAttrGDoubleClicked = true;
            DoubleClickPara = AttrG.CurrentCell.Item as ParaTab;

            if (DoubleClickPara != null)
            {
                if (!DoubleClickPara.state)
                {
                    DoubleClickPara.state = true;
                }
            }

            string ret;
            if (ParaManage.connectCheck() && DoubleClickPara != null)
            {
                // ModbusCommand.addr is static and shared, so it is set to this device's address
                // right before every read.
                ModbusCommand.addr = (byte)ParaManage.curDeviceAddress;
                ret = ModbusCommand.read(getResult_MouseDoubleClick, (ushort)DoubleClickPara.addr, (ushort)DoubleClickPara.valSize);
                if (ret == "Wait")
                {
                    // On "Wait" the handler calls itself again, re-running every check and
                    // re-reading the current cell, until read returns anything else.
                    AttrG_MouseDoubleClick(null, null);
                }
            }
        }
        
        /// <summary>
        /// Runs when the Modbus read finishes; any nonzero ret drops the result and no window
        /// opens.
        /// </summary>
        private void getResult_MouseDoubleClick(int ret, int regAddr, byte[] buffer)
        {
            if (ret != 0)
			{
				return;
            }

            // The converter built from the parameter's Min and Width decodes the raw register
            // bytes into the row's current value.
            DoubleClickPara.currentVal = DoubleClickPara.get.convert(buffer);

			Action action = () =>
			{
				Window win = new ParameterManage.ParameterSeting(ref DoubleClickPara);
				win.Hide();
			};
			// The callback may come from a non-UI thread, so the window is built on the
			// dispatcher. It stays hidden until its own timer has filled it and shows it.
			this.Dispatcher.Invoke(action);
		}

        /// <summary>
        /// Toggles the checked state of the current row when the current column is not at display
        /// index 0; that column is left to its own handling.
        /// </summary>
        private void AttrG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ParaTab selectedItem = AttrG.CurrentCell.Item as ParaTab;
            DataGrid CurDataGrid = sender as DataGrid;
            if(selectedItem != null)
            {
                if (CurDataGrid.CurrentColumn.DisplayIndex != 0)
                {
                    if (selectedItem.state)
                    {
                        selectedItem.state = false;
                    }
                    else
                    {
                        selectedItem.state = true;
                    }
                }
            }
        }

        /// <summary>
        /// Normally flips the row's check state; directly after a double-click it only ensures the
        /// row is checked and then clears the flag.
        /// </summary>
        private void SelectRow_Click(object sender, MouseButtonEventArgs e)
        {
            
            ParaTab selectedItem = AttrG.CurrentCell.Item as ParaTab;
            if (selectedItem != null)
            {
                
                if (IsAttrGDoubleClicked)
                {
                    if(!selectedItem.state)
                    {
                        selectedItem.state = true;
                    }
                    IsAttrGDoubleClicked = false;
                }
                else
                {
                    if (selectedItem.state)
                    {
                        selectedItem.state = false;
                    }
                    else
                    {
                        selectedItem.state = true;
                    }
                }
            }
        }

        // 隐藏溢出按钮
        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;
            if (toolBar != null)
            {
                var overflowGrid = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
                if (overflowGrid != null)
                {
                    overflowGrid.Visibility = Visibility.Collapsed;
                }

                var mainPanelBorder = toolBar.Template.FindName("MainPanelBorder", toolBar) as FrameworkElement;
                if (mainPanelBorder != null)
                {
                    mainPanelBorder.Margin = new Thickness();
                }
            }
        }
    }	

	/// <summary>
	/// One exported row: parameter number, display name and current value as text.
	/// </summary>
	public class ParaSaveItem
	{
		public string number { get; set; }
		public string name { get; set; }
		public string value { get; set; }
	}

    public class ValueItem
    {
        public int value { get; set; }
        public string decribe { get; set; }
    }
}
