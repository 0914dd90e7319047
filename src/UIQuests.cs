/*
 * Static owner of the quests-list prefab. AddToScene instantiates the prefab under the main UI
 * camera and wires up its UIVisiblePanel and UIVirtualQuestsList. It must run before the other
 * members, most of which use Panel or QuestsList. Changing visibility clears isStatic on the
 * list's parent, background and header, and one frame after the panel's animation ends they are
 * marked static again. The list itself is hidden only after a hide animation finishes.
 */
using UnityEngine;


/// <summary>
/// Manages quest list and its battle panel background and animated visibility.
/// </summary>
public static class UIQuests
{
    public static UIVirtualQuestsList QuestsList;
    private static UIVisiblePanel Panel;

    public static bool Visible
    {
        get
        {
            return Panel != null ? Panel.Visible : false;
        }
        set
        {
            if (QuestsList != null)
            {
                QuestsList.transform.parent.gameObject.isStatic = false;
                QuestsList.Background.gameObject.isStatic = false;
                QuestsList.Header.gameObject.isStatic = false;
            }

            if (Panel != null)
            {
                Panel.Visible = value;
            }

            // Reads back Panel.Visible; with no panel this is false, and the list is left
            // untouched.
            if (Visible && QuestsList != null)
            {
                QuestsList.Visible = true;
            }
        }
    }

    /// <summary>
    /// Sets the active state of the list's grandparent and all of its descendants. QuestsList must
    /// be set.
    /// </summary>
    public static bool Hidden
    {
        set
        {
            updateActiveState(QuestsList.transform.parent.parent, value);
        }
    }

    public static bool IsAnimating
    {
        get
        {
            return Panel != null ? Panel.IsAnimating : false;
        }
    }

    public static UIBasePanel.AnimationEndCallback onAnimationEnd
    {
        get
        {
            return Panel.onAnimationEnd;
        }
        set
        {
            Panel.onAnimationEnd = value;
        }
    }

    public static void AddToScene()
    {
        GameObject prefab = Resources.Load("Prefabs/UI/Common/UIQuests", typeof(GameObject)) as GameObject;

        if (prefab == null)
        {
            Log.Print("Failed to load quests list prefab!!!");
            return;
        }

        GameObject prefabInst = NGUITools.AddChild(WindowManager.MainUICamera.gameObject, prefab);
        Panel = prefabInst.GetComponent<UIVisiblePanel>();
        Panel.DisableAlphaChange = true;
        // Runs when the panel's show or hide animation ends; the static flags are restored one
        // frame later.
        Panel.AnimationEndAction = () => {
            if (!Visible)
            {
                QuestsList.Visible = false;
            }
            
            new Async().WaitFrames(1).Do(() => {
                QuestsList.transform.parent.gameObject.isStatic = true;
                QuestsList.Background.gameObject.isStatic = true;
                QuestsList.Header.gameObject.isStatic = true;
            }).Run();
            
        };

        QuestsList = prefabInst.GetComponentInChildren<UIVirtualQuestsList>();
        // Clears QuestsList when the list is destroyed, so members that check it for null stop
        // using it.
        QuestsList.onDestroy = onQuestsListDestroy;
        QuestsList.onItemAnimationEnd = onQuestListItemAnimationEnd;

        GameObject questItem = Resources.Load("Prefabs/UI/Common/QuestItem", typeof(GameObject)) as GameObject;
        QuestsList.Initialize(questItem, 6, null);

        Panel.SetException(QuestsList.transform);
        Panel.SetException(QuestsList.ScrollIndicators.transform);
    }

    public static void SkipVisibilityAnimation()
    {
        Panel.SkipAnimation();
    }

    public static void SkipAnimations()
    {
        if (QuestsList != null)
        {
            QuestsList.SkipAnimations();
        }
    }

    /// <summary>
    /// Depth-first: every descendant ends up active exactly when bHidden is false.
    /// </summary>
    private static void updateActiveState(Transform t, bool bHidden)
    {
        t.gameObject.active = !bHidden;

        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            updateActiveState(child, bHidden);
        }
    }

    private static void onQuestsListDestroy()
    {
        QuestsList = null;
    }

    private static void onQuestListItemAnimationEnd(UIVirtualListItemData data, bool bActivationAnimation)
    {
        string newTask = Localization.Instance.Get("Quests.NewTask");
    }
}
