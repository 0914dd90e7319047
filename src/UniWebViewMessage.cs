/*
 * Parses a URL-style message string into a scheme, a path and query arguments. A message without
 * :// is logged as an error and leaves scheme, path and args unset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct UniWebViewMessage
{
    public string rawMessage { get; private set; }
    public string scheme { get; private set; }
    public string path { get; private set; }
    public Dictionary<string, string> args { get; private set; }

    /// <summary>
    /// Chaining to this() first sets every auto-property to its default, which lets the early
    /// return below leave them null.
    /// </summary>
    public UniWebViewMessage(string rawMessage) : this()
    {
        this.rawMessage = rawMessage;
        string[] schemeParts = rawMessage.Split(new string[] { "://" }, StringSplitOptions.None);
        if (schemeParts.Length < 2)
        {
            Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
            return;
        }

        scheme = schemeParts[0];

        string pathAndQuery = string.Empty;
        for (int i = 1; i < schemeParts.Length; i++)
            pathAndQuery += schemeParts[i];

        string[] pathParts = pathAndQuery.Split('?');
        path = pathParts[0];
        args = new Dictionary<string, string>();

        if (pathParts.Length > 1)
        {
            foreach (string pair in pathParts[1].Split('&'))
            {
                string[] keyValue = pair.Split('=');
                // Pairs without = are skipped, and only the text between the first two = becomes
                // the value. A later duplicate key overwrites an earlier one, and keys are not
                // unescaped.
                if (keyValue.Length > 1)
                    args[keyValue[0]] = WWW.UnEscapeURL(keyValue[1]);
            }
        }
    }
}
