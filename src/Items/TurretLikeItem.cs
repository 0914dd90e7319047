/*
 * Abstract base for turret-like items that, after base loading, stores the editor data "model"
 * string, passed through removeStringPostfix with ".prefab", as GraphicsModel.
 */
using UnityEngine.Serialization;

using Util = Useful;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Items
{

	public abstract class TurretLikeItem: Item
	{
		public string GraphicsModel {get; private set;}

		public override void LoadFromEditorData(JToken t)
		{
			base.LoadFromEditorData(t);
			//set gfx source
			GraphicsModel = Util.removeStringPostfix(t["model"].Value<string>(), ".prefab");
		}
	}
}
