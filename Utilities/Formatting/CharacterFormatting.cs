using System.Linq;

namespace Utilities.Formatting
{
    /// <summary>
    /// Cleans user text that ends up in folder names and search patterns.
    /// </summary>
    public static class CharacterFormatting
    {
        /// <summary>
        /// Characters no folder name may hold. The backslash stays: patterns use it to separate folders.
        /// </summary>
        private static readonly char[] m_ForbiddenFolderCharacters = { '<', '>', ':', '"', '/', '|', '?', '*' };

        /// <summary>
        /// Removes the forbidden folder characters but keeps the wildcards '*' and '?', and trims the result when asked.
        /// </summary>
        public static string RemoveForbiddenFolderCharactersExceptWildCard(string text, bool trim)
        {
            return RemoveCharacters(text, m_ForbiddenFolderCharacters.Where(x => x != '*' && x != '?').ToArray(), trim);
        }

        /// <summary>
        /// Removes the forbidden folder characters, and trims the result when asked.
        /// </summary>
        public static string RemoveForbiddenFolderCharacters(string text, bool trim)
        {
            return RemoveCharacters(text, m_ForbiddenFolderCharacters, trim);
        }

        private static string RemoveCharacters(string text, char[] forbidden, bool trim)
        {
            if (text == null)
            {
                return null;
            }

            string result = new string(text.Where(x => !char.IsControl(x) && !forbidden.Contains(x)).ToArray());

            return trim ? result.Trim() : result;
        }
    }
}
