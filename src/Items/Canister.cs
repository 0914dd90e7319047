using static BeltInventory;
using Items;
using Newtonsoft.Json.Linq;

namespace Items
{
	/// <summary>
	/// Canister equipment restores fuel of the player.
	/// </summary>
	class Canister : Item, IUsable
	{
		private Usable usable;

		Usable IHasTrait<Usable>.Trait
		{
			get { return usable; }
		}

		[StatAttribute("fuel")]
		public int RestoreAmount { get; private set; }
	    
	    public void Use(InventoryBagReference bref)
	    {
			if (bref != null)
			{
				--bref.Amount;
			}
			// Casting to PlayerContext means an enemy-owned canister throws here.
			usable.Use();
			((PlayerContext)Context).RestoreFuel(RestoreAmount);

		}

		public CanUseStatus CanUse()
		{
			return usable.CanUse();
		}

		public override void LoadFromEditorData(JToken t)
		{
			base.LoadFromEditorData(t);
			usable = new Usable(this, 0, true);
		}
	}
}
