namespace Utilities.Formatting
{
    /// <summary>
    /// Shortens texts to a length limit.
    /// </summary>
    public static class StringFormatting
    {
        /// <summary>
        /// The first maxLength characters of the text; a shorter text, or null, is returned as it is.
        /// </summary>
        public static string Truncate(string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }
    }
}
