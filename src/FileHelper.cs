/*
 * Puts downloaded files under a directory and deletes files by path. SetTarget builds the target
 * from a relative path, creates its folder, removes any old copy and then downloads the URL to it.
 * It logs any failure under FileHelper.SetTarget without rethrowing, so callers learn the outcome
 * only from whether the file exists.
 */
using System;
using System.IO;
using System.Net;

namespace FileBackup
{
    internal static class FileHelper
    {
        internal static void SetTarget(string url, string path, string directory)
        {
            var target = Path.Combine(directory, path);
            try
            {
                // For path "lib/B.dll" under directory D, this creates D/lib.
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // A failed fetch must leave no target, not one from an earlier attempt.
                File.Delete(target);
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, target);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Log(ex.Message, "FileHelper", "SetTarget", false);
            }
        }

        internal static string ReadPath(string path)
        {
            // A relative path resolves against the current working directory.
            return Path.GetFullPath(path);
        }

        internal static void Delete(string path)
        {
            var source = ReadPath(path);
            if (File.Exists(source))
            {
                File.Delete(source);
            }
        }
    }
}
