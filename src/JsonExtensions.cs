/*
 * Reads values from JSON tokens with a fallback for missing tokens.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class JsonExtensions {
	public static T ValueDefaultIfNull<T>(this JToken t) {
		if (t == null) {
			return default(T);
		}
		else {
			return t.Value<T>();
		}
	}

	/// <summary>
	/// UseAbilityAction passes 100 here, so a missing chance becomes full probability.
	/// </summary>
	public static T ValueDefaultIfNull<T>(this JToken t, T def) {
		if (t == null) {
			return def;
		}
		else {
			return t.Value<T>();
		}
	}

	/// <summary>
	/// Zero counts as missing too, for int and float only; for example an int token holding 0 with
	/// def 5 returns 5.
	/// </summary>
	public static T ValueDefaultIfNullOrZero<T>(this JToken t, T def = default(T)) {
		if (t == null) {
			return def;
		}
		else {
			if (typeof(T) == typeof(int)) {
				if (t.Value<int>() == 0) {
					return def;
				}
			}
			if (typeof(T) == typeof(float)) {
				if (t.Value<float>() == 0) {
					return def;
				}
			}
			return t.Value<T>();
		}
	}
}
