/*
 * Holds AbilityPower and NumTarget effects built by Effect.TryParse, adding no behavior.
 */
using UnityEngine;

public class JediAbilityEffect : Effect {

	public JediAbilityEffect (EffectTypes type, RandomRange value) : base (type, value) {
	}
}
