// Stand-in for the program's hidden string table, which is not in the project: de(id) gives the
// id back as its decimal text and decodes nothing.
namespace FileBackup
{
    internal static class StringResolver
    {
        internal static string de(int id)
        {
            return id.ToString();
        }
    }
}
