using System;
using System.Linq;

namespace Utilities.Http
{
    /// <summary>
    /// Helpers for the HTTP requests of the parts.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// The url with the query made of the key, value pairs: BuildGetRequest("http://h/a", false,
        /// true, "uri", "file:///c") gives "http://h/a?uri=file%3A%2F%2F%2Fc". Keys and values are
        /// escaped when asked; a url that already holds a query is continued with '&amp;'.
        /// </summary>
        public static string BuildGetRequest(string url, bool escapeKeys, bool escapeValues, params string[] keyValuePairs)
        {
            if (keyValuePairs.Length % 2 != 0)
            {
                throw new ArgumentException("Every key needs a value");
            }

            if (keyValuePairs.Length == 0)
            {
                return url;
            }

            string query = string.Join("&", Enumerable.Range(0, keyValuePairs.Length / 2).Select(i =>
                (escapeKeys ? Uri.EscapeDataString(keyValuePairs[2 * i]) : keyValuePairs[2 * i]) + "=" +
                (escapeValues ? Uri.EscapeDataString(keyValuePairs[2 * i + 1] ?? string.Empty) : keyValuePairs[2 * i + 1])));

            return url + (url.Contains("?") ? "&" : "?") + query;
        }
    }
}
