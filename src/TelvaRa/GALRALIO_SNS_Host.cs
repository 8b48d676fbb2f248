using System;

namespace TelvaRa
{
    /// <summary>
    /// Base address the fixed SNS hosts are sent to instead (e.g. "http://127.0.0.1:8470").
    /// Empty keeps the URLs as written.
    /// </summary>
    public class GALRALIO_SNS_Host
    {
        public static string BaseURL = string.Empty;

        public static string URL(string url)
        {
            if (BaseURL == null || BaseURL.Equals(""))
            {
                return url;
            }

            //Keep the path and query, replace scheme and host.
            return BaseURL.TrimEnd('/') + url.Substring(url.IndexOf('/', url.IndexOf("//") + 2));
        }
    }
}
