/*
 * True while the station screen is shown for the configured station template.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class AtStationCondition : Condition
    {
        public AtStationCondition(JToken t)
        {
            // Accepts either a planet or a space station reference, so the atPlanet and atStation
            // types share this class.
            var p = t["window.planets.number.1"] ?? t["window.spaceStations.number.1"];
            TargetTemplateID = p["id"].Value<int>();
        }

        public int TargetTemplateID { get; private set; }

        public override bool Evaluate(object context)
        {
            return PlayerContext.S.CurrentScreen == GameScreen.Station && TradingWindow.Instance.Station.TemplateID == TargetTemplateID;
        }
    }
}
