using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Utilities.Http
{
    /// <summary>
    /// Builds request addresses and bodies, and reads parameters back from addresses.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// The address with the name/value pairs appended as its query. With addNoCacheParameter a
        /// parameter "_" holding the current ticks is added, so no cache answers the request; with
        /// encodeValues the values are URL-encoded.
        /// </summary>
        public static string BuildGetRequest(string url, bool addNoCacheParameter, bool encodeValues, params string[] nameValuePairs)
        {
            var query = new StringBuilder();
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                query.Append(query.Length == 0 ? string.Empty : "&").Append(nameValuePairs[i]).Append('=')
                    .Append(encodeValues ? Uri.EscapeDataString(nameValuePairs[i + 1] ?? string.Empty) : nameValuePairs[i + 1]);
            }
            if (addNoCacheParameter)
            {
                query.Append(query.Length == 0 ? string.Empty : "&").Append("_=").Append(DateTime.UtcNow.Ticks);
            }

            return query.Length == 0 ? url : url + (url.Contains("?") ? "&" : "?") + query;
        }

        /// <summary>
        /// A form body from name/value pairs.
        /// </summary>
        public static FormUrlEncodedContent BuildPostContent(string[] nameValuePairs)
        {
            var fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
            {
                fields.Add(new KeyValuePair<string, string>(nameValuePairs[i], nameValuePairs[i + 1]));
            }
            return new FormUrlEncodedContent(fields);
        }

        /// <summary>
        /// The URL-decoded value of the first parameter with the name in the address (after "?" or "&amp;",
        /// up to the next "&amp;" or "#"). Never null: a missing parameter, or a null or empty address,
        /// gives an empty string.
        /// </summary>
        public static string GetUrlParameter(string url, string name)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            int queryStart = url.IndexOf('?');
            if (queryStart < 0)
            {
                return string.Empty;
            }

            foreach (string parameter in url.Substring(queryStart + 1).Split('&', '#'))
            {
                int separator = parameter.IndexOf('=');
                string parameterName = separator < 0 ? parameter : parameter.Substring(0, separator);
                if (string.Equals(Uri.UnescapeDataString(parameterName), name, StringComparison.OrdinalIgnoreCase))
                {
                    return separator < 0 ? string.Empty : Uri.UnescapeDataString(parameter.Substring(separator + 1));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Sends a PATCH request, which HttpClient has no method for on .NET Framework.
        /// </summary>
        public static Task<HttpResponseMessage> PatchAsync(this HttpClient httpClient, string requestUri, HttpContent content)
        {
            return httpClient.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content });
        }
    }
}
