/*
 * Loads an artifact's type, activation chance and break counters from editor data, starting the
 * countdown at the first-break value.
 */
using Items;
using Newtonsoft.Json.Linq;

namespace Items
{
	/// <summary>
	/// Describes artifact equipment. Artifacts work during battles. They live
	/// some number of times and then break aprt.
	/// </summary>
	public class Artifact : Item
	{
		public ArtifactTypes ArtifactType { get; private set; }
		public float ActivationChance { get; private set; }
		public int BattlesBeforeBreakFirst { get; private set; }
		public int BattlesBeforeBreakSubsequent { get; private set; }
	    public int BattlesLeftTillBreak { get; set; }

	    public Artifact() { }

	    public override void LoadFromEditorData(Newtonsoft.Json.Linq.JToken t)
	    {
			base.LoadFromEditorData(t);
			// The type comes from the unique group with its "artefact" prefix cut off, e.g.
			// "artefactMoney" becomes Money.
			ArtifactType = Useful.EnumParse<ArtifactTypes>(this.UniqueGroup.Substring("artefact".Length));

			// Stored as a fraction: an editor value of 25 gives 0.25.
			ActivationChance = t["stats"]["activationChance"].ValueDefaultIfNull<float>() * 0.01f;
			Newtonsoft.Json.Linq.JArray assets = t["stats"]["assets"].Value<Newtonsoft.Json.Linq.JArray>();
			// The assets array holds the first and the subsequent break counts at indices 0 and 1.
			BattlesBeforeBreakFirst = assets[0].Value<int>();
			BattlesBeforeBreakSubsequent = assets[1].Value<int>();
	        BattlesLeftTillBreak = BattlesBeforeBreakFirst;
		}

	    public enum ArtifactTypes
	    {
	        Money,
	        Exp,
	        Prob,
	        Damage,
			Break,
			Energy,
			HP,
			Reload,
			Shield
	    }
	}
}
