/*
 * Modal window that lists a box's contents, taken either from a bank entry's box bonus or from a
 * plain item list. Callers fill DescriptionText, ActionButtonText, ActionButtonClick and either
 * BankEntry or ChestBoxItems before AddToScene, because Awake reads them once when the prefab is
 * created. The background grows to fit a long description. Both buttons close the window through a
 * transition, and the action button can run a one-shot callback at its end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0168, 0219, 0169
public class ContainerInfoWindow : MonoBehaviour
{

    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;

    public UILabel TitleLabel;
    public UILabel DescriptionLabel;
    public UISprite Background;

    public UITable ItemsTable;

    public UIInteractiveCollision globalCollision;

    public UITexture Shade;


    public static string DescriptionText { get; set; }
    public static string ActionButtonText { get; set; }
    public static System.Action ActionButtonClick { get; set; }

    /// <summary>
    /// When it is set and has a bonus, only that bonus is used and ChestBoxItems is ignored;
    /// OnDestroy resets it.
    /// </summary>
    public static BankEntryInfo BankEntry { get; set; }
    public static List<ItemIDAndAmount> ChestBoxItems { get; set; }

    public static UITexture WindowShade { get { return Instance != null ? Instance.Shade : null; } }


    public static ContainerInfoWindow Instance { get; set; }




    public static void AddToScene()
    {
        if (Instance != null)
        {
            return;
        }

        Instance = WindowManager.PushWindow<ContainerInfoWindow>(@"Prefabs/UI/Common/ContainerInfoWindow", WindowManager.ShowFlags.Modal);
    }

    public static void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<ContainerInfoWindow>())
        {
            return;
        }

        WindowManager.PopWindow<ContainerInfoWindow>();
    }


    /// <summary>
    /// Same path as the close button, without running ActionButtonClick.
    /// </summary>
    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }


    private void Awake()
    {
        CloseButton.onClick = onCloseButtonClick;
        ActionButton.onClick = onActionButtonClick;
        ActionButton.SetText(ActionButtonText);

        TitleLabel.text = Localization.Instance.Get("LevelUp.Congratulations");
        DescriptionLabel.text = DescriptionText;

        // A relative height above 1 means the description is taller than one line. The extra
        // height is rounded and made even so it splits evenly: for a relative height of 2.15 and a
        // Y scale of 20, 23 becomes 24, the background grows by 24, the top elements move up 12
        // and the lower ones move down 12.
        if (DescriptionLabel.relativeSize.y > 1f)
        {
            float adjust = Mathf.Round((DescriptionLabel.relativeSize.y - 1f) * DescriptionLabel.cachedTransform.localScale.y);
            if (adjust % 2 != 0) adjust++;
            UITools.SetScaleY(Background.cachedTransform, Background.cachedTransform.localScale.y + adjust);
            float halfAdjust = adjust * 0.5f;

            UITools.RepositionY(CloseButton.cachedTransform, CloseButton.cachedTransform.localPosition.y + halfAdjust);
            UITools.RepositionY(TitleLabel.cachedTransform, TitleLabel.cachedTransform.localPosition.y + halfAdjust);
            UITools.RepositionY(DescriptionLabel.cachedTransform, DescriptionLabel.cachedTransform.localPosition.y + halfAdjust);
            UITools.RepositionY(ItemsTable.cachedTransform, ItemsTable.cachedTransform.localPosition.y - halfAdjust);
            UITools.RepositionY(ActionButton.cachedTransform, ActionButton.cachedTransform.localPosition.y - halfAdjust);
        }

        if (BankEntry != null && BankEntry.Bonus != null)
        {
            // A bonus of any other type leaves the table empty.
            var bb = BankEntry.Bonus as BankEntryInfo.BoxBonus;
            if (bb != null)
            {
                GameObject prefabContainerItem = Resources.Load(@"Prefabs/UI/Common/ContainerItem") as GameObject;
                for (int i = 0; i < bb.FixedReward.Count; i++)
                {
                    ItemIDAndAmount ril = bb.FixedReward[i];
                    ContainerItem item = UITools.AddUIObject<ContainerItem>(ItemsTable.gameObject, prefabContainerItem);
                    // Moved to the table's layer so the camera that draws the table also draws the
                    // new items.
                    item.gameObject.SetLayerRecursively(ItemsTable.gameObject.layer);
                    item.CurrentItem = ItemUtility.ItemReferences[ril.ID];
                    item.Quantity = ril.Amount.ToString();
                }
                ItemsTable.Reposition();
                ItemsTable.CenterHorizontally(ItemsTable.cachedTransform.localPosition.x, true);
            }
        }
        else
        {
            GameObject prefabContainerItem = Resources.Load(@"Prefabs/UI/Common/ContainerItem") as GameObject;
            // ChestBoxItems must be non-null whenever BankEntry or its bonus is missing.
            for (int i = 0; i < ChestBoxItems.Count; i++)
            {
                ItemIDAndAmount ril = ChestBoxItems[i];
                ContainerItem item = UITools.AddUIObject<ContainerItem>(ItemsTable.gameObject, prefabContainerItem);
                item.gameObject.SetLayerRecursively(ItemsTable.gameObject.layer);
                item.CurrentItem = ItemUtility.ItemReferences[ril.ID];
                item.Quantity = ril.Amount.ToString();
            }
            ItemsTable.Reposition();
            ItemsTable.CenterHorizontally(ItemsTable.cachedTransform.localPosition.x, true);
        }

        UIAnchor windowAnchor = GetComponentInChildren<UIAnchor>();
        windowAnchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
    }

    /// <summary>
    /// Only BankEntry is reset here; the text, callback and ChestBoxItems keep their values until
    /// the caller sets them again.
    /// </summary>
    private void OnDestroy()
    {
        BankEntry = null;

        Instance = null;
    }


    /// <summary>
    /// A pending ActionButtonClick becomes the transition's end action and is cleared so it runs
    /// once; without one, the window closes as the close button does.
    /// </summary>
    private void onActionButtonClick(UIComplexImageButton button)
    {


        if (ActionButtonClick != null)
        {
            UITransitionManager.Instance.AnimationEndAction = ActionButtonClick;
            ActionButtonClick = null;
        }
        else
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        }

        UITransitionManager.Instance.StartTransition<ContainerInfoWindow>(false);
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void closeWindow()
    {
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        UITransitionManager.Instance.StartTransition<ContainerInfoWindow>(false);
    }

}
#pragma warning restore 0168, 0219
