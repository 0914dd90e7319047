/*
 * Damages every ship on the opposing side when used, after spending one charge through the Usable
 * helper that CanUse also consults.
 */
using Items;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Items
{
	/// <summary>
	/// Describes Bomb equipment. Bombs damage ships periodically during the battle.
	/// </summary>
	public class Bomb : Item, IHasDamage, IUsable
	{

		private Usable usable;

		Usable IHasTrait<Usable>.Trait
		{
			get { return usable; }
		}

		[StatAttribute("damage")]
		public RandomRange Damage { get; private set; }

	    [StatAttribute("critRatingRocket")]
	    public float CritRating { get; private set; }

	    public float AverageTotalDamage { get { return Damage.Average; } }

	    public Bomb() { }

	    public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t)
	    {
	        base.LoadFromEditorData(t);
			usable = new Usable(this, 0, true);
		}

		public void Use(BeltInventory.InventoryBagReference bref)
		{
			if (bref != null)
			{
				--bref.Amount;
			}
			usable.Use();
			// A player-owned bomb hits the enemy ships; a bomb with any other owner hits the
			// player ships.
			BetterList<BattleShip> ships;
			//Get array of ships to damage.
			if (Context is PlayerContext)
			{
				ships = BattleInstance.S.EnemyShips;
			}
			else
			{
				ships = BattleInstance.S.PlayerShips;
			}

			//Damage them. 
			for (int i = 0; i < ships.size; i++)
			{
				// Only the first size entries of the list buffer are read, because the buffer can
				// hold more slots than there are ships.
				var sh = ships.buffer[i];
				// Crit chance example: CritRating 3 plus GunCrit 2 with CritPointsPerPercent 1
				// gives 5 / 1 * 0.01 = 0.05.
				sh.Ship.Damage(
	                sh.Ship.Attack(DamageType.Smartbomb, 1f, 
	                    (CritRating + Context.Ship.GunCrit) / BattleSettings.S.CritPointsPerPercent*0.01f, // 1.0f critratings should give 1 % crit.
	                    Damage.Value, null),
	                Context);
			}
		}

		public CanUseStatus CanUse()
		{
			return usable.CanUse();
		}
	}
}
