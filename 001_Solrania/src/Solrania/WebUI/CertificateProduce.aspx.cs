/*
 * Renders a donation certificate page. On first load it posts the Id query value as donationId to
 * the backend API named by the ServerLink setting and reads the JSON Result. On success it fills
 * divLeft with the organization's logo and detail, and divRight with the certificate text and seal
 * image. Page_Load drives everything and calls HttpClientDoPost for the blocking request, and
 * Res_GetDonationByIdVM is the shape the Result data is converted into. An unsuccessful Result
 * leaves both panels empty.
 */
using Solrania.WebUI.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace Solrania.WebUI
{
    public partial class CertificateProduce : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Content is built only on the initial request, not on postbacks.
            if (!IsPostBack)
            {
                string id = Request.QueryString["Id"];
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("donationId", id);
                string res = HttpClientDoPost(ConfigurationManager.AppSettings["ServerLink"].ToString() + "/api/PublicFinancingapi/Req_GetDonationById", dic);

                // Result.Data is typed loosely. The success branch therefore round-trips it through
                // JSON to get the view model.
                Result result = JsonConvert.DeserializeObject<Result>(res);

                if (result.Success)
                {
                    Res_GetDonationByIdVM data = JsonConvert.DeserializeObject<Res_GetDonationByIdVM>(JsonConvert.SerializeObject(result.Data));

                    // Keeps the first dot-separated label of SubDomain, so "alpha.example.org"
                    // gives "alpha", which names the folder under /images/ holding both the logo
                    // and the seal images.
                    string domain = HttpUtility.HtmlEncode(data.SubDomain.Split('.')[0]);

                    this.divLeft.InnerHtml = @"
                    <a href='' class='m-login'>
                        <h1>
                            <img src='/images/" + domain + @"/common/logo.png' alt='' style='width: auto; height: 50px'></h1>
                    </a>
                    <p>
                        " + HttpUtility.HtmlEncode(data.OrganizationDetail) + @"
                    </p>
";

                    // Every data value is HTML-encoded before it is spliced into the markup. The
                    // feedback address uses Domain when it is non-empty and falls back to
                    // SubDomain otherwise. AddTime is parsed with Convert.ToDateTime and printed
                    // in the year-month-day pattern in two places.
                    this.divRight.InnerHtml = @"
                    <p class='cte-name'>捐款证书</p>
                    <div class='bianhao'>编号：" + HttpUtility.HtmlEncode(data.Id) + @"</div>
                    <div class='cte-info'>
                        <p class='name'>" + HttpUtility.HtmlEncode(data.UserName) + @"：</p>
                        <p class='cte-text'>
                            感谢您为“" + HttpUtility.HtmlEncode(data.Title) + "”捐赠" + HttpUtility.HtmlEncode(data.DonationMoney) + "元，截止" + Convert.ToDateTime(data.AddTime).ToString("yyyy年MM月dd日") + "，您在“" + HttpUtility.HtmlEncode(data.OrganizationName) + "”累计捐款" + HttpUtility.HtmlEncode(data.Total) + "元。筹款结束后，我们将及时通过http://" + HttpUtility.HtmlEncode(string.IsNullOrEmpty(data.Domain) ? data.SubDomain : data.Domain) + "反馈后期进展。" + @"
                        </p>
                        <p style='margin-left: 30px;margin-top:10px'>特发此证，以资鼓励！</p>
                        <div class='receiver'>
                            <p>" + HttpUtility.HtmlEncode(data.OrganizationName) + @"</p>
                            <p>" + Convert.ToDateTime(data.AddTime).ToString("yyyy年MM月dd日") + @"</p>
                        </div>
                        <div class='seal'>
                            <img src='/images/" + domain + @"/common/seal.gif' alt=''>
                        </div>
                    </div>
";
                }
                else
                {
                    // A failed lookup clears both panels instead of showing partial certificate
                    // content.
                    this.divLeft.InnerHtml = "";
                    this.divRight.InnerHtml = "";
                }
            }
        }

        public string HttpClientDoPost(string url, Dictionary<string, string> dic)
        {
            // With automatic decompression off, the body is read exactly as the server sends it.
            HttpClientHandler handler = new HttpClientHandler { AutomaticDecompression = System.Net.DecompressionMethods.None };
            // Disposing the client here also disposes the handler it was created with.
            using (HttpClient client = new HttpClient(handler))
            {
                client.BaseAddress = new Uri(url);
                FormUrlEncodedContent content = new FormUrlEncodedContent(dic);
                // Blocks on both the POST and the body read through .Result. The body is returned
                // whatever the HTTP status, so the caller deserializes whatever text comes back.
                var response = client.PostAsync(url, content).Result;
                string resultContent = response.Content.ReadAsStringAsync().Result;
                return resultContent;
            }
        }
    }

    /// <summary>
    /// All fields are strings, so amounts and the timestamp arrive as text; AddTime is only parsed
    /// when the certificate is rendered.
    /// </summary>
    public class Res_GetDonationByIdVM
    {
        public string Id { get; set; }
        public string OrganizationDetail { get; set; }
        public string UserName { get; set; }
        public string AddTime { get; set; }
        public string SubDomain { get; set; }
        public string Domain { get; set; }
        public string Total { get; set; }
        public string OrganizationName { get; set; }
        public string Title { get; set; }
        public string DonationMoney { get; set; }
    }
}
