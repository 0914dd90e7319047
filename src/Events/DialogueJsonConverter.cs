/*
 * Reads a Dialogue from a JSON array of phrase arrays, each holding side, NPC id and text in that
 * order. Writing is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Events
{
    public class DialogueJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Dialogue);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var arr = JArray.Load(reader);
            var value = new Dialogue();

            for (var i = 0; i < arr.Count; i++)
            {
                var phraseArr = (JArray)arr[i];
                // Entries with an empty side or NPC id are skipped, so ["", "12", "Hi"] adds no
                // phrase.
                if (string.IsNullOrEmpty(phraseArr[0].Value<string>()) || string.IsNullOrEmpty(phraseArr[1].Value<string>()))
                {
                    continue;
                }
                // Side is deserialized through the serializer so that its settings apply to the
                // enum value.
                var side = serializer.Deserialize<DialogueSide>(phraseArr[0].CreateReader());
                value.Phrases.Add(new DialoguePhrase
                    {
                        Side = side,
                        Text = (string)phraseArr[2],
                        NPCID = (int)phraseArr[1],
                    });
            }
            return value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Serializing a Dialogue with this converter always throws.
            throw new NotSupportedException();
        }
    }
}
