/*
 * A row of the PvP window list. onSetData passes the record to the button in the layout Mode
 * selects, and the row routes press and click on its info child button. A press down records this
 * row as PushedListItem. A click then fires the info button and notifies PVPWindow, but only if
 * this row was the pressed one, the object name matches the info button, and tutorial rules allow
 * it.
 */
using System;
using netshared;
using UnityEngine;

public class UIPVPListItemData : UIVirtualListItemData
{
    public PVPWindow.Modes Mode;
    public PvpArenaPlayerRecord Record;
    public long BattleId;
    public bool IsOddRow;
    /// <summary>
    /// Cached in onSetData. Until then it is null, and press and click are ignored.
    /// </summary>
    private UIPVPButton pvpButton;
    public PvpArenaBattleResultStatus BattleResult = PvpArenaBattleResultStatus.LOST;
    public string Place = string.Empty;

    public override void onSetData(UIComplexImageButton button)
    {
        pvpButton = (UIPVPButton)button;
        // Player stats show the battle result. Tournament and top-players rows show the place and
        // differ only in the flag passed. Any other mode leaves the button as it was.
        switch (Mode)
        {
            case PVPWindow.Modes.PLAYER_STATS:
                pvpButton.SetData(Record, BattleResult, IsOddRow);
                break;
            case PVPWindow.Modes.TOURNAMENT:
                pvpButton.SetData(Record, Place, true, IsOddRow);
                break;
            case PVPWindow.Modes.TOP_PLAYERS:
                pvpButton.SetData(Record, Place, false, IsOddRow);
                break;
        }
    }

    public override void onRefresh(bool bFull)
    {
    }

    public override void onPress(string objectName, bool bPressed)
    {
        if (bPressed)
        {
            // Set only on press down and not cleared on release here, so the later click check
            // relies on it.
            PushedListItem = this;
        }
        if (pvpButton != null && pvpButton.InfoButton != null && pvpButton.InfoButton.name == objectName && canPressChildButton(pvpButton.InfoButton))
        {
            pvpButton.InfoButton.OnPressCallback(bPressed);
        }
    }

    public override GameObject onClick(string objectName)
    {
        if (this == PushedListItem && pvpButton != null && pvpButton.InfoButton != null && pvpButton.InfoButton.name == objectName && canPressChildButton(pvpButton.InfoButton))
        {
            pvpButton.InfoButton.OnClickCallback();
            PVPWindow.Instance.OnInfoButtonClick(Record);
            return pvpButton.InfoButton.gameObject;
        }
        return null;
    }

    protected bool canPressChildButton(UIComplexImageButton button)
    {
        if (button == null || !button.Visible)
        {
            return false;
        }
        // Outside the tutorial, the button works only while the interface is unlocked. Inside it,
        // only buttons in the tutorial list work.
        return (!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
            || (TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(button));
    }
}
