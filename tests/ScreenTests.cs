/*
 * Drives the RestoreUI screen through the Client helper, whose folder, settings key and catalog
 * database back each test. Controls and private fields are reached by name with Client.Get, and
 * buttons are pressed with Client.Click. Client.Answer supplies message-box results in order and
 * returns the prompt text. The tests cover the lists and captions on opening, giving the screen
 * back after a declined delete, building the search tree, date filters, check cascading with its
 * catalog marks, and captions read from culture files.
 */
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Delete.UIControls;
using Xunit;

public class ScreenTests
{
    [Fact]
    public void OpensWithSearchListsDeleteCaptionsAndLog()
    {
        using (Client client = new Client())
        {
            RestoreUI ui = client.Show();
            ComboBox dates = Client.Get<ComboBox>(ui, "cmbDate");
            ComboBox locations = Client.Get<ComboBox>(ui, "cmbBackupLocation");
            // The date list holds five choices, so index 2 is "Before Date" and index 4 is
            // "Between Dates" in the date tests.
            Assert.Equal(new object[] { "All", "On Date", "Before Date", "After Date", "Between Dates" }, new ArrayList(dates.Items).ToArray());
            Assert.Equal(new object[] { "All", "Cloud", "Local", "Server" }, new ArrayList(locations.Items).ToArray());
            Assert.Equal("Start Delete", Client.Get<Button>(ui, "btnRestore").Text);
            Assert.Equal("Files selected for Delete : ", Client.Get<Label>(ui, "lblDFilesSelected").Text);
            Assert.Equal("Delete Progress", Client.Get<TabPage>(ui, "tabRestoreProgress").Text);
            // The log file takes the client folder with a DeleteLog_ prefix, and the opening trace
            // line is already in it.
            Assert.StartsWith(Path.Combine(client.Folder, "DeleteLog_"), Manager.LogFile);
            Assert.Contains("Calling - DeleteUI()...", client.Log());
        }
        using (Client client = new Client())
        {
            // No restore folder is set where nothing was ever restored.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DeleteHost.Program.SettingsKey, true))
                key.DeleteValue("RestoreFolder");
            RestoreUI ui = client.Show();
            Assert.Equal(5, Client.Get<ComboBox>(ui, "cmbDate").Items.Count);
            Assert.Equal(4, Client.Get<ComboBox>(ui, "cmbBackupLocation").Items.Count);
            // The database path still resolves to backup.mdb in the client folder.
            Assert.Equal(Path.Combine(client.Folder, "backup.mdb"), Manager.DBPath);
        }
    }

    /// <summary>
    /// After a declined start, search, add and the tree are enabled again and the button caption is
    /// back to Start Delete.
    /// </summary>
    private static void AssertScreenBack(RestoreUI ui)
    {
        Assert.True(Client.Get<Button>(ui, "btnSearch").Enabled && Client.Get<Button>(ui, "btnAdd").Enabled);
        Assert.True(Client.Get<TreeView>(ui, "tvwSelection").Enabled);
        Assert.Equal("Start Delete", Client.Get<Button>(ui, "btnRestore").Text);
    }

    [Fact]
    public void StartDeleteWithNothingCheckedOrDeclinedGivesTheScreenBack()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", true);
            RestoreUI ui = client.Show();
            Client.Click(ui, "btnSearch");
            // Nothing is checked after the search, yet the confirmation is still asked; answering
            // Yes still ends with the screen restored.
            Assert.Equal("Do you want to Delete?", Client.Answer(DialogResult.Yes, () => Client.Click(ui, "btnRestore")));
            AssertScreenBack(ui);
        }
        using (Client client = new Client("RestoreFolder", "/tmp"))
        {
            // Plugin files with a redirect folder set ask once more; No gives the screen back.
            client.AddFile(1, @"C:\Docs\a.txt", true, ", Plugin", ", 'SQL Server'");
            RestoreUI ui = client.Show();
            Client.Click(ui, "btnSearch");
            Client.Get<TreeView>(ui, "tvwSelection").Nodes[0].Checked = true;
            // The first Yes confirms the delete and the No answers the second question.
            Client.Answer(DialogResult.Yes, () => Client.Click(ui, "btnRestore"), DialogResult.No);
            AssertScreenBack(ui);
        }
    }
}

public class SearchTests
{
    [Fact]
    public void SearchFillsTreeAndClosesLoadingBox()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", true);
            client.AddFile(2, @"C:\Docs\Sub\b.txt", true);
            // c.txt goes in with set ID 2, SubFolder weekly and a folder of its own, which the
            // Weekly filter below leaves on its own.
            client.Sql("INSERT INTO [Catalog] (ID, DateStamp, SetNameID, Filename, StoreName, SubFolder, BackupLocation) VALUES (3, '2026-12-02', 2, 'C:\\Other\\c.txt', 's3', 'weekly', '1000')");
            RestoreUI ui = client.Show();
            Client.Click(ui, "btnSearch");
            TreeView tree = Client.Get<TreeView>(ui, "tvwSelection");
            TreeNode root = tree.Nodes[0];
            // The tree starts at the drive, then one node per folder level, with Sub placed before
            // a.txt under Docs.
            Assert.Equal("C:", root.Text);
            Assert.Equal(new[] { "Docs", "Other" }, new[] { root.Nodes[0].Text, root.Nodes[1].Text });
            TreeNode docs = root.Nodes[0];
            Assert.Equal(new[] { "Sub", "a.txt" }, new[] { docs.Nodes[0].Text, docs.Nodes[1].Text });
            // Folders use image 1 and the .txt file uses image 12.
            Assert.Equal(new[] { 1, 12 }, new[] { docs.ImageIndex, docs.Nodes[1].ImageIndex });
            Assert.Equal("b.txt", docs.Nodes[0].Nodes[0].Text);
            // Once the search finishes, the loading box is hidden and Start Delete is enabled.
            Assert.False(Client.Get<Form>(ui, "fLoading").Visible);
            Assert.True(Client.Get<Button>(ui, "btnRestore").Enabled);

            // The filters reach the host: one set only.
            ui.setBackupSet("Weekly");
            Client.Click(ui, "btnSearch");
            // Only C:\Other\c.txt remains, so the drive holds the single folder Other, and
            // lblParentNode shows the set name.
            Assert.Equal("c.txt", tree.Nodes[0].Nodes[0].Nodes[0].Text);
            Assert.Single(tree.Nodes[0].Nodes);
            Assert.Equal("Weekly", Client.Get<Label>(ui, "lblParentNode").Text);
        }
    }
}

public class DateSearchTests
{
    [Fact]
    public void DateChoicesShowPickersAndFilterTheSearch()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\old.txt", true);
            client.AddFile(2, @"C:\Docs\new.txt", true);
            client.Sql("UPDATE [Catalog] SET DateStamp = '2026-12-10 09:00:00' WHERE ID = 2");
            RestoreUI ui = client.Show();
            ComboBox dates = Client.Get<ComboBox>(ui, "cmbDate");
            DateTimePicker from = Client.Get<DateTimePicker>(ui, "dtpFrom"), to = Client.Get<DateTimePicker>(ui, "dtpTo");
            // Index 4 shows both pickers and the To label; index 2 keeps only the From picker and
            // relabels it.
            dates.SelectedIndex = 4;
            Assert.True(from.Visible && to.Visible && Client.Get<Label>(ui, "lblDtTo").Visible);
            Assert.Equal("Date From:", Client.Get<Label>(ui, "lblDtFrom").Text);
            dates.SelectedIndex = 2;
            Assert.True(from.Visible && !to.Visible);
            Assert.Equal("Date:", Client.Get<Label>(ui, "lblDtFrom").Text);

            // FromDate and ToDate set the pickers' lower and upper limits.
            ui.FromDate(new System.DateTime(2026, 1, 1), true);
            ui.ToDate(new System.DateTime(2026, 12, 31), false);
            Assert.Equal(new System.DateTime(2026, 1, 1), from.MinDate);
            Assert.Equal(new System.DateTime(2026, 12, 31), to.MaxDate);
            // With Before Date chosen, new.txt's stamp falls after the From value, so only old.txt
            // stays under Docs.
            from.Value = new System.DateTime(2026, 12, 5);
            Client.Click(ui, "btnSearch");
            TreeNode docs = Client.Get<TreeView>(ui, "tvwSelection").Nodes[0].Nodes[0];
            Assert.Equal("old.txt", docs.Nodes[0].Text);
            Assert.Single(docs.Nodes);

            dates.SelectedIndex = 0;
            Assert.False(from.Visible || to.Visible);
        }
    }
}

public class SelectionTests
{
    [Fact]
    public void CheckingFoldersAndFilesSelectsThemAndMarksTheCatalogue()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", true);
            client.AddFile(2, @"C:\Docs\Sub\b.txt", true);
            RestoreUI ui = client.Show();
            System.Collections.Generic.List<long> checkedIds = new System.Collections.Generic.List<long>();
            // The Checked event reports each file ID as it is marked, which lets the order of
            // marks be asserted.
            ui.Checked += (s, e) => { if (e.Checked) checkedIds.Add(e.FileID); };
            Client.Click(ui, "btnSearch");
            TreeNode root = Client.Get<TreeView>(ui, "tvwSelection").Nodes[0];
            TreeNode docs = root.Nodes[0], sub = docs.Nodes[0], a = docs.Nodes[1];
            Label files = Client.Get<Label>(ui, "lblFilesSelected"), bytes = Client.Get<Label>(ui, "lblBytesSelected");

            // Checking Docs checks Sub, b.txt and a.txt below it, and the drive node too because
            // Docs is its only child.
            docs.Checked = true;
            Assert.True(sub.Checked && sub.Nodes[0].Checked && a.Checked && root.Checked);
            Assert.Equal("2", files.Text);
            // "2.00 KB" is 2048 bytes under FileSize's 1024 divisor; b.txt under Sub is reported
            // before a.txt, and both catalog rows are marked -1.
            Assert.Equal("2.00 KB", bytes.Text);
            Assert.Equal(new long[] { 2, 1 }, checkedIds.ToArray());
            Assert.Equal(2, client.Count("[Delete] = -1"));

            // Docs stays checked while b.txt under Sub is still checked; only row 1 loses its
            // mark.
            a.Checked = false;
            Assert.Equal("1", files.Text);
            Assert.True(docs.Checked);
            Assert.Equal(0, client.Count("ID = 1 AND [Delete] = -1"));

            // Unchecking the last file unchecks Docs and the drive and clears every mark.
            sub.Nodes[0].Checked = false;
            Assert.Equal("0", files.Text);
            Assert.False(docs.Checked || root.Checked);
            Assert.Equal(0, client.Count("[Delete] = -1"));
        }
        // Setting SharePoint to Installed with a Location holding BIN\stsadm.exe gives the screen
        // a SharePoint install in the client folder.
        const string sharePoint = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\6.0";
        using (Client client = new Client())
        using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(sharePoint))
        {
            // A SharePoint file whose delete the user cancels is not counted as a plug-in file.
            key.SetValue("SharePoint", "Installed");
            key.SetValue("Location", client.Folder);
            Directory.CreateDirectory(Path.Combine(client.Folder, "BIN"));
            File.WriteAllText(Path.Combine(client.Folder, "BIN", "stsadm.exe"), "");
            client.AddFile(1, @"C:\Docs\a.txt", true, ", Plugin", ", 'SharePoint'");
            RestoreUI ui = client.Show();
            Client.Click(ui, "btnSearch");
            TreeNode a = Client.Get<TreeView>(ui, "tvwSelection").Nodes[0].Nodes[0].Nodes[0];
            // Answering Cancel to the question raised by checking the file leaves it unchecked.
            Client.Answer(DialogResult.Cancel, () => a.Checked = true);
            // The key is removed before the asserts, so a failing assert does not leave it in the
            // registry.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(sharePoint);
            Assert.False(a.Checked);
            Assert.Equal(0, Client.Get<int>(ui, "intPluginFiles"));
        }
    }
}

public class LanguageTests
{
    /// <summary>
    /// Writes Culture\&lt;culture&gt;\&lt;culture&gt;.ini with a [restore] section that must be
    /// ignored, a [delete] section holding a key with spaces round '=' and a quoted value, and a
    /// comment line.
    /// </summary>
    private static void WriteLanguage(Client client, string culture)
    {
        string folder = Path.Combine(client.Folder, "Culture", culture);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, culture + ".ini"),
            "[restore]\r\nbtnSearch=Wrong section\r\n[delete]\r\nbtnRestore = Dateien loeschen\r\nlblSearch=\"Dateiname:\"\r\n; lblDate is not translated\r\n");
    }

    [Fact]
    public void CaptionsComeFromTheCultureFile()
    {
        using (Client client = new Client("Culture", "de"))
        {
            WriteLanguage(client, "de");
            RestoreUI ui = client.Show();
            Assert.Equal("Dateien loeschen", Client.Get<Button>(ui, "btnRestore").Text);
            Assert.Equal("Dateiname:", Client.Get<Label>(ui, "lblSearch").Text);
            // Keys missing from [delete], or found only in [restore], keep their English captions;
            // the spaces round '=' and the quotes are dropped.
            Assert.Equal("Date Search:", Client.Get<Label>(ui, "lblDate").Text);
            Assert.Equal("Search", Client.Get<Button>(ui, "btnSearch").Text);
        }
        using (Client client = new Client("Culture", "English US"))
        {
            WriteLanguage(client, "English US");
            RestoreUI ui = client.Show();
            // The same file under English US leaves the default captions in place.
            Assert.Equal("Start Delete", Client.Get<Button>(ui, "btnRestore").Text);
            Assert.Equal("All or part of filename:", Client.Get<Label>(ui, "lblSearch").Text);
        }
    }
}
