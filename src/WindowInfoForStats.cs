using Newtonsoft.Json;

/// <summary>
/// Window entry for usage statistics: "code" is the window's type name, with its mode appended for
/// some windows (see UIGlobal.OnWindowOpened), and ID is what gets reported.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class WindowInfoForStats
{
	[JsonProperty("id")]
	public int ID { get; private set; }
	[JsonProperty("code")]
	public string Code { get; private set; }

	public override string ToString()
	{
		return Code + " [" + ID + "]";
	}
}
