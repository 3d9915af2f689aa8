/*
 * Renders one of two certificate pages of the same application into a JPEG and streams it as the
 * response. The Type query value picks the page, and the Id value is URL-encoded and passed on to
 * it. The page URL and fixed 800x550 sizes go to HtmlToImg.GetHtmlToImg, whose Bitmap is encoded
 * to JPEG in memory and written out.
 */
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.POIFS.FileSystem;
using System;
using System.Drawing;
using System.Text;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Linq;

namespace Solrania.WebUI
{
    public class htmlToImg : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Only the initial GET renders an image; a postback writes nothing from here.
                if (!IsPostBack)
                {
                    string url = "";//导出图片的路径
                    string htmlWidth = "";
                    string htmlHeight = "";
                    string imgWidth = "";
                    string imgHeight = "";

                    if (Request.QueryString["Type"] == "1")
                    {
                        url = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.IndexOf("://") + 3) + Request.Url.Authority + Request.ApplicationPath + "/CertificateProduce.aspx?Id=" + Server.UrlEncode(Request.QueryString["Id"]);
                        htmlWidth = "800";
                        htmlHeight = "550";
                        imgWidth = "800";
                        imgHeight = "550";
                    }
                    if (Request.QueryString["Type"] == "2")
                    {
                        url = Request.Url.AbsoluteUri.Substring(0, Request.Url.AbsoluteUri.IndexOf("://") + 3) + Request.Url.Authority + Request.ApplicationPath + "/SerTimeCertificateProduce.aspx?Id=" + Server.UrlEncode(Request.QueryString["Id"]);
                        htmlWidth = "800";
                        htmlHeight = "550";
                        imgWidth = "800";
                        imgHeight = "550";
                    }

                    // For any Type other than 1 or 2 the sizes stay empty, Convert.ToInt32 throws
                    // FormatException, and the empty catch ends the request without image output.
                    Bitmap bit = HtmlToImg.GetHtmlToImg(url,
                    Convert.ToInt32(htmlWidth),
                    Convert.ToInt32(htmlHeight),
                    Convert.ToInt32(imgWidth),
                    Convert.ToInt32(imgHeight));
                    MemoryStream ms = new MemoryStream();
                    bit.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                    byte[] bytes = ms.ToArray();
                    Response.ContentType = "image/Jpeg";
                    Response.BinaryWrite(bytes);
                    Response.End();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
