/*
 * Two actions open or close entries in the player's stats. One handles the area ids listed in the
 * JSON, the other the star system ids. The flag given at construction decides whether each listed
 * id is opened or closed, one at a time in list order.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class ShowAreaAction : Action
    {
        private int[] _areaIds;
        private bool _showArea;
        
        public ShowAreaAction(JToken t, bool showArea)
        {
            _showArea = showArea;
            _areaIds = t["arr.window.areas.number.1"].Select(a => (int)a["id"]).ToArray();
        }

        public override void Execute(GameEvent source)
        {
            // The else pairs with this if, not with the loop, so the flag picks which of the two
            // loops runs.
            if (_showArea)
                foreach (var id in _areaIds)
                    PlayerContext.S.Stats.OpenLocation(id);
            else
                foreach (var id in _areaIds)
                    PlayerContext.S.Stats.CloseLocation(id);
        }
    }

    public class ShowStarSystemAction : Action
    {
        private int[] _starIds;
        private bool _showArea;

        public ShowStarSystemAction(JToken t, bool showArea)
        {
            _showArea = showArea;
            _starIds = t["arr.window.starSystem.number.1"].Select(a => (int)a["id"]).ToArray();
        }

        public override void Execute(GameEvent source)
        {
            if (_showArea)
                foreach (var id in _starIds)
                    PlayerContext.S.Stats.OpenStar(id);
            else
                foreach (var id in _starIds)
                    PlayerContext.S.Stats.CloseStar(id);
        }
    }
}
