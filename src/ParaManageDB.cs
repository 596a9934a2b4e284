/*
 * Sends every parameter-table call to the one database file held in DBRoute, forwarding to
 * DatabaseOpt. DBSelect replaces that route with the file the user chose.
 */
using System.IO;
using System.Data;
using System.Windows;

namespace BeldeRio
{
    public class ParaManageDB
    {
        public static string DBRoute = MainWindow.StartupPath + "\\db\\IS620N.mdb";

        public static DataTable GetTabData(string tabName)
        {
            return DatabaseOpt.GetTabData(DBRoute, tabName);
        }

        public static void clear(string tabName)
        {
            // Clears the read-only attribute so the delete can write to the file. The one-value
            // add skips this step.
            File.SetAttributes(DBRoute, FileAttributes.Normal);
            DatabaseOpt.Clear(DBRoute, tabName);
        }

        public static bool add(string tabName, string valStr)
        {
            return DatabaseOpt.InsertItem(DBRoute, tabName, valStr);
        }

        public static bool add(string tabName, string item, string[] valStr)
        {
            File.SetAttributes(DBRoute, FileAttributes.Normal);
            return DatabaseOpt.InsertItem(DBRoute, tabName, item, valStr);
        }
    }
}
