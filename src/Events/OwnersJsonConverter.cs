/*
 * Builds an ObjectTypeAndId array from JSON whose entries sit under the "arr.special.1" key. That
 * key is read either from a plain object or from the first object of a wrapping array.
 */
using System;

using UnityEngine;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace Events
{
	class OwnersJsonConverter : JsonConverter
	{
		public OwnersJsonConverter() : base() {}
		
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ObjectTypeAndId[]);
		}
		
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JArray arr;

			// With an array wrapper, an empty array gives null and only the first element's key is
			// read; any later elements are ignored.
			if (reader.TokenType == JsonToken.StartArray)
			{
				JArray arrOfObjects = JArray.Load(reader);
				
				if (arrOfObjects.Count == 0)
					return null;

				arr = (JArray) arrOfObjects[0]["arr.special.1"];
			}
			else
			{
				JObject obj = JObject.Load(reader);
				arr = (JArray) obj["arr.special.1"];
			}
			
			ObjectTypeAndId[] ret = new ObjectTypeAndId[arr.Count];
			
			// Each entry goes back through the calling serializer, so converters registered on it
			// also apply to ObjectTypeAndId.
			for (int i = 0;i < arr.Count; ++i)
				ret[i] = serializer.Deserialize<ObjectTypeAndId>(arr[i].CreateReader());
			
			return ret;
		}
		
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotImplementedException();
		}
	}
}
