/// <summary>
/// A checkable button gains a status dot and a numeric badge. NotificationsCount writes the count
/// into label 1 (GetNotificationLabelIndex can override the index) and shows IndicatorIcon only for
/// positive counts. The label is centred on the icon from the icon's position plus half the
/// difference between icon scale and label size, rounded. For example, icon x 10, scale 30 and
/// label width 12 give x 19. Changes apply only when the count differs and IndicatorIcon exists.
/// The field starts at -1 so that Awake's assignment of 0 passes that check.
/// </summary>
public class UINotificationButton : UICheckedImageButton {
    public const int TopIndicatorLabelIndex = 2;
    public UISprite IndicatorIcon;
    public UISprite StatusIcon;
    private int notificationsCount = -1;
    public UINotificationButton() {}
    public bool NewNotifications {
        get { return ((this.StatusIcon != null) && this.StatusIcon.Visible); }
        set {
            if (this.StatusIcon != null) {
                this.StatusIcon.Visible = value;
            }
        }
    }
    public int NotificationsCount {
        get { return this.notificationsCount; }
        set {
            if ((this.notificationsCount != value) && (this.IndicatorIcon != null)) {
                this.notificationsCount = value;
                UILabel label = this.Labels[this.GetNotificationLabelIndex()].label;
                label.Initialize();
                this.IndicatorIcon.Visible = this.notificationsCount > 0;
                this.SetText(this.GetNotificationLabelIndex(), (this.notificationsCount <= 0) ? string.Empty : this.notificationsCount.ToString());
                float positionX = UnityEngine.Mathf.Round(this.IndicatorIcon.cachedTransform.localPosition.x + ((this.IndicatorIcon.cachedTransform.localScale.x - UITools.getLabelWidth(label)) * 0.5f));
                float positionY = UnityEngine.Mathf.Round(this.IndicatorIcon.cachedTransform.localPosition.y - ((this.IndicatorIcon.cachedTransform.localScale.y - UITools.getLabelHeight(label)) * 0.5f));
                UITools.RepositionXY(label.cachedTransform, positionX, positionY, true);
                label.UpdateOnce = true;
            }
        }
    }
    protected virtual int GetNotificationLabelIndex() {
        return 1;
    }
    public override int GetLabelsCount() {
        return 3;
    }
    public override void Awake() {
        base.Awake();
        this.NotificationsCount = 0;
        this.NewNotifications = false;
    }
}
