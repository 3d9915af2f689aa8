/*
 * Drives export and import through the main site. DownFile.ashx turns posted volunteer JSON into
 * an xls under /temp, and an empty post is refused. upload.ashx reads a posted xls back as column
 * names and rows without keeping the file.
 */
using NPOI.HSSF.UserModel;
using Xunit;

[Collection("sites")]
public class ExcelTests(Sites sites)
{
    [Fact]
    public void ExportWritesTheVolunteersIntoAnXls()
    {
        var answer = sites.Post("DownFile.ashx", ("data", "[{\"UserName\":\"张三\",\"NickName\":\"小张\",\"Phone\":\"13800000000\",\"Money\":\"100\"},{\"UserName\":\"李四\",\"NickName\":\"阿四\",\"Position\":\"队长\"}]"));
        // The reply's msg is the site-relative path of the new file, which is then read straight
        // from the site folder.
        var path = System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("msg").GetString();
        Assert.Matches("^/temp/[0-9a-f]{32}\\.xls$", path);

        using var file = File.OpenRead(sites.Main + path);
        var sheet = new HSSFWorkbook(file).GetSheet("志愿者导出");
        // Name and nickname share column 0, so seven headers cover the eight model fields.
        Assert.Equal(new[] { "姓名/ 昵称", "手机号码", "职务", "自定义编号", "内置编号", "服务时长(时)", "捐款金额(元)" }, sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
        Assert.Equal("张三/小张", sheet.GetRow(1).GetCell(0).StringCellValue);
        Assert.Equal("13800000000", sheet.GetRow(1).GetCell(1).StringCellValue);
        Assert.Equal("100", sheet.GetRow(1).GetCell(6).StringCellValue);
        // The second object has no Phone or Money, yet its Position still lands in column 2.
        Assert.Equal("队长", sheet.GetRow(2).GetCell(2).StringCellValue);
    }

    [Fact]
    public void ExportOfNoDataIsRefused()
    {
        // Matched as an exact string, so key order and spacing count.
        Assert.Equal("{\"status\":false,\"msg\":\"无效的数据\"}", sites.Post("DownFile.ashx", ("data", "")));
    }

    [Fact]
    public void ImportAnswersColumnsAndRows()
    {
        var book = new HSSFWorkbook();
        var sheet = book.CreateSheet();
        string[][] rows = [["Name", "Phone"], ["姓名", "手机"], ["张三", "138"], ["李四", "139"], ["王五"]];
        for (var r = 0; r < rows.Length; r++)
        {
            var row = sheet.CreateRow(r);
            for (var c = 0; c < rows[r].Length; c++) row.CreateCell(c).SetCellValue(rows[r][c]);
        }
        var xls = new MemoryStream();
        book.Write(xls);

        var form = new MultipartFormDataContent { { new StringContent("{\"typeId\":\"1\",\"id\":\"import-test\"}"), "myhead" }, { new ByteArrayContent(xls.ToArray()), "file", "volunteers.xls" } };
        var json = System.Text.Json.JsonSerializer.Deserialize<Imported>(sites.Post("upload.ashx", form));
        // The first row gives the keys and the second their display names; the rows after that are
        // data.
        Assert.Equal(new Dictionary<string, string> { ["Name"] = "姓名", ["Phone"] = "手机" }, json.ColumnName);
        // The last row has one cell and comes back with an empty Phone.
        Assert.Equal(new[] { "张三,138", "李四,139", "王五," }, json.Data.Select(d => d["Name"] + "," + d["Phone"]));
        Assert.False(File.Exists(sites.Main + "/import-test.xls"));
    }

    record Imported(Dictionary<string, string> ColumnName, List<Dictionary<string, string>> Data);
}
