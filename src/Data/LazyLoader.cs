/*
 * Loads JSON objects from one resource file only when first asked for by key, then keeps them in
 * memory. The constructor reads a map whose property names are integer keys and whose values are
 * [offset, length] pairs; the indexer uses that pair to read just that slice of the file,
 * deserializes it, calls onLoad and caches the result.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Debug = System.Diagnostics.Debug;

namespace Data {
	public class LazyLoader {
		class StreamPosition {
			public int Offset, Length;
		}
		
		private Type objectType;
		protected JsonSerializer serializer;
		private Action<object> onLoad;
		private string fileName;
		/// <summary>
		/// Key to the slice of the file holding that object.
		/// </summary>
		private Dictionary<int, StreamPosition> streamPositions;
		/// <summary>
		/// Objects already loaded or added by hand; Loaded enumerates only these.
		/// </summary>
		private Dictionary<int, object> fulls = new Dictionary<int, object>();
		private Stopwatch stopWatch = new Stopwatch();

		public LazyLoader(string fileName, JsonReader jrMap, Action<object> onLoad, Type objectType, params JsonConverter[] converters) {
			this.objectType = objectType;
			this.onLoad = onLoad;
			this.fileName = fileName;
			serializer = new JsonSerializer();
			foreach (JsonConverter converter in converters) {
				serializer.Converters.Add(converter);
			}

			JObject obj = (JObject)JObject.ReadFrom(jrMap);
			streamPositions = new Dictionary<int, StreamPosition>();
			foreach (JProperty property in obj.Properties()) {
				int key = int.Parse(property.Name);
				int offset = ((JArray)property.Value)[0].Value<int>();
				int length = ((JArray)property.Value)[1].Value<int>();
				streamPositions.Add(key, new StreamPosition() { Offset = offset, Length = length });
			}
		}

		public IEnumerable<object> Loaded {
			get { return fulls.Values; }
		}
		
		public object this[int i] {
			get {
				object o;
				// A key missing from the map returns null and is not cached, so each such lookup
				// checks again.
				if (!fulls.TryGetValue(i, out o)) {
					stopWatch.Reset();
					stopWatch.Start();
					if (!streamPositions.ContainsKey(i)) {
						return null;
					}
					string jsonObjectString = null;
					using (Stream stream = EditorParsedData.S.GetResourceStream(fileName)) {
						int offset = streamPositions[i].Offset;
						int bufferLength = streamPositions[i].Length;
						// Offset is used as a byte position in the stream while Length is counted
						// in UTF-8 characters read after it.
						stream.Seek(offset, SeekOrigin.Begin);
						TextReader tr = new StreamReader(stream, System.Text.Encoding.UTF8);
						char[] jsonObjectChars = new char[bufferLength];
						tr.ReadBlock(jsonObjectChars, 0, bufferLength);
						jsonObjectString = new string(jsonObjectChars);
					}
					o = serializer.Deserialize(new JsonTextReader(new StringReader(jsonObjectString)), objectType);
					if (onLoad != null) {
						onLoad(o);
					}
					fulls.Add(i, o);
					stopWatch.Stop();
				}
				return o;
			}
		}

		/// <summary>
		/// Puts an object in the cache without reading the file; Dictionary.Add throws if the key
		/// is already cached.
		/// </summary>
		public void Add(int key, object val) {
			fulls.Add(key, val);
		}

		/// <summary>
		/// Drops only the cached copy, so a key still in the map is read from the file again on the
		/// next lookup.
		/// </summary>
		public void Remove(int key) {
			fulls.Remove(key);
		}
	}
}
