/*
 * A target info panel built on UIPlayerPanel that marks itself as not the player. It moves between
 * battle and free-space layouts and shows or hides its arrow to match. It shows a boss or elite
 * title image for the current target's fleet and sets widget phases by target type. The title
 * texture is loaded or unloaded on each info update and unloaded again on destroy.
 */
using UnityEngine;

public class UITargetPanel : UIPlayerPanel {
    
    public UISprite BackgroundNoHP;
    public UISprite Arrow;

    public UITexture TargetClassImage;
	
	public Vector2 BattlePosition = Vector2.zero;
    private Vector2 FreeSpacePosition = Vector2.zero;
    public float BattleModeAbilitiesOffset = 0;
    private bool bBattleMode = false;

    public bool Active
    {
        get;
        set;
    }
	
    protected override void Awake()
	{
        base.Awake();
        Active = true;
        bPlayer = false;
		// The main ship button gets no click handler on the target panel.
		MainShipButton.onClick = null;
    }
	
    public override void OnDestroy()
    {
        base.OnDestroy();
        UITexturesManager.UnloadTexture(TargetClassImage);
    }
	
	private void Start()
	{
        if (!UIPlayersInformation.Instance.ExperimentalTargetPanelPos)
            UITools.RepositionXY(transform, BattlePosition.x, BattlePosition.y, true);
		// Without the experimental flag the panel is first moved to BattlePosition, so the
		// recorded free-space position equals BattlePosition.
		FreeSpacePosition = new Vector2(transform.localPosition.x, transform.localPosition.y);
	}
	
	public bool BattleMode
	{
		get { return bBattleMode; }
		set
		{
			bBattleMode = value;
            // also show and hide arrow depending on battle or freespace modes
            bool inMining = PlayerContext.S.CurrentScreen == GameScreen.Mining;
            // The arrow shows only when the experimental flag is off and the screen is not mining.
            Arrow.Visible = !UIPlayersInformation.Instance.ExperimentalTargetPanelPos && !inMining;
            float newXPos = bBattleMode && !UIPlayersInformation.Instance.ExperimentalTargetPanelPos ? BattlePosition.x : FreeSpacePosition.x;
            float newYPos = bBattleMode && !UIPlayersInformation.Instance.ExperimentalTargetPanelPos ? BattlePosition.y : FreeSpacePosition.y;
            // With the flag on, the panel stays at FreeSpacePosition. In battle outside mining, it
            // shifts by BattleModeAbilitiesOffset only while the left abilities frame is fully
            // opaque.
            if (bBattleMode && !inMining && UIPlayersInformation.Instance.ExperimentalTargetPanelPos 
                && BattleModeController.Instance.View.LeftAbilitiesFramePart.alpha == 1)
                newYPos += BattleModeAbilitiesOffset;
            UITools.RepositionXY(transform, newXPos, newYPos, true);
		}
	}

	
	protected override void onInfoUpdate()
	{
		// choose the target class image
		string targetImage = null;
        NewFreeSpaceFleet curFreeSpaceFleet = null;
		// check current target is in boss mode
        if (PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && curFreeSpaceObject is NewFreeSpaceFleet)
            curFreeSpaceFleet = (NewFreeSpaceFleet)curFreeSpaceObject;
        else if (PlayerContext.S.CurrentScreen == GameScreen.Battle && curFreeSpaceObject is BattleShip)
		{
            BattleShip curBattleShipObject = (BattleShip)curFreeSpaceObject;
			curFreeSpaceFleet = curBattleShipObject.Fleet;
		}
		
		// On FreeSpace the target must be a fleet, and on Battle the ship's fleet is used; any
		// other case shows no title. Boss takes precedence over elite.
		if (curFreeSpaceFleet != null && curFreeSpaceFleet.I != null)
		{
			// boss mode
			if (curFreeSpaceFleet.I.IsBoss)
			{
				targetImage = "boss_title";
			}
			// elite mode
			else if (curFreeSpaceFleet.I.IsElite)
			{
				targetImage = "ellite_title";
			}
		}

		TargetClassImage.Visible = targetImage != null ? true : false;
        if (targetImage == null)
        {
            UITexturesManager.UnloadTexture(TargetClassImage);
        }
        else
        {
            UITexturesManager.LoadTexture(TargetClassImage, "Textures/" + UIQuality.GetPath(true) + "/InfoPanel/", targetImage, null, true);
            TargetClassImage.MarkAsChangedLite();
        }
	}
	
	protected override void onPhaseChange(TargetPhaseType Phase)
	{
		base.onPhaseChange(Phase);

        // changing diferent panels to their phase, based on the target type
        int phase = (Phase == TargetPhaseType.FLEET_ENEMY) ? 0 : 1;
		// FLEET_ENEMY uses phase 0, and every other target type uses phase 1.
		Background.Phase = phase;
		MainShipButton.Phase = phase;
		Name.Phase = phase;

        // for the space object target - show background without HP bar
        BackgroundNoHP.Visible = Phase == TargetPhaseType.SPACE_OBJECT;
	}

    private void LateUpdate()
    {
    }
}
