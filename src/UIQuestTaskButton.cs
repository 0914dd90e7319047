/// <summary>
/// A button exposes the QuestWindowTask on its own object. It fetches the task in Awake, and the
/// Task getter fetches it again lazily if it is still null.
/// </summary>
public class UIQuestTaskButton : UIComplexImageButton {
    private QuestWindowTask task;
    public UIQuestTaskButton() {}
    public QuestWindowTask Task {
        get {
            if (this.task == null) {
                this.task = base.GetComponent<QuestWindowTask>();
            }
            return this.task;
        }
    }
    public override void Awake() {
        base.Awake();
        this.task = base.GetComponent<QuestWindowTask>();
    }
}
