/*
 * Declares an empty page and the JSON shapes used with the remote API: SiteParam and Data describe
 * an organization-parameter reply, and JsonModel pairs an id with an address.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Solrania.WebUI
{
    public class _default : Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The login page treats a Return_Code of 1 as success and then scans data for key/value
        /// entries.
        /// </summary>
        public class SiteParam
        {
            public string inner_Message { get; set; }
            public string message { get; set; }
            public int Return_Code { get; set; }
            public List<Data> data { get; set; }
        }

        public class Data
        {
            public string InnerResult { get; set; }
            public string OrganizationParaKey { get; set; }
            public string OrganizationParaValue { get; set; }
        }
    }


    /// <summary>
    /// Json返回模型类
    /// </summary>
    public class JsonModel<W, U>
    {
        /// <summary>
        /// The upload handler serializes this pair as {"id":...,"address":...}.
        /// </summary>
        public JsonModel(W _id, U _address)
        {
            id = _id;
            address = _address;
        }
        public W id { get; set; }
        public U address { get; set; }
    }
}
