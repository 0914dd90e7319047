using UnityEngine;

/// <summary>
/// The tutorial overlay: the full-length character who speaks the phrases of the current tutorial
/// dialogue, and, one step at a time, a target (an interface button or a scene object) marked with
/// the arrow, a circle shade and a hint text. While TutorialMode is on, only the buttons registered
/// for the tutorial take input; using the target finishes the tutorial event.
/// </summary>
public class TutorialController : MonoBehaviour
{
    public UIVisiblePanel CharacterPanel;
    public UITexture LeftPersonaImage;
    public UITexture RightPersonaImage;
    public UITutorialMessage PhraseMessage;
    public UIComplexImageButton NextButton;
    public UITutorialMessage HintMessage;

    /// <summary>
    /// Distance between the edge of the target and the centre of the hint text, on the arrow side.
    /// </summary>
    public float HintDistance;

    /// <summary>
    /// The circle shades by TutorialCircleShades; None shows no shade.
    /// </summary>
    public GameObject MiddleShade;
    public GameObject SmallShade;
    public GameObject TopWindowShade;

    public static TutorialController Instance { get; private set; }

    /// <summary>
    /// On while a tutorial (or another overlay that borrows it, like the Daltaria popup) holds the
    /// input: only the registered tutorial buttons work.
    /// </summary>
    public static bool TutorialMode { get; set; }

    /// <summary>
    /// True from Activate until Finish: arrow steps wait for it before they register their target.
    /// </summary>
    public static bool IsInitialized { get; private set; }

    /// <summary>
    /// True while the character is being hidden after Finish; no tutorial starts meanwhile.
    /// </summary>
    public static bool IsFinishing { get; private set; }

    /// <summary>
    /// What the character says; set before Activate. It may be null or empty for a step with no
    /// words.
    /// </summary>
    public static Events.Dialogue Dialogue { get; set; }

    /// <summary>
    /// The object highlighted by the shade in the current step, null when there is none.
    /// </summary>
    public GameObject CurrentShadeObject { get; private set; }

    private bool bNextButtonEnabled;
    private int phraseIndex;

    /// <summary>
    /// Shows the character with the first phrase of Dialogue and turns tutorial mode on. The
    /// overlay of the previous tutorial is reused when it kept its character.
    /// </summary>
    /// <param name="enableNextButton">The last phrase also gets the next button, and pressing it
    /// finishes the tutorial event.</param>
    public static void Activate(bool enableNextButton)
    {
        if (Instance == null)
        {
            GameObject prefab = Resources.Load(@"Prefabs/UI/Common/TutorialUI", typeof(GameObject)) as GameObject;
            if (prefab == null)
            {
                Log.Print("Failed to load tutorial UI prefab!!!");
                return;
            }

            Instance = UITools.AddUIObject<TutorialController>(WindowManager.MainUICamera.gameObject, prefab);
        }

        Instance.bNextButtonEnabled = enableNextButton;
        Instance.phraseIndex = 0;
        Instance.CharacterPanel.Visible = true;
        Instance.showPhrase();

        TutorialMode = true;
        IsInitialized = true;
    }

    /// <summary>
    /// Position of the object's centre in UI units (as UITools.ConvertScreenPointToUIPosition
    /// gives them) and, in size, the extent of its collider in the same units. An interface object
    /// is seen through the UI camera of its layer, a scene object through the main camera.
    /// </summary>
    public static Vector2 GetObjectPos(GameObject obj, out Vector2 size)
    {
        UICamera uiCamera = UICamera.FindCameraForLayer(obj.layer);
        Camera camera = (uiCamera != null) ? uiCamera.cachedCamera : Camera.main;

        Collider collider = obj.GetComponentInChildren<Collider>();
        Bounds bounds = (collider != null) ? collider.bounds : new Bounds(obj.transform.position, Vector3.zero);

        Vector2 min = UITools.ConvertWorldPointToUIPosition(camera, bounds.min);
        Vector2 max = UITools.ConvertWorldPointToUIPosition(camera, bounds.max);
        size = new Vector2(Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));

        return UITools.ConvertWorldPointToUIPosition(camera, bounds.center);
    }

    /// <summary>
    /// Makes the button the target of this step: it alone may be pressed, and pressing it finishes
    /// the tutorial event.
    /// </summary>
    /// <param name="offset">Moves the arrow onto the button, in percent of its size.</param>
    public void RegisterButton(UIComplexImageButton button, TutorialArrowDirections direction, TutorialCircleShades shadeMode, string text, int offset)
    {
        registerTutorialButton(button);
        showTarget(button.gameObject, button.gameObject, direction, shadeMode, text, offset);
    }

    /// <summary>
    /// As above, for the interface element with that code.
    /// </summary>
    public void RegisterButton(string elementCode, TutorialArrowDirections direction, TutorialCircleShades shadeMode, string text, int offset)
    {
        UIComplexImageButton button = findInterfaceElement(elementCode);
        if (button != null)
        {
            RegisterButton(button, direction, shadeMode, text, offset);
        }
    }

    /// <summary>
    /// The arrow points at one interface element, which is the one to press, while the shade
    /// lights up another.
    /// </summary>
    public void RegisterButton(string arrowElementCode, string shadeElementCode, TutorialArrowDirections direction, TutorialCircleShades shadeMode, string text, int offset)
    {
        UIComplexImageButton button = findInterfaceElement(arrowElementCode);
        UIComplexImageButton shadeButton = findInterfaceElement(shadeElementCode);
        if (button != null && shadeButton != null)
        {
            registerTutorialButton(button);
            showTarget(button.gameObject, shadeButton.gameObject, direction, shadeMode, text, offset);
        }
    }

    /// <summary>
    /// Marks a scene object (a fleet, loot, a container, a galaxy object...). The step is finished by
    /// the code that handles using the object, under the TutorialInterfaceState set with it.
    /// </summary>
    public void RegisterObject(GameObject obj, TutorialArrowDirections direction, TutorialCircleShades shadeMode, string text)
    {
        showTarget(obj, obj, direction, shadeMode, text, 0);
    }

    /// <summary>
    /// Ends the tutorial step: the target marks go, the tutorial buttons are released and tutorial
    /// mode is turned off.
    /// </summary>
    /// <param name="hideCharacter">Hides the character and removes the overlay; otherwise the
    /// character stays for the next tutorial.</param>
    /// <param name="skipAnimation">Hides the character at once instead of animating.</param>
    public void Finish(bool hideCharacter, bool skipAnimation)
    {
        Log.Info(Log.Subsystems.Tutorial, "TutorialController.Finish, hide character: " + hideCharacter + ", skip animation: " + skipAnimation);

        IsInitialized = false;
        hideTarget();
        UIComplexImageButton.ClearTutorialButtons();
        TutorialMode = false;

        NextButton.Visible = false;

        if (!hideCharacter)
        {
            return;
        }

        IsFinishing = true;
        PhraseMessage.Visible = false;
        CharacterPanel.Visible = false;
        if (skipAnimation)
        {
            CharacterPanel.SkipAnimation();
        }
        if (!CharacterPanel.IsAnimating)
        {
            Destroy(gameObject);
        }
    }

    #region implementation
    private void Awake()
    {
        NextButton.onClick = onNextButtonClick;
        NextButton.SetText(Localization.Instance.Get("FreeSpace.NextDialogPhase"));
        NextButton.Visible = false;

        CharacterPanel.onAnimationEnd = onCharacterAnimationEnd;

        HintMessage.Visible = false;
        setShade(TutorialCircleShades.None, Vector2.zero);

        UIAnchor[] anchors = GetComponentsInChildren<UIAnchor>();
        for (int i = 0; i < anchors.Length; i++)
        {
            anchors[i].UpdateAndDeactivate();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            IsInitialized = false;
            IsFinishing = false;
        }
        UITexturesManager.UnloadTexture(LeftPersonaImage);
        UITexturesManager.UnloadTexture(RightPersonaImage);
    }

    /// <summary>
    /// Shows the phrase at phraseIndex: the speaker's full-length image on the phrase's side and the
    /// text. The next button is there while more phrases follow, and on the last one only when the
    /// tutorial enabled it.
    /// </summary>
    private void showPhrase()
    {
        if (Dialogue == null || Dialogue.Phrases.Count == 0)
        {
            UITools.SetGameObjectActiveState(LeftPersonaImage.gameObject, false);
            UITools.SetGameObjectActiveState(RightPersonaImage.gameObject, false);
            PhraseMessage.Visible = false;
            NextButton.Visible = false;
            return;
        }

        Events.DialoguePhrase phrase = Dialogue.Phrases[phraseIndex];
        bool bLeft = phrase.Side == DialogueSide.Left;
        UITexture image = bLeft ? LeftPersonaImage : RightPersonaImage;

        UITools.SetGameObjectActiveState(LeftPersonaImage.gameObject, bLeft);
        UITools.SetGameObjectActiveState(RightPersonaImage.gameObject, !bLeft);
        UITexturesManager.LoadTexture(image, "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/", phrase.Character.FullLengthImage, "Quest_unknown", true);

        PhraseMessage.Text = phrase.Text;
        PhraseMessage.Visible = true;

        bool bLastPhrase = phraseIndex == Dialogue.Phrases.Count - 1;
        NextButton.Visible = !bLastPhrase || bNextButtonEnabled;
        UIComplexImageButton.RegisterTutorialButton(NextButton);
    }

    private void onNextButtonClick(UIComplexImageButton button)
    {
        if (Dialogue != null && phraseIndex < Dialogue.Phrases.Count - 1)
        {
            phraseIndex++;
            showPhrase();
        }
        else
        {
            NextButton.Visible = false;
            EventsManager.S.TutorialInterfaceActionDone();
        }
    }

    private void registerTutorialButton(UIComplexImageButton button)
    {
        UIComplexImageButton.RegisterTutorialButton(button);
        button.onTutorialClick = onTutorialButtonClick;
    }

    private void onTutorialButtonClick(UIComplexImageButton button)
    {
        button.onTutorialClick = null;
        hideTarget();
        EventsManager.S.TutorialInterfaceActionDone();
    }

    /// <summary>
    /// Arrow at arrowTarget; shade and hint text at shadeTarget.
    /// </summary>
    private void showTarget(GameObject arrowTarget, GameObject shadeTarget, TutorialArrowDirections direction, TutorialCircleShades shadeMode, string text, int offset)
    {
        Log.Info(Log.Subsystems.Tutorial, "Tutorial target: " + arrowTarget.name + ", shade: " + shadeMode + ", text: " + text);

        CurrentShadeObject = shadeTarget;
        ArrowController.ShowArrow(arrowTarget, direction, offset);

        Vector2 size;
        Vector2 pos = GetObjectPos(shadeTarget, out size);
        setShade(shadeMode, pos);

        if (string.IsNullOrEmpty(text))
        {
            HintMessage.Visible = false;
            return;
        }

        // The hint goes on the arrow's side, HintDistance beyond the edge of the target.
        Vector2 hintPos = pos;
        switch (direction)
        {
            case TutorialArrowDirections.Left:
                hintPos.x -= size.x * 0.5f + HintDistance;
                break;
            case TutorialArrowDirections.Right:
                hintPos.x += size.x * 0.5f + HintDistance;
                break;
            case TutorialArrowDirections.Top:
                hintPos.y += size.y * 0.5f + HintDistance;
                break;
            case TutorialArrowDirections.Bottom:
                hintPos.y -= size.y * 0.5f + HintDistance;
                break;
        }
        HintMessage.Text = text;
        HintMessage.Visible = true;
        UITools.RepositionXY(HintMessage.transform, hintPos.x, hintPos.y, true);
    }

    private void hideTarget()
    {
        CurrentShadeObject = null;
        if (ArrowController.Visible)
        {
            ArrowController.HideArrow();
        }
        setShade(TutorialCircleShades.None, Vector2.zero);
        HintMessage.Visible = false;
    }

    /// <summary>
    /// Shows the shade of that mode centred on pos and hides the others. The top window shade
    /// covers the screen around the top window, so it is not moved.
    /// </summary>
    private void setShade(TutorialCircleShades shadeMode, Vector2 pos)
    {
        UITools.SetGameObjectActiveState(MiddleShade, shadeMode == TutorialCircleShades.Middle);
        UITools.SetGameObjectActiveState(SmallShade, shadeMode == TutorialCircleShades.Small);
        UITools.SetGameObjectActiveState(TopWindowShade, shadeMode == TutorialCircleShades.TopWindow);

        if (shadeMode == TutorialCircleShades.Middle)
        {
            UITools.RepositionXY(MiddleShade.transform, pos.x, pos.y, true);
        }
        else if (shadeMode == TutorialCircleShades.Small)
        {
            UITools.RepositionXY(SmallShade.transform, pos.x, pos.y, true);
        }
    }

    /// <summary>
    /// An interface element code is "screen.ObjectName": the element is the visible tutorial-capable
    /// button whose object has that name.
    /// </summary>
    private static UIComplexImageButton findInterfaceElement(string code)
    {
        string objectName = code.Substring(code.LastIndexOf('.') + 1);
        foreach (UIComplexImageButton button in FindObjectsOfType(typeof(UIComplexImageButton)))
        {
            if (button.name == objectName && button.Visible)
            {
                return button;
            }
        }

        Log.Error(Log.Subsystems.Tutorial, "Tutorial interface element not found: " + code, false, false);
        return null;
    }

    private void onCharacterAnimationEnd(UIBasePanel panel)
    {
        if (IsFinishing && !CharacterPanel.Visible)
        {
            Destroy(gameObject);
        }
    }
    #endregion
}
