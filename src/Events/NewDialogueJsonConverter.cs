/*
 * Reads a JSON array of phrase objects into a Dialogue, turning each element's position id, NPC id
 * and text into a DialoguePhrase. The position id is looked up among the DialogPosition entries: a
 * match whose code is "left" gives Left, and any other code gives Right. Writing always throws, so
 * this converter only deserializes.
 */
using System;
using System.Linq;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events
{
    public class NewDialogueJsonConverter : JsonConverter
    {
        public NewDialogueJsonConverter()
        {
        }

        public override bool CanConvert(Type objectType) => objectType == typeof(Dialogue);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var dialog = new Dialogue();
            var dialogPhrases = JArray.Load(reader);
            // Any failure (a non-object element, a missing key or a bad position lookup) is
            // logged, and the dialogue is returned holding only the phrases added before the
            // failing element.
            try
            {
                for (var i = 0; i < dialogPhrases.Count; i++)
                {
                    var phrase = (JObject)dialogPhrases[i];
                    var sideId = phrase["window.persPosition.number.1"]["id"].Value<int>();                    
                    // Single throws unless exactly one DialogPosition entry has this id, which
                    // sends control to the catch below.
                    var side = EditorParsedData.S.DialogPosition.PropertyValues().Single(a => a["id"].Value<int>() == sideId)["code"].Value<string>() == "left" ? DialogueSide.Left : DialogueSide.Right;
                    var npcId = phrase["window.npcs.number.1"]["id"].Value<int>();
                    var text = phrase["textarea.tstring.1"].Value<string>();
                    dialog.Phrases.Add(new DialoguePhrase
                    {
                        Side = side,
                        Text = text, 
                        NPCID = npcId
                    });
                }
            }
            catch (Exception ex)
            {
                Log.PrintError($"Can't load dialogue: {dialogPhrases}\r\n{ex}");
            }
            return dialog;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
