/*
 * Prepares what the delete control expects and runs it over a demonstration catalogue. Install
 * writes the registry settings and creates the ref folder. CreateDemoCatalogue builds backup.mdb
 * and matching store files when no catalogue exists. Main then puts the control on a form, wires
 * it to a Host, passes it the FTP values from the application configuration, and fills its
 * backup-set list before starting the message loop.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using Delete.UIControls;
using Microsoft.Win32;
using Mono.Data.Sqlite;

namespace DeleteHost
{
    /// <summary>
    /// A backup client in small: it installs the settings the control reads, shows the control
    /// and hands it the backup server's FTP account. Usage: DeleteHost.exe &lt;data folder&gt;; the
    /// folder holds the catalogue (made from Catalog.sql with a few demonstration files when it
    /// is missing), the server's store (server/) and the log.
    /// </summary>
    public static class Program
    {
        public const string SettingsKey = @"Software\Quantum Tech, Inc.\Remote Backup\Settings";

        [STAThread]
        public static void Main(string[] args)
        {
            // With no argument the folder is "data" under the current directory. The path is made
            // absolute, so the ClientDB and LogFolder values that Install writes are full paths.
            string data = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
            NameValueCollection ftp = ConfigurationManager.AppSettings;
            // Install runs first because creating data\ref also creates the data folder, and the
            // SQLite file needs that folder to exist before CreateDemoCatalogue opens it.
            Install(data);
            // The catalogue is built only when backup.mdb is missing, so an existing catalogue and
            // its delete marks are kept between runs.
            if (!File.Exists(Path.Combine(data, "backup.mdb")))
                CreateDemoCatalogue(data);

            Form form = new Form { Text = "Select Files To Delete", Width = 800, Height = 600 };
            RestoreUI ui = new RestoreUI { Dock = DockStyle.Fill };
            form.Controls.Add(ui);
            Host host = new Host(ui, data);
            // A key missing from the configuration reaches the control as null. The ref folder is
            // passed for both path arguments.
            ui.FTPParameters(ftp["FtpUser"], ftp["FtpPassword"], ftp["FtpServer"], ftp["FtpPort"], ftp["FtpAccount"],
                Path.Combine(data, "ref"), Path.Combine(data, "ref"), false, "");
            // "All" is added before the catalogue's sets and made the default. Host's query treats
            // that same text as no set filter.
            ui.AddBackupset("All");
            foreach (string set in host.BackupSets())
                ui.AddBackupset(set);
            ui.setDefaultBackupSet("All");
            // Blocks until the form is closed.
            Application.Run(form);
        }

        /// <summary>
        /// Writes the Settings values as the backup client's installer does.
        /// </summary>
        public static void Install(string data)
        {
            Directory.CreateDirectory(Path.Combine(data, "ref"));
            // CreateSubKey opens the key when it already exists, so each run overwrites the same
            // values. Integers are stored as DWORD values, and flags are stored as the text
            // "true".
            using (RegistryKey settings = Registry.LocalMachine.CreateSubKey(SettingsKey))
            {
                settings.SetValue("ClientDB", data);
                settings.SetValue("LogFolder", data);
                settings.SetValue("LogLevel", 3);
                settings.SetValue("RestoreFolder", "");
                settings.SetValue("DBType", 0);
                settings.SetValue("SwitchDelete", "true");
                settings.SetValue("Culture", "English US");
                settings.SetValue("RetryDownload", 3);
                settings.SetValue("UseAccount", "true");
                settings.SetValue("SendVersion", "true");
                settings.SetValue("UsePassive", "true");
                settings.SetValue("Timeout", 30);
                // The control reads the FTP values only from a Settings key that has subkeys.
                settings.CreateSubKey("FTP").Close();
            }
        }

        private static void CreateDemoCatalogue(string data)
        {
            // The names use backslash separators, the form stored in the catalogue's Filename
            // column.
            string[] files = { "C:\\Documents\\report.doc", "C:\\Documents\\budget.xls", "C:\\Pictures\\holiday.jpg" };
            using (SqliteConnection cn = new SqliteConnection("Data Source=" + Path.Combine(data, "backup.mdb")))
            {
                cn.Open();
                // Catalog.sql is read from the program's own folder, not from the data folder. It
                // creates the tables before any insert runs.
                new SqliteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalog.sql")), cn).ExecuteNonQuery();
                // ID 1 is the SetNameID that every demonstration row uses.
                new SqliteCommand("INSERT INTO SetNames (ID, Name) VALUES (1, 'Daily')", cn).ExecuteNonQuery();
                for (int i = 0; i < files.Length; i++)
                {
                    // The store files are store0.zqx, store1.zqx and store2.zqx in server\daily,
                    // the folder that each row's SubFolder 'daily' names.
                    string store = "store" + i + ".zqx";
                    Directory.CreateDirectory(Path.Combine(data, "server", "daily"));
                    File.WriteAllText(Path.Combine(data, "server", "daily", store), "backed-up data of " + files[i]);
                    // Each row gets the current UTC time from SQLite and BackupLocation '1000'.
                    // Only the first character is '1', so Host's location filter matches these
                    // rows for "Server" and not for "Local" or "Cloud".
                    SqliteCommand cmd = new SqliteCommand("INSERT INTO [Catalog] (DateStamp, SetNameID, Extension, Filename, StoreName, SubFolder, OrigSize, PrepSize, BackupLocation) " +
                        "VALUES (datetime('now'), 1, @ext, @name, @store, 'daily', 2048, 1024, '1000')", cn);
                    // For report.doc, GetExtension yields ".doc", and TrimStart turns it into
                    // "doc".
                    cmd.Parameters.AddWithValue("@ext", Path.GetExtension(files[i].Replace('\\', '/')).TrimStart('.'));
                    cmd.Parameters.AddWithValue("@name", files[i]);
                    cmd.Parameters.AddWithValue("@store", store);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
