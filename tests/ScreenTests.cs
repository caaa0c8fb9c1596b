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
            Assert.Equal(new object[] { "All", "On Date", "Before Date", "After Date", "Between Dates" }, new ArrayList(dates.Items).ToArray());
            Assert.Equal(new object[] { "All", "Cloud", "Local", "Server" }, new ArrayList(locations.Items).ToArray());
            Assert.Equal("Start Delete", Client.Get<Button>(ui, "btnRestore").Text);
            Assert.Equal("Files selected for Delete : ", Client.Get<Label>(ui, "lblDFilesSelected").Text);
            Assert.Equal("Delete Progress", Client.Get<TabPage>(ui, "tabRestoreProgress").Text);
            Assert.StartsWith(Path.Combine(client.Folder, "DeleteLog_"), Manager.LogFile);
            Assert.Contains("Calling - DeleteUI()...", client.Log());
        }
    }
}
