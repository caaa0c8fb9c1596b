using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Delete.UIControls;
using DeleteHost;
using FtpServerStub;
using Microsoft.Win32;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A backup client installed in a temporary folder: Settings in HKLM, a catalogue made from the
/// shipped schema, the stand-in FTP server on a free loopback port and, for the screen, a form
/// holding the control joined to the example host.
/// </summary>
public sealed class Client : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "rui-" + Guid.NewGuid().ToString("N"));
    public FtpServer Server;
    public Form Form;
    public RestoreUI UI;

    public Client(params object[] settings)
    {
        Directory.CreateDirectory(Path.Combine(Folder, "server"));
        Directory.CreateDirectory(Path.Combine(Folder, "ref"));
        // Deleting the key first, with no error when it is absent, keeps values from an earlier
        // test out of this one.
        Registry.LocalMachine.DeleteSubKeyTree(Program.SettingsKey, false);
        Program.Install(Folder);
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Program.SettingsKey, true))
        {
            key.SetValue("RetryDownload", 2);
            key.SetValue("DLog", "TRUE");
            // Extra settings come as name/value pairs written after the defaults, so
            // ("RetryDownload", 5) replaces the 2 above.
            for (int i = 0; i < settings.Length; i += 2)
                key.SetValue((string)settings[i], settings[i + 1]);
        }
        Sql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Catalog.sql")));
        Sql("INSERT INTO SetNames (ID, Name) VALUES (1, 'Daily'), (2, 'Weekly')");
    }

    public object Sql(string sql)
    {
        // Each call opens its own connection and returns only the first column of the first row,
        // or null when there are no rows.
        using (SqliteConnection cn = new SqliteConnection("Data Source=" + Path.Combine(Folder, "backup.mdb")))
        {
            cn.Open();
            return new SqliteCommand(sql, cn).ExecuteScalar();
        }
    }

    /// <summary>A catalogue row of set 1 and, when onServer, its stored file on the server.</summary>
    public void AddFile(int id, string name, bool onServer, string extra = "", string values = "")
    {
        // For id 5 the row gets StoreName 'store5' in SubFolder 'daily', the same path
        // ServerFile(5) builds. Each of extra and values must start with a comma so the column
        // names and literals stay matched.
        Sql("INSERT INTO [Catalog] (ID, DateStamp, SetNameID, Extension, Filename, StoreName, SubFolder, OrigSize, PrepSize, BackupLocation" + extra +
            ") VALUES (" + id + ", '2026-12-01 10:00:00', 1, 'txt', '" + name + "', 'store" + id + "', 'daily', 1024, 512, '1000'" + values + ")");
        if (onServer)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "server", "daily"));
            File.WriteAllText(ServerFile(id), "data " + id);
        }
    }

    public string ServerFile(int id) { return Path.Combine(Folder, "server", "daily", "store" + id); }

    public long Count(string where) { return (long)Sql("SELECT count(*) FROM [Catalog] WHERE " + where); }

    public string Log() { return File.ReadAllText(Manager.LogFile); }

    public void StartServer(string account = "backup", string password = "demo")
    {
        // Port 0 lets the server pick a free port, which Connect reads back from Server.Port.
        Server = new FtpServer(Path.Combine(Folder, "server"), 0, "demo", password, account);
        Server.Start();
    }

    public void Connect(RestoreUI ui, string password = "demo")
    {
        // The account "backup" and password "demo" match the defaults StartServer uses. Both
        // folder arguments use the same ref folder.
        ui.FTPParameters("demo", password, "127.0.0.1", Server.Port.ToString(), "backup", Path.Combine(Folder, "ref"), Path.Combine(Folder, "ref"), false, "");
    }

    /// <summary>The screen as the example shows it, with the host answering its events.</summary>
    public RestoreUI Show()
    {
        Form = new Form();
        UI = new RestoreUI { Dock = DockStyle.Fill };
        Form.Controls.Add(UI);
        // The host is not kept; constructing it is all the screen needs here.
        new Host(UI, Folder);
        UI.AddBackupset("All");
        UI.AddBackupset("Daily");
        UI.AddBackupset("Weekly");
        UI.setDefaultBackupSet("All");
        Form.Show();
        return UI;
    }

    public void Dispose()
    {
        if (Form != null)
            Form.Dispose();
        if (Server != null)
            Server.Stop();
    }

    public static T Get<T>(object target, string field)
    {
        // Finds public and non-public instance fields. A wrong name makes GetField return null,
        // and the GetValue call then throws.
        return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
    }

    public static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
    }

    public static void Click(RestoreUI ui, string button) { Get<Button>(ui, button).PerformClick(); }

    /// <summary>Lets the screen run until done() holds, for at most 30 seconds.</summary>
    public static void Pump(Func<bool> done)
    {
        DateTime end = DateTime.Now.AddSeconds(30);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            // DoEvents lets timers and event handlers run on this thread while the test waits for
            // done().
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Answers the next message box (and the one after it, when next is given) as a
    /// person would, and keeps the first one's text.</summary>
    public static string Answer(DialogResult answer, Action action, DialogResult next = DialogResult.None)
    {
        string text = null;
        Form answered = null;
        // A Windows Forms timer ticks on this thread, so it still fires inside the modal loop of a
        // box that action opens.
        System.Windows.Forms.Timer watch = new System.Windows.Forms.Timer { Interval = 50 };
        watch.Tick += (s, e) =>
        {
            foreach (Form open in Application.OpenForms)
                if (open.GetType().Name == "MessageBoxForm" && open != answered)
                {
                    // With next left as None, the timer stops after one box. Otherwise the first
                    // box gets answer, the second gets next, and then it stops.
                    if (answered != null || next == DialogResult.None)
                        watch.Stop();
                    if (answered == null)
                        text = open.Text;
                    open.DialogResult = answered == null ? answer : next;
                    answered = open;
                    return;
                }
        };
        watch.Start();
        action();
        watch.Dispose();
        return text;
    }
}
