/*
 * Player character definition that adds galaxy-map, menu, selection and screenshot image names and
 * a gender flag to the NPC definition. It is deserialized from the listed JSON keys through
 * AdditionalDeserializeJsonConverter.
 */
using UnityEngine;


using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptOut), JsonConverter(typeof(AdditionalDeserializeJsonConverter<PlayerStaticInfo>))]
public class PlayerStaticInfo : NPCStaticInfo
{
	public PlayerStaticInfo() : base() {}

	[JsonProperty("iconGalaxyMap")]
	public string IconGalaxyMap { get; private set; }

	[JsonProperty("iconMenu")]
	public string IconMenu { get; private set; }

	[JsonProperty("selectedImage")]
	public string PlayerSelectionWindowImage { get; private set; }

	[JsonProperty("screenShotName")]
	public string ScreenShotName { get; private set; }
	
	[JsonProperty("man")]
	public bool isMan { get; private set; }

}
