/*
 * Exposes the scene's player and target panels through a static Instance set in Awake, and
 * forwards battle mode to the target panel. Setting ExperimentalTargetPanelPos reassigns
 * Target.BattleMode to itself so that the panel reapplies its position.
 */
using UnityEngine;


/// <summary>
/// Manages displaying bars of player, partner and target ships.
/// </summary>
public class UIPlayersInformation : MonoBehaviour
{
    public static UIPlayersInformation Instance { get; set; }

    private bool bExperimentalTargetPanelPos;

    void Awake()
    {
        Instance = this;
    }

	public bool ExperimentalTargetPanelPos {
		get {
			return bExperimentalTargetPanelPos;
		}
		set {
			bExperimentalTargetPanelPos = value;
			Target.BattleMode = Target.BattleMode; //update position
		}
	}

	public UnityEngine.GameObject Anchor { get; set; }
	public UIPlayerPanel Player;
	public UITargetPanel Target;

	public bool BattleMode 
	{
		set 
		{
			Target.BattleMode = value;
		}
		get 
		{
			return Target.BattleMode;
		}
	}
}
