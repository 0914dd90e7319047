/*
 * Drives an enemy battle ship with one action per Update. It tries items in a fixed priority
 * order: transformer, absorber, nanites, power cells, energone, ammunition, and finally an ability
 * paired with a battle orb. Each item use sets a random delay of 0.5 to 2 seconds through the
 * shared NextAttack time and then returns. Per-phase counters allow one defensive item, one
 * ammunition use and one ability per enemy phase; they are reset whenever the enemy cannot act.
 */
using System;
using UnityEngine;
using System.Linq;
using Data;
using Items;

public class PvpEnemyAI : ShipAI {
	
	
	
	private EnemyAICommon common;
	
	internal Items.BattleOrb BattleOrb { get; private set;}
	/// <summary>
	/// The defence counter is shared by the transformer, absorber, nanites, power cell and energone
	/// steps, so only one of them fires per phase.
	/// </summary>
	private int numUsedAttackBeltOnCurrentPhase = 0;
	private int numUsedDefenceBeltOnCurrentPhase = 0;
	private bool actedOnCurrentPhase;
	
	private RandomRange nextTimeCanDoDelay = new RandomRange(0.5f, 2.0f);
	
	public PvpEnemyAI(BattleShip ship, EnemyAICommon common) : base(ship)
	{
		this.common = common;
	}
	
	private Ability targetJediSkill = null;
	private int nanitesUsed = 0;
	
	public bool HasRocketsReady {
		get {
			return Enumerable.Count(Enumerable.Where(Enumerable.OfType<Items.Rocket>(Ship.Context.Inventory.Items), a => a.CanUse())) > 0;
		}
	}
	
	// Peoples hate it when enemy uses more than 1 nanites!!! So for each pvp matches we only allow
	// To use randomly count of nanites (in interval between 1 and total_count)
	private int maxNanitesToUse = -1;
	
    public override void Update() {
		// Uses -1 as a sentinel, so the nanite cap is worked out only on the first Update. Unity's
		// integer Random.Range excludes its upper bound, so with 3 nanites in the stacks the cap
		// is drawn from 1 to 3. Strong AI and non-PvP battles get no cap.
		if (maxNanitesToUse == -1) {
			nanitesUsed = 0;
			maxNanitesToUse = (BattleInstance.S.IsPvpBattle && !PlayerContext.S.Pvp.ShouldUseStrongAI) ? UnityEngine.Random.Range(1, 
                                                          Enumerable.Sum(Ship.Context.Inventory.GetStacksOfType<Items.Nanites>(), (ItemStack<Items.Nanites> n) => n.Amount) 
                                                          + 1) : int.MaxValue;
		}
		
		// Outside the enemy's phase, the per-phase budgets are reset, ready for its next phase.
		if (!BattleInstance.S.CanEnemyAct) {
			actedOnCurrentPhase = false;
			numUsedAttackBeltOnCurrentPhase = numUsedDefenceBeltOnCurrentPhase = 0;
			return;
		}
		
		if (SpaceTime.time < common.NextAttack)
			return;
		
		if (_currentTarget == null || _currentTarget.IsDead)
			SelectTarget();
		
		
		// Keeps one randomly chosen Jedi ability as the goal until it is used. The power cell step
		// below charges energy toward it.
		if (targetJediSkill == null) {
			var jedis = Enumerable.ToArray(Enumerable.Where<Ability>(Ship.Context.Abilities, a => a is JediAbility));
			if (jedis.Length > 0) {
				targetJediSkill = Useful.Random(jedis);
			}
		}
		
		
		
		
		if (numUsedDefenceBeltOnCurrentPhase == 0) {
			// Only the transformer with the highest IncreaseHP is considered. If that one cannot
			// be used, no other transformer is tried.
			var transf = Enumerable.OfType<Items.Transformer>(Ship.Context.Inventory.Items).MaxBy(ti => ti.IncreaseHP);
			if (transf != null && transf.CanUse()) {
				
				if (BattleInstance.S.IsPvpBattle) {
					PlayerContext.S.Pvp.PvpLog.AddEntry( new ItemUsedPvpLogEntry { ItemID = transf.TemplateID, ShipIndex = Ship.Index });
				}
				
				transf.Use();
				
				numUsedDefenceBeltOnCurrentPhase++;
				common.NextAttack = SpaceTime.time + nextTimeCanDoDelay.Value;
				
				return;
			}
		}
		
		
		
		
		if (numUsedDefenceBeltOnCurrentPhase == 0)
		foreach (var db in Ship.Context.BattleShip.Buffs.Buffs) {
			// For each active buff, looks for an absorber with a removal entry covering that
			// buff's ID, and uses the first match.
			var abs = Enumerable.FirstOrDefault(Enumerable.OfType<Items.Absorber>(Ship.Context.Inventory.Items), abs0 => Enumerable.Any(abs0.ControlledBuffs, cb => cb.IsRemove && Enumerable.Contains(cb.BuffIDs, db.I.ID)));
			if (abs != null) {
				
				if (BattleInstance.S.IsPvpBattle) {
					PlayerContext.S.Pvp.PvpLog.AddEntry( new ItemUsedPvpLogEntry { ItemID = abs.TemplateID, ShipIndex = Ship.Index });
				}
				
				abs.Use();
				
				numUsedDefenceBeltOnCurrentPhase++;
				common.NextAttack = SpaceTime.time + nextTimeCanDoDelay.Value;
				
				return;
			}
		}

		
		if (nanitesUsed < maxNanitesToUse && numUsedDefenceBeltOnCurrentPhase == 0) {
			float currentHullDamage = Ship.Context.Ship.MaxHP - Ship.Context.Ship.HP;
			// Picks the largest nanite that does not overheal. For example, with MaxHP 1000 and HP
			// 300 the damage is 700, so nanites of 500 and 800 lead to the 500. If none fits and
			// more than 60% of the hull is lost, the smallest is used instead.
			var nan = Enumerable.Where(Enumerable.OfType<Items.Nanites>(Ship.Context.Inventory.Items), a => a.FlatRestoration <= currentHullDamage).MaxBy(a => a.FlatRestoration);
			
			if (nan == null && currentHullDamage / Ship.Context.Ship.MaxHP > 0.6f) {
				nan = Enumerable.OfType<Items.Nanites>(Ship.Context.Inventory.Items).MinBy(a => a.FlatRestoration);
			}
			
			if (nan != null) {
				
				if (BattleInstance.S.IsPvpBattle) {
					PlayerContext.S.Pvp.PvpLog.AddEntry( new ItemUsedPvpLogEntry { ItemID = nan.TemplateID, ShipIndex = Ship.Index });
				}
				
				nan.Use();
				
				numUsedDefenceBeltOnCurrentPhase++;
				nanitesUsed++;
				common.NextAttack = SpaceTime.time + nextTimeCanDoDelay.Value;
				
				return;
			}
		}
		
		if (numUsedDefenceBeltOnCurrentPhase == 0 && targetJediSkill != null) {
			var diff = targetJediSkill.I.EnergyCostOnUse - Ship.Context.Energy;
			// Power cells are used only when energy is short of the goal ability's cost. The
			// largest cell that does not push energy past the maximum is chosen.
			if (diff > 0) {
				var powc = Enumerable.Where<Items.PowerCells>(Enumerable.OfType<Items.PowerCells>(Ship.Context.Inventory.Items), c=>c.FlatRestoration <= BattleSettings.S.MaxEnergy - Ship.Context.Energy).MaxBy(c=>c.FlatRestoration);
				if (powc != null) {
					
					if (BattleInstance.S.IsPvpBattle) {
						PlayerContext.S.Pvp.PvpLog.AddEntry( new ItemUsedPvpLogEntry { ItemID = powc.TemplateID, ShipIndex = Ship.Index });
					}
					
					powc.Use();
					
					numUsedDefenceBeltOnCurrentPhase++;
					common.NextAttack = SpaceTime.time + nextTimeCanDoDelay.Value;
					
					return;
				}
			}
		}
		
		// Energone draws on the same nanite cap, so each energone use also counts toward the cap.
		if (nanitesUsed < maxNanitesToUse && numUsedDefenceBeltOnCurrentPhase == 0) {
			float currentHullDamage = Ship.Context.Ship.MaxHP - Ship.Context.Ship.HP;
			var nan = Enumerable.Where<Items.Energone>(Enumerable.OfType<Items.Energone>(Ship.Context.Inventory.Items), a => a.FlatDurabilityRestoration > 0 && a.FlatDurabilityRestoration <= currentHullDamage).MaxBy(a => a.FlatDurabilityRestoration);
			
			if (nan == null && currentHullDamage / Ship.Context.Ship.MaxHP > 0.6f) {
				nan = Enumerable.OfType<Items.Energone>(Ship.Context.Inventory.Items).MinBy(a => a.FlatDurabilityRestoration);
			}
			
			if (nan != null) {
				
				if (BattleInstance.S.IsPvpBattle) {
					PlayerContext.S.Pvp.PvpLog.AddEntry( new ItemUsedPvpLogEntry { ItemID = nan.TemplateID, ShipIndex = Ship.Index });
				}
				
				nan.Use();
				numUsedDefenceBeltOnCurrentPhase++;
				nanitesUsed++;
				common.NextAttack = SpaceTime.time + nextTimeCanDoDelay.Value;
				
				return;
			}
		}
		
		// Only runs when a launcher is fitted. The first ammunition item in the inventory is used.
		if (Ship.Context.Ship.ItemsInSlots.Launcher != null && numUsedAttackBeltOnCurrentPhase == 0) {
			var ammo = Enumerable.FirstOrDefault(Ship.Context.Inventory.Items, a => a.Group == ItemGroup.Ammunition);
			if (ammo != null) {
				
				if (BattleInstance.S.IsPvpBattle) {
					PlayerContext.S.Pvp.PvpLog.AddEntry( new ItemUsedPvpLogEntry { ItemID = ammo.TemplateID, ShipIndex = Ship.Index });
				}
				
				((Items.IUsable)ammo).Use();
				
				numUsedAttackBeltOnCurrentPhase++;
				common.NextAttack = SpaceTime.time + nextTimeCanDoDelay.Value;
				
				return;
			}
		}
		
		
		if (!actedOnCurrentPhase) {
			
			// A completed combo always takes priority, and its finishing ability is used.
			if (Ship.IsComboCompleted) {
				Ship.ComboFinishAbility.Use();
			} else {
			
				if (targetJediSkill != null && targetJediSkill.CanUse()) {
					
					var priority = new System.Collections.Generic.List<int> {
						2584,
						2581,
						2583,
						2580,
					};
					
					// A lower index in the priority list means the orb is preferred. Orbs whose
					// template ID is not in the list are ignored.
					var bo = Enumerable.Select(Enumerable.OfType<Items.BattleOrb>(Ship.Context.Inventory.Items), o => new {index = priority.IndexOf(o.TemplateID), orb = o}).Where(oi=>oi.index != -1).MinBy(io=>io.index);
					if (bo != null) {
						BattleOrb = bo.orb;
					}
					
					targetJediSkill.Use();
					// Cleared after use, so a new Jedi ability is picked at random on a later
					// Update.
					targetJediSkill = null;
				} else {
					
					// With no combo finish ability, a random attack ability is used. Otherwise the
					// ability whose type matches the current combo step is chosen.
					Ability abil = Ship.ComboFinishAbility == null ? Useful.Random(Enumerable.ToArray<Ability>(Enumerable.Where(Ship.Context.Abilities, a => a.I.Group == AbilityGroups.Attack))) : Enumerable.First<Ability>(Ship.Context.Abilities, a => a.I.Type == Ship.CurrentCombo[Ship.ComboProgress]);
					
					// With no usable ability, the phase move is marked as made, so the turn still
					// advances.
					if (abil == null || abil.I == null) {
						actedOnCurrentPhase = true;
						_currentTarget = null;
						Ship.MadePhaseMove = true;
						return;
					}
					
					// Each ability family has its own orb order. An ability type outside these
					// three families throws.
					System.Collections.Generic.List<int> priority;
					switch (abil.I.Type) {
					case AbilityTypes.SalvoRed:
					case AbilityTypes.SalvoGreen:
					case AbilityTypes.SalvoBlue:
						priority = new System.Collections.Generic.List<int> {
							540,
							538,
							6288,
							6286,
							3917,
							2566,
							6287,
							2565,
							6285,
							2654,
							2575,
							2574,
							2578,
							2577,
						};
						break;
					case AbilityTypes.VolleyRed:
					case AbilityTypes.VolleyGreen:
					case AbilityTypes.VolleyBlue:
						priority = new System.Collections.Generic.List<int> {
							2566,
							6287,
							2565,
							6285,
							2654,
							540,
							538,
							6288,
							6286,
							3917,
							2578,
							2577,
							2575,
							2574,
						};
						break;
					case AbilityTypes.AimedShootRed:
					case AbilityTypes.AimedShootGreen:
					case AbilityTypes.AimedShootBlue:
						priority = new System.Collections.Generic.List<int> {
							2578,
							2577,
							2566,
							6287,
							2565,
							6285,
							2654,
							540,
							538,
							6288,
							6286,
							3917,
							2575,
							2574,
						};
						break;
					default:
						throw new Exception("WTF");
					}
					
					var bo = Enumerable.Select(Enumerable.OfType<Items.BattleOrb>(Ship.Context.Inventory.Items), o => new {index = priority.IndexOf(o.TemplateID), orb = o}).Where(oi=>oi.index != -1).MinBy(io=>io.index);
					if (bo != null) {
						Debug.Log("Pvp: enemy BattleOrb used: " + bo.orb.ToString());
						BattleOrb = bo.orb;
					}

                    // A stunned ship uses no ability, but its phase move is still marked as made.
                    if (!IsShipStunned)
					    abil.Use();
					else {
                        Ship.MadePhaseMove = true
                        ;
                    }
				}
			}
		
			// Clearing the target makes SelectTarget choose again in the next phase.
			_currentTarget = null;
			actedOnCurrentPhase = true;
		}
		// Drops the orb reference once its stack runs out, so a spent orb is not reported.
		if (BattleOrb != null && BattleOrb.Bag.Amount == 0)
			BattleOrb = null;
		
		base.Update();
	}
	
	private BattleShip _currentTarget;
	
	private void SelectTarget() {
		this.Ship.Target = null;
		// There is a 25% chance to go for the first player drone. Otherwise, or when there is no
		// drone, the first player ship is the target.
		if (UnityEngine.Random.value < 0.25f) {
			this.Ship.Target = Enumerable.FirstOrDefault<BattleShip>(BattleInstance.S.PlayerShips.AsEnumerable(), s => s.IsDrone);
		}
		if (this.Ship.Target == null) {
			this.Ship.Target = BattleInstance.S.PlayerShips.FirstOrDefault();
		}
		_currentTarget = this.Ship.Target;
	}
}
