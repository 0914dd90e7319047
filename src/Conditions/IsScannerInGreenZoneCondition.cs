/*
 * Passes on the mining screen when the mining instance reports the tutorial scanner in the central
 * part of its zone.
 */
namespace Conditions
{
	using Newtonsoft.Json.Linq;

	public class IsScannerInGreenZoneCondition : Condition
	{
		public IsScannerInGreenZoneCondition()
		{
		}

		public override bool Evaluate(object context)
		{
			return PlayerContext.S.CurrentScreen == GameScreen.Mining && MiningInstance.S.TutorialIsScannerInCentralPartOfZone;
		}
	}
}
