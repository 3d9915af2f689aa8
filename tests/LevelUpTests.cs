/*
 * Drives the site's level-up handler over HTTP and checks the files it changes on disk. The one
 * test upgrades, lists the single backup, restores it and then deletes it. Each step depends on
 * the state the previous one left, so the order matters.
 */
using Xunit;

[Collection("sites")]
public class LevelUpTests(Sites sites)
{
    // One test, as the site does not always notice a change to web.config made from outside
    // just after its own save: the site starts at Version 1.0.0, the API stand-in has 1.0.1.
    [Fact]
    public void UpgradeThenRestoreAndDeleteTheBackup()
    {
        var css = sites.Main + "/css/certificate.css";
        var original = File.ReadAllText(css);
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=1"));
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=5"));
        Assert.Contains("siteVersion", File.ReadAllText(sites.Main + "/js/version.js"));
        Assert.Contains("<add key=\"Version\" value=\"1.0.1\" />", File.ReadAllText(sites.Main + "/web.config"));
        Assert.Equal("当前已是最新版", sites.Get("LevelUp.ashx?Type=1"));

        // Type=2 answers with a JSON array. Single fails unless the upgrade above left exactly one
        // backup.
        var backup = System.Text.Json.JsonDocument.Parse(sites.Get("LevelUp.ashx?Type=2")).RootElement.EnumerateArray().Single().GetProperty("name").GetString();
        Assert.True(File.Exists(sites.Main + "/BackUp/" + backup));
        // Overwrites the stylesheet so the restore can be seen bringing back the earlier content.
        File.WriteAllText(css, "changed");
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=3&FileName=" + backup));
        Assert.Equal(original, File.ReadAllText(css));
        Assert.Contains("<add key=\"Version\" value=\"1.0.0\" />", File.ReadAllText(sites.Main + "/web.config"));
        // The restore set the version back to 1.0.0, so Type=1 answers success again instead of
        // the latest-version message.
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=1"));

        // A file name that climbs out of the backup folder is answered as a file that does not
        // exist.
        Assert.Equal("不存在的文件", sites.Get("LevelUp.ashx?Type=4&FileName=../web.config"));
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=4&FileName=" + backup));
        Assert.Equal("[]", sites.Get("LevelUp.ashx?Type=2"));
    }
}
