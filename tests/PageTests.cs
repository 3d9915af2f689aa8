/*
 * Checks the main site's QQ callback, login and one-time authorization pages, and the portal
 * site's frame page. The shared client follows no redirects and sends no cookies, so status,
 * Location and Set-Cookie headers are read raw.
 */
using Xunit;

[Collection("sites")]
public class PageTests(Sites sites)
{
    HttpResponseMessage Response(string url) => sites.Http.GetAsync("http://127.0.0.1:8001/" + url).Result;

    [Fact]
    public void QQCallbackSignsInOrAsksToBind()
    {
        Assert.Contains("Token=token-u1001", string.Join(";", Response("QQLogin_Callback.aspx?code=qq-code-bound&state=s").Headers.GetValues("Set-Cookie")));
        var unbound = Response("QQLogin_Callback.aspx?code=qq-code-new&state=s");
        // A code whose account has no token is sent to bind instead, with user id, open id and
        // otype 1 in the query.
        Assert.Equal("http://127.0.0.1/?action=qqlogin&userId=U1002&qqopenId=OPENID-B2&otype=1", unbound.Headers.Location.ToString());
    }

    [Fact]
    public void QQCallbackWithoutCodeIsRefused()
    {
        Assert.StartsWith("无效的Code", sites.Get("QQLogin_Callback.aspx?state=s"));
    }

    [Fact]
    public void LoginPageHoldsTheOrganisationId()
    {
        Assert.Contains("id=\"orgId\" type=\"hidden\" value=\"ORG-1001\"", sites.Get("login.aspx"));
    }

    [Fact]
    public void AuthorizationBindsOnceOnly()
    {
        // The first authorization writes its code into lock.txt and the domain into web.config.
        // Since all tests share one copy of the site, the binding stays for the rest of the run.
        Assert.Contains("\"status\": 1", sites.Get("authorization.ashx?id=CODE-1&subdomain=www.sunshine.example"));
        Assert.Contains("CODE-1", File.ReadAllText(sites.Main + "/lock.txt"));
        Assert.Contains("<add key=\"AuthorizeDomain\" value=\"www.sunshine.example\" />", File.ReadAllText(sites.Main + "/web.config"));

        // A second, different code is refused and changes neither file.
        Assert.Contains("\"status\": 0", sites.Get("authorization.ashx?id=CODE-2&subdomain=other.example"));
        Assert.Contains("CODE-1", File.ReadAllText(sites.Main + "/lock.txt"));
        Assert.DoesNotContain("other.example", File.ReadAllText(sites.Main + "/web.config"));
    }

    [Fact]
    public void PlainPagesOpen()
    {
        Assert.True(Response("_default.aspx").IsSuccessStatusCode);
        Assert.True(Response("_login.aspx").IsSuccessStatusCode);
    }

    [Fact]
    public void PortalFrameTakesTheOrganisationSettings()
    {
        var response = sites.Http.GetAsync("http://127.0.0.1:8002/default.aspx").Result;
        var page = response.Content.ReadAsStringAsync().Result;
        Assert.Matches("<title>\\s*阳光志愿服务平台\\s*</title>", page);
        Assert.Contains("value=\"[{&quot;OrganizationParaType&quot;:&quot;LOGO&quot;", page);
        // The organisation settings reach the page, but the app secret must not.
        Assert.DoesNotContain("portal-app-secret", page);
        Assert.Contains("sys_config_status=1", string.Join(";", response.Headers.GetValues("Set-Cookie")));
    }
}
