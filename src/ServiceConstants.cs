using System.Configuration;

namespace FileBackup
{
    internal static class ServiceConstants
    {
        internal static string hd()
        {
            return ConfigurationManager.AppSettings["ServiceUrl"];
        }
    }
}
