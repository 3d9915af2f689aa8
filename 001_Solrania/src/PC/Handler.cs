/*
 * Base for upload handlers: the constructor keeps the context's request, response and server
 * objects, subclasses do their work in Process, and WriteJson serializes any reply with Json.NET
 * and sends it as text/plain.
 */
using System.Web;
using Newtonsoft.Json;

namespace PC
{
    /// <summary>
    /// 处理器基类
    /// </summary>
    public abstract class Handler
    {
        public Handler(HttpContext context)
        {
            this.Request = context.Request;
            this.Response = context.Response;
            this.Server = context.Server;
        }

        public abstract void Process();

        protected void WriteJson(object response)
        {
            Response.ContentType = "text/plain";
            Response.Write(JsonConvert.SerializeObject(response));
        }

        public HttpRequest Request { get; private set; }
        public HttpResponse Response { get; private set; }
        public HttpServerUtility Server { get; private set; }
    }
}
