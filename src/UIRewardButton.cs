/*
 * A reward display holds up to two rewards. Two rewards fill the top and bottom icon and label
 * pairs, while a single first reward fills the central pair. Each Reward's concrete class maps to
 * a RewardType, whose integer value becomes the icon's sprite phase. The first reward's type also
 * selects the localized title and description strings. Icons are shown or hidden by alpha, not by
 * visibility.
 */
using Rewards;

public class UIRewardButton : UIComplexImageButton {
    public UISprite TopIcon;
    public UISprite CentralIcon;
    public UISprite BottomIcon;
    public UILabel TopLabel;
    public UILabel CentralLabel;
    public UILabel BottomLabel;
    /// <summary>
    /// Starts as UNKNOWN, so the title and description are empty until SetRewards runs.
    /// </summary>
    private RewardType firstRewardType = RewardType.UNKNOWN;
    public UIRewardButton() {}
    public string RewardTitle {
        get {
            string str = string.Empty;
            // Any type without a case, including UNKNOWN, yields an empty string.
            switch (this.firstRewardType) {
                case RewardType.AURY_REPUTATION: {
                    str = Localization.Instance.Get("RewardTypes.AuryReputation");
                    break;
                }
                case RewardType.CREDITS: {
                    str = Localization.Instance.Get("RewardTypes.Credits");
                    break;
                }
                case RewardType.CRYSTALS: {
                    str = Localization.Instance.Get("RewardTypes.Crystals");
                    break;
                }
                case RewardType.EXPERIENCE: {
                    str = Localization.Instance.Get("RewardTypes.Experience");
                    break;
                }
                case RewardType.GEREDO_REPUTATION: {
                    str = Localization.Instance.Get("RewardTypes.GeredoReputation");
                    break;
                }
                case RewardType.HONOR: {
                    str = Localization.Instance.Get("RewardTypes.Honor");
                    break;
                }
                case RewardType.RATING: {
                    str = Localization.Instance.Get("RewardTypes.Rating");
                    break;
                }
            }
            return str;
        }
    }
    public string RewardDescription {
        get {
            string str = string.Empty;
            // Uses the same type-to-key mapping as RewardTitle but reads the description keys, and
            // is also empty for unmatched types.
            switch (this.firstRewardType) {
                case RewardType.AURY_REPUTATION: {
                    str = Localization.Instance.Get("RewardDescriptions.AuryReputation");
                    break;
                }
                case RewardType.CREDITS: {
                    str = Localization.Instance.Get("RewardDescriptions.Credits");
                    break;
                }
                case RewardType.CRYSTALS: {
                    str = Localization.Instance.Get("RewardDescriptions.Crystals");
                    break;
                }
                case RewardType.EXPERIENCE: {
                    str = Localization.Instance.Get("RewardDescriptions.Experience");
                    break;
                }
                case RewardType.GEREDO_REPUTATION: {
                    str = Localization.Instance.Get("RewardDescriptions.GeredoReputation");
                    break;
                }
                case RewardType.HONOR: {
                    str = Localization.Instance.Get("RewardDescriptions.Honor");
                    break;
                }
                case RewardType.RATING: {
                    str = Localization.Instance.Get("RewardDescriptions.Rating");
                    break;
                }
            }
            return str;
        }
    }
    /// <summary>
    /// Type checks run in order and the first matching class wins. Null, an unrecognised class, or
    /// a reputation reward for another race all give UNKNOWN.
    /// </summary>
    public static RewardType GetRewardType(Reward reward) {
        RewardType unknown = RewardType.UNKNOWN;
        if (reward is GameMoneyReward) {
            unknown = RewardType.CREDITS;
        } else if (reward is RealMoneyReward) {
            unknown = RewardType.CRYSTALS;
        } else if (reward is ExperienceReward) {
            unknown = RewardType.EXPERIENCE;
        } else if (reward is ReputationReward) {
            ReputationReward reward2 = (ReputationReward) reward;
            switch (reward2.Race) {
                case Races.Geredo: {
                    unknown = RewardType.GEREDO_REPUTATION;
                    break;
                }
                case Races.Aury: {
                    unknown = RewardType.AURY_REPUTATION;
                    break;
                }
            }
        } else if (reward is PvpHonorReward) {
            unknown = RewardType.HONOR;
        } else if (reward is PvpRatingReward) {
            unknown = RewardType.RATING;
        }
        return unknown;
    }
    public void SetRewards(Reward firstReward, Reward secondReward) {
        // With both rewards, the top and bottom icons get alpha 1 and the central icon 0. With
        // only the first, the central icon gets 1 and the others 0. With no first reward, all
        // three get 0.
        this.setSpriteAlpha(this.TopIcon, !((firstReward == null) || (secondReward == null)) ? 1f : 0f);
        this.setSpriteAlpha(this.BottomIcon, !((firstReward == null) || (secondReward == null)) ? 1f : 0f);
        this.setSpriteAlpha(this.CentralIcon, ((firstReward == null) || (secondReward != null)) ? 0f : 1f);
        // A null reward maps to UNKNOWN, because the is checks are false for null.
        this.firstRewardType = GetRewardType(firstReward);
        RewardType type = GetRewardType(secondReward);
        // With no first reward, neither branch runs, so phases and label text keep their earlier
        // values and only the alphas change.
        if ((firstReward != null) && (secondReward != null)) {
            this.TopIcon.Phase = (int) this.firstRewardType;
            this.BottomIcon.Phase = (int) type;
            // The labels show each reward's GetNumericValue as text.
            this.TopLabel.text = firstReward.GetNumericValue().ToString();
            this.BottomLabel.text = secondReward.GetNumericValue().ToString();
            this.CentralLabel.text = string.Empty;
        } else if ((firstReward != null) && (secondReward == null)) {
            this.CentralIcon.Phase = (int) this.firstRewardType;
            this.CentralLabel.text = firstReward.GetNumericValue().ToString();
            // The top and bottom labels are cleared only when both are assigned.
            if ((this.TopLabel != null) && (this.BottomLabel != null)) {
                this.TopLabel.text = string.Empty;
                this.BottomLabel.text = string.Empty;
            }
        }
    }
    /// <summary>
    /// Skips sprites that are not assigned.
    /// </summary>
    private void setSpriteAlpha(UISprite sprite, float alpha) {
        if (sprite != null) {
            sprite.alpha = alpha;
        }
    }
    /// <summary>
    /// The values double as icon sprite phases 0 to 6; UNKNOWN is set apart at 999.
    /// </summary>
    public enum RewardType {
        CRYSTALS,
        CREDITS,
        EXPERIENCE,
        GEREDO_REPUTATION,
        AURY_REPUTATION,
        HONOR,
        RATING,
        UNKNOWN = 999
    }
}
