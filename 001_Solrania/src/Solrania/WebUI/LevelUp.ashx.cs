/*
 * Updates, backs up and restores a locally deployed copy of the site, choosing the action from the
 * "Type" query value. Type 1 compares the configured version with the server's, 5 backs up and
 * installs the server's update package, 2 lists backups, 3 restores a backup and 4 deletes one.
 * Before any action, the request must come from a "local" deployment and must carry a Type. The
 * remote version is then fetched through HttpClientDoPost, forwarding the caller's bearer token,
 * and a failed fetch ends the response. Each backup zip name ends with the version it captured,
 * and a restore writes that version back into web.config through ModifyWebconfig.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Configuration;
using System.IO;
using System.Net;
using IxvoVoZip;
using System.Linq;
using Solrania.WebUI.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solrania.WebUI
{
    /// <summary>
    /// LevelUp 的摘要说明
    /// </summary>
    public class LevelUp : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            //1.验证是不是local版本
            var deployType = ConfigurationManager.AppSettings["DeployType"].ToString();
            if (deployType != "local")
            {
                context.Response.Write("非独立部署版本，无需升级！");
                // Response.End stops the request here, so no later step runs when DeployType is
                // not "local".
                context.Response.End();
            }


            //根目录地址
            var rootAddress = System.Web.HttpContext.Current.Server.MapPath("/");
            var backAddress = rootAddress + "BackUp/";
            if (!Directory.Exists(backAddress))
            {
                Directory.CreateDirectory(backAddress);
            }

            context.Response.ContentType = "text/plain";
            var type = context.Request.QueryString["Type"];

            if (type == null)
            {
                // With no Type the response ends before the remote version request is made.
                context.Response.End();
            }


            //兼容多域名
            var serverAddress = ConfigurationManager.AppSettings["ServerLink"].ToString();

            var source = context.Request.Headers.GetValues("Authorization");
            //线上版本号
            var currentVersion = ConfigurationManager.AppSettings["Version"].ToString();
            var authorization = "";
            if (source != null && source.Any())
            {
                // Strips a lowercase "bearer " prefix only, because HttpClientDoPost adds the same
                // prefix back when forwarding the token.
                authorization = source.FirstOrDefault().Replace("bearer ", "");
            }
            var apiUrl = serverAddress + "/api/CommonApi/Req_GetCurrentVersion";
            string result;
            Result remoteVersion;
            // The body is an empty form; the version request carries only the Authorization
            // header.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            //验证授权
          
            result = HttpClientDoPost(apiUrl, dic, authorization);
            remoteVersion = JsonConvert.DeserializeObject<Result>(result);
            if (!remoteVersion.Success)
            {
                context.Response.Write("远端版本号获取失败");
                context.Response.End();
            }


            //1.获取当前版本号
            if (type == "1")
            {
                // Any difference counts as an available update, not only a newer remote version,
                // e.g. local "1.3" against remote "1.2" still writes success.
                if (currentVersion != remoteVersion.Data.ToString())
                {
                    context.Response.Write("success");
                }
                else
                {
                    context.Response.Write("当前已是最新版");
                }
            }

            if (type == "5")
            {

                ExcuteLevelUp(context, rootAddress, backAddress, serverAddress, remoteVersion);

            }


            //获取备份列表
            if (type == "2")
            {
                // Every file in the backup folder is listed with its name and creation time,
                // whatever its extension.
                var files = new DirectoryInfo(backAddress).GetFiles().ToList();
                if (files.Any())
                {
                    context.Response.Write(JsonConvert.SerializeObject(files.Select(p => new { name = p.Name, time = p.CreationTime.ToString("yyyy-MM-dd HH:mm:ss") })));
                }
                else
                {
                    context.Response.Write("[]");
                }
            }



            //回滚
            if (type == "3")
            {
                // FileName comes straight from the query, so IsInsideFolder must confirm the
                // combined path stays under the backup folder, e.g. "../web.config" resolves
                // outside it and is refused.
                var targetFile = backAddress + context.Request.QueryString["FileName"];
                if (IsInsideFolder(backAddress, targetFile) && System.IO.File.Exists(targetFile))
                {
                    // The backup is extracted over the site root. On failure the boolean false
                    // itself is written as the reply.
                    var recover = ZipHelper.UnZip(targetFile, rootAddress);
                    if (recover == false)
                    {
                        context.Response.Write(recover);
                    }
                    else
                    {
                        // The version is the text after the last underscore of the name without
                        // its extension, e.g. "<timestamp>_2.1.zip" gives "2.1".
                        ModifyWebconfig("Version", Path.GetFileNameWithoutExtension(targetFile).Split('_').Last());
                        context.Response.Write("success");
                    }

                }
                else
                {
                    context.Response.Write("不存在的文件");
                }
            }


            //删除
            if (type == "4")
            {
                // The same containment check as a restore keeps the delete inside the backup
                // folder.
                var targetFile = backAddress + context.Request.QueryString["FileName"];
                if (IsInsideFolder(backAddress, targetFile) && System.IO.File.Exists(targetFile))
                {
                    System.IO.File.Delete(targetFile);
                    context.Response.Write("success");
                }
                else
                {
                    context.Response.Write("不存在的文件");
                }
            }



        }

        /// <summary>
        /// Both paths are normalized to full paths before comparing. The base gets a trailing
        /// separator so that a sibling such as "BackUpX" does not count as inside "BackUp". The
        /// length check excludes the folder itself, and any path error is treated as outside.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                var basePath = Path.GetFullPath(baseDir);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) && fullPath.Length > basePath.Length;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// First zips the program, js, css and template folders into a backup named with the time
        /// and the current version. It then downloads update.zip from the server into NewVersion
        /// and extracts it over the site root. Only after a successful extraction does it record
        /// the new version in web.config and in a current_version cookie. Any exception's message
        /// becomes the reply.
        /// </summary>
        private static void ExcuteLevelUp(HttpContext context, string rootAddress, string backAddress, string serverAddress, Result remoteVersion)
        {
            try
            {
                //开始备份，文件名记下当前版本号，回滚时写回
                var backupFile = backAddress + "/" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + ConfigurationManager.AppSettings["Version"] + ".zip";
                var includeFolders = new List<string> { rootAddress + "program", rootAddress + "js", rootAddress + "css", rootAddress + "template" };
                // The backup is taken before anything is downloaded, so a later rollback to the
                // pre-update files can use it.
                ZipHelper.ZipFiles(rootAddress, backupFile, includeFolders);

                //开始升级
                var temp = rootAddress + "NewVersion/";
                if (!Directory.Exists(temp))
                {
                    Directory.CreateDirectory(temp);
                }
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(serverAddress + "/update/update.zip", temp + "/update.zip");
                }
                if (!System.IO.File.Exists(temp + "/update.zip"))
                {
                    context.Response.Write("文件下载失败");
                }
                // Extraction writes directly into the site root, overwriting files that the
                // package contains.
                var unzipped = ZipHelper.UnZip(temp + "/update.zip", rootAddress);
                if (unzipped == false)
                {
                    context.Response.Write("解压失败，请重试");
                }
                else
                {
                    // The stored version comes from the same remote response that type 1 compared
                    // against.
                    ModifyWebconfig("Version", remoteVersion.Data.ToString());
                    context.Response.Cookies.Add(new HttpCookie("current_version", remoteVersion.Data.ToString()));
                    context.Response.Write("success");


                }

            }
            catch (Exception ex)
            {
                context.Response.Write(ex.Message);
            }
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 修改key value值到web.config文件
        /// </summary>
        /// <param name="key"></param>
        /// <param name="strvalue"></param>
        public static void ModifyWebconfig(string key, string strvalue)
        {
            // Opens the web.config of the current application, adds the key if it is absent or
            // else replaces its value, and saves the file. Saving web.config normally makes
            // ASP.NET restart the application.
            var fullPath = HttpContext.Current.Request.ApplicationPath;
            var configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(fullPath);
            var appSettings = (System.Configuration.AppSettingsSection)configuration.GetSection("appSettings");
            //如果配置节存在则修改
            //否则添加一个配置节
            if (appSettings.Settings[key] == null)
            {
                appSettings.Settings.Add(key, strvalue);
            }
            else
            {
                appSettings.Settings[key].Value = strvalue;
            }
            configuration.Save();
            configuration = null;
        }


        /// <summary>
        /// Posts the dictionary form-encoded with an "Authorization: bearer &lt;token&gt;" header
        /// and blocks on .Result. It returns the response body whatever the status code, and each
        /// call builds and disposes its own client.
        /// </summary>
        public string HttpClientDoPost(string url, Dictionary<string, string> dic, string authorization)
        {
            using (var handler = new System.Net.Http.HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.None
            })
            using (var client = new System.Net.Http.HttpClient(handler))
            {
                client.BaseAddress = new Uri(url);
                System.Net.Http.FormUrlEncodedContent formContent = new System.Net.Http.FormUrlEncodedContent(dic);
                client.DefaultRequestHeaders.Add("Authorization", "bearer " + authorization);
                var response = client.PostAsync(url, formContent).Result;
                string result = response.Content.ReadAsStringAsync().Result;
                return result;
            }

        }
    }
}
