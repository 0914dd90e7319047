/*
 * A PvP arena list row is filled from a PvpArenaPlayerRecord in one of two layouts. The
 * battle-history layout shows a victory or defeat label. The ranking layout shows the place,
 * points or rating, and a matching icon. Both layouts share setCommonData for the background,
 * name, level and rank title.
 */
using System;
using netshared;

public class UIPVPButton : UIComplexImageButton {
    public UISprite Background;
    public UISprite Icon;
    public UIComplexImageButton InfoButton;
    public UILabel PlayerNameLabel;
    public UILabel PlayerLevelLabel;
    public UILabel PlayerTitleLabel;
    public UILabel PlaceLabel;
    public UILabel HonorOrRatingLabel;
    public UILabel BattleResultLabel;
    public UIPVPButton() {}
    public override void Awake() {
        base.Awake();
        // BattleResultLabel is initialized only when it is assigned.
        if (this.BattleResultLabel != null) {
            this.BattleResultLabel.Initialize();
        }
    }
    public void SetData(PvpArenaPlayerRecord record, PvpArenaBattleResultStatus battleResult, bool bOddRow) {
        this.setCommonData(record, false, bOddRow);
        string str = string.Empty;
        // Starts as DEFEAT styling with empty text, so any status other than LOST or WON shows no
        // text in defeat styling.
        BattleResultTypes types = BattleResultTypes.DEFEAT;
        switch (battleResult) {
            case PvpArenaBattleResultStatus.LOST: {
                str = Localization.Instance.Get("PVPWindow.Battle.Defeat");
                break;
            }
            case PvpArenaBattleResultStatus.WON: {
                str = Localization.Instance.Get("PVPWindow.Battle.Victory");
                types = BattleResultTypes.VICTORY;
                break;
            }
        }
        this.BattleResultLabel.Phase = (int) types;
        this.BattleResultLabel.text = str;
    }
    public void SetData(PvpArenaPlayerRecord record, string place, bool bTournament, bool bOddRow) {
        // The row is highlighted when its player id equals the local player's PvP record id.
        this.setCommonData(record, record.PlayerId.Equals(PlayerContext.S.Pvp.Record.PlayerId), bOddRow);
        this.PlaceLabel.text = place;
        // Tournament rows show Rating with icon phase 0 (RATING); other rows show Points with
        // phase 1 (HONOR).
        this.HonorOrRatingLabel.text = !bTournament ? record.Points.ToString() : record.Rating.ToString();
        this.Icon.Phase = !bTournament ? 1 : 0;
    }
    private void setCommonData(PvpArenaPlayerRecord record, bool bHighlight, bool bOddRow) {
        this.Background.Phase = !bHighlight ? 0 : 1;
        // Odd rows are drawn at half alpha unless highlighted; an odd row for the local player
        // stays at 1.
        this.Background.alpha = (!bOddRow || bHighlight) ? 1f : 0.5f;
        this.PlayerNameLabel.text = record.Name;
        this.PlayerLevelLabel.text = record.Level.ToString();
        // The rank title is derived from the record's points.
        this.PlayerTitleLabel.text = ReputationManager.DeterminePvpRank(record.Points);
    }
    private enum BackgroundTypes {
        DEFAULT,
        HIGHLIGHTED
    }

    private enum BattleResultTypes {
        DEFEAT,
        VICTORY
    }

    private enum IconTypes {
        RATING,
        HONOR
    }
}
