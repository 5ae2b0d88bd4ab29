/*
 * Returns the ServiceUrl app setting from the program's configuration file, or null when it is
 * unset.
 */
using System.Configuration;

namespace FileBackup
{
    internal static class ServiceConstants
    {
        internal static string ServiceUrl()
        {
            return ConfigurationManager.AppSettings["ServiceUrl"];
        }
    }
}
