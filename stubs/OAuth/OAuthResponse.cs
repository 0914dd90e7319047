// Stands in for the OAuth helper's OAuthResponse: the "name=value&name=value" text of a token
// answer, read by name.
using System;
using System.Collections.Generic;

namespace OAuth
{
    public class OAuthResponse
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public OAuthResponse(string text)
        {
            foreach (var part in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                {
                    values[part.Substring(0, eq)] = Uri.UnescapeDataString(part.Substring(eq + 1));
                }
            }
        }

        /// <summary>
        /// The value of name, or null when the answer has none.
        /// </summary>
        public string this[string name]
        {
            get
            {
                string value;
                return values.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
