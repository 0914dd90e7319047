/*
 * Builds a shoot-effect preset from an editor JSON token. It parses the item type and race, then
 * loads fire, trace and hit prefabs for each effect kind present.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

public class ShootEffectPreset
{
	public struct GraphicsEffectsSet
	{
		public GameObject Fire;
		public GameObject Trace;
		public GameObject Hit;
	}

	public ItemType type;
	public Races race;
	public List<GraphicsEffectsSet> Effects { get; private set; }

	public ShootEffectPreset(JToken t)
	{
		LoadFromEditorData(t);
	}
	
	private void LoadFromEditorData(JToken t)
	{
		this.type   = Useful.EnumParse<ItemType> (t["type"].Value<string>());
		Effects = new List<GraphicsEffectsSet>();

		// Adds at most three sets, in the order volley, salvo, aimed. Missing or empty arrays add
		// nothing, so a list index does not identify the kind.
		this.AddEffects(t["volleyEffect"].ValueDefaultIfNull<JArray>());
		this.AddEffects(t["salvoEffect"].ValueDefaultIfNull<JArray>());
		this.AddEffects(t["aimedShootEffect"].ValueDefaultIfNull<JArray>());
		
		this.race   = Useful.EnumParse<Races> (t["race"].Value<string>());
	}

	private void AddEffects(JArray jarr)
	{
		if (jarr == null || jarr.Count == 0) return;

		// Only the first element of each array is used. The rest are ignored.
		JToken vt = jarr[0];
		this.Effects.Add(new GraphicsEffectsSet
		                    {
		                    	Fire  = Useful.loadResourcesAndCheck(Useful.removeStringPostfix(vt["shootEffect"].Value<string>(), ".prefab")),
		                    	Hit   = Useful.loadResourcesAndCheck(Useful.removeStringPostfix(vt["hitEffect"].Value<string>(), ".prefab")),
		                    	Trace = Useful.loadResourcesAndCheck(Useful.removeStringPostfix(vt["traceEffect"].Value<string>(), ".prefab"))
		                    });
	}
}
