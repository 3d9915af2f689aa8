/*
 * Has headless Chromium render the page at htmlWidth by htmlHeight into a screenshot, then
 * stretches that onto a new imgWidth by imgHeight bitmap that the caller must dispose. The scratch
 * folder is removed afterwards, even when a step fails.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;

namespace Solrania.WebUI
{
    /// <summary>
    /// 网页转图片：由无界面的Chromium截图
    /// </summary>
    public static class HtmlToImg
    {
        public static Bitmap GetHtmlToImg(string url, int htmlWidth, int htmlHeight, int imgWidth, int imgHeight)
        {
            // Each call gets its own random folder for both the browser profile and the
            // screenshot, so concurrent calls share neither.
            var workDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(workDir);
            try
            {
                var shot = Path.Combine(workDir, "shot.png");
                var info = new ProcessStartInfo("chromium", "--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update --disable-sync"
                    + " --user-data-dir=\"" + workDir + "\" --screenshot=\"" + shot + "\" --window-size=" + htmlWidth + "," + htmlHeight + " \"" + url + "\"")
                {
                    UseShellExecute = false
                };
                using (var process = Process.Start(info))
                {
                    // After 60 seconds the code goes on anyway, and if no screenshot was written,
                    // FromFile throws.
                    process.WaitForExit(60000);
                }
                // Image.FromFile locks the file until it is disposed. This using ends before the
                // finally block deletes the folder.
                using (var page = Image.FromFile(shot))
                {
                    var bitmap = new Bitmap(imgWidth, imgHeight);
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.DrawImage(page, 0, 0, imgWidth, imgHeight);
                    }
                    return bitmap;
                }
            }
            finally
            {
                Directory.Delete(workDir, true);
            }
        }
    }
}
