namespace Solrania.WebUI
{
    public partial class CertificateProduce
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divLeft;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divRight;
    }
}
