/*
 * Handles one upload request whose settings arrive as JSON in the "myhead" form field and picks a
 * branch by typeId. An empty typeId decodes a base64 image, gets or confirms an attachment id and
 * folder from the remote ServerLink API, and saves the image as png or gif. A typeId of "1" turns
 * an uploaded spreadsheet into JSON, "2" stores a logo-like image in a folder the API names, and
 * "3" registers and saves a general attachment. Remote calls go through HttpClientDoPost with the
 * caller's token, and failed branches answer with the plain text "Error".
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Drawing;
using System.Net.Http;
using System.Text;
using System.Web.Script.Serialization;
using Solrania.WebUI.Model;
using Newtonsoft.Json;

namespace Solrania.WebUI
{
    /// <summary>
    /// upload 的摘要说明
    /// </summary>
    public class upload : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            // GetValues gives null when the header is absent, which is why the token fallback
            // below checks for null first.
            var authorization = context.Request.Headers.GetValues("Authorization");

            var uploadImgJson = JsonConvert.DeserializeObject<UploadImgJson>(context.Request.Form["myhead"]);
            var id = uploadImgJson.id;
            var address = "";
            // ad means a new attachment record must be created. It is true when no id is sent and
            // is set again below when the sent id has no stored address.
            var ad = string.IsNullOrEmpty(uploadImgJson.id); // 无ID 新增附件
            var getData = "";
            // A token inside the JSON takes priority. The header is used only when that token is
            // blank, and the lowercase "bearer " is stripped, so "bearer abc" gives "abc" while
            // "Bearer abc" stays whole.
            if (string.IsNullOrWhiteSpace(uploadImgJson.token))
            {
                if (authorization != null && authorization.Any())
                {
                    uploadImgJson.token = authorization.FirstOrDefault().Replace("bearer ", "");
                }
            }

            // 获取头像
            if (string.IsNullOrEmpty(uploadImgJson.typeId))
            {
                // Decoding and building the Bitmap come before any remote call, so bad base64 or
                // non-image bytes throw before an attachment is registered.
                byte[] bytes = Convert.FromBase64String(uploadImgJson.base64String);
                MemoryStream ms = new MemoryStream(bytes);
                var bitmap = new Bitmap(ms);
                if (!string.IsNullOrEmpty(uploadImgJson.id)) //有ID 判断数据是否存在
                {
                    var _serverLink = ConfigurationManager.AppSettings["ServerLink"].ToString();
                    var _url = _serverLink + "/api/Attachment/Req_CheckAttachmentID";

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("id", uploadImgJson.id);

                    // For a sent id, the API is asked whether that attachment exists. A non-empty
                    // address reuses its folder, and an empty one falls through to creating a new
                    // record.
                    getData = HttpClientDoPost(_url, dic, uploadImgJson.token);
                    Result result = JsonConvert.DeserializeObject<Result>(getData);
                    dynamic data = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(result.Data));


                    if (data.address != "")
                    {
                        address = data.address;
                    }
                    else
                    {
                        ad = true;
                    }
                }
                if (ad)
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // FileSize is the decoded byte count, not the base64 length: for example, 8
                    // base64 characters decode to 6 bytes.
                    dic.Add("FileSize", ms.Length.ToString());

                    var _serverLink = ConfigurationManager.AppSettings["ServerLink"].ToString();
                    getData = HttpClientDoPost(_serverLink + "/api/Attachment/Req_InsertAttachment", dic, uploadImgJson.token);
                    Result res = JsonConvert.DeserializeObject<Result>(getData);
                    if (!res.Success)
                    {
                        ms.Close();
                        context.Response.Write("Error");
                        return;
                    }
                    dynamic attachobj = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(res.Data));
                    // The new record supplies both the id that becomes the file name and the
                    // folder address, replacing any id the client sent.
                    id = attachobj.id;
                    address = attachobj.address;
                }

                // The file name is the id plus ".gif" when imagetype is exactly "gif" and ".png"
                // otherwise, and the same expression is repeated for the save and the reply.
                if (!IsPlainFileName(id + "." + (uploadImgJson.imagetype == "gif" ? "gif" : "png")))
                {
                    ms.Close();
                    context.Response.Write("Error");
                    return;
                }
                // The mapped folder is joined to the file name by plain concatenation, with no
                // separator added here.
                string strpath = context.Server.MapPath(address);
                if (!Directory.Exists(strpath))
                {
                    Directory.CreateDirectory(strpath);
                }
                // The Bitmap is re-encoded in the chosen format, so the stored bytes come from the
                // decoded image rather than the raw upload. For example, jpeg data sent with
                // imagetype "png" is written as png.
                bitmap.Save(strpath + id + "." + (uploadImgJson.imagetype == "gif" ? "gif" : "png"), uploadImgJson.imagetype == "gif" ? System.Drawing.Imaging.ImageFormat.Gif : System.Drawing.Imaging.ImageFormat.Png);

                ms.Close();//关闭流
                // The reply is {"id":...,"address":...}, where address is the virtual folder
                // followed by the file name.
                context.Response.Write(JsonConvert.SerializeObject(new JsonModel<string, string>(id, address + id + "." + (uploadImgJson.imagetype == "gif" ? "gif" : "png"))));
            }
            else if (uploadImgJson.typeId == "1")
            {
                // 导入文件
                if (context.Request.Files.Count == 0)
                {
                    context.Response.Write("Error");
                    return;
                }
                // A fresh GUID name gives each import its own file under the site root, so
                // concurrent imports do not overwrite one another.
                var fileName = System.Guid.NewGuid().ToString(); // 文件名
                var filePath = context.Server.MapPath("/"); // 路径
                context.Request.Files[0].SaveAs(filePath + fileName + ".xls");

                // The saved copy is reopened and handed to FunctionComm.RenderFromExcel, which
                // yields the DataTable used below.
                FileStream fs = new FileStream(filePath + fileName + ".xls", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);
                DataTable dt = FunctionComm.RenderFromExcel(fs);
                var ColumnKeyValue = new Dictionary<string, string>();
                // Row 0 supplies the column names and row 1 a value paired with each name. For
                // example, rows "Name","Age" and "N","A" give {"Name":"N","Age":"A"}. At least two
                // rows are needed, and a repeated name in row 0 makes Add throw.
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    dt.Columns[i].ColumnName = dt.Rows[0][i].ToString();
                    ColumnKeyValue.Add(dt.Rows[0][i].ToString(), dt.Rows[1][i].ToString());
                }
                //清除前两行
                dt.Rows.RemoveAt(0);
                // The first removal shifts the old row 1 up to index 0, so this second RemoveAt(0)
                // drops it and leaves only the data rows.
                dt.Rows.RemoveAt(0);
                var sb = new StringBuilder();
                sb.AppendLine("{");
                sb.AppendLine("\"ColumnName\":");
                sb.AppendLine("{");
                // Each key and value is serialized separately so quotes and backslashes are
                // escaped. The assembled text has the shape
                // {"ColumnName":{"Name":"N"},"Data":[{"Name":"x"}]}.
                sb.AppendLine(string.Join(",", ColumnKeyValue.Select(p => JsonConvert.SerializeObject(p.Key) + ":" + JsonConvert.SerializeObject(p.Value))));
                sb.AppendLine("},");
                sb.AppendLine("\"Data\":");
                sb.AppendLine(Dtb2Json(dt));
                sb.AppendLine("}");
                context.Response.Write(sb);
            }
            else if (uploadImgJson.typeId == "2")
            {
                if (context.Request.Files.Count == 0)
                {
                    context.Response.Write("Error");
                    return;
                }
                var _serverLink = ConfigurationManager.AppSettings["ServerLink"].ToString();
                var _url = _serverLink + "/api/Attachment/Req_UploadLogo";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // The request sends no form fields, only the token, and the API answers with the
                // folder address.
                getData = HttpClientDoPost(_url, dic, uploadImgJson.token);
                Result result = JsonConvert.DeserializeObject<Result>(getData);
                dynamic data = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(result.Data));

                address = data.address;
                // An empty or missing address ends the branch before any folder is created.
                if (string.IsNullOrEmpty(address))
                {
                    context.Response.Write("Error");
                    return;
                }

                string strpath = context.Server.MapPath(address);
                if (!Directory.Exists(strpath))
                {
                    Directory.CreateDirectory(strpath);
                }
                // UploadType picks a fixed file name, so each upload replaces the earlier one of
                // that kind. Matching is case-sensitive. "seal" is stored under a .gif name and
                // the other three under .png, whatever the uploaded format. A value matching none
                // of the four saves nothing and leaves the response empty.
                if (uploadImgJson.UploadType == "logo")
                {
                    context.Request.Files[0].SaveAs(strpath + "logo.png");
                    context.Response.Write(address + "logo.png");
                }
                if (uploadImgJson.UploadType == "QRCode")
                {
                    context.Request.Files[0].SaveAs(strpath + "QRCode.png");
                    context.Response.Write(address + "QRCode.png");
                }

                if (uploadImgJson.UploadType == "seal")
                {
                    context.Request.Files[0].SaveAs(strpath + "seal.gif");
                    context.Response.Write(address + "seal.gif");
                }
                if (uploadImgJson.UploadType == "Default")
                {
                    context.Request.Files[0].SaveAs(strpath + "Default.png");
                    context.Response.Write(address + "Default.png");
                }
            }
            else if (uploadImgJson.typeId == "3")//上传附件
            {
                if (context.Request.Files.Count == 0)
                {
                    context.Response.Write("Error");
                    return;
                }

                var _serverLink = ConfigurationManager.AppSettings["ServerLink"].ToString();
                var _url = _serverLink + "/api/Attachment/Req_UploadAttachment";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // The client's file name and byte length are registered first, and the API answers
                // with the id and folder to save under.
                dic.Add("FileName", context.Request.Files[0].FileName);
                dic.Add("FileSize", context.Request.Files[0].ContentLength.ToString());
                getData = HttpClientDoPost(_url, dic, uploadImgJson.token);
                Result result = JsonConvert.DeserializeObject<Result>(getData);
                if (!result.Success)
                {
                    context.Response.Write("Error");
                    return;
                }
                dynamic data = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(result.Data));
                id = data.id;
                address = data.address;

                // An empty id would leave only the extension as the file name, so the branch stops
                // here.
                if (id == "")
                {
                    context.Response.Write("Error");
                    return;
                }

                string strpath = context.Server.MapPath(address);
                if (!Directory.Exists(strpath))
                {
                    Directory.CreateDirectory(strpath);
                }
                // The extension starts at the first dot, so "report.final.pdf" gives ".final.pdf",
                // and a name without a dot gives no extension.
                string extension = context.Request.Files[0].FileName.IndexOf(".") < 0 ? "" : context.Request.Files[0].FileName.Substring(context.Request.Files[0].FileName.IndexOf("."));
                // Besides the directory-part check, the name is rejected whenever
                // FunctionComm.IsServerScript returns true for it.
                if (!IsPlainFileName(id + extension) || FunctionComm.IsServerScript(id + extension))
                {
                    context.Response.Write("Error");
                    return;
                }
                string filename = strpath + id + extension;
                // The file is stored under the API-issued id. The client's own name is used only
                // in the registration request.
                context.Request.Files[0].SaveAs(filename);

                context.Response.Write(JsonConvert.SerializeObject(new JsonModel<string, string>(id, address + id + extension)));
            }
        }

        /// <summary>
        /// Turns each row into a dictionary keyed by column name and serializes the list as a JSON
        /// array. For example, columns Name and Age with one row x, 3 give [{"Name":"x","Age":3}].
        /// </summary>
        public static string Dtb2Json(System.Data.DataTable dtb)
        {
            var jsonSer = new JavaScriptSerializer();
            var arraylist = new System.Collections.ArrayList();
            foreach (System.Data.DataRow row in dtb.Rows)
            {
                var dic = new Dictionary<string, object>();
                foreach (System.Data.DataColumn column in dtb.Columns)
                {
                    dic.Add(column.ColumnName, row[column.ColumnName]);
                }
                arraylist.Add(dic);
            }

            return jsonSer.Serialize(arraylist);
        }

        /// <summary>
        /// Returning false means ASP.NET does not reuse this handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when the name is non-empty and Path.GetFileName leaves it unchanged,
        /// meaning it has no directory part. "12.png" passes, while "a/12.png" and "..\12.png"
        /// fail.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            return !string.IsNullOrEmpty(name) && Path.GetFileName(name) == name;
        }

        /// <summary>
        /// Posts dic form-url-encoded to url with an Authorization header of "bearer " plus the
        /// token. It waits on .Result for the reply and returns the body text whatever the status
        /// code. An empty token still sends the "bearer " prefix.
        /// </summary>
        public string HttpClientDoPost(string url, Dictionary<string, string> dic, string authorization)
        {
            var httpClientHandler = new HttpClientHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.None
            };

            using (var httpClient = new HttpClient(httpClientHandler))
            {
                httpClient.BaseAddress = new Uri(url);

                var content = new FormUrlEncodedContent(dic);

                httpClient.DefaultRequestHeaders.Add("Authorization", "bearer " + authorization);

                var res = httpClient.PostAsync(url, content).Result;

                var data = res.Content.ReadAsStringAsync().Result;

                return data;
            }
        }
    }
}
