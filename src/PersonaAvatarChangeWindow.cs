/*
 * Lets the player pick an avatar from checkable buttons laid out in AvatarButtonsTable. Awake
 * pairs each child button by position with the persona at the same index in the parsed player
 * data. It stores that persona's ID in UserData, loads its dialog icon, and checks the button
 * matching the current PlayerInfoID. ChangeAvatar writes the checked ID back to the player and
 * refreshes the menu and persona views; every other path only closes the window. OnDestroy unloads
 * the icons loaded in Awake.
 */
using System.Linq;
using UnityEngine;
using Data;

public class PersonaAvatarChangeWindow : MonoBehaviour
{
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OKButton;
    public UIComplexImageButton CancelButton;
    
    public UILabel TitleLabel;
    
    public UITable AvatarButtonsTable;

    public UIInteractiveCollision globalCollision;
    public UITexture Shade;

    /// <summary>
    /// Filled in Awake and read through size and buffer, not the backing array length.
    /// </summary>
    public BetterList<UICheckedImageButton> avatarButtonsList = new BetterList<UICheckedImageButton>(2);

    public static PersonaAvatarChangeWindow Instance { get; set; }
    public static UITexture WindowShade
    {
        get { return Instance.Shade; }
    }

    public static void AddToScene()
    {
        // Ignores a second request while an instance already exists.
        if (Instance != null)
            return;

        Instance = WindowManager.PushWindow<PersonaAvatarChangeWindow>("Prefabs/UI/Persona/PersonaAvatarChangeWindow", WindowManager.ShowFlags.Modal);
    }

    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<PersonaAvatarChangeWindow>())
            return;

        WindowManager.PopWindow<PersonaAvatarChangeWindow>(true);
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    private void Awake()
    {
        // The close button and a click on the global collision area both close without changes.
        CloseButton.onClick = delegate { onGlobalCollisionClick(); };
        OKButton.onClick = onOkButtonClick;
        CancelButton.onClick = onCancelButtonClick;
        globalCollision.onClick = onGlobalCollisionClick;

        OKButton.SetText(Localization.Instance.Get("Global.OK"));
        CancelButton.SetText(Localization.Instance.Get("Global.Cancel"));
        TitleLabel.text = Localization.Instance.Get("PersonaAvatarChangeWindow.Title");
        
        PlayerStaticInfo[] personas = EditorParsedData.S.PlayersInfo.Values.ToArray();
        string texturePath = "Textures/" + UIQuality.GetPath() + "/Dialog/";

        // The number of child buttons decides how many personas are shown. Children and personas
        // are matched purely by index order.
        for (int i = 0; i < AvatarButtonsTable.cachedTransform.childCount; ++i)
        {
            UICheckedImageButton button = AvatarButtonsTable.cachedTransform.GetChild(i).GetComponent<UICheckedImageButton>();
            UITexture avatarTexture = button.GetComponentInChildren<UITexture>();
            
            button.UserData = personas[i].ID;
            if (personas[i].ID == PlayerContext.S.PlayerInfoID)
                button.Checked = true;

            UITexturesManager.LoadTexture(avatarTexture, texturePath, personas[i].IconForDialog);
            avatarButtonsList.Add(button);
        }

        var anchor = GetComponentInChildren<UIAnchor>();
        anchor.UpdateAndDeactivate();
    }

    void OnDestroy()
    {
        for (int i = 0; i < avatarButtonsList.size; ++i)
        {
            UICheckedImageButton button = avatarButtonsList.buffer[i];
            
            UITexturesManager.UnloadTexture(button.GetComponentInChildren<UITexture>());
        }

        Instance = null;
    }

    public void ChangeAvatar()
    {
        // Checks every button. If several were checked, the last one in the list wins. If none is
        // checked, the player is unchanged and the window still closes.
        for (int i = 0; i < avatarButtonsList.size; ++i)
        {
            UICheckedImageButton button = avatarButtonsList.buffer[i];
            if (button.Checked)
            {
                PlayerContext.S.PlayerInfoID = (int)button.UserData;
                UIGlobalMenu.Instance.UpdatePersonaButton();
                // The persona window is refreshed only when it is open.
                if (PersonaWindow.Instance != null)
                {
                    PersonaWindow.Instance.UpdatePersonaImage();
                }
            }
        }
        UITransitionManager.Instance.StartTransition<PersonaAvatarChangeWindow>(false);
    }

    void onOkButtonClick(UIComplexImageButton button)
    {
        ChangeAvatar();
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
        UITransitionManager.Instance.StartTransition<PersonaAvatarChangeWindow>(false);
    }
}
