/*
 * Holds the parts of a web request: URL, body, method and a header dictionary. The constructor
 * parses the header from multi-line text. Each line is split at its first colon into a name and a
 * value, and blank or whitespace-only text leaves Header null.
 */
using System.Collections.Generic;
using BackendService.Contracts.Enums.RunProgramSettings;
using GalaSoft.MvvmLight;

namespace Helpers
{
    public class WebRequestInfo
    {
        public string Url { get; }
        public Dictionary<string, string> Header { get; }
        public string Body { get; }
        public WebRequestMethodType Method { get; }

        private Dictionary<string, string> ParseWebRequestHeader(string headerKeyValuePairsAsText)
        {
            Dictionary<string, string> header = null;

            if (!string.IsNullOrEmpty(headerKeyValuePairsAsText?.Trim()))
            {
                header = new Dictionary<string, string>();
                // Lines are split on Environment.NewLine, so on Windows text that uses only "\n"
                // stays a single line.
                string[] keyValuePairList = headerKeyValuePairsAsText.Split(new string[] { System.Environment.NewLine }, System.StringSplitOptions.None);

                foreach (string item in keyValuePairList)
                {
                    // Only the first colon splits, and nothing is trimmed: "Accept: text/html"
                    // gives key "Accept" and value " text/html". A line without a colon becomes a
                    // key with an empty value, and a blank line becomes the key "".
                    int pos = item.IndexOf(":");
                    string key = string.Empty;
                    string value = string.Empty;

                    if (pos == -1)
                    {
                        key = item;
                    }
                    else
                    {
                        key = item.Substring(0, pos);
                        value = item.Substring(pos + 1);
                    }

                    // When a name repeats, the later line's value replaces the earlier one.
                    if (header.ContainsKey(key))
                    {
                        header[key] = value;
                    }
                    else
                    {
                        header.Add(key, value);
                    }
                }
            }
            // The result is null, not empty, when the input is null, empty or whitespace.
            return header;
        }

        public WebRequestInfo(string url, string header, string body, WebRequestMethodType method)
        {
            Url = url;
            Header = ParseWebRequestHeader(header);
            Body = body;
            Method = method;
        }
    }
}
