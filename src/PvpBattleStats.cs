/*
 * Holds one battle's damage and healing totals, with per-item and per-ability damage keyed by int
 * id; both dictionaries start empty, so a new instance never has them null.
 */
using System.Collections.Generic;

public class PvpBattleStats {
	public PvpBattleStats() {
		DamageDoneByItems = new Dictionary<int, float>();
		DamageDoneByAbilities = new Dictionary<int, float>();
	}

	public float DamageDone { get; set; }
	public float DamageDoneByRockets { get; set; }
	public float DamageDoneByCriticalHits { get; set; }
	public float HealingDone { get; set; }
	public Dictionary<int, float> DamageDoneByItems { get; set; }
	public Dictionary<int, float> DamageDoneByAbilities { get; set; }
}
