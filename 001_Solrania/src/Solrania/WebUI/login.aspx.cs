/*
 * Fills the hidden orgId field with the organization id that the remote ServerLink API returns for
 * the host name the page was requested under. The lookup runs only on the first load. It posts the
 * host as a form field and reads the key/value list in the reply.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Net.Http;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace Solrania.WebUI
{
    public class login : Page
    {
        private readonly string _serverLink;
        protected HtmlForm form1;
        protected HtmlInputHidden orgId;

        /// <summary>
        /// ServerLink is read from appSettings for each page instance, and API paths are appended
        /// directly to it.
        /// </summary>
        public login()
        {
            _serverLink = ConfigurationManager.AppSettings["ServerLink"];
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Only the first request runs the lookup, so postbacks make no remote call.
            if (!IsPostBack)
            {
                GetConfig();
            }
        }

        /// <summary>
        /// 发送HttpClient请求
        /// </summary>
        private string HttpClientDoPost(string url, Dictionary<string, string> dic, string authorization)
        {
            var httpClientHandler = new HttpClientHandler()
            {
                AutomaticDecompression = System.Net.DecompressionMethods.None
            };

            using (var httpClient = new HttpClient(httpClientHandler))
            {
                httpClient.BaseAddress = new Uri(url);

                var content = new FormUrlEncodedContent(dic);

                // The header is always added, so with the empty token that GetConfig passes it
                // carries only "bearer ".
                httpClient.DefaultRequestHeaders.Add("Authorization", "bearer " + authorization);

                var res = httpClient.PostAsync(url, content).Result;

                var data = res.Content.ReadAsStringAsync().Result;

                return data;
            }
        }


        private void GetConfig()
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("domain", Request.Url.Host);
            var data = HttpClientDoPost(_serverLink + "/api/OrganizationApi/Req_GetOrgParamByDomain", dic, "");

            // The reply is read using the SiteParam shape from _default, and any Return_Code other
            // than 1 leaves orgId unchanged.
            var siteParam = JsonConvert.DeserializeObject<_default.SiteParam>(data);
            if (siteParam.Return_Code == 1)
            {
                foreach (var param in siteParam.data)
                {
                    // Keys are matched without regard to case through ToLower. The loop never
                    // breaks, so the last "organizationid" entry wins.
                    if (param.OrganizationParaKey.ToLower() == "organizationid")
                    {
                        orgId.Value = param.OrganizationParaValue;
                    }
                }
            }
        }
    }
}
