using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public abstract class BossAIAction {
	public static BossAIAction Parse(JToken t) {
		// The text after a prefix as long as "action." picks the action class; an unknown name
		// throws.
		string type = t["func"].Value<string>().Substring("action.".Length);
		switch (type) {
			case "useAbility": return new BossAI.UseAbilityAction(t);
			case "giveOutVolleysRockets": return new BossAI.LaunchRocketsAction(t);
			case "setSkills": return new BossAI.AddEffectAction(t);
			default:
				throw new Exception("WTF");
		}
	}

	/// <summary>executes and checks whether it ends right here and now or is continued on the next update frame</summary>
	/// <returns>is Asynchronous</returns>
	public abstract bool Execute(BattleShip ship);
}
