/*
 * Loads a rocket launcher's attack sound and model name from editor JSON, and ties the player's
 * attack belt capacity to whether the launcher is equipped.
 */
using Newtonsoft.Json.Linq;

namespace Items {
	/// <summary>
	/// Launcher is device from which rockets are launched.
	/// </summary>
	public class Launcher : Item {
		[Stat("ammo")] public int Capacity { get; private set; }
		[Stat("numberOfRockets")] public int NumShots { get; private set; }
		public string GraphicsModel { get; private set; }
		public string soundAttack;

		public override void LoadFromEditorData(JToken t) {
			base.LoadFromEditorData(t);
			soundAttack = t["soundAttack"].ValueDefaultIfNull<string>();
			if(t["model"] != null) {
				// The model path is kept without its .prefab suffix; with no model key it stays
				// unset.
				GraphicsModel = Useful.removeStringPostfix(t["model"].Value<string>(), ".prefab");
			}
		}

		public override void OnPostUnequip() {
			// The belt is emptied and its capacity zeroed before base handling; on equip the
			// capacity is set first so that AutoFill has room to fill.
			PlayerContext.S.AttackBelt.Clear();
			PlayerContext.S.AttackBelt.Capacity = 0;
			base.OnPostUnequip();
		}

		public override void OnPostEquip(int invid) {
			PlayerContext.S.AttackBelt.Capacity = Capacity;
			PlayerContext.S.AttackBelt.AutoFill();
			base.OnPostEquip(invid);
		}
	}
}
