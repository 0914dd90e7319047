/*
 * Sale action tagged with a social network kind that is fixed at construction; its JSON reading
 * adds nothing beyond the base class.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;

#endregion



public class SocialAction : SaleAction
{
	#region Types
	public enum Types
	{
		Facebook,
		Twitter,
	}
	#endregion

	public SocialAction(Types type)
	{
		this.Type = type;
	}

	/// <summary>
	/// Set only by the constructor, so deserialization does not fill it.
	/// </summary>
	public Types Type { get; private set; }

	public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
	{
		base.AdditionalDeserialize(serializer, obj);
	}
}
