using System;
using System.Collections.Generic;
using System.IO;

namespace FileBackup
{
    static class BackupRuntime
    {
        /// <summary>
        /// For each component, picks the records whose path field equals the component's Path and
        /// copies each through one shared CopyJob, so the returned log holds the lines from every
        /// copy in order, or is null when nothing was logged.
        /// </summary>
        internal static string UpdateComponents(IEnumerable<ComponentManifest> components, List<Dictionary<string, dynamic>> files, string targetDirectory)
        {
            var job = new CopyJob { targetDirectory = targetDirectory };
            foreach (var component in components)
            {
                var matcher = new FileMatcher { SourceFile = component };
                // FindAll builds a new list, so the records list is left unchanged.
                foreach (var file in files.FindAll(matcher.Matches))
                {
                    job.CopyWithRetry(file);
                }
            }
            return job.log;
        }

        private sealed class FileMatcher
        {
            public ComponentManifest SourceFile;

            /// <summary>
            /// A record lacking the key throws KeyNotFoundException from the dictionary indexer.
            /// </summary>
            internal bool Matches(Dictionary<string, dynamic> record)
            {
                return record[StringResolver.de(9603)].Equals(SourceFile.Path);
            }
        }

        private sealed class CopyJob
        {
            /// <summary>
            /// The count lives on the instance and starts again for each record.
            /// </summary>
            public int attempts;
            public string targetDirectory;
            public string log;

            /// <summary>
            /// Runs at most 101 passes (attempts is checked with &lt;= 100 before each increment).
            /// Each pass calls SetTarget and measures the file at targetDirectory joined with the
            /// record's path, returning at once if that file is absent.
            /// </summary>
            internal void CopyWithRetry(Dictionary<string, dynamic> record)
            {
                long size = -1;
                attempts = 0;

                // Sizes are compared as decimal strings, and size starts at -1, so a record whose
                // expected size is "0" enters the loop too.
                while (record[StringResolver.de(9843)] != "" + size && record[StringResolver.de(9803)] != StringResolver.de(10024) && attempts <= 100)
                {
                    attempts++;
                    var target = Path.Combine(targetDirectory, record[StringResolver.de(9603)]);
                    FileHelper.SetTarget(record[StringResolver.de(9803)], record[StringResolver.de(9603)], targetDirectory);
                    if (!File.Exists(target)) return;
                    size = new FileInfo(target).Length;
                    // For example, an expected "2048" and a measured length of 2048 give "2048" ==
                    // "2048", so the copy runs and the while check then ends the loop.
                    if (record[StringResolver.de(9843)] == "" + size)
                    {
                        try
                        {
                            FileHelper.Delete(record[StringResolver.de(9603)]);
                            var source = FileHelper.ReadPath(record[StringResolver.de(9603)]);
                            // File.Copy without overwrite throws if the destination exists, hence
                            // the delete first.
                            if (File.Exists(source))
                            {
                                File.Delete(source);
                            }
                            File.Copy(target, source);
                            log += string.Format(StringResolver.de(9854), DateTime.Now, record[StringResolver.de(9285)]);
                        }
                        catch (Exception ex)
                        {
                            // A failed copy is not retried, because the sizes already match and
                            // the loop ends.
                            ErrorLogger.Log(ex.Message, "BackupRuntime", "CopyWithRetry", false);
                        }
                    }
                }
            }
        }
    }
}
