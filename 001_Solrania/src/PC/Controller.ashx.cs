/*
 * Handles one editor upload: the action query picks base64 or multipart mode, the limits and field
 * names come from Config, and UploadHandler.Process saves the file and writes the reply.
 */
using System.Web;

namespace PC
{
    /// <summary>
    /// 编辑器上传入口：action=uploadscrawl 为base64上传，否则为文件上传
    /// </summary>
    public class Controller : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            bool base64 = context.Request["action"] == "uploadscrawl";
            new UploadHandler(context, new UploadConfig()
            {
                Base64 = base64,
                Base64Filename = Config.GetString("scrawlFilename"),
                UploadFieldName = Config.GetString(base64 ? "scrawlFieldName" : "imageFieldName"),
                AllowExtensions = Config.GetStringList("imageAllowFiles"),
                SizeLimit = Config.GetInt("imageMaxSize")
            }).Process();
        }

        public bool IsReusable
        {
            get
            {
                // ASP.NET does not reuse this handler, so each request gets a new instance.
                return false;
            }
        }
    }
}
