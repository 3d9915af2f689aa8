using Xunit;

[Collection("sites")]
public class LevelUpTests(Sites sites)
{
    // Sets Version back to 1.0.0 and waits until the site has read web.config again.
    void UseOldVersion()
    {
        File.WriteAllText(sites.Main + "/web.config", File.ReadAllText(sites.Main + "/web.config").Replace("value=\"1.0.1\"", "value=\"1.0.0\""));
        for (var i = 0; i < 50 && sites.Get("LevelUp.ashx?Type=1") != "success"; i++) Thread.Sleep(200);
    }

    [Fact]
    public void CheckThenUpgradeTakesTheApiVersion()
    {
        UseOldVersion();
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=1"));
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=5"));
        Assert.Contains("siteVersion", File.ReadAllText(sites.Main + "/js/version.js"));
        Assert.Contains("<add key=\"Version\" value=\"1.0.1\" />", File.ReadAllText(sites.Main + "/web.config"));
        Assert.Equal("当前已是最新版", sites.Get("LevelUp.ashx?Type=1"));
    }

    [Fact]
    public void BackupsAreListedRestoredAndDeleted()
    {
        var css = sites.Main + "/css/certificate.css";
        var original = File.ReadAllText(css);
        UseOldVersion();
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=5"));
        var backup = System.Text.Json.JsonDocument.Parse(sites.Get("LevelUp.ashx?Type=2")).RootElement.EnumerateArray().Last().GetProperty("name").GetString();
        Assert.True(File.Exists(sites.Main + "/BackUp/" + backup));

        File.WriteAllText(css, "changed");
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=3&FileName=" + backup));
        Assert.Equal(original, File.ReadAllText(css));
        Assert.Contains("<add key=\"Version\" value=\"1.0.0\" />", File.ReadAllText(sites.Main + "/web.config"));
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=1"));

        Assert.Equal("不存在的文件", sites.Get("LevelUp.ashx?Type=4&FileName=../web.config"));
        Assert.Equal("success", sites.Get("LevelUp.ashx?Type=4&FileName=" + backup));
        Assert.DoesNotContain(backup, sites.Get("LevelUp.ashx?Type=2"));
    }
}
