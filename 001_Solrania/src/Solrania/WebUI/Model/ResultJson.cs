/*
 * Generic failure and success replies with the same two fields. Their lowercase names become the
 * JSON keys, e.g. {"status":false,"msg":"..."}.
 */
namespace Solrania.WebUI.Model
{
    /// <summary>
    /// 失败时的Json返回模型
    /// </summary>
    public class ErrorJson<W, U>
    {
        public ErrorJson(W _status, U _msg)
        {
            status = _status;
            msg = _msg;
        }
        public W status { get; set; }
        public U msg { get; set; }
    }

    /// <summary>
    /// 成功时的Json返回模型
    /// </summary>
    public class SuccessJson<W, U>
    {
        public SuccessJson(W _status, U _msg)
        {
            status = _status;
            msg = _msg;
        }
        public W status { get; set; }
        public U msg { get; set; }
    }
}
