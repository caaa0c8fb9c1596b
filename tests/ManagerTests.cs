/*
 * Pins down Manager's static helpers: path and slash handling, size formatting, level-filtered
 * logging, text conversion, decryption and registry reads. Tests that log set the shared static
 * LogFile and LogLevel before writing.
 */
using System.IO;
using Delete.UIControls;
using Xunit;

public class ManagerTests
{
    [Fact]
    public void PathHelpers()
    {
        // AppendBS adds a backslash only when one is missing, so both calls give the same result.
        Assert.Equal(@"C:\A\", Manager.AppendBS(@"C:\A"));
        Assert.Equal(@"C:\A\", Manager.AppendBS(@"C:\A\"));
        Assert.Equal(@"C:\A", Manager.UnAppendBS(@"C:\A\"));
        Assert.Equal("B", Manager.GetUpOneFolderLevel(@"C:\A\B\"));
        Assert.Equal("a/b/", Manager.AppendFS("a", "/b"));
        Assert.Equal("/", Manager.AppendFS("/", ""));
        Assert.Equal(@"a\b\c", Manager.ReverseFS("a/b/c"));
        Assert.Equal("b.txt", Manager.FileNameOnly(@"C:\a\b.txt"));
        // A backslash at index 0 leaves the whole string as the name.
        Assert.Equal(@"\x", Manager.FileNameOnly(@"\x"));
        Assert.Equal(@"C:\a\", Manager.FilePath(@"C:\a\b.txt"));
        Assert.Equal("name", Manager.FilePath("name"));
        // Only the last extension is removed, and a name whose only dot leads it stays whole.
        Assert.Equal("b.tar", Manager.OnlyFileName("b.tar.gz"));
        Assert.Equal(".cfg", Manager.OnlyFileName(".cfg"));
        Assert.Equal("c.txt", Manager.FileNameOnlyFS("/a/b/c.txt"));
        Assert.Equal("txt", Manager.extFromNewFileName("/daily/a.txt"));
        Assert.Equal("zqx", Manager.extFromNewFileName("a.zqx"));
    }

    [Fact]
    public void FileSizeUnits()
    {
        // 500 stays in bytes but 600 is already shown in KB (600 / 1024 = 0.5859, rounded to
        // 0.59); 2^51 bytes stays in TB as 2,048, so TB is the largest unit.
        Assert.Equal("500.00 Bytes", Manager.FileSize(500));
        Assert.Equal("0.59 KB", Manager.FileSize(600));
        Assert.Equal("1.50 KB", Manager.FileSize(1536));
        Assert.Equal("3.00 GB", Manager.FileSize(3221225472));
        Assert.Equal("2,048.00 TB", Manager.FileSize(2251799813685248));
    }

    [Fact]
    public void WriteLogKeepsLinesAtOrUnderTheLevel()
    {
        string log = Path.GetTempFileName();
        Manager.LogFile = log;
        // At level 2, lines at levels 0 and 2 are written and level 3 is dropped; a call without a
        // level is written only once DevLog is "TRUE", and then carries the [DEVLOG] tag.
        Manager.LogLevel = 2;
        Manager.DevLog = "";
        Manager.WriteLog("standard", 0);
        Manager.WriteLog("detailed", 2);
        Manager.WriteLog("trace", 3);
        Manager.WriteLog("developer");
        Manager.DevLog = "TRUE";
        Manager.WriteLog("developer on");
        string[] lines = File.ReadAllLines(log);
        Assert.Equal(3, lines.Length);
        Assert.EndsWith(" 12.00.006: standard", lines[0]);
        Assert.EndsWith(" 12.00.006: detailed", lines[1]);
        Assert.EndsWith(" 12.00.006: [DEVLOG] developer on", lines[2]);
    }

    [Fact]
    public void TextHelpers()
    {
        // Both directions use %1 for ':', %2 for '/' and %4 for '?'.
        Assert.Equal("http://site/a?b", Manager.ConvertSPWebsite("http%1%2%2site%2a%4b", true));
        Assert.Equal("http%1%2%2site%2a%4b", Manager.ConvertSPWebsite("http://site/a?b", false));
        // '}' counts as plain and '~' as Unicode; null gives false.
        Assert.False(Manager.HasUnicodeChar("abc}"));
        Assert.True(Manager.HasUnicodeChar("ab~"));
        Assert.False(Manager.HasUnicodeChar(null));
        Assert.Equal("", Manager.StringDecrypt(""));
        Assert.Equal("secret", Manager.StringDecrypt(Manager.diCrypt.stringEncrypt("secret", "")));
        // A fresh log file at level 0 lets the decryption error line be read back below.
        Manager.LogLevel = 0;
        Manager.LogFile = Path.GetTempFileName();
        Assert.Equal("", Manager.StringDecrypt("not hex"));
        Assert.Contains("ERROR in decryption", File.ReadAllText(Manager.LogFile));
    }

    [Fact]
    public void RegistryValuesOrDefault()
    {
        using (Client client = new Client())
        {
            // Client stores its folder as ClientDB under the settings key; a missing subkey or the
            // Current User hive falls back to the default.
            Assert.Equal(client.Folder, Manager.getRegistryKey("Local Machine", DeleteHost.Program.SettingsKey, "ClientDB", "none"));
            Assert.Equal("none", Manager.getRegistryKey("Local Machine", DeleteHost.Program.SettingsKey + "\\Missing", "ClientDB", "none"));
            Assert.Equal("none", Manager.getRegistryKey("Current User", DeleteHost.Program.SettingsKey, "ClientDB", "none"));
        }
    }
}
