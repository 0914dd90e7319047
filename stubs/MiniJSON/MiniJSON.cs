// Stands in for the MiniJSON helper that the Google Play billing code (src/Unibill) uses: objects
// decode to Hashtable, arrays to ArrayList, numbers to double, and encoding writes any of these
// back. The parsing and writing is handed on to Newtonsoft.Json.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MiniJSON
{
    /// <summary>
    /// Returns null when the text is not valid JSON.
    /// </summary>
    public static object jsonDecode(string json)
    {
        if (json == null) return null;
        try
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToPlain(JToken.ReadFrom(reader));
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static string jsonEncode(object json)
    {
        return JsonConvert.SerializeObject(json);
    }

    private static object ToPlain(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (var property in (JObject)token)
                {
                    table[property.Key] = ToPlain(property.Value);
                }
                return table;
            case JTokenType.Array:
                var list = new ArrayList();
                foreach (var item in (JArray)token)
                {
                    list.Add(ToPlain(item));
                }
                return list;
            case JTokenType.Integer:
            case JTokenType.Float:
                return token.Value<double>();
            case JTokenType.Boolean:
                return token.Value<bool>();
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                return token.ToString();
        }
    }
}
