using Newtonsoft.Json.Linq;

/// <summary>
/// Text by key from the localizationStrings data (Data.EditorParsedData.S.LocalizationStrings).
/// Keys are dotted ("Fitting.EmptySlot"): a key is looked up as written first, then as a path
/// through nested objects. A key with no text comes back as the key itself.
/// </summary>
public class Localization
{
    private static Localization instance;

    public static Localization Instance
    {
        get
        {
            if (instance == null)
                instance = new Localization();
            return instance;
        }
    }

    public static string L(string key)
    {
        return Instance.Get(key);
    }

    public string Get(string key)
    {
        var strings = Data.EditorParsedData.S != null ? Data.EditorParsedData.S.LocalizationStrings : null;
        if (strings == null || key == null)
            return key;

        JToken token = strings[key];
        if (token == null)
        {
            token = strings;
            foreach (var part in key.Split('.'))
            {
                var obj = token as JObject;
                token = obj != null ? obj[part] : null;
                if (token == null)
                    break;
            }
        }
        return token != null && token.Type == JTokenType.String ? (string)token : key;
    }
}
