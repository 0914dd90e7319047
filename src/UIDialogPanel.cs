/*
 * Runs a dialogue one phrase at a time. Each write to DialoguePhase calls onUpdateDialog, which
 * sets the two buttons' texts and clickability and shows the phrase, speaker name and portrait. It
 * closes the panel once the phase passes the last phrase. Dialogue must be set before Activate. On
 * the last phrase of a dialogue with an answer task, the buttons carry the answers; otherwise the
 * default button continues and the additional one skips. After the hide animation ends, Closed
 * reports which button finished the dialogue.
 */
using System;
using System.Linq;
using Events;
using UnityEngine;


public class UIDialogPanel : UIBasePanel
{
    /// <summary>
    /// Raised with 0 or 1, the index of the answer or button chosen last.
    /// </summary>
    public event Action<int> Closed;

    bool bCanSkipDialog = true;
    bool bCanContinueDialog = true;

    private int chosenButton;
    public Events.Dialogue Dialogue { get; set; }

    private int curDialoguePhase;
    /// <summary>
    /// Every write, even of the same value, refreshes the panel.
    /// </summary>
    public int DialoguePhase
    {
        get{return curDialoguePhase;}
        set
        {
            curDialoguePhase = value;
            onUpdateDialog();
        }
    }

    public UITexture QuestGiverImage;
    public UISprite  QuestGiverIcon;
    public UILabel TextHeaderLabel;
    public UILabel TextLabel;
    public UIComplexImageButton DefaultButton;
    public UIComplexImageButton AdditionalButton;
    public UIInteractiveCollision InteractiveCollision;
    public bool SmallIconsMode = false;
    [HideInInspector]
    public UIPanel Panel;

    public void Activate(bool skipAnimationAndSounds = false)
    {
        // A one-phrase dialogue with no question never needs the skip button, so it is hidden and
        // excluded from panel fading.
        if (AdditionalButton != null && Dialogue != null && Dialogue.AnswerTask == null && Dialogue.Phrases.Count == 1)
        {
            SetException(AdditionalButton.cachedTransform);
            AdditionalButton.Visible = false;
        }
        Panel.DisableUpdates = false;

        Visible = true;
        // The Visible setter raised Alpha to 1; it is put back to 0, and ForceAlphaUpdate makes
        // the next Update apply it.
        Alpha = 0f;
        ForceAlphaUpdate();

        // set initial state
        DialoguePhase = 0;

        if (skipAnimationAndSounds)
        {
            // Jumps the show clip to its end.
            SkipAnimation();
        }

    }

    void onUpdateDialog()
    {
        if (Dialogue == null)
            return;

        var answer = Dialogue.AnswerTask;
        if (DefaultButton != null && AdditionalButton != null)
        {
            // Example: with three phrases and an answer task, phase 2 is the question phase.
            if (answer != null &&
                curDialoguePhase == Dialogue.Phrases.Count - 1)// last phase of the dialog if there is a question
            {
                // Only answers with non-empty text count; with two or more, the panel can neither
                // be skipped nor tapped forward, and only the first two answers are shown.
                bool twoAnswers = answer.Answers.Count(a => !string.IsNullOrEmpty(a.AnswerText)) > 1; // or more items
                bCanSkipDialog = !twoAnswers;
                bCanContinueDialog = !twoAnswers;

                DefaultButton.SetText(answer.Answers[0].AnswerText);

                if (twoAnswers)
                {
                    AdditionalButton.SetText(answer.Answers[1].AnswerText);
                }
                else
                {
                    AdditionalButton.SetText(string.Empty);
                    AdditionalButton.Visible = false;
                    if (!HasException(AdditionalButton.cachedTransform))
                    {
                        SetException(AdditionalButton.cachedTransform);
                    }
                }

                DefaultButton.Clickable = true;
                AdditionalButton.Clickable = twoAnswers;
            }
            else
            {
                DefaultButton.Clickable = true;

                bCanContinueDialog = true;
                // Skipping is offered on every phrase but the last, e.g. phases 0 and 1 of three.
                bCanSkipDialog = !(curDialoguePhase == Dialogue.Phrases.Count - 1);

                DefaultButton.SetText(Localization.Instance.Get("FreeSpace.ContinueDialog"));
                AdditionalButton.SetText(bCanSkipDialog ? Localization.Instance.Get("Global.SkipDialog") : string.Empty);
                if (!bCanSkipDialog)
                {
                    AdditionalButton.Visible = false;
                    if (!HasException(AdditionalButton.cachedTransform))
                    {
                        SetException(AdditionalButton.cachedTransform);
                    }
                }
            }
        }

        // Example: the default button on phase 2 of three phrases moves to phase 3, which closes
        // the panel; negative phases show nothing.
        if (curDialoguePhase >= Dialogue.Phrases.Count) // if we reached end of the dialog
        {
            Close();
        }
        else if (curDialoguePhase >= 0) // update current dialog
        {
            TextLabel.text = Dialogue.Phrases[curDialoguePhase].Text;
            NPCStaticInfo sourceTask = Dialogue.Phrases[curDialoguePhase].Character;

            string name = sourceTask.Name;
            // Characters listed as players show the player's own name.
            if (Data.EditorParsedData.S.PlayersInfo.ContainsKey(sourceTask.ID))
            {
                name = PlayerContext.S.PlayerName;
            }
            if (sourceTask.SocialReport)
            {
                SocialStats.S.ReportMeetNPC(sourceTask.ID, name);
            }
            TextHeaderLabel.text = name;
            if (QuestGiverImage != null)
            {
                // Small icon mode loads from the persona icons folder, otherwise from the dialog
                // folder, each with its own fallback texture.
                string prefix = "Textures/" + 
                    UIQuality.GetPath(!SmallIconsMode) + (SmallIconsMode ? "/Icons/Personas/" : "/Dialog/");
                string icon = SmallIconsMode ? sourceTask.Icon : sourceTask.IconForDialog;
                UITexturesManager.LoadTexture(QuestGiverImage, prefix, icon, 
                    SmallIconsMode ? "Quest_Unknown_Small" : "Quest_Unknown_Large", true);
            }
            else if (QuestGiverIcon != null)
            {
                QuestGiverIcon.spriteName = sourceTask.Icon;
            }
        }
    }

    public void Close(bool skipAnimation = false)
    {
        if (DefaultButton != null && AdditionalButton != null)
        {
            if (DefaultButton.Visible) DefaultButton.skipAnimation();
            if (AdditionalButton.Visible) AdditionalButton.skipAnimation();
            // Disabling clicks stops further phase changes while the hide animation plays.
            DefaultButton.Clickable = false;
            AdditionalButton.Clickable = false;
        }
        Visible = false;
        if (skipAnimation) SkipAnimation();
    }

    public static UIDialogPanel AddToScene(GameObject parent)
    {
        GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/FreeSpace/DialogPanel", typeof(GameObject));
        if (prefab == null)
        {
            // Returns null when the prefab cannot be loaded.
            Debug.Log("Failed to dialog panel prefab!!!");
            return null;
        }

        return UITools.AddUIObject<UIDialogPanel>(parent, prefab);
    }

    #region implemetation
    protected override void Awake()
    {
        Panel = GetComponentInChildren<UIPanel>();

        if (QuestGiverImage != null)
        {
            // The portrait's parent keeps its own alpha when the panel fades.
            SetException(QuestGiverImage.cachedTransform.parent);
        }
        else if (QuestGiverIcon != null)
        {
            SetException(QuestGiverIcon.cachedTransform.parent);
        }

        if (AdditionalButton != null)
        {
            AdditionalButton.onClick = onAdditionalButtonClick;
            AdditionalButton.SetText(Localization.Instance.Get("Global.SkipDialog"));
        }
        if (DefaultButton != null)
        {
            DefaultButton.onClick = onDefaultButtonClick;
            DefaultButton.SetText(Localization.Instance.Get("FreeSpace.ContinueDialog"));
        }
        if (InteractiveCollision != null)
        {
            InteractiveCollision.IgnoreTutorialMode = true;
            InteractiveCollision.onClick = onInteractiveCollisionClick;
        }

        // Handlers are set before base.Awake, which hides the panel instantly.
        onAnimationEnd = _OnAnimationEnd;
        base.Awake();
    }

    protected override void processAnimationEnd()
    {
        base.processAnimationEnd();
        if (!Visible)
        {
            // A hidden panel stops updating until Activate turns updates back on.
            Panel.DisableUpdates = true;
        }
    }

    void onDefaultButtonClick(UIComplexImageButton button)
    {
        chosenButton = 0;
        DialoguePhase++;
    }

    void onAdditionalButtonClick(UIComplexImageButton button)
    {
        if (!bCanSkipDialog) // if we have answer task or we reached end of the dialog (NULL if checked only for second)
        {
            chosenButton = 1;
            DialoguePhase++; // show next phrase or eval answer task
        }
        else if (Dialogue != null) // we have to skip all if it's possible
        {
            chosenButton = 0;
            // Example: five phrases with an answer task jump to phase 4, the question; without
            // one, to phase 5, which closes the panel.
            DialoguePhase = Dialogue.AnswerTask != null ? Dialogue.Phrases.Count - 1 : Dialogue.Phrases.Count;
        }
    }

    void onInteractiveCollisionClick()
    {
        // Tapping the panel advances unless a two-answer question is showing.
        if (bCanContinueDialog)
        {
            chosenButton = 0;
            DialoguePhase++;
        }
    }

    void _OnAnimationEnd(UIBasePanel panel)
    {
        // Runs only after a hide; removing the exception lets the next Activate decide about the
        // skip button again.
        if (!Visible)
        {
            if (QuestGiverImage != null)
            {
                UITexturesManager.UnloadTexture(QuestGiverImage);
            }
            if (AdditionalButton != null && HasException(AdditionalButton.cachedTransform))
            {
                RemoveException(AdditionalButton.cachedTransform);
            }
            if (Closed != null)
            {
                Closed(chosenButton);
            }
        }
    }
    #endregion implementation
}
