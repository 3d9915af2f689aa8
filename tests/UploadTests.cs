/*
 * Covers the main site's three upload entries. upload.ashx takes base64 pictures, organisation
 * images and attachments; UploadHadler.ashx takes single and chunked parts and handles deletes;
 * controller.ashx serves the editor. Each test checks its result by reading the saved files back
 * from the site folder.
 */
using System.Text.Json;
using Xunit;

[Collection("sites")]
public class UploadTests(Sites sites)
{
    static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGP4zwAE/xkgFAAb8gP91pbyKwAAAABJRU5ErkJggg==");

    /// <summary>
    /// myhead always goes first. Token and the file part are added only when given, with the file
    /// under field, which defaults to "file".
    /// </summary>
    static MultipartFormDataContent Form(string myhead, byte[] file, string name, string field = "file", string token = null)
    {
        var form = new MultipartFormDataContent { { new StringContent(myhead), "myhead" } };
        if (token != null) form.Add(new StringContent(token), "Token");
        if (file != null) form.Add(new ByteArrayContent(file), field, name);
        return form;
    }

    [Fact]
    public void Base64PictureMakesAnAttachmentThenOverwritesIt()
    {
        // Without an id, a signed-in base64 post makes a new attachment and names the file after
        // that attachment's id.
        var first = JsonDocument.Parse(sites.Post("upload.ashx", ("myhead", "{\"token\":\"token-u1001\",\"base64String\":\"" + Convert.ToBase64String(Png) + "\"}"))).RootElement;
        var id = first.GetProperty("id").GetString();
        var address = first.GetProperty("address").GetString();
        Assert.EndsWith("/" + id + ".png", address);
        // 0x89 is the first byte of the PNG signature.
        Assert.Equal(0x89, File.ReadAllBytes(sites.Main + address)[0]);

        // Posting again with that id and imagetype gif keeps the id and stores a real GIF, since
        // GIF files start with "GIF".
        var gif = JsonDocument.Parse(sites.Post("upload.ashx", ("myhead", "{\"id\":\"" + id + "\",\"imagetype\":\"gif\",\"base64String\":\"" + Convert.ToBase64String(Png) + "\"}"))).RootElement;
        Assert.Equal(id, gif.GetProperty("id").GetString());
        Assert.Equal("GIF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(sites.Main + gif.GetProperty("address").GetString()), 0, 3));
    }

    [Fact]
    public void OrganisationImageAndAttachmentAreSaved()
    {
        // typeId 2 with UploadType seal answers a plain path in the account's common image folder.
        Assert.Equal("/images/sunshine/common/seal.gif", sites.Post("upload.ashx", Form("{\"typeId\":\"2\",\"UploadType\":\"seal\",\"token\":\"token-u1001\"}", Png, "seal.png")));
        // The bytes are stored unchanged despite the .gif name.
        Assert.Equal(Png, File.ReadAllBytes(sites.Main + "/images/sunshine/common/seal.gif"));

        const string attach = "{\"typeId\":\"3\",\"token\":\"token-u1001\"}";
        var attachment = JsonDocument.Parse(sites.Post("upload.ashx", Form(attach, [1, 2, 3], "report.doc"))).RootElement;
        Assert.EndsWith(attachment.GetProperty("id").GetString() + ".doc", attachment.GetProperty("address").GetString());
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(sites.Main + attachment.GetProperty("address").GetString()));
        // A name with no extension gives a file named by the id alone.
        var noDot = JsonDocument.Parse(sites.Post("upload.ashx", Form(attach, [4], "README"))).RootElement;
        Assert.EndsWith("/" + noDot.GetProperty("id").GetString(), noDot.GetProperty("address").GetString());
        // A server-script name, a missing token and a missing file each answer plain "Error".
        Assert.Equal("Error", sites.Post("upload.ashx", Form(attach, [5], "page.aspx")));
        Assert.Equal("Error", sites.Post("upload.ashx", Form("{\"typeId\":\"3\"}", [6], "report.doc")));
        Assert.Equal("Error", sites.Post("upload.ashx", Form(attach, null, null)));
    }

    [Fact]
    public void ChunkedUploaderSavesOneOrManyParts()
    {
        var uuid = Guid.NewGuid().ToString();
        // A null index sends no part fields, so the file is saved whole in one request.
        var one = JsonDocument.Parse(sites.Post("UploadHadler.ashx", Part(uuid, "a.png", Png, null))).RootElement;
        Assert.Equal($"http://127.0.0.1:8001/UpLoadFiles/formalFile/{uuid}/a.png", one.GetProperty("url").GetString());
        Assert.Equal(Png, File.ReadAllBytes($"{sites.Main}/UpLoadFiles/formalFile/{uuid}/a.png"));
        // A refused .aspx name answers success false and writes nothing.
        Assert.Contains("\"success\":false", sites.Post("UploadHadler.ashx", Part(uuid, "a.aspx", Png, null)));
        Assert.False(File.Exists($"{sites.Main}/UpLoadFiles/formalFile/{uuid}/a.aspx"));

        // i * 7 wraps when cast to byte, e.g. i = 37 gives 259 and stores 3, so the parts differ
        // and a wrong join order would show.
        var whole = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
        var chunked = Guid.NewGuid().ToString();
        string last = null;
        // Parts 0 to 2 go in order. The last reply names the joined file, which must equal all
        // 3000 bytes in order.
        for (var i = 0; i < 3; i++) last = sites.Post("UploadHadler.ashx", Part(chunked, "b.bin", whole[(i * 1000)..((i + 1) * 1000)], i));
        Assert.Contains($"/UpLoadFiles/formalFile/{chunked}/b.bin", last);
        Assert.Equal(whole, File.ReadAllBytes($"{sites.Main}/UpLoadFiles/formalFile/{chunked}/b.bin"));
    }

    [Fact]
    public void ChunkedUploaderDeletes()
    {
        var uuid = Guid.NewGuid().ToString();
        sites.Post("UploadHadler.ashx", Part(uuid, "a.bin", [1], null));
        // Even a single-part upload leaves its interim folder, which DELETE then removes;
        // DELETE_FILE clears the formal folder.
        Assert.True(Directory.Exists($"{sites.Main}/UpLoadFiles/interimFile/{uuid}"));
        sites.Post("UploadHadler.ashx", ("_method", "DELETE"), ("qquuid", uuid));
        Assert.False(Directory.Exists($"{sites.Main}/UpLoadFiles/interimFile/{uuid}"));
        sites.Post("UploadHadler.ashx", ("_method", "DELETE_FILE"), ("qquuid", uuid));
        Assert.False(Directory.Exists($"{sites.Main}/UpLoadFiles/formalFile/{uuid}"));

        // A picture delete takes the name without its extension and finds the file under the
        // current year and month folders.
        var pic = DateTimeOffset.Now.ToUnixTimeSeconds() + "picture";
        var path = $"{sites.Main}/images/www.baidu.com/{DateTime.Now:yyyy}/{DateTime.Now:MM}/{pic}.png";
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, Png);
        sites.Post("UploadHadler.ashx", ("_method", "DELETE"), ("_type", "pic"), ("qquuid", pic));
        Assert.False(File.Exists(path));
    }

    /// <summary>
    /// qqtotalparts is 3 whenever an index is given, matching the three parts sent above.
    /// </summary>
    static MultipartFormDataContent Part(string uuid, string name, byte[] bytes, int? index)
    {
        var form = new MultipartFormDataContent { { new StringContent(uuid), "qquuid" }, { new StringContent(name), "qqfilename" }, { new ByteArrayContent(bytes), "qqfile", name } };
        if (index != null)
        {
            form.Add(new StringContent("3"), "qqtotalparts");
            form.Add(new StringContent(index.ToString()), "qqpartindex");
        }
        return form;
    }

    [Fact]
    public void EditorUploadSavesFileAndBase64()
    {
        // The upper-case .PNG extension is accepted, and the answered url is site-relative.
        var file = JsonDocument.Parse(sites.Post("controller.ashx", Form("", Png, "photo.PNG", "upfile", "token-u1001"))).RootElement;
        Assert.Equal("SUCCESS", file.GetProperty("state").GetString());
        Assert.Equal(Png, File.ReadAllBytes(sites.Main + file.GetProperty("url").GetString()));

        // Scrawl mode takes the base64 text as a plain form field and saves it as a .png file.
        var scrawl = JsonDocument.Parse(sites.Post("controller.ashx?action=uploadscrawl", ("upfile", Convert.ToBase64String(Png)), ("Token", "token-u1001"))).RootElement;
        Assert.Equal("SUCCESS", scrawl.GetProperty("state").GetString());
        Assert.EndsWith(".png", scrawl.GetProperty("url").GetString());
        Assert.Equal(Png, File.ReadAllBytes(sites.Main + scrawl.GetProperty("url").GetString()));
    }

    [Fact]
    public void EditorUploadWithoutSignInIsRefused()
    {
        // Without the Token field, the state is the generic unknown error and the reason is given
        // in error.
        var refused = JsonDocument.Parse(sites.Post("controller.ashx", Form("", Png, "photo.png", "upfile"))).RootElement;
        Assert.Equal("未知错误", refused.GetProperty("state").GetString());
        Assert.Equal("未登录", refused.GetProperty("error").GetString());
    }

    [Fact]
    public void EditorUploadRefusesTypeAndSize()
    {
        Assert.Contains("不允许的文件格式", sites.Post("controller.ashx", Form("", [1], "run.exe", "upfile")));
        // 2,048,000 bytes is over the configured imageMaxSize.
        Assert.Contains("文件大小超出服务器限制", sites.Post("controller.ashx", Form("", new byte[2048000], "big.png", "upfile")));
    }
}
