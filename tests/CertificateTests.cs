/*
 * Checks the certificate pages and their picture endpoint on the running main site. A donation
 * record fills in name, amount, date and logo, while an unknown id leaves both panels empty.
 * Service time shows as hours, and each certificate renders as its own 800 by 550 JPEG.
 */
using Xunit;

[Collection("sites")]
public class CertificateTests(Sites sites)
{
    [Fact]
    public void DonationPageShowsTheRecordAndAnUnknownIdLeavesThePanelsEmpty()
    {
        var page = sites.Get("CertificateProduce.aspx?Id=D1001");
        Assert.Contains("张三", page);
        Assert.Contains("捐赠200.00元", page);
        Assert.Contains("2026年03月15日", page);
        Assert.Contains("/images/sunshine/common/logo.png", page);

        var unknown = sites.Get("CertificateProduce.aspx?Id=NONE");
        Assert.Matches("<div id=\"divLeft\"[^>]*></div>", unknown);
        Assert.Matches("<div id=\"divRight\"[^>]*></div>", unknown);
    }

    [Fact]
    public void ServiceTimePageShowsMinutesAsHours()
    {
        var page = sites.Get("SerTimeCertificateProduce.aspx?Id=S2001");
        Assert.Contains("王五", page);
        Assert.Contains("服务时长2.50小时", page);
        Assert.Contains("累计奉献服务时长10.00小时", page);
        // The ampersand in the activity title must come out HTML-encoded.
        Assert.Contains("感谢您参与“河道清洁 &amp; 护绿行动”", sites.Get("SerTimeCertificateProduce.aspx?Id=S2002"));
    }

    [Fact]
    public void CertificateImagesAre800By550Pictures()
    {
        var donation = sites.Http.GetByteArrayAsync("http://127.0.0.1:8001/htmlToImg.aspx?Type=1&Id=D1001").Result;
        var serTime = sites.Http.GetByteArrayAsync("http://127.0.0.1:8001/htmlToImg.aspx?Type=2&Id=S2001").Result;
        foreach (var jpeg in new[] { donation, serTime })
        {
            Assert.Equal((800, 550), JpegSize(jpeg));
            // A flat colour compresses to a few kilobytes; a page of text does not.
            Assert.True(jpeg.Length > 20000, "the picture holds no page: " + jpeg.Length);
        }
        // The two pictures must differ, so the endpoint picks its record by Type and Id.
        Assert.NotEqual(donation, serTime);
    }

    static (int, int) JpegSize(byte[] jpeg)
    {
        Assert.Equal(0xD8, jpeg[1]);
        // Walks the JPEG segments from offset 2, using each two-byte big-endian length at i+2 to
        // skip to the next. It stops at a baseline (C0) or progressive (C2) frame header, whose
        // height sits at i+5 and width at i+7, and returns (width, height).
        for (var i = 2; ; i += 2 + (jpeg[i + 2] << 8 | jpeg[i + 3]))
            if (jpeg[i + 1] is 0xC0 or 0xC2)
                return (jpeg[i + 7] << 8 | jpeg[i + 8], jpeg[i + 5] << 8 | jpeg[i + 6]);
    }
}
