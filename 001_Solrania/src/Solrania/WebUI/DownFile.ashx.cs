/*
 * Turns a JSON array of volunteer rows, posted in the "data" field, into an Excel workbook and
 * saves it under the site's temp folder with a random name. The reply is a JSON object holding
 * that file's site-relative path. The rows are deserialized, each row's name and nickname are
 * merged into one column, and the rows are handed to ExcelHandler.Export with a property-to-header
 * map. The bytes of the resulting stream are then written to disk. Missing input and any exception
 * produce an error JSON object instead of a path.
 */
using System;
using System.Web;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using Solrania.WebUI.Model;
using Solrania.WebUI.untils;

namespace Solrania.WebUI
{
    /// <summary>
    /// DownFile 的摘要说明
    /// </summary>
    public class DownFile : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string data = context.Request["data"];

            // Missing or whitespace-only data is rejected before any parsing, so the try block
            // below only sees non-empty text.
            if (string.IsNullOrWhiteSpace(data))
            {
                context.Response.Write(JsonConvert.SerializeObject(new ErrorJson<bool, string>(false, "无效的数据")));
                return;
            }
            try
            {
                // Keys are property names of Res_QueryVolunteerVM and values are the column
                // headers; the map is passed to the exporter as its column set.
                Dictionary<string, string> dc = new Dictionary<string, string> { { "UserName", "姓名/ 昵称" }, { "Phone", "手机号码" }, { "Position", "职务" }, { "DeptSerialNumber", "自定义编号" }, { "SerialNumber", "内置编号" }, { "ActivitySerTime", "服务时长(时)" }, { "Money", "捐款金额(元)" } };

                var list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Res_QueryVolunteerVM>>(data);

                // If the posted text is the JSON literal null, the list is null and the response
                // body stays empty.
                if (list != null)
                {
                    list.ForEach(s =>
                    {
                        // Merges the two names into one column, e.g. "Ann" and "annie" become
                        // "Ann/annie"; a missing nickname leaves a trailing slash.
                        s.UserName = $"{s.UserName}/{s.NickName}";
                    });

                    MemoryStream ms = new MemoryStream();
                    ExcelHandler.Export<Res_QueryVolunteerVM>(list, "志愿者导出", dc, out ms, 1);
                   // The "N" format gives 32 hex digits with no hyphens, so each export gets its
                   // own file name.
                   var fileName= Guid.NewGuid().ToString("N");
                    var tempDir = context.Server.MapPath("~/temp/");
                    if (!Directory.Exists(tempDir)) {
                        Directory.CreateDirectory(tempDir);
                    }
                    var address = context.Server.MapPath("~/temp/"+ fileName + ".xls");
                    // Because the name was just generated, OpenOrCreate creates a new file here.
                    using (FileStream fs = new FileStream(address, FileMode.OpenOrCreate))
                    {
                        byte[] bytes = ms.ToArray();
                        fs.Write(bytes, 0, bytes.Length);
                    }
                    ms.Close();
                    // The returned path is site-relative and matches the ~/temp/ folder mapped
                    // above.
                    context.Response.Write(JsonConvert.SerializeObject(new SuccessJson<bool, string>(true, "/temp/"+ fileName + ".xls")));
                  
                }
            }
            catch (Exception ex)
            {
                context.Response.Write(JsonConvert.SerializeObject(new ErrorJson<bool, string>(false, (ex.Message))));
            }


        }


        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
