using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Windows;
using Microsoft.Win32;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// This class as original provides several simple functions to work with SQLite
    /// <BR />
    /// Modified to include the creation of the SQLite database according to the SQL Schema of the Robot Orchestrator.  
    /// </summary>
    /// 
    public class SQL
    {
        private string installpath;

        /// <summary>
        /// Instantiating the SQL Setup
        /// </summary>
        /// <remarks>
        /// here we are checking the database path.  
        /// If there's no value stored at the database path: it will create the path and the file.  
        /// </remarks>
        public SQL()
        {
            // Must run first: it sets installpath, which RunSQL and GetQuery use to build the
            // connection string.
            var dbPath = GetDbPath();
            // Tables are created only when the file is missing; an existing file is used as it is.
            if (!File.Exists(dbPath + "\\orchestrator.db"))
            {
                CreateDB();
            }
        }


        /// <summary>
        /// Create DB is with the Path located will create the local sqlite DB
        /// It will run the raw SQL Text to create the Three tables: Flows, Runs and Steps.  
        /// </summary>
        /// 
        public void CreateDB()
        {
            //FLOWS TABLE
            var sql = "CREATE TABLE IF NOT EXISTS Flows (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL, location TEXT NOT NULL, description TEXT, timestamp DATE DEFAULT (datetime('now','localtime')));";
            // Order follows the references: Runs points at Flows and Steps at Runs. IF NOT EXISTS
            // makes repeating this harmless.
            RunSQL(sql);

            //RUNS TABLE
            sql = "CREATE TABLE IF NOT EXISTS Runs (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, flow_id INTEGER NOT NULL, name TEXT NOT NULL, result TEXT, started DATE DEFAULT (datetime('now','localtime')), finished DATE DEFAULT (datetime('now','localtime')), CONSTRAINT fk_saved FOREIGN KEY (flow_id) REFERENCES Flows (id) ON DELETE CASCADE);";
            // Both started and finished default to the insert time, in local time rather than UTC.
            RunSQL(sql);

            //STEPS TABLE
            sql = "CREATE TABLE IF NOT EXISTS Steps (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, run INTEGER NOT NULL, status TEXT, name TEXT NOT NULL,step TEXT,result TEXT,timestamp DATE DEFAULT (datetime('now','localtime')), CONSTRAINT fk_runs FOREIGN KEY (run) REFERENCES Runs (id) ON DELETE CASCADE);";
            RunSQL(sql);
        }


        /// <summary>
        /// Gets results of a query from the database.
        /// </summary>
        /// <param name="sql"></param>
        /// <returns>DataTable with the records</returns>
        public DataTable GetQuery(string sql)
        {

            DataTable dt = new DataTable();
            // Relies on installpath already being set by the constructor; sql runs exactly as
            // given.
            string conString = "Data Source=" + installpath + "\\orchestrator.db;";
            using SQLiteConnection con = new SQLiteConnection(conString);

            con.Open();
            using SQLiteCommand cmd = con.CreateCommand();
            cmd.CommandText = sql;
            using SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd);
            adapter.Fill(dt);
            return dt;
        }


        /// <summary>
        /// Executes query on the local SQLite DB.
        /// </summary>
        /// <param name="sql"></param>
        public void RunSQL(string sql)
        {
            string conString = "Data Source=" + installpath + "\\orchestrator.db;";
            using SQLiteConnection con = new SQLiteConnection(conString);

            con.Open();
            using SQLiteCommand cmd = con.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
            con.Close();
        }


        private string GetDbPath()
        {
            // Per-user key, opened writable so the fallback path can be stored.
            RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\BPMN_RPA", true);
            if(reg == null)
            {
                reg = Registry.CurrentUser.CreateSubKey("Software\\BPMN_RPA", true);
            }
            // A stored path always wins over the assembly location.
            if(reg.GetValue("dbPath") != null)
            {
                installpath = reg.GetValue("dbPath").ToString();
                reg.Close();
                return installpath;
            }
            else
            {
                // Strips the file name from the assembly location, e.g. C:\Tools\BPMN-RPA
                // Studio.dll becomes C:\Tools\.
                installpath = Assembly.GetExecutingAssembly().Location.Replace("BPMN-RPA Studio.dll", "");
                // Drops the trailing backslash because callers append "\\orchestrator.db";
                // C:\Tools\ becomes C:\Tools.
                if (installpath.EndsWith("\\"))
                {
                    installpath = installpath.RemoveLastCharacter();

                }
                if(reg == null)
                {
                    reg = Registry.CurrentUser.CreateSubKey("Software\\BPMN_RPA", true);
                }
                if(reg != null)
                {
                    // Saved so later runs reuse this folder even if the executable moves.
                    reg.SetValue("dbPath", installpath);
                    reg.Close();
                }
                return installpath;
            }
        }
    }


}
