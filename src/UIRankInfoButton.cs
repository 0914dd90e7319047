/// <summary>
/// A button shows a ReputationInfo's name and its medium rank image, loaded from the
/// quality-dependent Rank icon folder. When the item has no medium sprite name, the image is
/// hidden. SetData expects a non-null item, and each label or image is skipped when it is
/// unassigned.
/// </summary>
public class UIRankInfoButton : UIComplexImageButton {
    public UILabel RankTitleLabel;
    public UITexture RankImage;
    private ReputationInfo _rankItem;
    public UIRankInfoButton() {}
    public override void Awake() {
        base.Awake();
    }
    public void SetData(ReputationInfo rankItem) {
        this._rankItem = rankItem;
        if (this.RankTitleLabel != null) {
            this.RankTitleLabel.text = this._rankItem.Name;
        }
        this.UpdateImage();
    }
    private void UpdateImage() {
        if (this.RankImage != null) {
            if (this._rankItem.SpriteNameMedium != null) {
                UITexturesManager.LoadTexture(this.RankImage, "Textures/" + UIQuality.GetPath(true) + "/Icons/Rank/", this._rankItem.SpriteNameMedium, null, true);
            } else {
                this.RankImage.Visible = false;
            }
        }
    }
}
