/*
 * Sets which attacks a shield covers from its item type after base loading: a general shield
 * covers all, an energy shield guns, an anti-missile shield rockets.
 */
namespace Items {
	/// <summary>
	/// Shield is device permanently improving ship's defence.
	/// </summary>
	public class Shield : Item {
		public enum DefenceTypes { All, Rockets, Guns }
		public DefenceTypes DefenceType { get; private set; }

		public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t) {
			base.LoadFromEditorData(t);
			// Any other item type leaves DefenceType at its default, All.
			switch(Type) {
				case ItemType.Shield: DefenceType = DefenceTypes.All; break;
				case ItemType.EnergoShield: DefenceType = DefenceTypes.Guns; break;
				case ItemType.AntiMissileShield: DefenceType = DefenceTypes.Rockets; break;
			}
		}
	}
}
