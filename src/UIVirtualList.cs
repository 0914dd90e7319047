/*
 * Shows any number of data items in a scrolling panel by reusing a fixed pool of item buttons
 * cloned from one prefab, rebinding buttons only as items enter or leave the window. ScrollPos is
 * a pixel offset along the scroll axis, from 0 up to MaxScrollPos. It is moved by drags, snapped
 * or animated on release, driven by the interpolator from Update, and mapped to buttons in
 * updateList. Input comes from the UICamera listener registered in Awake. Hits are worked out
 * arithmetically from the cursor position in GetButtonUnderCursor, against the list's own
 * clip-sized collider. Awake and then Initialize must run before items are added; Lock and Unlock
 * suspend and rebuild the layout.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIVirtualList : MonoBehaviour {
    public delegate void ScrollCallback();
    public delegate void DestroyCallback();
    public delegate void ListUpdateCallback();
    public delegate bool Iterator(UIVirtualListItemData item);


    /// <summary>
    /// Hit rectangle of one child collider inside the item prefab, read once from the first pooled
    /// button and applied to every item cell during hit testing.
    /// </summary>
    private class ChildCollisionsData {
        public Vector2 Size;
        public Vector2 Offset;
        public string ObjectName;
        public UIButtonSound SoundData;
    }


    public bool Vertical = true;
    public int Columns = 1;
    public bool AutoPosition = true;
    public bool Restrain = true;
    public float RestrainFactor = 0.5f;
    public float AnimationDuration = 0.5f;
    public float ScrollBarAlphaAnimationDuration = 0.3f;
    public float ImpulseResetTime = 0.05f;
    public float ImpulseSensitivityCoefficient = 1.5f;

    public GameObject ScrollIndicators;
    public UIScrollBar ScrollBar;
    public DestroyCallback onDestroy;
    public ScrollCallback OnScrollingEnd;
    public ListUpdateCallback OnListUpdate;


    /// <summary>
    /// All data items in display order; an item's position here is its layout index.
    /// </summary>
    protected BetterList<UIVirtualListItemData> itemsList = new BetterList<UIVirtualListItemData>(100);
    protected BetterList<UIVirtualListItemData> visibleItemsList = new BetterList<UIVirtualListItemData>(10);

    protected BoxCollider listCollider;
    protected UIPanel      panel;


    /// <summary>
    /// Collider size of the prefab rounded to whole pixels; Size below is its extent along the
    /// scroll axis, which is one row step.
    /// </summary>
    private Vector2 itemSize = Vector2.zero;
    private Vector2 halfItemSize = Vector2.zero;
    private Vector2 totalDragDelta = Vector2.zero;

    private UIComplexImageButton FirstScrollButton;
    private UIComplexImageButton LastScrollButton;

    /// <summary>
    /// Index in itemsList of the first item shown; in vertical mode it is the first item of the top
    /// row (whole rows scrolled times Columns).
    /// </summary>
    private int   FirstItemIndex;
    /// <summary>
    /// Floor and ceiling of viewport length over item length, e.g. a 250 px clip height with 100 px
    /// items gives 2 complete rows and 3 rows touched.
    /// </summary>
    private int   completelyVisibleRows;
    private int   allVisibleRows;
    /// <summary>
    /// FirstItemIndex of the previous updateList pass, used to find which items scrolled out and
    /// must give their buttons back; -1 before the first pass.
    /// </summary>
    private int   prevFirstItemIndex = -1;
    private int   curMaterialIndex;
    /// <summary>
    /// Negated collider center of the prefab, added to cell positions so the collider, rather than
    /// the pivot, lines up with the cell.
    /// </summary>
    private float xItemOffset;
    private float yItemOffset;
    private float rowsCount;
    private float Size;
    /// <summary>
    /// Pixel scroll offset; during a drag it may go past 0 or MaxScrollPos by the spring allowance
    /// in SetScrollPos.
    /// </summary>
    private float ScrollPos;
    private float MaxScrollPos;

    /// <summary>
    /// While set, updateList does nothing and the panel stops updating, so item changes only touch
    /// the data lists until Unlock.
    /// </summary>
    private bool bLock;
    private bool bVisible = true;
    private bool bPressed;
    private bool bForceScrollBar;
    private bool bUpdateScrollBar;
    private bool bAllowScrolling;
    /// <summary>
    /// Set by SetScrollPos and consumed once in Update, so many position changes in one frame cost
    /// a single layout pass.
    /// </summary>
    private bool bDelayedListUpdate;
    private bool bDisabledScrolling;


    /// <summary>
    /// Collider size saved while the collider is zeroed to stop input, and put back when the list
    /// is shown or restored.
    /// </summary>
    private Vector3 lastColliderSize = Vector3.zero;

    private CustomAnimation interpolator;
    private CustomAnimation alphaInterpolator;

    private UIButtonSound itemSoundData;

    private string draggedButtonName;
    private string lastPressedButtonName;

    private UIVirtualListItemData lastPushedItem;
    private UIVirtualListItemData draggedData;

    /// <summary>
    /// Real time of the last scroll drag event, or -1 when no drag is pending; used to detect flick
    /// releases and to cap slow drags.
    /// </summary>
    private float lastDragCallbackTime = -1f;

    /// <summary>
    /// Keyed by item ID, so an ID can be present only once and GetItem is a direct lookup.
    /// </summary>
    private Dictionary<object, UIVirtualListItemData> itemsMap = new Dictionary<object, UIVirtualListItemData>(100);
    /// <summary>
    /// Item currently on screen to the button showing it; items that stay visible across passes
    /// keep their button and are not rebound.
    /// </summary>
    private Dictionary<UIVirtualListItemData, UIComplexImageButton> visibleItemsMap = new Dictionary<UIVirtualListItemData, UIComplexImageButton>(10);
    /// <summary>
    /// Extra per-child hit offsets set through RegisterChildOffset and added to the child
    /// rectangles in GetButtonUnderCursor.
    /// </summary>
    private Dictionary<string, Vector2> childOffsetsMap = new Dictionary<string, Vector2>(0);

    /// <summary>
    /// Every pooled button; its count is the largest number of items updateList can show at once.
    /// </summary>
    private BetterList<UIComplexImageButton> buttonsList = new BetterList<UIComplexImageButton>(10);
    /// <summary>
    /// Free buttons that GetListButton takes from the end of when an item needs a button.
    /// </summary>
    private BetterList<UIComplexImageButton> invisibleButtonsList = new BetterList<UIComplexImageButton>(10);
    /// <summary>
    /// Kept sorted by ascending collider center z; hit testing takes the first match in this order.
    /// </summary>
    private BetterList<ChildCollisionsData> childCollisions = new BetterList<ChildCollisionsData>(1);




    #region Properties
    public int Items {
        get {
            return itemsList.size;
        }
    }

    /// <summary>
    /// Horizontal lists have one item per row, so Columns is ignored there.
    /// </summary>
    public int CompletelyVisibleItems {
        get {
            return Vertical ? completelyVisibleRows * Columns : completelyVisibleRows;
        }
    }

    public Vector2 ItemSize {
        get {
            return itemSize;
        }
    }

    public bool ReversedDragging {
        get;
        set;
    }

    public UIPanel Panel {
        get {
            return panel;
        }
    }

    public BetterList<UIVirtualListItemData> ItemsList {
        get {
            return itemsList;
        }
    }

    public BetterList<UIVirtualListItemData> VisibleItems {
        get {
            return visibleItemsList;
        }
    }

    public BetterList<UIComplexImageButton> ButtonsList {
        get {
            return buttonsList;
        }
    }

    public UIVirtualListItemData SelectedListItem {
        get;
        set;
    }

    public GameObject LastClickedChild {
        get;
        private set;
    }

    public static System.Action<object> OnGlobalClickCallback {
        get;
        set;
    }

    public bool DisableScrolling {
        get {
            return bDisabledScrolling;
        }
        set {
            bDisabledScrolling = value;
        }
    }

    /// <summary>
    /// Hiding zeros the collider size so the list catches no input and remembers the old size;
    /// showing puts it back and rebuilds the layout, since updateList is skipped while hidden.
    /// bVisible is assigned before the indicator and scroll bar refresh because both read it.
    /// </summary>
    public bool Visible {
        get {
            return bVisible;
        }
        set {
            if (bVisible == value) {
                return;
            }
            bVisible = value;
            updateScrollIndicators();
            updateScrollBar();

            for (int i = 0; i < visibleItemsList.size; ++i) {
                UIVirtualListItemData li = visibleItemsList.buffer[i];
                li.cachedButton.Visible = bVisible;
            }

            if (!bVisible) {
                lastColliderSize = listCollider.size;
                listCollider.size = Vector3.zero;
            } else {
                listCollider.size = lastColliderSize;
                lastColliderSize = Vector3.zero;
                updateList();
            }
        }
    }

    /// <summary>
    /// A press only counts as scrolling when there are more items than fit; a running scroll
    /// animation always counts.
    /// </summary>
    public bool IsScrollingInProgress {
        get {
            return (bPressed && Items > CompletelyVisibleItems) || interpolator.IsAnimating;
        }
    }

    public bool IsLocked {
        get {
            return bLock;
        }
    }
    #endregion


    #region Methods
    public float GetScrollPos() {
        return ScrollPos;
    }

    public float GetMaxScrollPos() {
        return MaxScrollPos;
    }

    /// <summary>
    /// Writes the position without clamping or relayout; the next updateList, such as the one in
    /// Unlock, uses it.
    /// </summary>
    public void ForceScrollPosInLockMode(float scrollPos) {
        if (bLock) {
            ScrollPos = scrollPos;
        }
    }


    /// <summary>
    /// Both the UIPanel and the BoxCollider are required; the exception stops a list that could
    /// neither clip nor receive input.
    /// </summary>
    protected virtual void Awake() {
        panel = GetComponent<UIPanel>();
        listCollider = GetComponent<BoxCollider>();

        if (panel == null || listCollider == null) {
            throw new Exception("Invalid virtual list!!!");
        }

        interpolator = new CustomAnimation(gameObject);
        alphaInterpolator = new CustomAnimation(gameObject);
        // When a scroll animation ends, onInterpolationEnd starts the scroll bar fade, which this
        // second animation runs from fully opaque to transparent.
        interpolator.Callback = onInterpolationEnd;
        interpolator.Attenuation = true;

        alphaInterpolator.StartValue = 1f;
        alphaInterpolator.TargetValue = 0f;
        alphaInterpolator.AnimationDuration = ScrollBarAlphaAnimationDuration;

        UICamera.AddEventsListener(gameObject, onEventCallback);
    }


    private void OnDestroy() {
        UICamera.RemoveEventsListener(gameObject);

        if (onDestroy != null) {
            onDestroy();
        }
    }

    /// <summary>
    /// Drag events first go to the pressed item, whatever the scroll state, and only then move the
    /// list.
    /// </summary>
    private void OnDragCallback(Vector2 delta) {
        if (ReversedDragging) {
            delta.x = -delta.x;
            delta.y = -delta.y;
        }

        if (lastPushedItem != null && lastPressedButtonName != null) {
            draggedButtonName = lastPressedButtonName;
            draggedData = lastPushedItem;

            draggedData.onDrag(draggedButtonName, delta);
        }

        // Scrolling by drag needs more items than fit (bAllowScrolling), an active press, and no
        // tutorial lock.
        if (!bAllowScrolling || !bPressed || TutorialController.TutorialMode) {
            return;
        }

        if (PlayerContext.S.TutorialInterfaceState != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked) {
            return;
        }

        // Horizontal deltas are negated so that dragging left makes _delta positive and moves
        // ScrollPos forward.
        float _delta = Vertical ? delta.y : -delta.x;
        float totalDelta = Vertical ? totalDragDelta.y : totalDragDelta.x;

        // The drag total keeps growing while the direction stays the same and restarts from this
        // delta on reversal. In horizontal mode the test compares with totalDelta below zero
        // because _delta is the negated x, e.g. x = -5 gives _delta 5 and matches a negative
        // running total.
        if (_delta == 0f || (Vertical ? ((_delta > 0f) == (totalDelta > 0f)) : ((_delta > 0f) == (totalDelta < 0f)))) {
            totalDragDelta += delta;
        } else {
            totalDragDelta = delta;
        }

        // Springing is allowed so the drag can pull past either end; the list refresh is left to
        // Update.
        SetScrollPos(ScrollPos + _delta, true, true);
        lastDragCallbackTime = Time.realtimeSinceStartup;
    }

    private void OnDropCallback(GameObject draggedObject) {
        draggedData = null;
        draggedButtonName = null;

        UIVirtualListItemData data = null;
        UIButtonSound soundData = null;
        string buttonName = GetButtonUnderCursor(out data, out soundData);

        if (buttonName != null) {
            data.onDrop(buttonName, draggedObject);
        }
    }

    /// <summary>
    /// Hits are resolved from the cursor, not from the object UICamera reports, because item
    /// buttons are positioned pool members.
    /// </summary>
    private void OnClickCallback() {
        UIVirtualListItemData data = null;
        UIButtonSound soundData = null;
        string buttonName = GetButtonUnderCursor(out data, out soundData);

        if (buttonName != null) {
            // The global callback gets the child clicked before this one, because LastClickedChild
            // is replaced only afterwards.
            if (OnGlobalClickCallback != null) {
                OnGlobalClickCallback(LastClickedChild);
            }

            LastClickedChild = data.onClick(buttonName);

            if (LastClickedChild != null && soundData != null && soundData.trigger == UIButtonSound.Trigger.OnClick) {
                soundData.PlaySound();
            }
        } else {
            LastClickedChild = null;
        }

        // Clearing the pushed item ends the press tracking that OnPressCallback began.
        UIVirtualListItemData.PushedListItem = null;
    }

    private void OnDoubleClickCallback() {
        UIVirtualListItemData data = null;
        UIButtonSound soundData = null;
        string buttonName = GetButtonUnderCursor(out data, out soundData);

        if (buttonName != null) {
            data.onDoubleClick(buttonName);
        }
    }

    /// <summary>
    /// On release this turns the accumulated drag into an animated scroll to a target position,
    /// usually a row boundary.
    /// </summary>
    private void OnPressCallback(bool bPressed) {
        this.bPressed = bPressed;

        UIVirtualListItemData data = null;
        UIButtonSound soundData = null;
        string buttonName = GetButtonUnderCursor(out data, out soundData);

        if (bPressed) {
            lastPressedButtonName = buttonName;
            lastPushedItem = data;
        }

        // On release, pressed visuals are cancelled; the pushed item is forgotten only when the
        // touch ends over a different object than it started on.
        if (!bPressed) {
            if (CustomInputController.PressedButton != null) {
                CustomInputController.PressedButton.CancelPressedState();
            }

            if (UIVirtualListItemData.PushedListItem != null && UIVirtualListItemData.PushedListItem.cachedButton != null) {
                UIVirtualListItemData.PushedListItem.cachedButton.CancelPressedState();

                // When the touch ends over a different object than it started on, the pushed item
                // is forgotten so no click is credited to it.
                if (UICamera.currentTouch != null && UICamera.currentTouch.pressed != UICamera.currentTouch.current) {
                    UIVirtualListItemData.PushedListItem = null;
                }
            }
        }

        if (buttonName != null) {
            data.onPress(buttonName, bPressed);
        }

        // Pressing pauses any scroll animation so the finger holds the list; if the bar is fading
        // from full opacity, the fade is stopped and the bar forced visible until release.
        if (bPressed) {
            interpolator.Pause();

            if (ScrollBar != null && alphaInterpolator.IsAnimating && ScrollBar.alpha == 1f) {
                alphaInterpolator.StopAnimation();

                bForceScrollBar = true;
                bUpdateScrollBar = true;
            }
        } else {
            if (bForceScrollBar) {
                bForceScrollBar = false;

                alphaInterpolator.StartAnimation();
            }

            interpolator.Resume();
            
            // A press without any drag leaves the position as it is and does not snap.
            float delta = Vertical ? totalDragDelta.y : totalDragDelta.x;

            if (delta == 0f) {
                lastDragCallbackTime = -1f;
                return;
            }

            // When pulled past the start, the drag is treated as one row toward the start, so the
            // snap returns the list to 0.
            if (ScrollPos < 0f) {
                delta = Vertical ? -Size : Size;
            }

            // bScrollUp means moving toward larger ScrollPos: positive y drag in vertical mode,
            // negative x drag in horizontal mode.
            bool bScrollUp = Vertical ? delta > 0f : delta < 0f;
            float _delta = Mathf.Abs(delta);
            float singleSensitivity = Vertical ? halfItemSize.y : halfItemSize.x;
            // A release within ImpulseResetTime of the last drag event counts as a flick and
            // scales the distance by ImpulseSensitivityCoefficient.
            bool bImpulseScrolling = (SpaceTime.realtimeSinceStartup - lastDragCallbackTime < ImpulseResetTime);

            if (bImpulseScrolling) {
                _delta *= ImpulseSensitivityCoefficient;
            }

            // Drags shorter than half an item move no rows, and longer ones round up, e.g. with
            // Size 100: 40 px gives 0 rows, 60 gives 1, 150 gives 2.
            float multiplier = (_delta < singleSensitivity) ? Mathf.Floor(_delta / Size) : Mathf.Ceil(_delta / Size);
            float newScrollPos = ScrollPos;
            float range = bScrollUp ? Size * multiplier : -Size * multiplier;
            float rangeCompensator = 0f;
            float durationModificator = 1f;

            // If an animation in the same direction is running, its whole span is added to the
            // base position, so repeated flicks go further.
            if (interpolator.IsAnimating) {
                bool sameDirection = interpolator.TargetValue > interpolator.StartValue;

                if (bScrollUp == sameDirection) {
                    rangeCompensator = Mathf.Abs(interpolator.TargetValue - interpolator.StartValue);
                    newScrollPos += bScrollUp ? rangeCompensator : -rangeCompensator;
                }
            }

            // Snapping rounds to the nearest row when flicks are chained, down when moving forward
            // and up when moving back. E.g. ScrollPos 130 plus a 100 px forward range gives 2.3
            // rows, floored to 200, a 70 px move with a duration factor of 0.7.
            if (AutoPosition) {
                float targetScrollPos = 0f;
                float scrolledItemsCount = (newScrollPos + range) / Size;

                if (rangeCompensator != 0f) {
                    targetScrollPos = Mathf.Round(scrolledItemsCount) * Size;
                } else if (bScrollUp) {
                    targetScrollPos = Mathf.Floor(scrolledItemsCount) * Size;
                } else {
                    targetScrollPos = Mathf.Ceil(scrolledItemsCount) * Size;
                }

                range = Mathf.Abs(targetScrollPos - newScrollPos);
                durationModificator = Mathf.Abs(range) / Size;
                newScrollPos = targetScrollPos;
            } else {
                // Without snapping, the list coasts half of the computed range.
                range *= 0.5f;
                newScrollPos += range;
            }

            // The target is clamped to the scroll range; the duration then follows the distance
            // from the current position to that edge.
            if (newScrollPos < 0f) {
                newScrollPos = 0f;
                durationModificator = Mathf.Abs(ScrollPos / Size);
            } else if (newScrollPos > MaxScrollPos) {
                newScrollPos = MaxScrollPos;
                durationModificator = Mathf.Abs(ScrollPos - MaxScrollPos) / Size;
            }

            // The duration factor is capped at 2, so no release animation takes longer than twice
            // AnimationDuration.
            if (durationModificator < 0f) {
                durationModificator = 0.001f;
            } else if (durationModificator > 2f) {
                durationModificator = 2f;
            }

            // The animation starts from the current position, which may be past either end; Update
            // then feeds its values to SetScrollPos each frame.
            interpolator.StartValue = ScrollPos;
            interpolator.TargetValue = newScrollPos;
            interpolator.AnimationDuration = AnimationDuration * durationModificator;
            interpolator.StartAnimation();
            totalDragDelta = Vector2.zero;
            lastDragCallbackTime = -1f;
        }
    }

    /// <summary>
    /// Skipped while hidden, so the size the Visible setter saved is not overwritten by a zero
    /// size.
    /// </summary>
    public void ResetCollision() {
        if (!Visible) {
            return;
        }

        lastColliderSize = listCollider.size;
        listCollider.size = Vector3.zero;
    }

    public void RestoreCollision() {
        if (!Visible) {
            return;
        }

        listCollider.size = lastColliderSize;
        lastColliderSize = Vector3.zero;
    }

    /// <summary>
    /// Sets the position and, if Restrain is on, clamps it. The spring allowance is RestrainFactor
    /// rows, only when bAllowSpring and more items than fit, e.g. Size 100 and factor 0.5 allow 50
    /// px past either end.
    /// </summary>
    public void SetScrollPos(float scrollPos, bool bDelayed = true, bool bAllowSpring = false) {
        float itemStep = Mathf.Floor(ScrollPos);
        ScrollPos = scrollPos;

        if (Restrain) {
            float springSize = Items > CompletelyVisibleItems ? Size * (bAllowSpring ? RestrainFactor : 0f) : 0f;

            if (ScrollPos < -springSize) {
                ScrollPos = -springSize;
            } else if (ScrollPos > MaxScrollPos + springSize) {
                ScrollPos = MaxScrollPos + springSize;
            }
        }

        float newStep = Mathf.Floor(ScrollPos);

        // A relayout is needed only when the whole-pixel part of the position changes; bDelayed
        // defers it to the next Update.
        if (newStep != itemStep) {
            if (bDelayed) {
                bDelayedListUpdate = true;
            } else {
                updateList(true);
            }
        }

        updateScrollIndicators();
        bUpdateScrollBar = true;
    }

    /// <summary>
    /// Finishes any scroll or fade at once; a drag in progress is treated as released and its snap
    /// is finished too, then Update applies the pending layout.
    /// </summary>
    public void SkipScrolling() {
        if (interpolator.IsAnimating) {
            interpolator.SkipAnimation();
            SetScrollPos(interpolator.GetValue(), true, false);
        }

        if (alphaInterpolator.IsAnimating) {
            alphaInterpolator.SkipAnimation();
            bUpdateScrollBar = true;
        }

        if (bPressed && totalDragDelta != Vector2.zero) {
            OnPressCallback(false);

            if (interpolator.IsAnimating) {
                interpolator.SkipAnimation();
                SetScrollPos(interpolator.GetValue(), true, false);
            }
        }

        Update();
    }

    /// <summary>
    /// Per frame: apply the animation value, run one deferred layout, refresh the scroll bar, and
    /// end flick detection after a pause in dragging.
    /// </summary>
    protected virtual void Update() {
        if (panel.DisableUpdates || !Visible) {
            return;
        }

        // While only the fade runs, the scroll bar still needs a refresh each frame to pick up the
        // new alpha.
        if (interpolator.IsAnimating) {
            SetScrollPos(interpolator.GetValue(), true, true);
        } else {
            if (alphaInterpolator.IsAnimating) {
                bUpdateScrollBar = true;
            }
        }

        if (bDelayedListUpdate) {
            bDelayedListUpdate = false;
            updateList(true);
        }

        if (bUpdateScrollBar) {
            bUpdateScrollBar = false;
            updateScrollBar();
        }

        // After a drag pause longer than ImpulseResetTime, the running drag total is capped at one
        // row, so a slow drag released later moves at most one row, and the flick boost no longer
        // applies.
        if (lastDragCallbackTime != -1f && Time.realtimeSinceStartup > lastDragCallbackTime + ImpulseResetTime) {
            if (Vertical) {
                float len = Mathf.Abs(totalDragDelta.y);
                if (len > Size) {
                    len = Size;
                }

                totalDragDelta.y = totalDragDelta.y > 0f ? len : -len;
            } else {
                float len = Mathf.Abs(totalDragDelta.x);
                if (len > Size) {
                    len = Size;
                }

                totalDragDelta.x = totalDragDelta.x > 0f ? len: -len;
            }

            lastDragCallbackTime = -1f;
        }
    }

    /// <summary>
    /// Lock and Unlock must be paired; Unlock rebuilds the layout and calls onItemsCountChange to
    /// apply any changes made while locked.
    /// </summary>
    public void Lock() {
        bLock = true;
        bAllowScrolling = false;
        panel.DisableUpdates = true;
    }

    public void Unlock() {
        bLock = false;
        bAllowScrolling = true;
        panel.DisableUpdates = false;
        updateList();
        onItemsCountChange();
    }

    /// <summary>
    /// Builds the button pool: itemsCount clones of prefab, the first of which supplies item size,
    /// collider offset and child hit rectangles. itemsCount bounds how many items can be shown at
    /// once, and Vertical must already be set because Size and the row counts depend on it.
    /// </summary>
    public virtual bool Initialize(GameObject prefab, int itemsCount, Material[] UITextureMaterials = null) {
        if (prefab == null) {
            Debug.Log("Invalid prefab!");
            return false;
        }

        // The prefab must carry a CustomBoxCollider; its size and center define the cell.
        UIComplexImageButton newButton = UITools.AddUIObject<UIComplexImageButton>(gameObject, prefab);
        CustomBoxCollider coll = newButton.GetComponent<CustomBoxCollider>();

        buttonsList.Add(newButton);
        invisibleButtonsList.Add(newButton);

        itemSize.x = Mathf.Round(coll.size.x);
        itemSize.y = Mathf.Round(coll.size.y);
        halfItemSize.x = Mathf.Round(coll.size.x * 0.5f);
        halfItemSize.y = Mathf.Round(coll.size.y * 0.5f);

        xItemOffset = -coll.center.x;
        yItemOffset = -coll.center.y;

        Size = Vertical ? itemSize.y : itemSize.x;

        // Row counts use itemSize, so the collider update has to come after the size is read.
        UpdateListCollider();

        itemSoundData = newButton.GetComponent<UIButtonSound>();
        curMaterialIndex = 0;

        // Child collisions are read from this first button only; every item is assumed to share
        // its layout.
        extractChildCollisions(newButton);
        prepareListButton(newButton, UITextureMaterials);
        newButton.Visible = false;

        // One button already exists, so itemsCount - 1 more are made; itemsCount of 1 or less
        // leaves just the first.
        for (int i = 0; i < itemsCount - 1; ++i) {
            newButton = UITools.AddUIObject<UIComplexImageButton>(gameObject, prefab);
            prepareListButton(newButton, UITextureMaterials);
            newButton.Visible = false;

            buttonsList.Add(newButton);
            invisibleButtonsList.Add(newButton);
        }

        // The first two buttons under ScrollIndicators step backward and forward; fewer than two
        // leaves indicators unused.
        if (ScrollIndicators != null) {
            UIComplexImageButton[] indicators = ScrollIndicators.GetComponentsInChildren<UIComplexImageButton>();

            if (indicators.Length > 1) {
                FirstScrollButton = indicators[0];
                LastScrollButton = indicators[1];

                FirstScrollButton.onClick = onScroll;
                LastScrollButton.onClick = onScroll;

                FirstScrollButton.Visible = false;
                LastScrollButton.Visible = false;
            }
        }

        return true;
    }

    public void Add(UIVirtualListItemData data) {
        Insert(data, -1);
    }

    /// <summary>
    /// Rejects an ID already present. An index past the end is clamped, and a negative index
    /// appends. A full layout pass follows.
    /// </summary>
    public virtual bool Insert(UIVirtualListItemData data, int index) {
        if (itemsMap.ContainsKey(data.ID)) {
            Debug.Log("Failed to insert " + ((data != null) ? data.ID : data) + " into virtual list, because it is already present!");
            return false;
        }

        if (index > itemsList.size) {
            Debug.Log("Clamping requested index for item " + ((data != null) ? data.ID : data) + " because it (" + index + ") exceeds list items count (" + itemsList.size + ")");
            index = itemsList.size;
        }

        if (index < 0 || index == itemsList.size) {
            itemsList.Add(data);
        } else {
            itemsList.Insert(index, data);
        }

        itemsMap.Add(data.ID, data);

        updateList();
        onItemsCountChange();
        return true;
    }

    /// <summary>
    /// IDs are compared with object ==, which is reference equality; an ID that is not found
    /// appends the item.
    /// </summary>
    public virtual bool InsertAfter(UIVirtualListItemData data, object previousItemID) {
        int index = -1;

        for (int i = 0; i < itemsList.size; ++i) {
            if (itemsList.buffer[i].ID == previousItemID) {
                index = i + 1;
                break;
            }
        }

        return Insert(data, index);
    }

    /// <summary>
    /// A visible item just gives its button back to the free pool. Removing a hidden item can shift
    /// which items fall in the window, so Reset releases all buttons and the following updateList
    /// rebinds every visible item.
    /// </summary>
    public virtual bool Remove(UIVirtualListItemData data) {
        bool bResult = itemsList.Contains(data);

        if (bResult) {
            itemsList.Remove(data);
            itemsMap.Remove(data.ID);

            if (visibleItemsMap.ContainsKey(data)) {
                invisibleButtonsList.Add(visibleItemsMap[data]);
                visibleItemsMap.Remove(data);
            } else {
                Reset();
            }

            updateList();
            onItemsCountChange();
        }

        return bResult;
    }

    public bool RemoveAt(int index) {
        if (index < 0 || index >= itemsList.size) {
            return false;
        }

        UIVirtualListItemData data = itemsList[index];
        itemsList.RemoveAt(index);
        itemsMap.Remove(data.ID);

        if (visibleItemsMap.ContainsKey(data)) {
            invisibleButtonsList.Add(visibleItemsMap[data]);
            visibleItemsMap.Remove(data);
        } else {
            Reset();
        }

        updateList();
        onItemsCountChange();
        return true;
    }

    /// <summary>
    /// Frees every button and forgets all item-to-button bindings, so the next updateList calls
    /// onSetData for every visible item.
    /// </summary>
    public void Reset() {
        visibleItemsMap.Clear();
        invisibleButtonsList.Clear();

        for (int i = 0; i < buttonsList.size; ++i) {
            invisibleButtonsList.Add(buttonsList.buffer[i]);
        }
    }

    /// <summary>
    /// Pressed and dragged references are cleared too, so later drag events are not sent to removed
    /// items.
    /// </summary>
    public void ClearAll() {
        itemsList.Clear();
        itemsMap.Clear();
        lastPushedItem = null;
        lastPressedButtonName = null;
        draggedButtonName = null;
        draggedData = null;

        Reset();
        updateList();
        onItemsCountChange();
    }

    /// <summary>
    /// Stops animations and returns to the start without springing; a full layout follows.
    /// </summary>
    public void ResetScrolling() {
        interpolator.StopAnimation();
        alphaInterpolator.StopAnimation();
        totalDragDelta = Vector2.zero;
        ScrollPos = 0f;

        updateList();
    }

    public UIComplexImageButton GetScrollButton(bool bFirst) {
        return bFirst ? FirstScrollButton : LastScrollButton;
    }

    public UIVirtualListItemData GetItem(object id) {
        return itemsMap.ContainsKey(id) ? itemsMap[id] : null;
    }

    public UIVirtualListItemData GetItemByIndex(int index) {
        return (index >= 0 && index < itemsList.size) ? itemsList.buffer[index] : null;
    }

    public bool IsItemVisible(UIVirtualListItemData data) {
        return (data != null && visibleItemsList.Contains(data));
    }

    public void RefreshItems(bool bFull = true) {
        for (int i = 0; i < visibleItemsList.size; ++i) {
            visibleItemsList.buffer[i].onRefresh(bFull);
        }
    }

    public void UpdateItems() {
        for (int i = 0; i < visibleItemsList.size; ++i) {
            UpdateItem(visibleItemsList.buffer[i]);
        }
    }

    public void UpdateItem(UIVirtualListItemData item) {
        if (!visibleItemsList.Contains(item)) {
            return;
        }

        if (visibleItemsMap.ContainsKey(item)) {
            item.onSetData(visibleItemsMap[item]);
        }
    }

    /// <summary>
    /// Walks items in display order and stops at the first callback that returns false.
    /// </summary>
    public void ForEachItem(Iterator callback) {
        for (int i = 0; i < itemsList.size; ++i) {
            if (!callback(itemsList.buffer[i])) {
                break;
            }
        }
    }

    /// <summary>
    /// Sizes the list collider to the panel clip rectangle (center x,y and size z,w) and recomputes
    /// the complete and partial row counts from it.
    /// </summary>
    public virtual void UpdateListCollider() {
        if (panel == null) {
            panel = GetComponent<UIPanel>();
        }

        if (listCollider == null) {
            listCollider = GetComponent<BoxCollider>();
        }

        Vector3 collCenter = listCollider.center;
        Vector3 collSize = listCollider.size;

        collCenter.x = panel.clipRange.x;
        collCenter.y = panel.clipRange.y;

        collSize.x = panel.clipRange.z;
        collSize.y = panel.clipRange.w;

        listCollider.center = collCenter;
        listCollider.size = collSize;

        float viewsizeCoord = Vertical ? panel.clipRange.w : panel.clipRange.z;
        float rowsCount = viewsizeCoord / (Vertical ? itemSize.y : itemSize.x);

        completelyVisibleRows = Mathf.FloorToInt(rowsCount);
        allVisibleRows = Mathf.CeilToInt(rowsCount);

        panel.UpdateDrawcallsMaterials();
    }

    /// <summary>
    /// The first pooled button's name maps to the item size and other names to their child
    /// collision size; an unknown name gives zero.
    /// </summary>
    public void GetItemButtonSize(UIComplexImageButton button, out Vector2 objectSize) {
        objectSize = Vector2.zero;

        if (buttonsList.size > 0 && button.name == buttonsList[0].name) {
            objectSize.x = ItemSize.x;
            objectSize.y = ItemSize.y;
            return;
        }

        for (int i = 0; i < childCollisions.size; ++i) {
            ChildCollisionsData data = childCollisions.buffer[i];

            if (data.ObjectName == button.name) {
                objectSize.x = data.Size.x;
                objectSize.y = data.Size.y;
                break;
            }
        }
    }

    /// <summary>
    /// A later call for the same child replaces the earlier offset.
    /// </summary>
    public void RegisterChildOffset(string childName, Vector2 vOffset) {
        if (childOffsetsMap.ContainsKey(childName)) {
            childOffsetsMap[childName] = vOffset;
        } else {
            childOffsetsMap.Add(childName, vOffset);
        }
    }

    #endregion


    #region Methods
    protected virtual void onItemsCountChange() {

    }

    protected virtual void onItemBecameInvisible(UIVirtualListItemData data) {

    }


    /// <summary>
    /// Every nested button is pointed at this list. Materials are handed out in sequence across all
    /// buttons, so the array needs one entry per UITexture in the whole pool.
    /// </summary>
    private void prepareListButton(UIComplexImageButton button, Material[] UITextureMaterials) {
        UIComplexImageButton[] buttons = button.GetComponentsInChildren<UIComplexImageButton>();

        for (int i = 0; i < buttons.Length; ++i) {
            buttons[i].VirtualListOwner = this;
        }

        if (UITextureMaterials != null) {
            UITexture[] textures = button.GetComponentsInChildren<UITexture>();

            for (int i = 0; i < textures.Length; ++i) {
                textures[i].material = UITextureMaterials[curMaterialIndex];
                curMaterialIndex++;
            }
        }

        UITools.FixPosition(button.cachedTransform);
    }


    /// <summary>
    /// The button's own collider is skipped; each child is inserted before the first stored
    /// collider with a larger center z, which keeps both lists in the same ascending z order.
    /// </summary>
    private void extractChildCollisions(UIComplexImageButton button) {
        CustomBoxCollider ownCollider = button.GetComponent<CustomBoxCollider>();

        CustomBoxCollider[] children = button.GetComponentsInChildren<CustomBoxCollider>();
        BetterList<CustomBoxCollider> sortedChildern = new BetterList<CustomBoxCollider>(3);

        for (int i = 0; i < children.Length; ++i) {
            CustomBoxCollider child = children[i];

            if (child == ownCollider) {
                continue;
            }

            Vector3 childPos = child.transform.localPosition;
            ChildCollisionsData data = new ChildCollisionsData();

            data.Size = new Vector2(child.size.x, child.size.y);
            data.Offset = new Vector2(childPos.x, childPos.y);
            data.ObjectName = child.gameObject.name;
            data.SoundData = child.gameObject.GetComponent<UIButtonSound>();

            bool bInserted = false;

            for (int j = 0; j < sortedChildern.size; ++j) {
                CustomBoxCollider bufColider = sortedChildern.buffer[j];

                if (child.center.z < bufColider.center.z) {
                    sortedChildern.Insert(j, child);
                    childCollisions.Insert(j, data);
                    bInserted = true;
                    break;
                }
            }

            if (!bInserted) {
                sortedChildern.Add(child);
                childCollisions.Add(data);
            }
        }
    }

    /// <summary>
    /// Lays out visible items on pooled buttons. bScroll false recomputes the scroll range for a
    /// changed item count; bScroll true is a pure position update.
    /// </summary>
    private void updateList(bool bScroll = false) {
        if (bLock || !Visible) {
            return;
        }

        if (!bScroll) {
            bool bPrevAllowScrolling = bAllowScrolling;

            // Vertical example: 10 items in 3 columns with 2 complete rows and Size 100 give 4
            // rows and MaxScrollPos 200. In horizontal mode the range is (items - complete rows)
            // times Size.
            rowsCount = (Vertical ? Mathf.Ceil((float)itemsList.size / (float)Columns) : completelyVisibleRows);
            MaxScrollPos = Size * (Vertical ? rowsCount - completelyVisibleRows : itemsList.size - completelyVisibleRows);
            bAllowScrolling = itemsList.size > (Vertical ? completelyVisibleRows * Columns : completelyVisibleRows);

            if (MaxScrollPos < 0f) {
                MaxScrollPos = 0f;
            }

            // The position is pulled back inside a shrunken range only if the list could already
            // scroll before this pass.
            if (bPrevAllowScrolling && ScrollPos > MaxScrollPos) {
                ScrollPos = MaxScrollPos;
            }
        }

        // E.g. ScrollPos 230 with Size 100 gives 2 whole rows and a 30 px remainder; vertical
        // cells start 30 px higher and horizontal cells 30 px further left.
        float scrollPosInItems = ScrollPos / Size;
        float fItem = Mathf.Floor(scrollPosInItems);
        float offsetInPixels = Mathf.Floor(Size * (scrollPosInItems - fItem));
        float startX = halfItemSize.x + xItemOffset + (Vertical ? 0f : -offsetInPixels);
        float startY = -halfItemSize.y + yItemOffset + (Vertical ? offsetInPixels : 0f);

        FirstItemIndex = Mathf.RoundToInt(Vertical ? fItem * Columns : fItem);

        float x = startX;
        float y = startY;
        int count = 0;
        bool bUpdateData = false;

        visibleItemsList.Clear();

        // Buttons whose items scrolled out of the window are returned first, so GetListButton can
        // give them to newly shown items.
        if (visibleItemsMap.Count > 0) {
            if (Vertical) {
                // Moving forward frees items from the old first index up to the new one; for a
                // negative first index, negative positions are mapped by adding the pool size.
                int beginIndex = (FirstItemIndex < 0) ? FirstItemIndex : prevFirstItemIndex;
                int finishIndex = (beginIndex == FirstItemIndex) ? prevFirstItemIndex : FirstItemIndex;

                // Moving backward frees the tail of the old window, e.g. a pool of 8, previous
                // first 6 and new first 3 frees items 11 to 13.
                if (FirstItemIndex < prevFirstItemIndex) {
                    beginIndex = FirstItemIndex + buttonsList.size;
                    finishIndex = prevFirstItemIndex + buttonsList.size;
                }

                int initialItemsCount = itemsList.size;

                for (int i = beginIndex; i < finishIndex; ++i) {
                    int bufIndex = (i >= 0) ? i : (buttonsList.size + i);
                    UIVirtualListItemData data = (bufIndex < itemsList.size) ? itemsList.buffer[bufIndex] : null;

                    if (data != null && visibleItemsMap.ContainsKey(data)) {
                        invisibleButtonsList.Add(visibleItemsMap[data]);
                        visibleItemsMap.Remove(data);
                        onItemBecameInvisible(data);
                    }
                }

                // An onItemBecameInvisible override changed the item count, so this pass stops;
                // Insert and Remove run their own updateList.
                if (initialItemsCount != itemsList.size) {
                    return;
                }
            } else {
                // Horizontal lists release every button, so every visible item is rebound on each
                // pass.
                foreach (KeyValuePair<UIVirtualListItemData, UIComplexImageButton> kvpair in visibleItemsMap) {
                    invisibleButtonsList.Add(visibleItemsMap[kvpair.Key]);
                    onItemBecameInvisible(kvpair.Key);
                }

                visibleItemsMap.Clear();
            }
        }

        // Cells allowed on screen, counting a partial row; when the window is offset within a row,
        // startIndex lowers by one row to allow the extra row that is partly shown. E.g. 3 rows
        // touched, 1 column, 30 px offset: slots 0 to 3 are visible.
        int visibleRowsMultiplier = Vertical ? allVisibleRows * Columns : allVisibleRows;
        int startIndex = (FirstItemIndex < 0) ? (Vertical ? FirstItemIndex * Columns : FirstItemIndex) : 0;

        if (startIndex == 0 && offsetInPixels > 0f) {
            startIndex -= (Vertical ? Columns : 1);
        }

        // Pool slot i shows item FirstItemIndex + i, so at most as many items as pooled buttons
        // are shown.
        for (int i = 0; i < buttonsList.size; ++i) {
            int bufIndex = FirstItemIndex + i;
            bool bBufIndex = bufIndex >= 0 && bufIndex < itemsList.size;
            UIVirtualListItemData data = bBufIndex ? itemsList.buffer[bufIndex] : null;
            UIComplexImageButton button = GetListButton(data, out bUpdateData);
            bool bVisible = (data != null && (i + startIndex) < visibleRowsMultiplier);

            // Hidden buttons drop pressed state and animation so a reused button starts clean.
            if (!bVisible) {
                button.CancelPressedState();
                button.skipAnimation();
                button.Phase = 0;
            }

            button.Visible = bVisible;

            if (button.Visible) {
                data.cachedButton = button;
                visibleItemsList.Add(data);

                UITools.RepositionXY(button.cachedTransform, x, y);

                if (bUpdateData) {
                    data.onSetData(button);
                }
            }

            ++count;

            // Vertical lists wrap to a new row every Columns cells; horizontal lists only move
            // along x.
            if (count >= Columns && Vertical) {
                x = startX;
                y -= itemSize.y;
                count = 0;
            } else {
                x += itemSize.x;
            }
        }

        // The maps are rebuilt from this pass: visible items keep their buttons and every hidden
        // button goes back to the free pool.
        prevFirstItemIndex = FirstItemIndex;
        visibleItemsMap.Clear();
        invisibleButtonsList.Clear();

        for (int i = 0; i < visibleItemsList.size; ++i) {
            UIVirtualListItemData data = visibleItemsList.buffer[i];
            visibleItemsMap.Add(data, data.cachedButton);
        }

        for (int i = 0; i < buttonsList.size; ++i) {
            UIComplexImageButton button = buttonsList.buffer[i];

            if (!button.Visible) {
                invisibleButtonsList.Add(button);
            }
        }

        updateScrollIndicators();

        // Position-only passes leave the scroll bar to the flag already set by SetScrollPos.
        if (!bScroll) {
            bUpdateScrollBar = true;
        }

        if (OnListUpdate != null) {
            OnListUpdate();
        }
    }

    /// <summary>
    /// An item that is already shown keeps its button with no rebind; otherwise the last free
    /// button is taken and flagged for onSetData.
    /// </summary>
    private UIComplexImageButton GetListButton(UIVirtualListItemData data, out bool bUpdateData) {
        if (data != null && visibleItemsMap.ContainsKey(data)) {
            bUpdateData = false;
            return visibleItemsMap[data];
        }

        int lastIndex = invisibleButtonsList.size - 1;
        UIComplexImageButton button = invisibleButtonsList.buffer[lastIndex];
        invisibleButtonsList.RemoveAt(lastIndex);
        bUpdateData = true;

        return button;
    }

    /// <summary>
    /// Maps the cursor to an item and to one of its child hit rectangles, returning the child name,
    /// or the item button's name when no child matches.
    /// </summary>
    private string GetButtonUnderCursor(out UIVirtualListItemData data, out UIButtonSound soundData) {
        data = null;
        soundData = null;

        // Taps are ignored while a scroll animation runs.
        if (interpolator.IsAnimating) {
            return null;
        }

        Vector2 pos = UITools.GetCursorPos();
        float mouseX = pos.x;
        float mouseY = pos.y;

        // The cursor is made local by subtracting the local position of this transform and of each
        // parent.
        for (Transform ownTransform = transform; ownTransform != null; ownTransform = ownTransform.parent) {
            mouseX -= ownTransform.localPosition.x;
            mouseY -= ownTransform.localPosition.y;
        }

        // Only the part of the scroll inside the current row is subtracted; whole rows go into the
        // item index below.
        float scrollFraction = ScrollPos / Size;
        float wholeNumber = Mathf.Floor(scrollFraction);
        scrollFraction -= wholeNumber;
        scrollFraction *= Size;

        if (Vertical) {
            mouseY -= scrollFraction;
        } else {
            mouseX -= scrollFraction;
        }

        // rowCounter holds the column and columnCounter the row from the top, both in cell units.
        int rowCounter = Mathf.FloorToInt(mouseX / itemSize.x);
        int columnCounter = Mathf.FloorToInt(-mouseY / itemSize.y);

        // When ScrollPos is not a multiple of Size, a computed top row of 0 becomes -1, which the
        // range test below rejects.
        if (columnCounter == 0 && (ScrollPos % Size) != 0f) {
            columnCounter = -1;
        }

        // Reversed horizontal lists mirror the column index.
        if (ReversedDragging && !Vertical) {
            rowCounter = -rowCounter - 1;
        }

        // Only cells in completely visible rows can be hit.
        if (rowCounter >= (Vertical ? Columns : completelyVisibleRows) ||
            columnCounter < 0 ||
            columnCounter >= (Vertical ? completelyVisibleRows : 1)) {
            return null;
        }

        // Vertical example: 3 columns, 2 whole rows scrolled, row 1, column 2 gives item 6 + 3 + 2
        // = 11.
        int itemIndex = Vertical ? (int)wholeNumber * Columns + columnCounter * Columns + rowCounter : (int)wholeNumber + rowCounter;

        if (itemIndex < 0 || itemIndex >= itemsList.size) {
            return null;
        }

        data = itemsList.buffer[itemIndex];
        // Cursor coordinates are moved into the cell's own space before the child rectangles are
        // tested.
        mouseX -= itemSize.x * rowCounter;
        mouseY += itemSize.y * columnCounter;

        // Children are tested in ascending z order, and the first hit wins.
        for (int i = 0; i < childCollisions.size; ++i) {
            ChildCollisionsData bounds = childCollisions.buffer[i];
            // Each child rectangle is centered by half the size difference from the item, then
            // shifted by the collider offset and any registered child offset.
            float minX = bounds.Offset.x + Mathf.Abs(itemSize.x - bounds.Size.x) * 0.5f + xItemOffset;
            float maxY = bounds.Offset.y - Mathf.Abs(itemSize.y - bounds.Size.y) * 0.5f + yItemOffset;

            if (childOffsetsMap.Count > 0 && childOffsetsMap.ContainsKey(bounds.ObjectName)) {
                Vector2 _offset = childOffsetsMap[bounds.ObjectName];
                minX += _offset.x;
                maxY += _offset.y;
            }

            if (mouseX >= minX && mouseX <= minX + bounds.Size.x && mouseY <= maxY && mouseY >= maxY - bounds.Size.y) {
                soundData = bounds.SoundData;
                return bounds.ObjectName;
            }
        }

        // With no child hit, the item's own button is the target, with the sound taken from the
        // prefab.
        string buttonName = (data != null && data.cachedButton != null) ? data.cachedButton.name : null;

        if (buttonName != null) {
            soundData = itemSoundData;
        }

        return buttonName;
    }

    /// <summary>
    /// Opaque while forced, animating or dragging, fading after an animation ends, and hidden when
    /// the list is hidden or all items fit.
    /// </summary>
    private void updateScrollBar() {
        if (ScrollBar == null) {
            return;
        }

        if (itemsList.size < (Vertical ? Columns * completelyVisibleRows : completelyVisibleRows)) {
            ScrollBar.alpha = 0f;
            ScrollBar.barSize = 0f;
            ScrollBar.scrollValue = 0f;
            return;
        }

        float scrollBarTransition = 0f;

        if (bVisible) {
            if (bForceScrollBar || interpolator.IsAnimating || bPressed && totalDragDelta != Vector2.zero) {
                scrollBarTransition = 1f;
            } else if (alphaInterpolator.IsAnimating) {
                scrollBarTransition = alphaInterpolator.GetValue();
            }
        }

        if (scrollBarTransition != ScrollBar.alpha) {
            ScrollBar.alpha = scrollBarTransition;
        }

        if (scrollBarTransition > 0f) {
            float _ScrollPos = ScrollPos;
            float extraPos = 0f;

            // Overshoot past either end is clamped off the position and shrinks the bar instead.
            if (_ScrollPos < 0f) {
                extraPos = -_ScrollPos;
                _ScrollPos = 0f;
            } else if (ScrollPos > MaxScrollPos) {
                extraPos = _ScrollPos - MaxScrollPos;
                _ScrollPos = MaxScrollPos;
            }

            float totalRowsCount = Mathf.Ceil((float)itemsList.size / (float)(Vertical ? Columns : completelyVisibleRows));
            // E.g. 2 complete rows of 4 give a bar of 0.5; a 50 px overshoot with Size 100 reduces
            // it to (2 - 0.5) / 4 = 0.375.
            ScrollBar.barSize = ((float)completelyVisibleRows - (extraPos / Size)) / totalRowsCount;
            ScrollBar.scrollValue = _ScrollPos / MaxScrollPos;
        }
    }

    /// <summary>
    /// The backward indicator shows only when ScrollPos is above 0 and the forward one only below
    /// MaxScrollPos; both hide with the list.
    /// </summary>
    public void updateScrollIndicators() {
        if (ScrollIndicators == null) {
            return;
        }

        if (FirstScrollButton != null && LastScrollButton != null) {
            bool bScrollEnabled = true;

            FirstScrollButton.Visible = bVisible && (!bScrollEnabled || ScrollPos > 0);
            LastScrollButton.Visible = bVisible && (!bScrollEnabled || ScrollPos < MaxScrollPos);
        }
    }

    /// <summary>
    /// Jumps or animates to the row holding item, clamped to the scroll range, and returns true
    /// whether or not the item is found.
    /// </summary>
    public bool ScrollToItem(UIVirtualListItemData item, bool bAnimated = false, bool bMakeCentral = false) {
        for (int i = 0; i < itemsList.size; ++i) {
            UIVirtualListItemData data = itemsList.buffer[i];

            if (data == item) {
                float newScrollPos = 0f;

                // Centering subtracts half the complete row count (integer division) from the
                // index first, e.g. 1 column, 4 rows, item 7: 500 instead of 700.
                if (bMakeCentral) {
                    newScrollPos = Size * Mathf.FloorToInt((float)(i - completelyVisibleRows / 2) / (float)(Vertical ? Columns : completelyVisibleRows));
                } else {
                    newScrollPos = Size * Mathf.FloorToInt((float)i / (float)(Vertical ? Columns : completelyVisibleRows));
                }

                if (newScrollPos < 0f) {
                    newScrollPos = 0f;
                } else if (newScrollPos > MaxScrollPos) {
                    newScrollPos = MaxScrollPos;
                }

                if (bAnimated) {
                    startScrollingAnimation(newScrollPos);
                } else {
                    SetScrollPos(newScrollPos, false, false);
                }

                break;
            }
        }

        return true;
    }

    /// <summary>
    /// The forward indicator moves toward MaxScrollPos. A click during a same-direction animation
    /// adds one row to what remains, e.g. Size 100 at 150 heading for 200: 50 + 100 gives a target
    /// of 300.
    /// </summary>
    private void onScroll(UIComplexImageButton button) {
        bool bScrollUp = (button == LastScrollButton);
        float range = Size;

        if (interpolator.IsAnimating) {
            bool sameDirection = (interpolator.TargetValue > interpolator.StartValue);

            if (bScrollUp == sameDirection) {
                range = Mathf.Abs(interpolator.TargetValue - ScrollPos);
            }
        }

        if (range < Size) {
            range += Size;
        }

        startScrollingAnimation(ScrollPos + (bScrollUp ? range : -range));
    }

    /// <summary>
    /// Snapping rounds away from the current position to a row boundary. The target is then
    /// clamped, and moves shorter than a row get a proportionally shorter duration.
    /// </summary>
    private void startScrollingAnimation(float newScrollPos) {
        if (AutoPosition) {
            if (newScrollPos > ScrollPos) {
                newScrollPos = Mathf.Ceil(newScrollPos / Size) * Size;
            } else {
                newScrollPos = Mathf.Floor(newScrollPos / Size) * Size;
            }
        }

        interpolator.StartValue = ScrollPos;
        interpolator.TargetValue = newScrollPos;

        if (interpolator.TargetValue < 0f) {
            interpolator.TargetValue = 0f;
        } else if (interpolator.TargetValue > MaxScrollPos) {
            interpolator.TargetValue = MaxScrollPos;
        }

        float rangeToScroll = Mathf.Abs(interpolator.TargetValue - interpolator.StartValue);
        float totalMultiplier = (rangeToScroll < Size ? rangeToScroll / Size : 1f);
        interpolator.AnimationDuration = AnimationDuration * totalMultiplier;

        interpolator.StartAnimation();
    }

    /// <summary>
    /// Runs when the scroll animation finishes: reports the end of scrolling and starts fading out
    /// the scroll bar.
    /// </summary>
    private void onInterpolationEnd() {
        if (OnScrollingEnd != null) {
            OnScrollingEnd();
        }

        alphaInterpolator.StartAnimation();
    }

    /// <summary>
    /// Events are ignored while the component is disabled, its object inactive, or the list hidden;
    /// the data object is cast to the type each event carries.
    /// </summary>
    private void onEventCallback(UICamera.EventType eventType, System.Object data) {
        if (!this.enabled || !UITools.IsGameObjectActive(gameObject) || !bVisible) {
            return;
        }

        switch (eventType) {
            case UICamera.EventType.ON_CLICK:
                OnClickCallback();
                break;

            case UICamera.EventType.ON_DOUBLE_CLICK:
                OnDoubleClickCallback();
                break;

            case UICamera.EventType.ON_PRESS:
                OnPressCallback((bool)data);
                break;

            case UICamera.EventType.ON_DRAG:
                OnDragCallback((Vector2)data);
                break;

            case UICamera.EventType.ON_DROP:
                OnDropCallback(UICamera.currentTouch.pressed);
                break;
        }
    }
    #endregion
}
