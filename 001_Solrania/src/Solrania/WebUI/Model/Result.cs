/*
 * Common API reply: a success flag, any payload and a message.
 */
namespace Solrania.WebUI.Model
{
    /// <summary>
    /// 接口返回模型
    /// </summary>
    public class Result
    {
        public bool Success { get; set; }
        public object Data { get; set; }
        public string Return_Msg { get; set; }
    }
}
