/*
 * Binds one row of the virtual quests list to a pooled button. The ID becomes the button's user
 * data, the state becomes its phase, and the icon and two texts are written into the button's
 * layers and labels. Presses and clicks go through a tutorial gate, and a click acts only on the
 * row that took the press, after which the owner's OnClick delegate runs.
 */
using UnityEngine;

public class UIQuestsListItemData : UIVirtualListItemData
{
    public UIComplexImageButton.ClickDelegate OnClick;

    public UIVirtualQuestsList.QuestItemStates State;
    public string IconSpriteName;
    public string Text;
    public string OverlayText;

    /// <summary>
    /// Atlas of the icon sprite, found on the first bind and reused on later binds to check icon
    /// names.
    /// </summary>
    private UIAtlas iconsAtlas;

    public override void onSetData(UIComplexImageButton button)
    {
        button.UserData = ID;
        button.Phase = (int)State;

        UISprite previewSprite = null;

        // Remember default icons sprites and atlas
        if (iconsAtlas == null)
        {
            // Only the child at index 1 is taken, and only if it has a UISprite. Once the atlas is
            // cached this loop is skipped, so previewSprite stays null on later binds.
            for (int i = 0; i < button.Contents.transform.childCount; i++)
            {
                Transform trChild = button.Contents.transform.GetChild(i);
                UISprite sprite = trChild.GetComponent<UISprite>();

                if (sprite != null && i == 1)
                {
                    previewSprite = sprite;
                    iconsAtlas = sprite.atlas;
                    break;
                }
            }
        }

        // Unknown icon names fall back to a generic sprite; when no atlas was found, the name is
        // used without a check.
        if (iconsAtlas != null && !iconsAtlas.SpriteNames.Contains(IconSpriteName))
        {
            IconSpriteName = "Quest_Unknown_Small";
        }

        button.SetAllLayersSprite(1, IconSpriteName);

        if (previewSprite != null)
        {
            previewSprite.spriteName = IconSpriteName;
        }

        UILabel[] labels = button.GetComponentsInChildren<UILabel>();
        // The first label found gets Text and the second gets OverlayText; null becomes an empty
        // string.
        if (0 < labels.Length)
        {
            labels[0].text = Text != null ? Text : string.Empty;
        }
        if (1 < labels.Length)
        {
            labels[1].text = OverlayText != null ? OverlayText : string.Empty;
        }
    }

    public override void onRefresh(bool bFull)
    {
        // Nothing yet, maybe we will need to refresh some info about items
    }

    public override void onPress(string objectName, bool bPressed)
    {
        if (canPressButton(objectName))
        {
            cachedButton.OnPressCallback(bPressed);

            if (bPressed)
            {
                // Only a press that passes the gate marks this row as pressed.
                PushedListItem = this;
            }
        }
    }

    public override GameObject onClick(string objectName)
    {
        if (this == PushedListItem && canPressButton(objectName))
        {
            cachedButton.OnClickCallback();
            // The owner's OnClick runs after the button's own click handler.
            OnClick(cachedButton);

            return cachedButton.gameObject;
        }

        return null;
    }

    private bool canPressButton(string objectName)
    {
        if (objectName == null || cachedButton == null)
        {
            return false;
        }
        // Outside tutorial mode the interface must be unlocked; in tutorial mode the row button
        // must be in the tutorial button list.
        return !TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked ||
        TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(cachedButton);
    }
}
