/*
 * Keeps settings and language texts in INI-style text files, writes an operation log, and loads
 * space-separated text tables. Read and Write take a "Section.Key" string for Settings.ini.
 * IniReadValue and IniWriteValue split that string at the last '.' and pass section and key to one
 * of two helpers. GetPrivateProfileString scans the file line by line. WritePrivateProfileString
 * rebuilds the whole file with the entry replaced or added. Reading matches section and key names
 * regardless of case, while writing matches them exactly. Errors never reach callers: they go to
 * WriteLog, and a failed read returns a name in place of a value.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Data;
using System.Linq;

namespace BeldeRio
{
    class Ini
    {
        /// <summary>
        /// Evaluated once, on the class's first use, from MainWindow.StartupPath. It names
        /// zh_cn.ini under Lang\LangFile.
        /// </summary>
        public static string path = MainWindow.StartupPath + @"\Lang\LangFile\zh_cn.ini";

        /// <summary>
        /// 读Ini [Key]=Value
        /// Default如果找不到，默认值。
        /// </summary>
        /// <param name="strSec">section name</param> 
        /// <param name="KeyName">key name</param>
        /// <param name="Default">如果找不到，默认值</param>
        /// <param name="FileName">Ini name</param>
        /// <returns>strReturn</returns>
        private static string GetPrivateProfileString(string strSec, string KeyName, string Default, string FileName)
        {
            // Both names are uppercased here, and each file line is uppercased before matching, so
            // section and key lookups ignore case.
            strSec = strSec.ToUpper();
            KeyName = KeyName.ToUpper();
            string strValue = KeyName;

            StreamReader iniFile = null;
            try
            {
                string strLine = string.Empty;
                bool bFoundSection = false; //Falge for if the correct [section] is found in the INI file.

                iniFile = new StreamReader(FileName, Encoding.Default);
                // temp keeps the original case so that a returned value is not uppercased. strLine
                // is the uppercase copy used for matching.
                string temp = iniFile.ReadLine().Trim();
                strLine = temp.ToUpper();

                while (strLine != null)
                {
                    if (!bFoundSection)
                    {
                        //1. Look for the [section]
                        if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                        {
                            string[] strArr = strLine.Split(new char[] { '[', ']' });
                            string sectionName = strArr[1].Trim();
                            if (sectionName == strSec)
                            {
                                bFoundSection = true;
                            }
                        }
                    }
                    else
                    {
                        string[] strArr = temp.Split('=');

                        // A key is searched for only until the next header, so the same key under
                        // a later section is never returned.
                        if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                        {
                            //2.1 We are now in a different [section], so abort.
                            return Default; 
                        }

                        if (strArr.Length >= 2 && strArr[0].Trim().ToUpper().Equals(strValue))
                        {
                            // The value is the text after the first '=' up to any second '=',
                            // trimmed. For example, "Title = Demo" returns "Demo".
                            strValue = strArr[1].Trim();
                            return strValue;
                        }
                        strArr = null;
                    }

                    temp = iniFile.ReadLine().Trim();
                    strLine = temp.ToUpper();
                }
            }
            catch (Exception err)
            {
                WriteLog("GetPrivateProfileString: <" + strSec + "." + KeyName + ">" + "    ex:" + err.Message + "\t" + DateTime.Now.ToString());
            }
            finally
            {
                if (iniFile != null)
                    iniFile.Close();
            }
            // Every lookup that neither found the key nor ran into a later section header ends
            // here, whether the section was missing or reading failed.
            WriteLog("GetPrivateProfileString: 2. The language file don't exist <" + strSec + "." + KeyName + ">");
            return Default;
        }

        /// <summary>
        /// 按给定的key読Ini
        /// </summary>
        /// <param name="SectionKey">The key is separated by .</param>
        /// <param name="path">Acces ini</param>
        /// <returns></returns>
        public static string IniReadValue(string SectionKey, string path)
        {
            //Section.Key
            string[] secKey = SectionKey.Split('.');
            string strResult = "";
            string Section = "";
            string Key = "";
            string Default = "";

            if (secKey.Length >= 2)
            { 
                // Everything before the last '.' is the section, and the rest is the key.
                // "MainWindow.NetConfigName" gives section "MainWindow" and key "NetConfigName",
                // and "A.B.C" gives section "A.B" and key "C".
                Section = SectionKey.Remove(SectionKey.Length - secKey[secKey.Length - 1].Length - 1);//section
                // The key doubles as the default, so a missing entry reads back as its own key
                // name.
                Default = secKey[secKey.Length - 1];//default
                Key = secKey[secKey.Length - 1];//Key
                secKey = null;
                if(Key == "")
                {
                    WriteLog("IniReadValue: SectionKey: " + SectionKey + " is not integrated");
                    return Section;
                }
            }
            else
            {
                WriteLog("IniReadValue: SectionKey: " + SectionKey + " is not integrated");
                return SectionKey;
            }

            strResult = GetPrivateProfileString(Section, Key, Default, path);

            return strResult;
        }

        /// <summary>
        /// 写Ini [sec_Key]=Value
        /// 如果没有找到sec_Key，自动添加以[sec_Key]开头
        /// 如果没有找到，自动添加
        /// </summary>
        /// <param name="ApplicationName">sec_Key</param>
        /// <param name="KeyName">value</param>
        /// <param name="Value">Writer value</param>
        /// <param name="FileName">Ini name</param>
        private static void WritePrivateProfileString(string ApplicationName, string KeyName, string Value, string FileName)
        {
            // The header is compared exactly with each trimmed line. Unlike reading, the case of
            // the section name and any spaces inside the brackets matter here.
            string section = string.Format("[{0}]", ApplicationName); //section 
            string key = KeyName; // key

            try
            {
                StringBuilder stringBuilder = new StringBuilder(); //write Ini
                bool bKeyHasFound = false; //come to the last location?
                bool bSectionHasFound = false; //find the section?
                // True while the entry is still unwritten. Once it turns false, every remaining
                // line is copied unchanged.
                bool bKeyHasWritten = true; //write /n?

                // The file must already exist. Otherwise the exception lands in the catch below,
                // which logs and shows it and writes nothing.
                StreamReader iniFile = new StreamReader(FileName, Encoding.Default);
                string temp = iniFile.ReadLine();
                // Lines are trimmed before being copied back, so the rewrite drops leading and
                // trailing spaces from every line.
                string strLine = temp == null ? string.Empty : temp.Trim();

                while (temp != null)
                {
                    if (bKeyHasWritten)
                    {
                        if (!bSectionHasFound)
                        {
                            //write /n
                            stringBuilder.Append((stringBuilder.Length == 0) ? string.Empty : "\r\n");
                            //write section
                            stringBuilder.Append(strLine);

                            // The header itself has already been appended above, so the new or
                            // replaced entry comes right after it.
                            if (strLine == section)
                            {
                                bSectionHasFound = true;
                            }
                        }
                        else
                        {
                            // Reaching the next header without meeting the key inserts the entry
                            // before that header. For example, writing y = 2 into section A of
                            // "[A]", "x = 1", "[B]" yields "[A]", "x = 1", "y = 2", "[B]".
                            if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                            {
                                //write key—value
                                stringBuilder.Append(string.Format("\r\n{0} = {1}", KeyName, Value));
                                //write section
                                stringBuilder.Append(string.Format("\r\n{0}", strLine));
                                //key
                                bKeyHasFound = true;
                                bKeyHasWritten = false;
                            }
                            else if (strLine.Split('=')[0].Trim() == key)
                            {
                                // An existing line whose text before the first '=' equals the key,
                                // matched with case, is replaced by "Key = Value".
                                stringBuilder.Append(string.Format("\r\n{0} = {1}", KeyName, Value));
                                bKeyHasFound = true;
                                bKeyHasWritten = false;
                            }
                            else
                            {
                                //write original strLine
                                stringBuilder.Append(string.Format("\r\n{0}", strLine));
                            }
                        }
                    }
                    else
                    {
                        //write original strLine
                        stringBuilder.Append(string.Format("\r\n{0}", strLine));
                    }

                    temp = iniFile.ReadLine();
                    strLine = temp == null ? string.Empty : temp.Trim();
                }

                iniFile.Close();

                // 如果section没有找到，则添加section和KeyName和Value
                if (!bSectionHasFound)
                {
                    //write /n
                    stringBuilder.Append((stringBuilder.Length == 0) ? string.Empty : "\r\n");
                    // When no header matches anywhere, a new section is appended at the end, and
                    // the entry follows it below.
                    stringBuilder.Append(string.Format("[{0}]", ApplicationName));
                }
                // 如果key没有找到，则添加keyname和value
                if (!bKeyHasFound)
                {
                    // This also covers a found section that runs to the end of the file without
                    // containing the key.
                    stringBuilder.Append(string.Format("\r\n{0} = {1}", KeyName, Value));
                }

                // With append set to false, the file is overwritten with the rebuilt text in the
                // same system ANSI encoding it was read with.
                StreamWriter sw1 = new StreamWriter(FileName, false, Encoding.Default);
                sw1.Write(stringBuilder);
                sw1.Close();
            }
            catch (Exception ex)
            {
                WriteLog("WritePrivateProfileString: " + ex.Message + "\t" + DateTime.Now.ToString());
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 把value根据sectionKey保存文件中
        /// </summary>
        /// <param name="SectionKey">sectionKey</param>
        /// <param name="Value">value</param>
        /// <param name="path">save path</param>
        public static void IniWriteValue(string SectionKey, string Value, string path)
        {
            //Section.Key
            string[] secKey = SectionKey.Split('.');

            // Split as IniReadValue reads it: the section is everything before the last '.', and
            // a SectionKey without '.' is not written.
            if (secKey.Length < 2)
            {
                WriteLog("IniWriteValue: SectionKey: " + SectionKey + " is not integrated");
                return;
            }
            WritePrivateProfileString(SectionKey.Remove(SectionKey.Length - secKey[secKey.Length - 1].Length - 1), secKey[secKey.Length - 1], Value, path);

            secKey = null;
        }

        /// <summary>
        /// Loads a text table whose first non-empty line names the columns and whose other
        /// non-empty lines are rows. A missing file gives an empty table.
        /// </summary>
        public static DataTable OpenTxtTable(string filePath)
        {
            //存储txt表
            DataTable tbl = new DataTable();

            if (File.Exists(filePath) == true)
            {
                // The encoding is guessed by Excel.GetType, which opens and scans the whole file
                // before this stream is opened.
                Encoding lsencoding = Excel.GetType(filePath);
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs, lsencoding);
                string lineStr = "";
                string[] val = null;      //一行的列
                string[] tgts = null;     //第一行的列
                int ColsTotal = 0;    //表的列数
                bool firstLine = true;

                while ((lineStr = sr.ReadLine()) != null)
                {
                    if (!string.IsNullOrEmpty(lineStr))
                    {
                        if (firstLine)
                        {
                            // Splitting on single spaces and dropping empty pieces turns any run
                            // of spaces into one separator. For example, "Addr   Name  Value"
                            // gives three columns.
                            string[] s2 = lineStr.Split(' ');
                            tgts = s2.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
                            firstLine = false;
                            ColsTotal = tgts.Length;

                            for (int j = 0; j < ColsTotal; j++)
                            {
                                // Columns are created without a type, so they hold strings.
                                // Duplicate header names make Columns.Add throw.
                                DataColumn dc = new DataColumn(tgts[j].Trim());//添加列的名称
                                tbl.Columns.Add(dc);//向已建的表格中添加列
                            }
                        }
                        else
                        {
                            DataRow dr = tbl.NewRow();//创建可用于DataTable的新行。                            

                            string[] s1 = lineStr.Split(' ');
                            val = s1.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

                            // Only the first ColsTotal tokens are used. Extra tokens are ignored,
                            // and each row needs at least as many tokens as the header.
                            for (int j = 0; j < ColsTotal; j++)
                            {
                                dr[j] = val[j].Trim();//dr分配值
                            }

                            tbl.Rows.Add(dr);//添加数据行
                        }
                    }
                }

                if (val != null && val.Length > 0)
                {
                    // val holds the last row read, so the sort is set only when at least one data
                    // row exists. It orders DefaultView, not Rows, and compares text, so "10"
                    // sorts before "9".
                    tbl.DefaultView.Sort = tgts[0] + " asc"; //按照升序排序
                }

                sr.Close();
                fs.Close();

                return tbl;
            }
            return tbl;
        }

        /// <summary>
        /// Appends one line to operalog.txt in the startup folder and creates the file when it is
        /// missing.
        /// </summary>
        public static void WriteLog(string str)
        {
            try
            {
                string path = MainWindow.StartupPath + "\\operalog.txt";
                if (!System.IO.File.Exists(path))
                {
                    System.IO.FileStream fd = System.IO.File.Create(path); fd.Close(); fd.Dispose();
                }
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(path, true))
                {
                    sw.WriteLine(str);
                    sw.Close();
                    sw.Dispose();
                }

                long len = 0;
                using (System.IO.FileStream fd = System.IO.File.OpenRead(path)) { len = fd.Length; fd.Close(); fd.Dispose(); }
                // Once the log exceeds 1 MiB (1,048,576 bytes) after a write, the whole file is
                // deleted, so the next entry starts a new log.
                if (len > 1024 * 1024) { System.IO.File.Delete(path); }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        ///写:Ini [sec.Key]=Value
        /// 如果没有找到sec.Key，自动添加以[sec_Key]开头
        /// 如果没有找到，自动添加
        /// </summary>
        /// <param name="str">sectionKey</param>
        /// <param name="value">value</param>
        public static void Write(string str, string value)
        {
            // Writes to Settings.ini in the Settings folder. WritePrivateProfileString needs that
            // file to exist already.
            IniWriteValue(str, value, MainWindow.StartupPath + "\\Settings\\Settings.ini");
        }

        public static string Read(string str)
        {
            string filePath = MainWindow.StartupPath + "\\Settings\\Settings.ini";

            if (System.IO.File.Exists(filePath))
            {
                return IniReadValue(str, filePath);
            }
            else
            {
                WriteLog("GetText: The selected file <Settings.ini> is non-existent：" + filePath);
                // A missing file returns the whole input, such as "MainWindow.NetConfigName". A
                // missing entry returns only its key, "NetConfigName".
                return str;
            }
        }
    }
}
