/*
 * Binds a license once for a site. If lock.txt already exists in the application root, the request
 * is refused. Otherwise the handler writes lock.txt with the time and the "id" value, then stores
 * the "subdomain" value in the AuthorizeDomain app setting through ModifyWebconfig. Replies are
 * hand-built JSON strings with status 0 for refusal or failure and 1 for success.
 */
using System;
using System.Web;

namespace Solrania.WebUI
{
    public class authorization : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";

            //先检测是否已经绑定
            if (System.IO.File.Exists(context.Server.MapPath("~/lock.txt")))
            {
                context.Response.Write("{\"status\": 0,\"text\": \"请先删除程序根目录lock.txt文件后再绑定授权\"}");
            }
            else
            {
                //生成锁定文件
                try
                {
                    // The lock is written before web.config changes, so a later call is refused
                    // even if the configuration step fails.
                    System.IO.File.WriteAllText(context.Request.PhysicalApplicationPath + "lock.txt", "授权时间：" + DateTime.Now.ToString() + ",授权码：" + context.Request["id"]);
                }
                catch(Exception)
                {
                    context.Response.Write("{\"status\": 0,\"text\": \"写入安装锁失败，为确保系统安全请手动在程序根目录创建lock.txt(文件内容为空即可)防止意外绑定其他站点授权\"}");
                    // Without a lock file no configuration change is attempted.
                    return;
                }
                //创建成功之后开始配置
                try
                {
                    //配置单间模式的域名
                    ModifyWebconfig("AuthorizeDomain", context.Request["subdomain"]);
                    // Success is reported only after web.config has been saved.
                    context.Response.Write("{\"status\": 1,\"text\": \"授权安装成功，点击确定即可看到效果\"}");
                }catch(Exception ex)
                {
                    context.Response.Write("{\"status\": 0,\"text\": \"" + ex.Message + "\"}");
                }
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
            // Opens the application's web.config, adds the key when the appSettings lookup returns
            // null or else overwrites its value, then saves the file.
            string fullPath = HttpContext.Current.Request.ApplicationPath;
            System.Configuration.Configuration configuration = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(fullPath);
            System.Configuration.AppSettingsSection appSettings = (System.Configuration.AppSettingsSection)configuration.GetSection("appSettings");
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
    }
}
