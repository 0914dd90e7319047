using UnityEngine;
using Newtonsoft.Json.Linq;

namespace Items {
	// Note: NOT "Artifact"
	/// <summary>
	/// Artifact is activable device which gives temporary ship parameters bonus.
	/// It will not activate in battle, for example, If its boni are already valid.
	/// </summary>
	public class NewArtifact : Item, IUsable {
		[Stat("actionTime")] public float Duration { get; private set; }

		Usable usable;
		Usable IHasTrait<Usable>.Trait { get { return usable; } }
		public void Use(BeltInventory.InventoryBagReference bref) {
			if (bref != null) bref.Amount--;
			usable.Use();
			// Buffs are activated through the player context, even when another context owns the
			// item.
			PlayerContext.S.ArtifactBuffs.Activate(this);
			EventsManager.S.ArtifactUsed(TemplateID);
		}
		public CanUseStatus CanUse() {
			// Activation is refused while ArtifactBuffs reports that this artifact cannot be
			// activated, before the usual use check.
			if(!PlayerContext.S.ArtifactBuffs.CanActivate(this))
				return new CanUseStatus {
					Type = CanUseStatus.SType.GenericCantUse
				};
			return usable.CanUse();
		}

		public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t) {
			base.LoadFromEditorData(t);
			usable = new Usable(this);
		}
	}
}
