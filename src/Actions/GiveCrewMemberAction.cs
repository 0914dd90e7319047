using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    /// <summary>
    /// Adds one crew member by id, and adds it at most once.
    /// </summary>
    public class GiveCrewMemberAction : Action
    {
        private int _crewId;

        public GiveCrewMemberAction(JToken t)
        {
            // The id comes from the nested "id" field of the selected crew entry, not from a plain
            // number input.
            _crewId = (int)t["window.npcs.number.1"]["id"];
        }

        public override void Execute(GameEvent source)
        {
            //Adding a check just so crew members won't duplicate. It sometimes happens due to unobvious reasons.
            if (!PlayerContext.S.CrewMembers.Contains(_crewId))
                PlayerContext.S.CrewMembers.Add(_crewId);
        }
    }
}
