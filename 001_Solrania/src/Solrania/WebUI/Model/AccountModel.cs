/*
 * Account data from a third-party sign-in: whether it still needs binding, the user id, the open
 * id and a token. The sign-in kinds follow, with QQ fixed at 1.
 */
namespace Solrania.WebUI.Model
{
    /// <summary>
    /// 第三方登录返回的账户
    /// </summary>
    public class AccountModel
    {
        public bool NeedBind { get; set; }
        public string UserId { get; set; }
        public string OpenId { get; set; }
        public string Token { get; set; }
    }

    /// <summary>
    /// 第三方登录类型
    /// </summary>
    public enum EnumOpenType
    {
        QQ = 1
    }
}
