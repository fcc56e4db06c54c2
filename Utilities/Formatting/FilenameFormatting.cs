using System.IO;
using System.Linq;

namespace Utilities.Formatting
{
    /// <summary>
    /// Makes names for new files.
    /// </summary>
    public static class FilenameFormatting
    {
        /// <summary>
        /// The full path for a new file of that name in the folder: characters no file name may hold
        /// are removed, and while a file of that name exists " (2)", " (3)", ... is added before the
        /// extension.
        /// </summary>
        public static string EnsureValidFileName(this string folder, string fileName)
        {
            string name = new string(fileName.Where(x => !Path.GetInvalidFileNameChars().Contains(x)).ToArray());
            string path = Path.Combine(folder, name);

            for (int i = 2; File.Exists(path); i++)
            {
                path = Path.Combine(folder, string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name)));
            }

            return path;
        }
    }
}
