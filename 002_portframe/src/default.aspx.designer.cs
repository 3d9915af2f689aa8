namespace port_frame
{
    public partial class _default
    {
        /// <summary>
        /// form1 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        /// <summary>
        /// sys_config 控件。
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden sys_config;
    }
}
