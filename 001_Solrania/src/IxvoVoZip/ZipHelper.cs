/*
 * Packs the files under chosen folders into a new zip, naming each entry by its path below a
 * source folder, and unpacks a zip onto a folder, overwriting files. Neither method keeps state
 * between calls.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace IxvoVoZip
{
    /// <summary>
    /// 压缩与解压
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// 把includeFolders下的所有文件压缩到zipPath（已有则覆盖），文件名为相对sourceDir的路径；不存在的目录跳过
        /// </summary>
        public static void ZipFiles(string sourceDir, string zipPath, List<string> includeFolders)
        {
            // Entry names are cut from each full path at this length, so every folder must lie
            // under sourceDir; e.g. root /site and file /site/bin/a.dll give the entry bin/a.dll.
            var root = Path.GetFullPath(sourceDir);
            // File.Create empties an existing zip, and the archive is only complete once it is
            // disposed at the end of this block.
            using (var zip = new ZipArchive(File.Create(zipPath), ZipArchiveMode.Create))
            {
                foreach (var folder in includeFolders)
                {
                    if (!Directory.Exists(folder))
                    {
                        continue;
                    }
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                    {
                        var name = Path.GetFullPath(file).Substring(root.Length).TrimStart('/', '\\').Replace('\\', '/');
                        zip.CreateEntryFromFile(file, name);
                    }
                }
            }
        }

        /// <summary>
        /// 解压到targetDir，已有文件覆盖；失败返回false
        /// </summary>
        public static bool UnZip(string zipPath, string targetDir)
        {
            try
            {
                using (var zip = ZipFile.OpenRead(zipPath))
                {
                    foreach (var entry in zip.Entries)
                    {
                        var target = Path.Combine(targetDir, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        // A folder entry has an empty Name, so for it only the folder is made.
                        if (entry.Name != "")
                        {
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
                return true;
            }
            catch (System.Exception)
            {
                // Entries extracted before the failure stay on disk.
                return false;
            }
        }
    }
}
