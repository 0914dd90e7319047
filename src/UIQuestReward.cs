/*
 * Holds inspector references for a quest reward view and has no logic.
 */
using UnityEngine;

public class UIQuestReward : MonoBehaviour
{
	public GameObject ComponentPivot;
	public UITable RewardsTable;
	public UISprite Background;
	public UILabel Label;
}
