/*
 * Stores one uploaded file and answers with a JSON status. The bytes come either from a base64
 * form field or from a posted file, which must first pass the extension and size checks. A remote
 * attachment API is then called with the bearer token from the "Token" form field and told only
 * the byte count. It returns an id and an address, and the bytes are written to the mapped path of
 * address plus id plus the original extension. Result is filled step by step, and every exit calls
 * WriteResult, which sends it through the base class's WriteJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Web.Hosting;
using System.Net;
using System.Net.Http;
using System.Configuration;
using Newtonsoft.Json;
using Solrania.WebUI.Model;
namespace PC
{
    //文件上传类
    public class UploadHandler : Handler
    {
        public UploadConfig UploadConfig { get; private set; }
        public UploadResult Result { get; private set; }
        private string token { get; set; }

        public UploadHandler(HttpContext context, UploadConfig config)
            : base(context)
        {
            token = context.Request.Form["Token"];
            this.UploadConfig = config;
            // Starts as Unknown, which GetStateMessage turns into the generic error text unless a
            // later step sets another state.
            this.Result = new UploadResult() { State = UploadState.Unknown };
        }

        public override void Process()
        {
            Byte[] uploadFileBytes = null;
            string uploadFileName = null;

            // The base64 path skips the type and size checks and takes its name from the
            // configuration.
            if (UploadConfig.Base64)
            {
                uploadFileName = UploadConfig.Base64Filename;
                uploadFileBytes = Convert.FromBase64String(Request[UploadConfig.UploadFieldName]);
            }
            else
            {
                var file = Request.Files[UploadConfig.UploadFieldName];
                uploadFileName = file.FileName;

                if (!CheckFileType(uploadFileName))
                {
                    Result.State = UploadState.TypeNotAllow;
                    WriteResult();
                    return;
                }
                if (!CheckFileSize(file.ContentLength))
                {
                    Result.State = UploadState.SizeLimitExceed;
                    WriteResult();
                    return;
                }
                uploadFileBytes = new Byte[file.ContentLength];
                try
                {
                    // The MemoryStream wraps the fixed array, so it cannot grow past
                    // ContentLength; a read failure or a longer stream lands in the catch as
                    // NetworkError.
                    file.InputStream.CopyTo(new MemoryStream(uploadFileBytes));
                }
                catch (Exception)
                {
                    Result.State = UploadState.NetworkError;
                    WriteResult();
                    return;
                }
            }

            //HttpClient请求上传图片，返回附件实体
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("FileSize", uploadFileBytes.Length.ToString());

            string resultStr = HttpClientDoPost(ConfigurationManager.AppSettings["ServerLink"].ToString() + "/api/Attachment/Req_InsertAttachment", dic, token);

            Result result = JsonConvert.DeserializeObject<Result>(resultStr);
            // An API failure sets only ErrorMessage, so the reply's state stays the Unknown text.
            if (!result.Success)
            {
                Result.ErrorMessage = result.Return_Msg;
                WriteResult();
                return;
            }
            // Round-trips Data through JSON so that its id and address can be read as dynamic
            // members.
            dynamic data = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(result.Data));
            string id = data.id;
            string address = data.address;

            // The stored name is the API id plus the client's extension, e.g. id 42 and photo.JPG
            // give 42.JPG; OriginFileName then reports this new name.
            uploadFileName = id + Path.GetExtension(uploadFileName);
            Result.OriginFileName = uploadFileName;

            //保存到文件服务器
            var savePath = address + uploadFileName;
            // address is used as a virtual path prefix, e.g. "/files/" + "42.JPG" is mapped to a
            // file under the site.
            var localPath = Server.MapPath(savePath);
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(localPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                }
                File.WriteAllBytes(localPath, uploadFileBytes);
                Result.Url = savePath;
                Result.State = UploadState.Success;
            }
            catch (Exception e)
            {
                Result.State = UploadState.FileAccessError;
                Result.ErrorMessage = e.Message;
            }
            finally
            {
                // Runs after both the success outcome and the FileAccessError outcome, so one
                // reply is written either way.
                WriteResult();
            }
        }

        private void WriteResult()
        {
            WriteJson(new
            {
                state = GetStateMessage(Result.State),
                url = Result.Url,
                title = Result.OriginFileName,
                original = Result.OriginFileName,
                error = Result.ErrorMessage

            });
        }

        private string GetStateMessage(UploadState state)
        {
            switch (state)
            {
                case UploadState.Success:
                    return "SUCCESS";
                case UploadState.FileAccessError:
                    return "文件访问出错，请检查写入权限";
                case UploadState.SizeLimitExceed:
                    return "文件大小超出服务器限制";
                case UploadState.TypeNotAllow:
                    return "不允许的文件格式";
                case UploadState.NetworkError:
                    return "网络错误";
            }
            return "未知错误";
        }

        private bool CheckFileType(string filename)
        {
            // Path.GetExtension keeps the dot, so AllowExtensions entries must look like ".png";
            // both sides are lower-cased, which makes the match case-insensitive.
            var fileExtension = Path.GetExtension(filename).ToLower();
            return UploadConfig.AllowExtensions.Select(x => x.ToLower()).Contains(fileExtension);
        }

        private bool CheckFileSize(int size)
        {
            // Strictly less than: a file of exactly SizeLimit bytes is rejected.
            return size < UploadConfig.SizeLimit;
        }

        //带上token,获取Authorize的token值
        public string HttpClientDoPost(string url, Dictionary<string, string> dic, string authorization)
        {
            // Posts dic form-encoded with a bearer Authorization header and blocks on the async
            // calls; the body is returned whatever the status code, leaving success detection to
            // the caller's Result parsing.
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.None,
            };
            using (HttpClient client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(url);
                FormUrlEncodedContent content = new FormUrlEncodedContent(dic);
                client.DefaultRequestHeaders.Add("Authorization", "bearer " + authorization);
                HttpResponseMessage response = client.PostAsync(url, content).Result;
                string resContent = response.Content.ReadAsStringAsync().Result;
                //返回获取的json信息
                return resContent;
            }
        }
    }

    public class UploadImgJson//wangEditor编辑器图片上传测试
    {
        public string id { get; set; }
        public string imagetype { get; set; }
        public string base64String { get; set; }
        public string token { get; set; }
        public string typeId { get; set; }
        public string UploadType { get; set; }
    }
}
