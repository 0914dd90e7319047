/*
 * Modal window for renaming the player, optionally for a fee read from the changePlayerName
 * setting. personaNameValidator filters typed characters, and onPersonaNameSubmit checks the whole
 * name on submit or OK. A rejected name restores lastValidName in the edit box, so OK compares the
 * player's name against the last accepted text. bCost, toggled together with the cost labels
 * through EnableServiceCost, decides whether the fee is charged. If the player has not been chosen
 * yet, OK also chains closing the player selection screen and then revealing the main UI.
 */
using Data;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PersonaNameChangeWindow : MonoBehaviour
{
    /// <summary>
    /// Minimum number of characters other than space, tab and NUL that a name needs; " a " has one
    /// and is rejected.
    /// </summary>
    private const int MinValidSymbols = 2;

    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OKButton;
    public UIComplexImageButton CancelButton;

    public UISprite Background;
    public UISprite Icon;
    public UISprite CrystalIcon;

    public UITexture Image;
    public UITexture Shade;

    public UILabel TitleLabel;
    public UILabel DescriptionLabel;
    public UILabel NewNamePromptLabel;
    public UILabel ServiceLabel;
    public UILabel CostLabel;

    public UIInput EditBox;

    public UIInteractiveCollision globalCollision;

    /// <summary>
    /// Lower-cased words from the matFilter setting, split on ';' and filled in Awake.
    /// </summary>
    private string[] filthArray = new string[0];
    /// <summary>
    /// Edit box text from the last time a submitted name passed the checks; it starts as the
    /// current player name.
    /// </summary>
    private string lastValidName = string.Empty;
    private bool bCost = true;

    public static PersonaNameChangeWindow Instance { get; set; }
    public static UITexture WindowShade
    {
        get { return Instance.Shade; }
    }

    public static void AddToScene()
    {
        if (Instance != null)
            return;

        Instance = WindowManager.PushWindow<PersonaNameChangeWindow>("Prefabs/UI/Persona/PersonaNameChangeWindow", WindowManager.ShowFlags.Modal);
        UIGlobal.OnWindowOpened(Instance);
    }

    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<PersonaNameChangeWindow>())
            return;

        WindowManager.PopWindow<PersonaNameChangeWindow>(true);
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    private void Awake()
    {
        // Gap between the cost label and the crystal icon, measured from the prefab before any
        // repositioning and reused as spacing below.
        float serviceLabCrPadding = CostLabel.cachedTransform.localPosition.x - CrystalIcon.cachedTransform.localPosition.x;
        
        ServiceLabel.Initialize();
        CostLabel.Initialize();

        CloseButton.onClick = delegate { onGlobalCollisionClick(); };
        OKButton.onClick = onOkButtonClick;
        CancelButton.onClick = onCancelButtonClick;
        globalCollision.onClick = onGlobalCollisionClick;

        OKButton.SetText(Localization.Instance.Get("Global.OK"));
        CancelButton.SetText(Localization.Instance.Get("Global.Cancel"));
        TitleLabel.text = Localization.Instance.Get("PersonaNameChange.Title");
        DescriptionLabel.text = Localization.Instance.Get("PersonaNameChange.Description");
        NewNamePromptLabel.text = Localization.Instance.Get("PersonaNameChange.NewNamePrompt");        
        ServiceLabel.text = Localization.Instance.Get("PersonaNameChange.ServiceCost");

        EditBox.validator = personaNameValidator;
        EditBox.onSubmit = onPersonaNameSubmit;
        EditBox.text = PlayerContext.S.PlayerName;
        lastValidName = EditBox.text;
        
        string icon = "Quest_Johonson_Small";     
        UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath(false) + "/Icons/Personas/", icon, "Quest_Unknown_Small");
        Image.MarkAsChangedLite();

        CostLabel.text = EditorParsedData.S.Settings["changePlayerName"].Value<int>().ToString();

        // Centres the service label, crystal icon and cost label as one row on the background's x.
        // With widths 100 and 20 and padding 10 the row is 140 wide: the service label starts 70
        // left of centre, the icon 110 after it, and the cost label 10 after the icon.
        float textWidth = UITools.getLabelWidth(ServiceLabel) + UITools.getLabelWidth(CostLabel) + serviceLabCrPadding*2;
        
        UITools.RepositionX(ServiceLabel.cachedTransform, Mathf.Round(Background.cachedTransform.localPosition.x - textWidth * 0.5f));
        UITools.RepositionX(CrystalIcon.cachedTransform, ServiceLabel.cachedTransform.localPosition.x + UITools.getLabelWidth(ServiceLabel) + serviceLabCrPadding);
        UITools.RepositionX(CostLabel.cachedTransform, CrystalIcon.cachedTransform.localPosition.x + serviceLabCrPadding);

        filthArray = EditorParsedData.S.Settings["matFilter"].Value<string>().ToLower().Split(';');

        var anchor = GetComponentInChildren<UIAnchor>();
        anchor.UpdateAndDeactivate();
        
        UITools.ScaleShade(Shade);
    }

    void OnDestroy()
    {
        UITexturesManager.UnloadTexture(Image);

        Instance = null;
    }

    void onOkButtonClick(UIComplexImageButton button)
    {
        // Validates first. An invalid entry reverts the edit box, so the comparison below sees the
        // last valid name.
        onPersonaNameSubmit(EditBox.text);

        if (PlayerContext.S.PlayerName != EditBox.text)
        {
            if (bCost)
            {
                int cost = EditorParsedData.S.Settings["changePlayerName"].Value<int>();

                // Without enough funds the name stays unchanged, and the go-to-bank window is set
                // to open once the closing transition ends.
                if (PlayerContext.S.RealMoney < cost)
                {
                    UITransitionManager.Instance.AnimationEndAction = delegate { UIGlobal.ShowGoToBankWindow(); };
                }
                else
                {
                    PlayerContext.S.RealMoney -= cost;
                    changeName();
                }
            }
            else
            {
                changeName();
            }
        }
        
        // For a player not yet chosen, this replaces any bank action set above with a two-step
        // chain. After this window closes, the player selection screen closes too. After that, the
        // status bar and menu are shown, IsPlayerChosen is set and cinematics are activated.
        if (!PlayerContext.S.IsPlayerChosen)
        {
            UITransitionManager.Instance.AnimationEndAction = delegate()
            {
                UITransitionManager.Instance.AnimationEndAction = delegate
                {
                    UIStatusBar.Instance.Visible = true;
                    UIGlobalMenu.Instance.Visible = true;
                    UIGlobalMenu.Instance.SkipAnimation();
					PlayerContext.S.IsPlayerChosen = true;
                    CinematicsController.Activate(true);
                };
                UITransitionManager.Instance.StartTransition<PlayerSelectionWindow>(false);
            };
        }
        closeWindow();
    }

    void changeName()
    {
        PlayerContext.S.PlayerName = EditBox.text;
        UIPlayersInformation.Instance.Player.ResetSpaceObject();
    }

    void onCancelButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    void onGlobalCollisionClick()
    {
        closeWindow();
    }

    void closeWindow()
    {
        UITransitionManager.Instance.StartTransition<PersonaNameChangeWindow>(false);
    }

    /// <summary>
    /// Refuses control characters below space and any character the label's bitmap font has no
    /// glyph for; returning '\0' refuses the keystroke.
    /// </summary>
    private char personaNameValidator(string currentText, char nextChar)
    {
        if (nextChar < ' ')
            return '\0';

        var glyph = EditBox.label.font.bmFont.GetGlyph(nextChar);
        if (glyph == null)
            return '\0';

        return nextChar;
    }

    void onPersonaNameSubmit(string inputString)
    {
        // Counts non-blank characters, stopping as soon as MinValidSymbols have been found.
        int validSymbols = 0;
        for (int i = 0; i < inputString.Length; ++i)
        {
            char ch = inputString[i];
            if (ch == ' ' || ch == '\t' || ch == '\0')
                continue;

            ++validSymbols;
            if (validSymbols >= MinValidSymbols)
                break;
        }

        if (validSymbols < MinValidSymbols || !isValidName(inputString))
        {
            EditBox.text = lastValidName;
        }
        else
        {
            lastValidName = EditBox.text;
        }
    }

    /// <summary>
    /// Checks each lower-cased, space-separated part for any filter word as a substring. On the
    /// first part it also checks the name with spaces, dots, commas and semicolons removed, so
    /// "a.b" matches the filter word "ab". Antimat then checks the full name.
    /// </summary>
    private bool isValidName(string name)
    {
        string nameNoDelims = name.Replace(" ", string.Empty).Replace(".", string.Empty).Replace(",", string.Empty).Replace(";", string.Empty);
        var names = name.ToLower().Split(' ');
        for (int i = 0; i < names.Length; ++i)
        {
            string section = names[i];
            for (int j = 0; j < filthArray.Length; ++j)
            {
                string filthWord = filthArray[j];
                if (section.Contains(filthWord) || (i == 0 && nameNoDelims.Contains(filthWord)))
                    return false;
            }
        }

        string badWord;
        var antimat = new Antimat();
        if (!antimat.CheckPhrase(name, out badWord))
            return false;
        
        return true;
    }

    /// <summary>
    /// Shows or hides the crystal icon and both cost labels, and sets whether OK charges the fee.
    /// </summary>
    public void EnableServiceCost(bool enable)
    {
        CrystalIcon.enabled = enable;
        ServiceLabel.enabled = enable;
        CostLabel.enabled = enable;

        bCost = enable;
    }
}
