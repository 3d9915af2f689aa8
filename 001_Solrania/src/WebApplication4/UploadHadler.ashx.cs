/*
 * Serves a chunk-capable upload endpoint using Fine Uploader parameter names. ProcessRequest
 * dispatches on _method: DELETE removes the upload's temporary chunk folder, DELETE_FILE removes
 * its saved folder, and either one deletes a dated .png picture instead when _type is given; any
 * other request is an upload. A single-part upload is saved straight to formalFile/{uuid}/{name}.
 * Each chunk is stored as {hyphen-free uuid}_{index}.temp in interimFile/{uuid}/ until the file
 * count there equals qqtotalparts. MergeChunking then appends the parts in index order into the
 * formal folder. Exceptions become success=false with the message.
 */
using System;
using System.Linq;
using System.Web;
using System.IO;
using System.Web.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace WebApplication4
{
    /// <summary>
    /// Upload 的摘要说明
    /// </summary>
    public class Upload : IHttpHandler
    {
        private const string tempPath = "~/UpLoadFiles/interimFile/";
        private const string serverMapPath = "~/UpLoadFiles/formalFile/";
        private static string pic_savePath = "~/images/www.baidu.com/";

        /// <summary>
        ///实体文件的存放目录
        /// </summary>
        private string FormalStorageRoot
        {
            get
            {
                // Path.Combine with one argument returns it unchanged; the added "/" lets the
                // mapped folder path take the uuid appended directly, as UploadFile does.
                return Path.Combine(HostingEnvironment.MapPath(serverMapPath + "/"));
            }
        }

        /// <summary>
        ///临时文件的存放目录
        /// </summary>
        private string InterimStorageRoot
        {
            get
            {
                // Same pattern as FormalStorageRoot, for the folder that holds the per-upload
                // chunk subfolders.
                return Path.Combine(HostingEnvironment.MapPath(tempPath + "/"));
            }
        }

        /// <summary>
        /// 获得web站点根目录
        /// </summary>
        /// <param name="Req"></param>
        /// <returns></returns>
        private string GetSiteRoot(HttpRequest Req)
        {
            string sRoot = "";
            if (Req != null)
            {
                string sAuthority = Req.Url.GetLeftPart(UriPartial.Authority);//https://localhost:28311
                if (Req.ApplicationPath == null || Req.ApplicationPath == "/")
                    sRoot = sAuthority; //站点位于根目录下
                else
                    sRoot = sAuthority + Req.ApplicationPath; //站点位于子目录下
            }
            return sRoot;
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            try
            {
                // 一些前台（Fine Uploader）的变量，
                // 请参考 http://docs.fineuploader.com/branch/master/endpoint-handlers/traditional.html
                // 还有没有用到的变量，请自行参考文档
                string method = context.Request["_method"];
                string type = context.Request["_type"];
                // Upper-casing makes the method match case-insensitively; a missing _method falls
                // through to the upload branch.
                if (method != null && method.ToUpper() == "DELETE")
                {
                    if (string.IsNullOrWhiteSpace(type))
                    {
                        RemoveTempFile(context);
                    }
                    else
                    {
                        RemovePic(context);
                    }
                }
                else if (method != null && method.ToUpper() == "DELETE_FILE")
                {
                    if (string.IsNullOrWhiteSpace(type))
                    {
                        RemoveFile(context);
                    }
                    else
                    {
                        RemovePic(context);
                    }
                }
                else
                {
                    Tuple<bool, string> data = UploadFile(context);
                    // id and url carry the same string: the public URL when the file is complete,
                    // or empty for a pending chunk or a refused file.
                    context.Response.Write(JsonConvert.SerializeObject(new
                    {
                        success = data.Item1,
                        id = data.Item2,
                        url = data.Item2,
                        name = context.Request["qqfilename"]
                    }));
                    // Returning here keeps the bare success reply below, which the delete branches
                    // use, from being written as well.
                    return;
                }
            }
            catch (Exception ex)
            {
                context.Response.Write(JsonConvert.SerializeObject(new
                {
                    success = false,
                    err = ex.Message
                }));
                return;
            }
            // Only the delete branches reach this point, and they report success even when nothing
            // was found to delete.
            context.Response.Write(JsonConvert.SerializeObject(new
            {
                success = true
            }));
        }

        /// <summary>
        /// Reads the first ten characters of Id as whole seconds since 1970 and appends seven zeros
        /// to turn them into 100 ns ticks, e.g. "1600000000" becomes 16000000000000000 ticks, which
        /// are added to the epoch converted to local time. Substring(0, 10) throws on a shorter Id
        /// and long.Parse throws on non-digits; ProcessRequest's catch reports both.
        /// </summary>
        private DateTime GetTime(string Id)
        {
            string time = Id.Substring(0, 10);
            DateTime starttime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)); // 当地时区

            if (time.Length == 10) //最外层是10位数，所以是秒
                time = time + "0000000";
            long longt = long.Parse(time);
            TimeSpan toNow = new TimeSpan(longt);
            return starttime.Add(toNow);
        }
        /// <summary>
        /// 删除 pic
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool RemovePic(HttpContext context)
        {
            // GetFileName drops any directory part of qquuid before it is used in the path.
            string fileName = Path.GetFileName(context.Request["qquuid"]);
            DateTime datetime = GetTime(fileName);
            // Builds {pic root}{year}/{two-digit month}/{name}.png from the time in the name, e.g.
            // month 3 becomes the folder 03.
            var file = Path.Combine(HostingEnvironment.MapPath(pic_savePath + "/")) + datetime.Year + "/" + datetime.Month.ToString().PadLeft(2, '0') + "/" + fileName + ".png";
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            return true;
        }
        /// <summary>
        /// 删除 文件(conent data)
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool RemoveFile(HttpContext context)
        {
            string guid = context.Request["qquuid"];
            // Guid.Parse throws on a malformed qquuid, which stops the delete before any path is
            // built; the folder itself is named by the raw qquuid string.
            string fileName = Guid.Parse(guid).ToString("N");
            var file = HostingEnvironment.MapPath(serverMapPath + guid);
            if (Directory.Exists(file))
            {
                // The recursive delete removes the folder together with the file saved in it.
                Directory.Delete(file, true);
            }
            return true;
        }
        /// <summary>
        /// 删除临时文件（分块上传内容
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool RemoveTempFile(HttpContext context)
        {
            string guid = context.Request["qquuid"];
            string fileName = Guid.Parse(guid).ToString("N");
            // This folder holds the upload's .temp parts; deleting it discards a partly received
            // upload.
            var file = InterimStorageRoot + guid;
            if (Directory.Exists(file))
            {
                Directory.Delete(file, true);
            }
            return true;
        }

        /// <summary>
        /// 用于处理文件上传，支持一次上传一块，一个文件分多块上传
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private Tuple<bool, string> UploadFile(HttpContext context)
        {
            // 获取 Fine Uploader 提交的一些参数
            string partindex = context.Request["qqpartindex"];
            string partbyteoffset = context.Request["qqpartbyteoffset"];
            string totalParts = context.Request["qqtotalparts"];
            string totalFileSize = context.Request["qqtotalfilesize"];
            string fNameD = Path.GetFileName(context.Request["qqfilename"]);
            string guid = context.Request["qquuid"];
            // Guid.Parse rejects a malformed qquuid with an exception before any directory is
            // created.
            string fileName = Guid.Parse(guid).ToString("N");
            bool suFile = true;
            if (Path.HasExtension(fNameD))
            {
                fileName += Path.GetExtension(fNameD);
            }
            //不保存站点会执行的文件
            if (Solrania.WebUI.FunctionComm.IsServerScript(fNameD))
            {
                return new Tuple<bool, string>(false, "");
            }
            if (!Directory.Exists(FormalStorageRoot))
            {
                Directory.CreateDirectory(FormalStorageRoot);
            }
            //临时目录
            if (!Directory.Exists(InterimStorageRoot + guid))
            {
                Directory.CreateDirectory(InterimStorageRoot + guid);
            }
            //是否是小于2MB的小文件(fineuploader框架默认为分块上传每块为2MB超过时分块)
            if (string.IsNullOrWhiteSpace(totalParts) || int.Parse(totalParts) <= 0)
            {
                HttpPostedFile file = context.Request.Files[0];
                if (!Directory.Exists(FormalStorageRoot + guid + "/"))
                {
                    Directory.CreateDirectory(FormalStorageRoot + guid + "/");
                }
                // The file keeps the client's name inside the uuid folder, so a second upload with
                // the same uuid and name overwrites the first; the returned URL mirrors this path.
                file.SaveAs(FormalStorageRoot + guid + "/" + fNameD);
                string path = GetSiteRoot(context.Request) + "/UpLoadFiles/formalFile/" + guid + "/" + fNameD;
                return new Tuple<bool, string>(true, path);

            }
            else
            {
                //分块上传
                //按序号保存临时文件（每块文件较小，先保存成临时文件，然后全部上传完成后合并临时文件）：

                int total = int.Parse(totalParts);

                //合并后的文件名，根据GUID定义
                string gFileName = Guid.Parse(guid).ToString("N");
                //每一块临时文件的文件名，_Index作为后缀，用作合并时排序
                string fileTempName = gFileName + "_" + int.Parse(partindex) + ".temp";
                // int.Parse normalises the index, e.g. "02" gives the part name {hyphen-free
                // uuid}_2.temp, which matches the names MergeChunking builds from its {0}
                // placeholder.
                if (context.Request.Files.Count > 0)
                {
                    context.Request.Files[0].SaveAs(InterimStorageRoot + guid + "/" + fileTempName);

                    // Completion is decided by counting the files in the temporary folder: with
                    // qqtotalparts 3, the merge runs on the request whose save brings the count to
                    // 3, whichever index that part has.
                    DirectoryInfo folder = new DirectoryInfo(InterimStorageRoot + guid);

                    //如果临时文件夹下的文件数等于总块数，则全部上传完成，调用合并方法。
                    if (folder.GetFiles().Count() == total)
                    {
                        Tuple<bool, string> suMerge = MergeChunking(InterimStorageRoot + guid, FormalStorageRoot, fNameD, total, guid, gFileName, ".temp");
                        if (suMerge.Item1)
                        {
                            string path = GetSiteRoot(context.Request) + "/UpLoadFiles/formalFile/" + guid + "/" + fNameD;
                            return new Tuple<bool, string>(true, path);
                        }
                        else
                        {
                            // On a failed merge, the message travels in Item2, so the reply's url
                            // and id fields carry the error text.
                            return suMerge;
                        }

                    }
                    else
                    {
                        suFile = true;
                    }
                }
                else
                {
                    suFile = false;
                }
                return new Tuple<bool, string>(suFile, "");
            }
        }

        /// <summary>
        /// 合并临时文件方法一
        /// </summary>
        /// <param name="tempFileUrl">临时文件路径</param>
        /// <param name="fileUrl">大文件路径</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="total">临时文件总块数</param>
        /// <param name="fileId">文件ID</param>
        /// <param name="tempName">临时文件名</param>
        /// <param name="tempSuffix">临时文件后缀 .temp</param>
        private Tuple<bool, string> MergeChunking(string tempFileUrl, string fileUrl, string fileName, int total, string fileId, string tempName, string tempSuffix)
        {
            // Stays true unless a part is missing or unreadable; in that case the method returns
            // at once with the message, and the target file keeps the bytes written so far.
            bool suFile = true;
            string mes = "";
            //大文件文件名Format的后缀
            string tempFileFormat = tempName + "_{0}" + tempSuffix;
            if (!Directory.Exists(fileUrl + fileId))
            {
                Directory.CreateDirectory(fileUrl + fileId);
            }
            // The target path is {formal root}{uuid}\{client file name}; FileMode.Create below
            // truncates any existing file of that name.
            fileUrl = fileUrl + fileId + @"\" + fileName;
            using (FileStream fileStream = new FileStream(fileUrl, FileMode.Create))
            {
                // Parts are read from InterimStorageRoot plus fileId, the same folder UploadFile
                // passes as tempFileUrl, in index order, e.g. with total 3 the names end in _0, _1
                // and _2.
                for (int i = 0; i < total; i++)
                {
                    //按序读取临时文件合并,先按Index排序
                    if (System.IO.File.Exists(InterimStorageRoot + fileId + @"\" + string.Format(tempFileFormat, i)))
                    {
                        try
                        {
                            //追加合并
                            byte[] temp = File.ReadAllBytes(InterimStorageRoot + fileId + @"\" + string.Format(tempFileFormat, i));
                            fileStream.Write(temp, 0, temp.Length);
                        }
                        catch (Exception em)
                        {
                            mes = em.Message;
                            suFile = false;
                            return new Tuple<bool, string>(suFile, mes);
                        }

                    }
                    else
                    {
                        mes = "文件丢失.";
                        suFile = false;
                        return new Tuple<bool, string>(suFile, mes);
                    }
                }
            }
            // The .temp parts are not removed here, so the temporary folder is still there after a
            // successful merge.
            return new Tuple<bool, string>(suFile, mes);
        }

        public bool IsReusable
        {
            get
            {
                // false makes ASP.NET create a new handler instance for each request instead of
                // reusing one.
                return false;
            }
        }
    }
}
