using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Delete.UIControls;
using GlacialComponents.Controls;
using Xunit;

public class DeleteRunTests
{
    private static string Status(RestoreUI ui) { return Client.Get<StatusStrip>(ui, "statusStrip1").Items[0].Text; }

    /// <summary>Searches the location, checks everything and answers Yes to Start Delete.</summary>
    private static RestoreUI Start(Client client, List<string> events, string location = "All")
    {
        client.StartServer();
        RestoreUI ui = client.Show();
        client.Connect(ui);
        ui.RestoreStarted += (s, e) => events.Add("started");
        ui.FileRestoreFinished += (s, e) => events.Add("file " + e.FileID);
        ui.RestoreFinished += (s, e) => events.Add("finished");
        Client.Get<ComboBox>(ui, "cmbBackupLocation").SelectedItem = location;
        Client.Click(ui, "btnSearch");
        Client.Get<TreeView>(ui, "tvwSelection").Nodes[0].Checked = true;
        Assert.Equal("Do you want to Delete?", Client.Answer(DialogResult.Yes, () => Client.Click(ui, "btnRestore")));
        return ui;
    }

    private static void Finish(RestoreUI ui)
    {
        Client.Pump(() => Client.Get<Button>(ui, "btnSearch").Enabled);
        Assert.Equal("Start Delete", Client.Get<Button>(ui, "btnRestore").Text);
        Assert.False(Client.Get<Timer>(ui, "tmrRestore").Enabled);
    }

    [Fact]
    public void DeleteRunEndsInEachOutcome()
    {
        List<string> events = new List<string>();
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", true);
            client.AddFile(2, @"C:\Docs\b.txt", true);
            // An older backup of a.txt is not shown (latest only) and keeps its row and file.
            client.AddFile(3, @"C:\Docs\a.txt", true);
            client.Sql("UPDATE [Catalog] SET DateStamp = '2026-11-01' WHERE ID = 3");
            RestoreUI ui = Start(client, events);
            Finish(ui);
            Assert.Equal("Delete Completed.", Status(ui));
            Assert.Equal(new[] { "started", "file 1", "file 2", "finished" }, events.ToArray());
            Assert.False(File.Exists(client.ServerFile(1)) || File.Exists(client.ServerFile(2)));
            Assert.True(File.Exists(client.ServerFile(3)));
            Assert.Equal(new long[] { 1, 0 }, new[] { client.Count("ID = 3"), client.Count("ID <> 3") });
            GLItem files = (GLItem)Client.Get<GlacialList>(ui, "RProgressGLList").Items[0];
            Assert.Equal(new[] { "Files", "2", "2" }, new[] { files.Text, files.SubItems[1].Text, files.SubItems[2].Text });
        }
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", true);
            client.AddFile(2, @"C:\Docs\b.txt", false);
            events.Clear();
            RestoreUI ui = Start(client, events);
            Finish(ui);
            Assert.Equal("Delete Completed With Errors.", Status(ui));
            // The file that failed is not reported as finished.
            Assert.Equal(new[] { "started", "file 1", "finished" }, events.ToArray());
            Assert.False(File.Exists(client.ServerFile(1)));
            Assert.Equal(1, client.Count("ID = 2"));
            Assert.Equal(0, client.Count("ID = 1"));
            GLItem error = (GLItem)Client.Get<GlacialList>(ui, "EProgressGLList").Items[0];
            Assert.Equal("b.txt", error.Text);
        }
        using (Client client = new Client())
        {
            // A base file that a live patch still needs is kept.
            client.AddFile(1, @"C:\Docs\a.txt", true, ", Patch", ", 1");
            client.AddFile(2, @"C:\Docs\a.txt", true, ", Patch, PatchName, FullPFolder", ", 2, 'a.patch', 'daily'");
            client.Sql("UPDATE [Catalog] SET DateStamp = '2026-11-01' WHERE ID = 2");
            // A deleted patch of another file does not count as a patch of this one.
            client.AddFile(3, @"C:\Docs\c.txt", false, ", [Delete], PatchName", ", 1, 'c.patch'");
            client.Sql("UPDATE [Catalog] SET DateStamp = '2026-11-01' WHERE ID = 3");
            client.AddFile(4, @"C:\Docs\c.txt", true);
            RestoreUI ui = Start(client, events);
            Finish(ui);
            Assert.Equal("Delete completed with warning(s).", Status(ui));
            Assert.True(File.Exists(client.ServerFile(1)));
            Assert.Equal(2, client.Count("ID < 3"));
        }
        using (Client client = new Client())
        {
            // Deleted from the server only: the long-path row stays while the local copy does.
            client.AddFile(1, @"C:\Docs\long.txt", true, ", LPathID", ", 9");
            client.Sql("UPDATE [Catalog] SET BackupLocation = '1100'; INSERT INTO LongPaths256 (LPathID) VALUES (9)");
            RestoreUI ui = Start(client, events, "Server");
            Finish(ui);
            Assert.False(File.Exists(client.ServerFile(1)));
            Assert.Equal("0100", client.Sql("SELECT BackupLocation FROM [Catalog] WHERE ID = 1"));
            Assert.Equal(1L, client.Sql("SELECT count(*) FROM LongPaths256"));
        }
    }

    [Fact]
    public void CancelStopsTheRunAndClears()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", true);
            RestoreUI ui = Start(client, new List<string>());
            Assert.Equal("Cancel", Client.Get<Button>(ui, "btnRestore").Text);
            Client.Click(ui, "btnRestore");
            Assert.Equal("operation cancelled by  the user.", Status(ui));
            Assert.Equal("Start Delete", Client.Get<Button>(ui, "btnRestore").Text);
            Assert.Empty(Client.Get<TreeView>(ui, "tvwSelection").Nodes);
            Client.Pump(() => Client.Get<Button>(ui, "btnSearch").Enabled);
            Assert.True(File.Exists(client.ServerFile(1)));
            Assert.Equal(1, client.Count("ID = 1"));
        }
        using (Client client = new Client())
        {
            // A host cancels through Manager.ProcessCancelled: the run ends once and the screen
            // comes back.
            client.AddFile(1, @"C:\Docs\a.txt", true);
            List<string> events = new List<string>();
            Manager.ProcessCancelled = true;
            try
            {
                RestoreUI ui = Start(client, events);
                ui.Cancelled += (s, e) => events.Add("cancelled");
                Finish(ui);
            }
            finally
            {
                Manager.ProcessCancelled = false;
            }
            Assert.Equal(new[] { "started", "cancelled" }, events.ToArray());
            Assert.True(File.Exists(client.ServerFile(1)));
        }
        using (Client client = new Client())
        {
            // Without a screen the run ends as well.
            client.AddFile(1, @"C:\Docs\a.txt", true);
            client.StartServer();
            RestoreUI ui = new RestoreUI(true, client.Folder);
            client.Connect(ui);
            int cancelled = 0;
            ui.RestoreStarted += (s, e) => Manager.ProcessCancelled = true;
            ui.Cancelled += (s, e) => cancelled++;
            ui.AddItemToRestore(new cRestore(1, @"C:\Docs\a.txt", "txt", "daily", 1, System.DateTime.Now, "", "", 0, "store1", 0, "", "", 1024, 512, 0, "", false, "", "1000", 0));
            System.Threading.Thread run = new System.Threading.Thread(ui.Restore_Start) { IsBackground = true };
            run.Start();
            bool ended = run.Join(10000);
            Manager.ProcessCancelled = false;
            Assert.True(ended);
            Assert.Equal(1, cancelled);
            Assert.True(File.Exists(client.ServerFile(1)));
        }
    }

    [Fact]
    public void SilentRunDeletesTheListedFiles()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", true);
            client.AddFile(2, @"C:\Docs\b.txt", false);
            // A name kept in LongPaths256 is matched by its long path ID.
            client.AddFile(3, @"C:\Docs\long.txt", true, ", LPathID", ", 9");
            client.Sql("INSERT INTO LongPaths256 (LPathID) VALUES (9)");
            client.StartServer();
            RestoreUI ui = new RestoreUI(true, client.Folder);
            client.Connect(ui);
            string[] names = { "", @"C:\Docs\a.txt", @"C:\Docs\b.txt", @"C:\Docs\long.txt" };
            foreach (int id in new[] { 1, 2, 3 })
            {
                cRestore entry = new cRestore(id, names[id], "txt", "daily", 1, System.DateTime.Now, "", "", 0, "store" + id, 0, "", "", 1024, 512, 0, "", false, "", "1000", id == 3 ? 9 : 0);
                entry.HasFullInformation = 1;
                ui.AddItemToRestore(entry);
            }
            ui.Restore_Start();
            Assert.False(File.Exists(client.ServerFile(1)));
            Assert.Equal(0, client.Count("ID = 1"));
            Assert.Equal(1, client.Count("ID = 2"));
            Assert.False(File.Exists(client.ServerFile(3)));
            Assert.Equal(0, client.Count("ID = 3"));
            Assert.Equal(0L, client.Sql("SELECT count(*) FROM LongPaths256"));
            string log = client.Log();
            Assert.Contains("File deleted from server -/daily/store1", log);
            Assert.Contains("File deleted - C:\\Docs\\a.txt", log);
            Assert.DoesNotContain("File deleted - C:\\Docs\\b.txt", log);
            Assert.Contains("Delete Completed With Errors.", log);
        }
    }
}
