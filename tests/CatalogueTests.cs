using System.Data;
using System.IO;
using System.Windows.Forms;
using Delete.UIControls;
using Xunit;

public class CatalogueTests
{
    [Fact]
    public void DeleteQueryListsMarkedRowsWithSetNameAndLongPath()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", false, ", [Delete]", ", -1");
            client.AddFile(2, @"C:\Docs\b.txt", false, ", [Delete], LongPathID", ", -1, 7");
            client.AddFile(3, @"C:\Docs\c.txt", false);
            client.Sql("INSERT INTO LongPaths (PathID, LongPath) VALUES (7, 'C:\\A very long\\path\\b.txt')");
            RestoreUI ui = new RestoreUI();
            DataTable rows = ui.DeleteQuery().Tables[0];
            Assert.Equal(2, rows.Rows.Count);
            Assert.Equal(@"C:\Docs\a.txt", rows.Select("ID = 1")[0]["OrigName"]);
            Assert.Equal(@"C:\A very long\path\b.txt", rows.Select("ID = 2")[0]["OrigName"]);
            Assert.Equal("Daily", rows.Select("ID = 2")[0]["SetName"]);
        }
    }

    [Fact]
    public void UnreachableSqlServerGivesAnEmptyResultAndHidesThePassword()
    {
        using (Client client = new Client("DBType", 1, "DBServer", "127.0.0.1,1", "DBName", "backup", "DBUser", "sa", "DBPass", "Secret-Pass1"))
        {
            RestoreUI ui = new RestoreUI(true, "");
            Manager.LogFile = Path.Combine(client.Folder, "sql.log");
            Assert.Empty(ui.DeleteQuery().Tables);
            Assert.Contains("user id=sa;password=********;", client.Log());
            Assert.DoesNotContain("Secret-Pass1", client.Log());
        }
    }

    [Fact]
    public void StoreNameComesFromTheFilesOwnSet()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", false);
            client.AddFile(2, @"C:\Docs\a.txt", false);
            client.Sql("UPDATE [Catalog] SET SetNameID = 2, SubFolder = 'weekly' WHERE ID = 2");
            colRestore list = Client.Get<colRestore>(new RestoreUI(true, ""), "cRestoreList");
            Assert.Equal("store2", list.GetStoreName("txt", "weekly", @"C:\Docs\a.txt", 2));
        }
    }

    [Fact]
    public void ClearSearchResetsTheMarks()
    {
        using (Client client = new Client())
        {
            client.AddFile(1, @"C:\Docs\a.txt", false);
            client.AddFile(2, @"C:\Docs\b.txt", false, ", [Delete]", ", 1");
            RestoreUI ui = client.Show();
            Client.Click(ui, "btnSearch");
            TreeView tree = Client.Get<TreeView>(ui, "tvwSelection");
            tree.Nodes[0].Checked = true;
            Assert.Equal(2, client.Count("[Delete] = -1"));
            Client.Click(ui, "btnAdd");
            Assert.Empty(tree.Nodes);
            Assert.Equal("", Client.Get<Label>(ui, "lblFilesSelected").Text);
            Assert.Equal(0, client.Count("[Delete] <> 0"));
            Assert.Empty(ui.DeleteQuery().Tables[0].Rows);
        }
    }
}
