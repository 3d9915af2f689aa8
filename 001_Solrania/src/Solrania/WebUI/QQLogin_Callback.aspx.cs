/*
 * Completes a third-party sign-in when the provider redirects back with error, state and code
 * values. With no error and both code and state present, the page forwards them to the server's
 * ThirdParty callback API and reads back an AccountModel. If the account still needs binding, the
 * browser is redirected to the site home with the user and open IDs; otherwise a Token cookie is
 * set. An error value from the provider leaves the page with no output.
 */
using System;
using System.Configuration;
using Solrania.WebUI.Model;
using Newtonsoft.Json;
using System.Web;

namespace Solrania.WebUI
{
    public class QQSignCallback : System.Web.UI.Page
    {
        /// <summary>
        /// Read once per page instance from the ServerLink app setting and used as the API base.
        /// </summary>
        private readonly string _serverLink;
        public QQSignCallback()
        {
            _serverLink = ConfigurationManager.AppSettings["ServerLink"];
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            QQCallBackHandler();
        }

        /// <summary>
        /// Called with an empty token, so the header sent is just "bearer ".
        /// </summary>
        public string HttpClientDoPost(string url, System.Collections.Generic.Dictionary<string, string> dic, string authorization)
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
                client.DefaultRequestHeaders.Add(
                    "Authorization",
                    "bearer " + authorization);
                var response = client.PostAsync(url, formContent).Result;
                var result = response.Content.ReadAsStringAsync().Result;
                return result;
            }
        }

        private void QQCallBackHandler()
        {
            string error = Request["error"];
            string state = Request["state"];
            string code = Request["code"];
            //跳转到回调
            if (string.IsNullOrWhiteSpace(error))
            {
                // Both code and state must be present; either one missing writes the invalid-code
                // message without calling the server.
                if (!string.IsNullOrWhiteSpace(code) && !string.IsNullOrWhiteSpace(state))
                {
                    var strDic = new System.Collections.Generic.Dictionary<string, string>();
                    strDic.Add("code", code);
                    strDic.Add("state", state);
                    var result = HttpClientDoPost(_serverLink + "/api/ThirdParty/QQLoginCallBack", strDic, "");
                    var back = JsonConvert.DeserializeObject<Result>(result);
                    if (back.Success)
                    {                      
                        // Data is a loosely typed object, so its JSON text is parsed again into
                        // AccountModel.
                        var account = JsonConvert.DeserializeObject<AccountModel>(back.Data.ToString());
                        if (account.NeedBind)
                        {
                            //需要用户注册绑定QQ
                            var siteUrl = Request.Url.Host.ToLower();
                            if (siteUrl.IndexOf("http:") == -1)
                            {
                                siteUrl = "http://" + siteUrl;
                            }
                            // Passes userId, qqopenId and the numeric open type in the query so
                            // the home page can start binding.
                            Response.Redirect(siteUrl+ "/?action=qqlogin&userId=" + account.UserId + "&qqopenId=" + account.OpenId + "&otype="+(int)EnumOpenType.QQ);
                        }
                        else {
                            // In this branch only the cookie is set; no redirect or body is
                            // written.
                            Response.Cookies.Add(new HttpCookie("Token", account.Token));
                        }
                    }
                    else {
                        // The server's own message is shown when the callback API reports failure.
                        Response.Write(back.Return_Msg);
                    }
                }
                else {
                    Response.Write("无效的Code");
                }
            }
        }



    }
}
