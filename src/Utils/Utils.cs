/*
 * Shared helpers for HTTP text sent with the launcher's user agent, file attribute flags,
 * byte-size formatting and marker extraction. GetHTTP reads a whole body, while callers of
 * GetHTTPStreamReader dispose the reader themselves.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace JalleLor.Utils
{
    public static class Utils
    {
        private static readonly string[] sizeUnits = { "Б", "КБ", "МБ", "ГБ" };

        public static string GetHTTP(string url)
        {
            using(var reader = GetHTTPStreamReader(url))
            {
                return reader.ReadToEnd();
            }
        }

        public static StreamReader GetHTTPStreamReader(string url)
        {
            using(var client = new WebClient())
            {
                client.Headers.Add(HttpRequestHeader.UserAgent, LauncherConfigs.userAgent);
                // The WebClient is disposed here, but the opened stream stays readable; an error
                // status makes OpenRead throw WebException.
                return new StreamReader(client.OpenRead(url), Encoding.UTF8);
            }
        }

        public static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        public static string GetSize(long bytes)
        {
            double size = bytes;
            var unit = 0;
            // Stops at ГБ: 3 GiB divides three times to "3 ГБ", and 2048 GiB also stops there as
            // "2048 ГБ".
            while(size >= 1024 && unit < sizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return size.ToString("0.##") + " " + sizeUnits[unit];
        }

        public static string Between(string text, string start, string end)
        {
            var from = text.IndexOf(start, StringComparison.Ordinal);
            if(from < 0)
                return string.Empty;
            from += start.Length;

            // Searching for end starts after start, so an earlier end is skipped.
            var to = text.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? string.Empty : text.Substring(from, to - from);
        }
    }
}
