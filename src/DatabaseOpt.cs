/*
 * Wraps Jet OLE DB access to Access database files, opening a new connection inside each call and
 * disposing it when the call ends. Most methods take a file path and prepend DBStr themselves,
 * while GetOleReader, GetDataTable and ExecuteStrOle take a full connection string. SaveContent
 * and GetContent build both kinds for Settings.mdb and combine the other methods to store or read
 * one value per control name. Errors are mostly logged through Ini.WriteLog and turned into a
 * false, empty or null result, some also shown in a message box, and a few reach the caller.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data;

namespace BeldeRio
{
    public class DatabaseOpt
    {
        /// <summary>
        /// Connection-string prefix. The database file path is appended directly after "Data Source
        /// =".
        /// </summary>
        public const string DBStr = "Provider = Microsoft.Jet.OLEDB.4.0;  Data Source =  ";

        public static void CreatTable(string dbSrc, string tabName, string itemStr)
        {

            try
            {
                using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
                {
                    conn.Open();
                    // Lists the user tables, where column 2 of each schema row holds the table
                    // name. A match ends the call without change, so calling it twice for the same
                    // table is harmless.
                    DataTable ddt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "Table" });
                    foreach (DataRow dr in ddt.Rows)
                    {
                        if (tabName == dr[2].ToString()) return;
                    }
                    // Every table made here starts with a timer column of up to ten characters,
                    // followed by the column definitions given in itemStr, for example "a int, b
                    // text".
                    string sql = "create table " + tabName + " (timer varchar(10)," + itemStr + ")";

                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch (OleDbException Ex)
            {
                // Only OleDbException is caught here; any other exception reaches the caller.
                MessageBox.Show(Ex.Message);
                Ini.WriteLog("CreatTable: " + Ex.Message + "\t" + DateTime.Now.ToString());
            }
        }

        public static bool UpdateTabel(string dbSrc, string tabName, string itemStr, string valStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // There is no where clause, so every row of the table gets valStr in column
                    // itemStr. A null valStr is stored as an empty string.
                    string sql = "update " + tabName + " set " + itemStr + " = ?";
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@val", (object)valStr ?? string.Empty);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    // Returns true only when the statement ran. Any exception is logged without a
                    // message box and gives false.
                    return true;
                }
                catch (Exception EX)
                {
                    conn.Close();
                    Ini.WriteLog("UpdateTabel: " + EX.Message + "\t" + DateTime.Now.ToString());
                    return false;
                }
            }
        }

        public static bool UpdateItem(string dbSrc, string tabName, string cmpItem, string cmpStr, string itemStr, string valStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // OLE DB parameters bind by position, not by name, so the new value must be
                    // added before the compare value to match the order of the two "?" marks.
                    string sql = "update " + tabName + " set " + itemStr + " = ?" + " where " + cmpItem + " = ?";
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@val", (object)valStr ?? string.Empty);
                    cmd.Parameters.AddWithValue("@cmp", (object)cmpStr ?? string.Empty);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    return true;
                }
                catch (Exception EX)
                {

                    conn.Close();
                    Ini.WriteLog("UpdateItem: " + EX.Message + "\t" + DateTime.Now.ToString());
                    return false;
                }
            }
        }

        public static bool InsertItem(string dbSrc, string tabName, string valStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Inserts one value with no column list. If the statement fails, the error is
                    // logged and false is returned.
                    string sql = "insert into " + tabName + " values (?)";
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@val", (object)valStr ?? string.Empty);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    return true;
                }
                catch (Exception EX)
                {
                    conn.Close();
                    Ini.WriteLog("InsertItem: " + EX.Message + "\t" + DateTime.Now.ToString());
                    return false;
                }
            }
        }

        /// <summary>
        /// insert a row into table
        /// </summary>
        public static bool InsertItem(string dbSrc, string tabName, string itemStr, string[] valStr)
        {

            // One row is inserted: itemStr lists its columns, and each value fills the column at
            // its position through its own "?".
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Builds one "?" per value: itemStr "a,b" with {"1","2"} gives "insert into
                    // T(a,b) values (?,?)". The column count in itemStr must equal the array
                    // length. An empty or null array makes the statement fail inside the try, so
                    // the call returns false.
                    string sql = "insert into " + tabName + "(" + itemStr + ") values (" + string.Join(",", valStr.Select(v => "?")) + ")";
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    foreach (string val in valStr)
                    {
                        // Values are added in array order, which is the order of the "?" marks.
                        // Null entries are stored as empty strings.
                        cmd.Parameters.AddWithValue("@val", (object)val ?? string.Empty);
                    }
                    cmd.ExecuteNonQuery();
                    conn.Close();
                    return true;
                }
                catch (Exception EX)
                {

                    conn.Close();
                    Ini.WriteLog("InsertItem: " + EX.Message + "\t" + DateTime.Now.ToString());
                    return false;
                }
            }

        }
        /// <summary>
        /// save controlName in DataBase
        /// </summary>
        public static void SaveContent(string dbTableName, string ControlName, string ControlValue)
        {
            //get data base file
            string dbPath = MainWindow.StartupPath + "\\Settings\\Settings.mdb";
            // dbPath is a plain file path for UpdateItem, while dbFile is the full connection
            // string that GetDataTable and ExecuteStrOle need.
            string dbFile = DBStr + dbPath;
            // The existence check, the update and the insert all go to dbTableName.
            System.Data.DataTable dt = GetDataTable(dbFile, "Select Content from " + dbTableName + " where ControlName = '" + EscapeSql(ControlName) + "';");
            // A failed lookup returns an empty table, so an error here falls through to the insert
            // branch.
            if (dt.Rows.Count > 0)
            {
                UpdateItem(dbPath, dbTableName, "ControlName", ControlName, "Content", ControlValue);
            }
            else
            {
                // The SQL is built as literal text, so EscapeSql doubles the quotes first: a value
                // a'b ends up as 'a''b' in the statement.
                string strOle = "insert into " + dbTableName + " (ControlName, Content) values ('" + EscapeSql(ControlName) + "' , '" + EscapeSql(ControlValue) + "');";
                DatabaseOpt.ExecuteStrOle(dbFile, strOle);
            }
        }
        /// <summary>
        /// get value of one parameter in DataBase
        /// </summary>
        public static string GetContent(string dbTableName, string ControlName)
        {
            string dbFile = DBStr + MainWindow.StartupPath + "\\Settings\\Settings.mdb";
            string strOle = "select Content from " + dbTableName + " where ControlName = '" + EscapeSql(ControlName) + "';";
            // Returns the Content of the first matching row. It returns "" when no row matches,
            // when the field is empty (DBNull prints as "") or when the read fails.
            string response = DatabaseOpt.GetOleReader(dbFile, strOle);
            return response;
        }

        private static string EscapeSql(string value)
        {
            // Null becomes "" and each single quote is doubled, so it's becomes it''s.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// get OleReader
        /// </summary>
        /// <returns>first value in DB</returns>
        public static string GetOleReader(string strConn, string strOle)
        {
            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    try
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandText = strOle;
                        OleDbDataReader dr = cmd.ExecuteReader();
                        // The loop returns on the first row, so only column 0 of the first row is
                        // ever read.
                        while (dr.Read())
                        {
                            return dr[0].ToString();
                        }
                        return "";
                    }
                    catch (Exception ex)
                    {
                        // Errors show a message box and are logged, and the caller gets "", just
                        // as for an empty result.
                        MessageBox.Show(ex.Message);
                        Ini.WriteLog("GetOleReader: " + ex.Message + "\t" + DateTime.Now.ToString());
                        return "";
                    }
                }
            }

        }
        /// <summary>
        /// get DataTable
        /// </summary>
        public static DataTable GetDataTable(string strConn, string strOle)
        {
            DataTable data = new DataTable();
            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                using (OleDbDataAdapter sda = new OleDbDataAdapter(strOle, strConn))
                {
                    try
                    {
                        conn.Open();
                        sda.Fill(data);
                        return data;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        Ini.WriteLog("GetDataTable: " + ex.Message + "\t" + DateTime.Now.ToString());
                    }
                    // The table is never null. On failure it comes back empty, or holding whatever
                    // rows Fill had added before the error.
                    return data;
                }

            }
        }
        /// <summary>
        /// execute command text and return the number of affected rows
        /// </summary>
        public static int ExecuteStrOle(string strConn, string strOle)
        {
            // An empty command returns 0 without opening the database.
            if (strOle == string.Empty) return 0;
            using (OleDbConnection conn = new OleDbConnection(strConn))
            {
                using (OleDbCommand cmd = new OleDbCommand())
                {
                    // Open sits outside the try, so a file that cannot be opened throws to the
                    // caller instead of returning 0.
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = strOle;
                    try
                    {
                        // Returns the affected row count. A failing statement gives 0 after a
                        // message box and log entry, so a 0 does not tell an error apart from a
                        // statement that matched no rows.
                        return cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        Ini.WriteLog("ExecuteStrOle: " + ex.Message + "\t" + DateTime.Now.ToString());
                        return 0;
                    }
                }
            }
        }

        public static DataTable GetTabData(string dbSrc, string tabName)
        {
            try
            {
                using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
                {
                    string qry = "select * from " + tabName;
                    // The adapter opens and closes its own connection from the connection string
                    // while filling.
                    OleDbDataAdapter ada = new OleDbDataAdapter(qry, DBStr + dbSrc);
                    DataTable dt = new DataTable();
                    ada.Fill(dt);
                    ada.Dispose();
                    return dt;
                }
            }
            catch (Exception Exp)
            {

                MessageBox.Show(Exp.Message);
                Ini.WriteLog("GetTabData: " + Exp.Message + "\t" + DateTime.Now.ToString());
                // Unlike GetDataTable, failure here yields null, so callers must check for null
                // before using the result.
                return null;
            }
        }

        public static void DeleteTable(string dbSrc, string tabName)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                // There is no try block here, so open, schema and drop errors reach the caller.
                conn.Open();
                // Schema rows are filtered to user tables. The name must match exactly, and a
                // missing table leaves the file unchanged.
                DataTable ddt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                foreach (DataRow dr in ddt.Rows)
                {
                    if (dr["TABLE_NAME"].ToString() == tabName)
                    {
                        string sql = "DROP TABLE " + tabName;
                        OleDbCommand cmd = new OleDbCommand(sql, conn);
                        cmd.ExecuteNonQuery();
                        // Stops after one drop, since a table name occurs only once in the schema.
                        break;
                    }
                }
                conn.Close();
            }
        }

        public static void DeleteTableRow(string dbSrc, string tabName, string itemStr, string cmpStr)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Deletes every row whose column itemStr equals cmpStr. Errors are only
                    // logged, and nothing tells the caller the outcome.
                    string sql = "delete from " + tabName + " where " + itemStr + " = ?";
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@cmp", (object)cmpStr ?? string.Empty);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception EX)
                {
                    conn.Close();
                    Ini.WriteLog("DeleteTableRow: " + EX.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }

        public static void Clear(string dbSrc, string tabName)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                try
                {
                    conn.Open();
                    // Empties the table but keeps its definition, unlike DeleteTable.
                    string sql = "delete from " + tabName;
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception EX)
                {
                    conn.Close();
                    Ini.WriteLog("DatabaseOpt, Clear: " + EX.Message + "\t" + DateTime.Now.ToString());
                }
            }
        }

        public static void Clear(string dbSrc)
        {
            using (OleDbConnection conn = new OleDbConnection(DBStr + dbSrc))
            {
                conn.Open();
                // The table list is read once before any drop, and every user table in it is
                // dropped. With no try, the first failing drop stops the loop and throws to the
                // caller.
                DataTable ddt = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                foreach (DataRow dr in ddt.Rows)
                {
                    string sql = "DROP TABLE " + dr["TABLE_NAME"].ToString();
                    OleDbCommand cmd = new OleDbCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }

    }
}
