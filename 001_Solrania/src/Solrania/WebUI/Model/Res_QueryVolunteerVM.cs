/*
 * One volunteer row of a query result, with every field, service time and money included, held as
 * text.
 */
namespace Solrania.WebUI.Model
{
    /// <summary>
    /// 志愿者查询结果
    /// </summary>
    public class Res_QueryVolunteerVM
    {
        public string UserName { get; set; }
        public string NickName { get; set; }
        public string Phone { get; set; }
        public string Position { get; set; }
        public string DeptSerialNumber { get; set; }
        public string SerialNumber { get; set; }
        public string ActivitySerTime { get; set; }
        public string Money { get; set; }
    }
}
