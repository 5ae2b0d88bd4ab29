/*
 * Appends one line per error to error.log beside the program, in the form "time source.method:
 * message", and echoes only the message to the console when show is true.
 */
using System;
using System.IO;

namespace FileBackup
{
    internal static class ErrorLogger
    {
        internal static void Log(string message, string source, string method, bool show)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log"),
                string.Format("{0} {1}.{2}: {3}{4}", DateTime.Now, source, method, message, Environment.NewLine));
            if (show)
            {
                Console.WriteLine(message);
            }
        }
    }
}
