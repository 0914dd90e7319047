using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Items {
	/// <summary>
	/// Minerals are loot from asteroids and some other targets.
	/// </summary>
	class Minerals : Item {
		public string GraphicsModel { get; private set; }
		public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t) {
			base.LoadFromEditorData(t);
			// Unlike other items, "model" is required here, and the .prefab suffix is removed.
			GraphicsModel = Useful.removeStringPostfix(t["model"].Value<string>(), ".prefab");
		}
	}
}
