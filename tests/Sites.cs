/*
 * Shared by every class in the "sites" collection, so those tests run one after another against
 * one copy of the files. Each site is started and then polled until its probe page answers.
 * Dispose ends each process group, waits for it, and deletes the copy.
 */
using System.Diagnostics;
using Xunit;

// Starts both sites with the README's start command, on a copy of the project in a temporary
// folder, and stops them when the tests are done.
public sealed class Sites : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "sites-" + Guid.NewGuid().ToString("N"));
    public string Main => Path.Combine(Root, "001_Solrania/src/Solrania/WebUI");
    /// <summary>
    /// Redirects are not followed, so Location can be read. Cookies are not kept, so each
    /// Set-Cookie arrives raw and no request carries one.
    /// </summary>
    public readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromMinutes(3) };
    readonly List<Process> started = new();

    public Sites()
    {
        // Climbs from the test binaries until a folder holds start.sh. If it reaches the root
        // without finding one, GetDirectoryName returns null and Path.Combine throws.
        var source = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(source, "start.sh"))) source = Path.GetDirectoryName(source);
        foreach (var part in new[] { "001_Solrania", "002_portframe", "stubs" }) Copy(Path.Combine(source, part), Path.Combine(Root, part));
        File.Copy(Path.Combine(source, "start.sh"), Path.Combine(Root, "start.sh"));
        Start("001", "http://127.0.0.1:8001/_default.aspx");
        Start("002", "http://127.0.0.1:8002/default.aspx");
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
        foreach (var dir in Directory.GetDirectories(from))
            if (Path.GetFileName(dir) is not ("bin" or "obj")) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
    }

    void Start(string part, string probe)
    {
        // setsid gives the script its own process group, whose id is the started process id, so
        // Dispose can signal the whole group.
        started.Add(Process.Start(new ProcessStartInfo("setsid", $"bash {Root}/start.sh {part}") { RedirectStandardOutput = true }));
        // The output is drained so a full pipe cannot stall the script.
        started[^1].StandardOutput.BaseStream.CopyToAsync(Stream.Null);
        // Connection failures during startup come as AggregateException from Result, and the probe
        // retries every second for up to four minutes.
        for (var until = DateTime.Now.AddMinutes(4); DateTime.Now < until; Thread.Sleep(1000))
        {
            try
            {
                if (Http.GetAsync(probe).Result.IsSuccessStatusCode) return;
            }
            catch (AggregateException) { }
        }
        throw new TimeoutException(part + " did not start");
    }

    public string Get(string url) => Http.GetStringAsync("http://127.0.0.1:8001/" + url).Result;

    public string Post(string url, HttpContent content) => Http.PostAsync("http://127.0.0.1:8001/" + url, content).Result.Content.ReadAsStringAsync().Result;

    public string Post(string url, params (string, string)[] form) =>
        Post(url, new FormUrlEncodedContent(form.Select(p => new KeyValuePair<string, string>(p.Item1, p.Item2))));

    public void Dispose()
    {
        foreach (var p in started) Process.Start("kill", $"-TERM -- -{p.Id}").WaitForExit();
        foreach (var p in started) p.WaitForExit(20000);
        Directory.Delete(Root, true);
    }
}

[CollectionDefinition("sites")]
public class SitesCollection : ICollectionFixture<Sites> { }
