/*
 * Parses effect entries from JSON properties into typed effects that each hold an effect type and
 * a RandomRange, and compares them by value. TryParse picks the subclass by type: ability effects,
 * per-tick damage effects, or ship parameter effects for every other type.
 */
using System;
using Newtonsoft.Json.Linq;

public abstract class Effect {

	public Effect (EffectTypes type, RandomRange rr) {
		Type = type;
		randomRange = rr;
	}

	public EffectTypes Type { get; private set; }

	protected RandomRange randomRange;
	public float Value {
		get {
			return randomRange.Value;
		}
	}

	/// <summary>
	/// Compares range averages, so equal averages count as not worse; both effects must share a
	/// type, or InvalidOperationException is thrown.
	/// </summary>
	public bool IsNotWorseThan (Effect effect) {
		if (effect.Type != this.Type) {
			throw new InvalidOperationException ();
		}
		return randomRange.Average >= effect.randomRange.Average;
	}

	public static Effect TryParse (JProperty t) {
		var typeOrNull = Useful.TryEnumParse<EffectTypes> (t.Name);
		if (!typeOrNull.HasValue) {
			return null;
		}
		var type = typeOrNull.Value;
		RandomRange randomRange;
		// A scalar such as "Shield": 5 becomes the fixed range 5..5, while an array is passed
		// whole to RandomRange.
		if (t.Value.Type == JTokenType.Array) {
			randomRange = new RandomRange (t.Value as JArray);
		} else {
			float value = t.Value.Value<float> ();
			randomRange = new RandomRange (value, value);
		}
		switch (type) {
			case EffectTypes.AbilityPower:
			case EffectTypes.NumTarget:
				return new JediAbilityEffect (type, randomRange);
			case EffectTypes.Damage:
			case EffectTypes.SuperiorDamage:
			case EffectTypes.DecDurability:
				return new TickEffect (type, randomRange);
			default:
				return new ShipParameterEffect (type, randomRange);
		}
	}

	#region equality

	public override int GetHashCode () {
		return ((int)Type) ^ (randomRange.Min.GetHashCode () << 4) ^ (randomRange.Max.GetHashCode () << 8);
	}

	public override bool Equals (object obj) {
		var e = obj as Effect;
		if (e == null) {
			return false;
		}
		return this.Type == e.Type && this.randomRange == e.randomRange;
	}

	public static bool operator == (Effect e1, Effect e2) {
		// Null on the left equals only null; otherwise Equals decides, and it returns false for a
		// null right side.
		return ((object)e1 == null && (object)e2 == null) || (((object)e1 != null) && e1.Equals (e2));
	}

	public static bool operator != (Effect e1, Effect e2) {
		return !(e1 == e2);
	}

	#endregion
}
