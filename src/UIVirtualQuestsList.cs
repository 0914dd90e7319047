/*
 * Quest list that sizes its background, header and collider to the item count. An empty list hides
 * the background and header and clears the header text. A short list shrinks the background and
 * collider to fit its items; a full one uses the default height and the base collider update. Item
 * animation ends are passed on to onItemAnimationEnd.
 */
using Events;
using UnityEngine;

public class UIVirtualQuestsList : UIAnimatedVirtualList
{
    /// <summary>
    /// Values 0 to 5 in order.
    /// </summary>
    public enum QuestItemStates
    {
        NEW_QUEST = 0,
        NORMAL_QUEST,
        COMPLETED_QUEST,
        NEW_MAIN_QUEST,
        NORMAL_MAIN_QUEST,
        COMPLETED_MAIN_QUEST,
    }



    #region Public Data
    public UISprite Header = null;
    public UISprite Background;
    public UILabel HeaderLabel;
    public UIPanel HeaderPanel;
    public float minBackgroundHeight = 0.0f;

    public delegate void ItemAnimationEndCallback(UIVirtualListItemData button, bool bAppearanceAnimation);
    public ItemAnimationEndCallback onItemAnimationEnd = null;
    #endregion Public Data



    #region Private Data
    float defaultBackgroundHeight;
    #endregion Private Data



    #region Public Methods

    public void SetItemState(object itemID, QuestItemStates state)
    {
        // The cast throws if the item is not a quest item.
        UIQuestsListItemData item = (UIQuestsListItemData)GetItem(itemID);
        if (item != null)
        {
            item.State = state;
            UpdateItem(item);
        }
    }
    #endregion Public Methods



    #region Creation
    public override bool Initialize(GameObject prefab, int itemsCount, Material[] UITextureMaterials = null)
    {
        bool res = base.Initialize(prefab, itemsCount, UITextureMaterials);
        // Applies the sizing to the initial item count.
        onItemsCountChange();
        return res;
    }

    protected override void Awake()
    {
        base.Awake();
        // The Y scale serves as the background height.
        defaultBackgroundHeight = Background.cachedTransform.localScale.y;
        // Hidden while playing until items arrive, and visible in the editor.
        Background.Visible = !Application.isPlaying;
        if (Header != null)
        {
            Header.Visible = !Application.isPlaying;
        }

        if (HeaderLabel != null)
        {
            HeaderLabel.text = string.Empty;
        }
    }
    #endregion Creation



    #region Implementation
    protected override void onItemsCountChange()
    {
        base.onItemsCountChange();

        if (Background != null)
        {
            bool isEmpty = Items == 0;
            Background.Visible = !isEmpty;

            if (Header != null)
            {
                Header.Visible = !isEmpty;
            }
            if (HeaderLabel != null)
            {
                HeaderLabel.text = isEmpty ? string.Empty : Localization.Instance.Get("FreeSpace.QuestsHeader");
            }

            if (!isEmpty)
            {
                float bgHeight = defaultBackgroundHeight;
                if (Items < CompletelyVisibleItems)
                {
                    // Example: minBackgroundHeight 100 and 3 items of height 40 give 100 + 80 =
                    // 180.
                    bgHeight = minBackgroundHeight + Mathf.Round((Items - 1) * ItemSize.y);                    
                }
                UITools.SetScaleY(Background.cachedTransform, bgHeight);
            }

            // update collider andchild collider sizes and centers
            if (Items < CompletelyVisibleItems || CompletelyVisibleItems == 0)
            {
                // Example: 3 items of height 40 give a collider 120 high centred at -60, so it
                // extends down from the list's top; this also runs when CompletelyVisibleItems is
                // 0.
                Vector3 center = listCollider.center;
                Vector3 size = listCollider.size;

                size.y = ItemSize.y * Items;
                center.y = -size.y * 0.5f;

                listCollider.center = center;
                listCollider.size = size;
            } else
            {
                UpdateListCollider();
            }            
        }        
    }

    protected override void processAnimationFinish(UIVirtualListItemData data)
    {
        base.processAnimationFinish(data);

        // Skipped animations never reach onItemAnimationEnd. State-change animations are reported only
        // when no scroll is running and the button is in the normal or pressed phase.
        if (!data.SkippedAnimation && onItemAnimationEnd != null)
        {
            // Vanishing ends are reported whatever the scroll state or button phase.
            if (data.cachedButton.CurAnimationType == AnimationType.VANISHING ||
                data.cachedButton.CurAnimationType == AnimationType.STATE_CHANGE && !IsScrollingInProgress && 
                (data.cachedButton.Phase == (int)ButtonPhases.NORMAL || data.cachedButton.Phase == (int)ButtonPhases.PRESSED))
            {                
                onItemAnimationEnd(data, data.cachedButton.CurAnimationType == AnimationType.APPEARANCE);
            }
        }
    }
    #endregion Implementation
}
