/*
 * On a first, non-postback load with no "sys_config_status" cookie set to "1", the page posts a
 * fixed domain as form data to the configured ServerLink endpoint and reads the JSON reply into
 * SiteParam. A Return_Code of 1 sets the page title, fills the sys_config hidden field with the
 * parameter list and sets the cookie so later loads skip the request. HttpClientDoPost makes the
 * blocking POST. SiteParam, Data and Param only hold the reply's shape. Failures are written as
 * plain text into the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using System.Net.Http;
using System.Web.Script.Serialization;

namespace port_frame
{
    public partial class _default : Page
    {
        
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                try
                {
                    // A missing cookie or any value other than "1" triggers the fetch. Once the
                    // cookie is set, later fresh loads skip this block, so they neither set the
                    // title nor fill sys_config.
                    if (Request.Cookies["sys_config_status"] == null || Request.Cookies["sys_config_status"].Value != "1")// 第一次登陆，获取机构配置
                    {
                        Dictionary<string, string> sendDic = new Dictionary<string, string>();
                        sendDic.Add("domain", "portal.example");
                        // If the ServerLink setting is missing, the URL becomes relative and new
                        // Uri throws, which lands in the catch below. Passing an empty
                        // authorization sends the header "bearer " with nothing after it.
                        string HttpResult = HttpClientDoPost(System.Configuration.ConfigurationManager.AppSettings["ServerLink"] + "/api/OrganizationApi/Req_GetOrgParamByDomain", sendDic, "");
                        // A body that is not JSON makes this throw. A body of "null" gives a null
                        // OrgParm, and the next line then throws a NullReferenceException; both
                        // are caught.
                        SiteParam OrgParm = JsonConvert.DeserializeObject<SiteParam>(HttpResult);
                        // Only code 1 counts as success. Status and Return_Msg are never read
                        // here.
                        if (OrgParm.Return_Code == 1)
                        {
                            // A null data throws before the cookie is set, so the next load tries
                            // again.
                            Page.Title = OrgParm.data.Title;
                            // When param is absent, this stores the text "null", so browser script
                            // must handle that as well as an array. The AppSecret setting stays on the server.
                            sys_config.Value = JsonConvert.SerializeObject(OrgParm.data.param?.Where(p => !string.Equals(p.OrganizationParaType, "AppSecret", StringComparison.OrdinalIgnoreCase)));// 机构配置参数
                            // The cookie has no Expires, so it lasts only for the browser session.
                            // It is set only after the title and hidden field were filled.
                            Response.Cookies.Add(new HttpCookie("sys_config_status", "1"));//设置登陆状态
                        }
                        else
                        {
                            Response.Write("获取系统配置异常");
                        }
                    }
                    else
                    {

                    }
                }
                catch (Exception ex)
                {
                    // Because the POST blocks on .Result, network failures arrive wrapped in an
                    // AggregateException, and that wrapper's message is what gets written.
                    Response.Write(ex.Message);
                }
            }
        }

        //用HttpClient进行Post请求
        public string HttpClientDoPost(string url, Dictionary<string, string> dic, string authorization)
        {
            // Decompression is off, so the body is read exactly as the server sends it.
            HttpClientHandler handler = new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.None };
            // Each call builds its own handler and client, and disposing the client here also
            // disposes the handler.
            using (HttpClient http = new HttpClient(handler))
            {
                // PostAsync below gets the same absolute URL, so this base address adds nothing to
                // the request target.
                http.BaseAddress = new Uri(url);
                //FormUrlEncodedContent要求输入的是键值对<string,string>类型的集合
                FormUrlEncodedContent content = new FormUrlEncodedContent(dic);
                //添加请求头
                http.DefaultRequestHeaders.Add("Authorization", "bearer " + authorization);
                //等待回应
                HttpResponseMessage response = http.PostAsync(url, content).Result;
                //读取返回的JSON
                string json = response.Content.ReadAsStringAsync().Result;
                // The body is returned whatever the HTTP status, so error pages also reach the
                // deserializer.
                return json;
            }
        }

        //系统参数
        public class SiteParam
        {
            private int status;
            public int Status
            {
                get
                {
                    return status;
                }
                set
                {
                    status = value;
                }
            }

            private int return_Code;
            /// <summary>
            /// Page_Load treats only the value 1 as success.
            /// </summary>
            public int Return_Code
            {
                get
                {
                    return return_Code;
                }
                set
                {
                    return_Code = value;
                }
            }

            private Data _data;
            /// <summary>
            /// The lowercase name still binds, because Json.NET matches JSON property names
            /// case-insensitively by default.
            /// </summary>
            public Data data
            {
                get
                {
                    return _data;
                }
                set { _data = value; }
            }

            private string return_Msg;
            public string Return_Msg
            {
                get
                {
                    return return_Msg;
                }
                set
                {
                    return_Msg = value;
                }
            }

        }
        /// <summary>
        /// Title goes to the page title; param is sent to the browser without the AppSecret setting.
        /// </summary>
        public class Data
        {
            /// <summary>
            /// 系统标题
            /// </summary>
            private string title;
            public string Title
            {
                get
                {
                    return title;
                }
                set
                {
                    title = value;
                }
            }

            /// <summary>
            /// 系统参数
            /// </summary>
            private List<Param> _param;
            public List<Param> param
            {
                get
                {
                    return _param;
                }
                set
                {
                    _param = value;
                }
            }
        }
        /// <summary>
        /// Every property of each kept entry is serialized into the hidden field, so whatever a key
        /// or value holds reaches the browser.
        /// </summary>
        public class Param
        {
            /// <summary>
            /// 类型
            /// 机构配置参数，dd为数据字典编码用于对名称进行转换
            /// AppID:appid，AppSecret:appsecret，CopyRight:版权，LOGO:系统LOGO，FloatLogo:悬浮时的Logo，LoginPage:登录背景图，NewDD
            /// </summary>
            private string organizationParaType;
            /// <summary>
            /// When filtering, this is compared with "AppSecret" ignoring case, so entries such as
            /// "appsecret" are dropped too.
            /// </summary>
            public string OrganizationParaType
            {
                get
                {
                    return organizationParaType;
                }
                set
                {
                    organizationParaType = value;
                }
            }

            /// <summary>
            /// 值
            /// </summary>
            private string organizationParaValue;
            public string OrganizationParaValue
            {
                get
                {
                    return organizationParaValue;
                }
                set
                {
                    organizationParaValue = value;
                }
            }

            /// <summary>
            /// 类型
            /// AppID:appid，AppSecret:appsecret，CopyRight:版权，LOGO:系统LOGO，FloatLogo:悬浮时的Logo，LoginPage:登录背景图，NewDD
            /// </summary>
            private string organizationParaKey;
            public string OrganizationParaKey
            {
                get
                {
                    return organizationParaKey;
                }
                set
                {
                    organizationParaKey = value;
                }
            }

            /// <summary>
            /// 机构编码
            /// </summary>
            private string organizationID;
            public string OrganizationID
            {
                get
                {
                    return organizationID;
                }
                set
                {
                    organizationID = value;
                }
            }

        }

    }
}
