/*
 * Renders a service-time certificate. On first load the page posts the query's Id to the activity
 * API and builds HTML for two page regions. The left region shows the organization's logo and
 * description. The right region shows the certificate number, the volunteer's name, this
 * activity's hours, the cumulative hours at the organization, the date and a seal image. Text
 * fields are HTML-encoded before insertion. A failed lookup leaves both regions empty.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Newtonsoft.Json;
using Solrania.WebUI.Model;

namespace Solrania.WebUI
{
    public class SerTimeCertificateProduce : System.Web.UI.Page
    {
        /// <summary>
        /// form1, divLeft and divRight are page controls that the code fills through InnerHtml.
        /// </summary>
        protected HtmlForm form1;

        protected HtmlGenericControl divLeft;

        protected HtmlGenericControl divRight;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The lookup and rendering run only on the first request, not on postbacks.
            if (!IsPostBack)
            {
                //获取id获取数据
                string id = Request.QueryString["Id"];
                var strDic = new Dictionary<string, string>();
                strDic.Add("Id", id);
                var result = HttpClientDoPost(ConfigurationManager.AppSettings["ServerLink"].ToString() + "/api/ActivityApi/Req_GetSerTimeById", strDic);
                var source = JsonConvert.DeserializeObject<Result>(result);
                // If Success is false, both regions are cleared and no certificate text is shown.
                if (!source.Success)
                {
                    divLeft.InnerHtml = "";
                    divRight.InnerHtml = "";
                }
                else {
                    // Data is round-tripped through JSON to convert it into the view model. The
                    // image folder is the first label of SubDomain, e.g. "abc.site.org" gives
                    // /images/abc/common/logo.png and seal.gif. Domain is shown when it is
                    // non-empty, with SubDomain as the fallback.
                    var item = JsonConvert.DeserializeObject<Res_GetSerTimeByIdVM>(JsonConvert.SerializeObject(source.Data));
                    //左浮动
                    divLeft.InnerHtml = @"
                    <a href='' class='m-login'>
                        <h1>
                            <img src='/images/" + HttpUtility.HtmlEncode(item.SubDomain.Split('.')[0]) + @"/common/logo.png' alt='' style='width: auto; height: 50px'></h1>
                    </a>
                    <p>
                        " + HttpUtility.HtmlEncode(item.OrganizationDetail) + @"
                    </p>
";
                    //右浮动
                    divRight.InnerHtml = @"
                    <p class='cte-name'>服务证明</p>
                    <div class='bianhao'>编号：" + HttpUtility.HtmlEncode(item.Id) + @"</div>
                    <div class='cte-info'>
                        <p class='name'>" + HttpUtility.HtmlEncode(item.UserName) + @"：</p>
                        <p class='cte-text'>
                            感谢您参与“" + HttpUtility.HtmlEncode(item.Title) + "”活动并奉献服务时长" + (Convert.ToDecimal(item.SerTimeAcount) / 60).ToString("0.00") + "小时，截止" + (Convert.ToDateTime(item.AddTime).ToString("yyyy年MM月dd日")) + "您在“" + HttpUtility.HtmlEncode(item.OrganizationName) + "”（" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(item.Domain) ? item.SubDomain : item.Domain) + "）累计奉献服务时长" + (Convert.ToDecimal(item.Total) / 60).ToString("0.00") + @"小时。
                        </p>
                        <p style='margin-left: 30px;margin-top:30px'>特发此证，以资鼓励！</p>
                        <div class='receiver'>
                            <p>" + HttpUtility.HtmlEncode(item.OrganizationName) + "</p>\r\n                            <p>" + Convert.ToDateTime(item.AddTime).ToString("yyyy年MM月dd日") + @"</p>
                        </div>
                        <div class='seal'>
                            <img src='/images/" + HttpUtility.HtmlEncode(item.SubDomain.Split('.')[0]) + @"/common/seal.gif' alt=''>
                        </div>
                    </div>
";
                }
            }
        }

        /// <summary>
        /// Same form post as elsewhere but without an Authorization header; the body is returned
        /// whatever the status code.
        /// </summary>
        public string HttpClientDoPost(string url, Dictionary<string, string> dic)
        {
            using (var handler = new System.Net.Http.HttpClientHandler()
            {
                AutomaticDecompression = System.Net
                    .DecompressionMethods.None
            })
            using (var client = new System.Net.Http.HttpClient(handler))
            {
                client.BaseAddress = new Uri(url);
                var formContent = new System.Net.Http.FormUrlEncodedContent(dic);
                var response = client.PostAsync(url, formContent).Result;
                var result = response.Content.ReadAsStringAsync().Result;
                return result;
            }
        }

    }



    /// <summary>
    /// Every field arrives as a string and is converted only at render time, so a non-numeric Total
    /// or SerTimeAcount, or an unparsable AddTime, throws during Page_Load.
    /// </summary>
    public class Res_GetSerTimeByIdVM
    {
        [JsonProperty("Id")]
        public string Id { get; set; }

        [JsonProperty("OrganizationDetail")]
        public string OrganizationDetail { get; set; }

        [JsonProperty("UserName")]
        public string UserName { get; set; }

        /// <summary>
        /// Parsed with Convert.ToDateTime and printed both in the sentence and under the
        /// organization name.
        /// </summary>
        [JsonProperty("AddTime")]
        public string AddTime { get; set; }

        /// <summary>
        /// Used for the image folder name and as the displayed domain when Domain is empty.
        /// </summary>
        [JsonProperty("SubDomain")]
        public string SubDomain { get; set; }

        [JsonProperty("Domain")]
        public string Domain { get; set; }

        /// <summary>
        /// Cumulative minutes at the organization, shown as hours to two places, e.g. 90 gives
        /// "1.50".
        /// </summary>
        [JsonProperty("Total")]
        public string Total { get; set; }

        [JsonProperty("OrganizationName")]
        public string OrganizationName { get; set; }

        [JsonProperty("Title")]
        public string Title { get; set; }

        /// <summary>
        /// Minutes for this one activity, divided by 60 the same way as Total.
        /// </summary>
        [JsonProperty("SerTimeAcount")]
        public string SerTimeAcount { get; set; }

    }
}
