// Stands in for the OAuth 1.0a helper (OAuth.Manager) that TwitterPlugin signs its requests with.
// It keeps the consumer and token keys and builds real HMAC-SHA1 "Authorization: OAuth ..." headers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
    public class Manager
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public Manager()
        {
            parameters["callback"] = "oob";
            parameters["consumer_key"] = string.Empty;
            parameters["consumer_secret"] = string.Empty;
            parameters["token"] = string.Empty;
            parameters["token_secret"] = string.Empty;
            parameters["verifier"] = string.Empty;
            NewRequest();
        }

        /// <summary>
        /// An OAuth value by name without its "oauth_" prefix: consumer_key, consumer_secret,
        /// token, token_secret, callback, verifier, nonce, timestamp.
        /// </summary>
        public string this[string name]
        {
            get { return parameters.ContainsKey(name) ? parameters[name] : null; }
            set { parameters[name] = value; }
        }

        /// <summary>
        /// A fresh nonce and timestamp for the next request.
        /// </summary>
        public void NewRequest()
        {
            parameters["nonce"] = Guid.NewGuid().ToString("N");
            parameters["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        /// <summary>
        /// For the PIN step: the request carries the verifier instead of a callback.
        /// </summary>
        public void RemoveCallbackAndAddPin(string pin)
        {
            parameters.Remove("callback");
            parameters["verifier"] = pin;
        }

        public void RemoveVerifier()
        {
            parameters.Remove("verifier");
        }

        /// <summary>
        /// The header for a request with a new nonce and timestamp.
        /// </summary>
        public string GenerateAuthzHeader(string url, string method)
        {
            NewRequest();
            return GetAuthorizationHeader(url, method);
        }

        /// <summary>
        /// The header for a request with the current nonce and timestamp. Query parameters of url
        /// are signed with the OAuth ones.
        /// </summary>
        public string GetAuthorizationHeader(string url, string method)
        {
            var oauth = new SortedDictionary<string, string>(StringComparer.Ordinal);
            foreach (var name in new[] { "callback", "consumer_key", "nonce", "timestamp", "token", "verifier" })
            {
                string value = this[name];
                if (!string.IsNullOrEmpty(value))
                {
                    oauth["oauth_" + name] = value;
                }
            }
            oauth["oauth_signature_method"] = "HMAC-SHA1";
            oauth["oauth_version"] = "1.0";

            string baseUrl = url;
            var signed = new List<KeyValuePair<string, string>>();
            foreach (var pair in oauth)
            {
                signed.Add(new KeyValuePair<string, string>(UrlEncode(pair.Key), UrlEncode(pair.Value)));
            }
            int query = url.IndexOf('?');
            if (query >= 0)
            {
                baseUrl = url.Substring(0, query);
                foreach (var part in url.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = part.IndexOf('=');
                    string name = eq < 0 ? part : part.Substring(0, eq);
                    string value = eq < 0 ? string.Empty : part.Substring(eq + 1);
                    signed.Add(new KeyValuePair<string, string>(UrlEncode(Uri.UnescapeDataString(name)), UrlEncode(Uri.UnescapeDataString(value))));
                }
            }
            string normalized = string.Join("&", signed
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            string signatureBase = method.ToUpperInvariant() + "&" + UrlEncode(baseUrl) + "&" + UrlEncode(normalized);
            string key = UrlEncode(this["consumer_secret"] ?? string.Empty) + "&" + UrlEncode(this["token_secret"] ?? string.Empty);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                oauth["oauth_signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }

            return "OAuth " + string.Join(", ", oauth.Select(p => UrlEncode(p.Key) + "=\"" + UrlEncode(p.Value) + "\""));
        }

        /// <summary>
        /// Percent-encodes the UTF-8 bytes of value, all but letters, digits and - . _ ~ (RFC 3986).
        /// </summary>
        public static string UrlEncode(string value)
        {
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~')
                {
                    result.Append(c);
                }
                else
                {
                    result.Append('%').Append(b.ToString("X2"));
                }
            }
            return result.ToString();
        }
    }
}
