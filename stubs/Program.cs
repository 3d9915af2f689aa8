// A stand-in for the back-end HTTP API at ServerLink, which is not part of this project.
// It answers only the calls that the two sites make, from data.json beside it; attachments
// are made only for a token of data.json and remembered for the run, and /update/update.zip
// is zipped on request from update/.
// The QQ sign-in is a plain stand-in over the accounts of data.json: no real QQ is asked.
// Start: dotnet ApiStub.dll --urls http://127.0.0.1:5001
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
var attachments = new ConcurrentDictionary<string, string>();

IResult Answer(bool success, object value, string msg = "") =>
    Results.Json(new { Success = success, Data = value, Return_Msg = msg });

async Task<IFormCollection> Form(HttpRequest request) =>
    request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;

IResult Record(string kind, string id) =>
    id != null && data[kind]?[id] is JsonNode record ? Answer(true, record) : Answer(false, null, "记录不存在");

IResult NewAttachment(HttpRequest request)
{
    if (SignedIn(request) == null)
    {
        return Answer(false, null, "未登录");
    }
    var id = Guid.NewGuid().ToString("N");
    var address = "/UpLoadFiles/attachment/" + DateTime.Now.ToString("yyyyMMdd") + "/";
    attachments[id] = address;
    return Answer(true, new { id, address });
}

JsonNode AccountBy(string field, string value) =>
    data["Accounts"].AsArray().FirstOrDefault(a => !string.IsNullOrEmpty(value) && (string)a[field] == value);

JsonNode SignedIn(HttpRequest request) => AccountBy("Token", request.Headers.Authorization.ToString().Replace("bearer ", ""));

app.MapPost("/api/PublicFinancingapi/Req_GetDonationById", async (HttpRequest r) => Record("Donations", (await Form(r))["donationId"]));
app.MapPost("/api/ActivityApi/Req_GetSerTimeById", async (HttpRequest r) => Record("SerTimes", (await Form(r))["Id"]));
app.MapPost("/api/Attachment/Req_InsertAttachment", NewAttachment);
app.MapPost("/api/Attachment/Req_UploadAttachment", NewAttachment);
app.MapPost("/api/Attachment/Req_CheckAttachmentID", async (HttpRequest r) =>
{
    string id = (await Form(r))["id"];
    return Answer(true, new { id, address = id != null && attachments.TryGetValue(id, out var address) ? address : "" });
});
app.MapPost("/api/Attachment/Req_UploadLogo", (HttpRequest r) =>
{
    var account = SignedIn(r);
    return account == null || string.IsNullOrEmpty((string)account["SubDomain"])
        ? Answer(false, new { address = "" }, "未登录")
        : Answer(true, new { address = "/images/" + ((string)account["SubDomain"]).Split('.')[0] + "/common/" });
});
app.MapPost("/api/CommonApi/Req_GetCurrentVersion", () => Answer(true, (string)data["Version"]));
app.MapGet("/update/update.zip", () =>
{
    var zip = new MemoryStream();
    ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "update"), zip);
    return Results.File(zip.ToArray(), "application/zip", "update.zip");
});
app.MapPost("/api/ThirdParty/QQLoginCallBack", async (HttpRequest r) =>
{
    var account = AccountBy("Code", (await Form(r))["code"]);
    if (account == null)
    {
        return Answer(false, null, "QQ授权失败");
    }
    var needBind = string.IsNullOrEmpty((string)account["Token"]);
    return Answer(true, new { NeedBind = needBind, UserId = (string)account["UserId"], OpenId = (string)account["OpenId"], Token = needBind ? null : (string)account["Token"] });
});
app.MapPost("/api/OrganizationApi/Req_GetOrgParamByDomain", async (HttpRequest r) =>
{
    string domain = (await Form(r))["domain"];
    var param = domain == null ? null : data["OrgParams"][domain];
    return Results.Json(new { Return_Code = param == null ? 0 : 1, data = param, Return_Msg = param == null ? "未知的域名" : "" });
});

app.Run();
