using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads and writes an enum by name like StringEnumConverter, with the prefix that the enum's
/// EnumMemberPrefixAttribute names: "task.killEnemies" reads as KillEnemies (the name's case is
/// ignored), and KillEnemies is written as "task.KillEnemies". A name without the prefix reads as
/// well.
/// </summary>
public class EnumMemberPrefixJsonConverter : StringEnumConverter
{
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        string prefix = GetPrefix(objectType);
        if (reader.TokenType == JsonToken.String && prefix != null)
        {
            string text = (string)reader.Value;
            if (text.StartsWith(prefix, StringComparison.Ordinal))
            {
                var stripped = new JTokenReader(new JValue(text.Substring(prefix.Length)));
                stripped.Read();
                return base.ReadJson(stripped, objectType, existingValue, serializer);
            }
        }
        return base.ReadJson(reader, objectType, existingValue, serializer);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        string prefix = value == null ? null : GetPrefix(value.GetType());
        if (prefix == null)
            base.WriteJson(writer, value, serializer);
        else
            writer.WriteValue(prefix + value);
    }

    private static string GetPrefix(Type type)
    {
        Type enumType = Nullable.GetUnderlyingType(type) ?? type;
        var attribute = enumType.GetCustomAttribute<EnumMemberPrefixAttribute>();
        return attribute == null ? null : attribute.Prefix;
    }
}
