/*
 * Holds the three volume settings read from JSON; each new instance makes itself the global S.
 */
using UnityEngine;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class GameSettingsData {
	[JsonProperty("musicVolume")]
	public float MusicVolume { get; private set; }
	[JsonProperty("soundVolune")]
	public float SoundVolume { get; private set; }
	[JsonProperty("uiVolume")]
	public float UIVolume { get; private set; }
	
	public GameSettingsData() {
		// The last instance built, for example by deserializing, replaces the global settings.
		S = this;
	}
	public static GameSettingsData S { get; private set; }
}
