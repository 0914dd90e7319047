/*
 * Shows a scrolling list of prefab-built items under a parent clipped, draggable panel, extending
 * UITable's layout. Item objects are reused through per-prefab caches held in a static dictionary
 * that every list instance shares. With animations enabled, Add, Insert and Remove only queue
 * jobs; Update runs the next job only in a frame where no item is animating, and a finished
 * vanishing animation sends the item back to its cache through onAnimationEnd. With
 * DisableAnimations set, the same calls change the list at once. Each Update also zeroes colliders
 * of items outside the clip area, resizes this object's own panel clip and refreshes the scroll
 * indicators. Scrolling snaps the drag panel to whole item steps, and Lock/Unlock bracket bulk
 * changes by pausing panel updates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Custom/Complex List"), ExecuteInEditMode]
public class UIComplexList : UITable
{
	public enum Arrangement
	{
		Horizontal,
		Vertical
	}

	/// <summary>
	/// Invoked at the end of OnDestroy, after the items have been released and the caches for their
	/// prefabs cleared.
	/// </summary>
	public delegate void DestroyCallback();

	/// <summary>
	/// Returning false from the callback stops ForEachItem early.
	/// </summary>
	public delegate bool Iterator(ComplexItem item);

	/// <summary>
	/// CUSTOM jobs are handed to processCustomJob, which does nothing unless a subclass overrides
	/// it.
	/// </summary>
	protected enum JobType
	{
		ADDITION,
		REMOVAL,
		CUSTOM
	}

	/// <summary>
	/// A deferred list change; index is read only for ADDITION, where -1 means append.
	/// </summary>
	protected class Job
	{
		public UIComplexList.JobType type;

		public ListItemData data;

		public bool bAnimate;

		public int index;

		public Job(UIComplexList.JobType type, ListItemData data, bool bAnimate)
		{
			this.type = type;
			this.data = data;
			this.bAnimate = bAnimate;
		}
	}

	/// <summary>
	/// When true, calculateBounds keeps the base-computed size along the scroll axis, and
	/// UpdateCollisions ignores requests.
	/// </summary>
	public bool VariableItemsSizes;

	/// <summary>
	/// When true, Insert and Remove apply immediately instead of queueing jobs, and no appearance
	/// or vanishing animation is queued.
	/// </summary>
	public bool DisableAnimations;

	/// <summary>
	/// When true, the scroll buttons move by a whole clip length; otherwise they move by one item
	/// size.
	/// </summary>
	public bool ScrollPages;

	public UIComplexList.Arrangement arrangement = UIComplexList.Arrangement.Vertical;

	public AnimationClip ActivationAnimation;

	public AnimationClip VanishingAnimation;

	public GameObject ScrollIndicators;

	public UIComplexListPageIndicator PageIndicator;

	public UIComplexList.DestroyCallback onDestroy;

	/// <summary>
	/// Last arrangement applied; Update compares it with arrangement to detect a change made in the
	/// inspector.
	/// </summary>
	private UIComplexList.Arrangement oldArrangement = UIComplexList.Arrangement.Vertical;

	private UIPanel parentPanel;

	private UIDraggablePanel parentDragPanel;

	private UIPanel scrollIndicatorsPanel;

	private UIComplexImageButton FirstScrollButton;

	private UIComplexImageButton LastScrollButton;

	/// <summary>
	/// Drag panel position captured in Awake; Update measures the scroll offset from it when
	/// clipping colliders.
	/// </summary>
	private Vector3 parentPanelInitialPosition = Vector3.zero;

	/// <summary>
	/// Taken from the first collider of the first inserted item that has one, and zero until then.
	/// </summary>
	private Vector2 itemSize = Vector2.zero;

	private int maxVisibleItems = -1;

	/// <summary>
	/// Column counter carried across recalculateItemsCollisions calls within one Update pass; reset
	/// at the start of each pass.
	/// </summary>
	private int curColumn;

	/// <summary>
	/// Set by UpdateCollisions and cleared by the next Update after it reclips every item's
	/// colliders.
	/// </summary>
	private bool bUpdateCollisions;

	/// <summary>
	/// Static, so every list instance shares these per-prefab caches; clearing one prefab's entry
	/// affects all lists using it.
	/// </summary>
	private static Dictionary<GameObject, UICache<ComplexItem>> cacheDictionary = new Dictionary<GameObject, UICache<ComplexItem>>(0);

	/// <summary>
	/// While true, destroyItem leaves entries in items because the caller is enumerating that map
	/// and clears it afterwards.
	/// </summary>
	private bool bListClearMode;

	/// <summary>
	/// Keyed by ListItemData.ID; insertItem rejects a duplicate ID, so IDs are unique.
	/// </summary>
	private Dictionary<object, ComplexItem> items = new Dictionary<object, ComplexItem>(0);

	/// <summary>
	/// Reverse lookup from an item's button GameObject to its item, kept in step with items.
	/// </summary>
	private Dictionary<GameObject, ComplexItem> itemObjects = new Dictionary<GameObject, ComplexItem>(0);

	private Queue<UIComplexList.Job> jobsQueue = new Queue<UIComplexList.Job>(0);

	/// <summary>
	/// While set, Update returns at once and the page indicator is not refreshed.
	/// </summary>
	private bool bLock;

	/// <summary>
	/// Scratch list reused by insertItem to rebuild child order.
	/// </summary>
	private List<Transform> tempList = new List<Transform>(0);

	/// <summary>
	/// Forwards to the parent drag panel, so it needs one to be present.
	/// </summary>
	public bool DisableScrolling
	{
		get
		{
			return this.parentDragPanel.DisableScrolling;
		}
		set
		{
			this.parentDragPanel.DisableScrolling = value;
		}
	}

	/// <summary>
	/// Counts the map's entries, which still include items whose vanishing animation has not
	/// finished.
	/// </summary>
	public override int Items
	{
		get
		{
			return this.items.Count;
		}
	}

	/// <summary>
	/// Items per page rounded up, e.g. 10 items with 4 visible give ceil(2.5) = 3; with no visible
	/// room each item counts as a page.
	/// </summary>
	public int Pages
	{
		get
		{
			int visibleItems = this.VisibleItems;
			return Mathf.CeilToInt((visibleItems <= 0) ? (float)this.Items : ((float)this.Items / (float)visibleItems));
		}
	}

	/// <summary>
	/// Clip length along the scroll axis over item size, floored: a 300-high clip with 80-high
	/// items gives 3.
	/// </summary>
	public override int VisibleItems
	{
		get
		{
			bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
			return Mathf.FloorToInt((!flag) ? (this.parentPanel.clipRange.z / this.itemSize.x) : (this.parentPanel.clipRange.w / this.itemSize.y));
		}
	}

	public override Vector2 ItemSize
	{
		get
		{
			return this.itemSize;
		}
	}

	/// <summary>
	/// Drag panel offset divided by clip length, rounded and clamped to [0, Pages-1]; horizontal
	/// negates x because content moves left as it scrolls. A y of 420 with a 300 clip gives 1. With
	/// no items Pages is 0, so a non-negative result becomes -1.
	/// </summary>
	public int CurrentPage
	{
		get
		{
			bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
			float num = (!flag) ? this.parentPanel.clipRange.z : this.parentPanel.clipRange.w;
			float num2 = (!flag) ? (-this.parentDragPanel.gameObject.transform.localPosition.x) : this.parentDragPanel.gameObject.transform.localPosition.y;
			int num3 = Mathf.RoundToInt(num2 / num);
			if (num3 < 0)
			{
				num3 = 0;
			}
			else
			{
				int pages = this.Pages;
				if (num3 >= pages)
				{
					num3 = pages - 1;
				}
			}
			return num3;
		}
		// Ignored while the user is pressing the panel. A one-page delta is scaled by the page
		// difference and passed to AdjustPanel, which snaps to whole items.
		set
		{
			if (this.parentDragPanel.IsPressed)
			{
				return;
			}
			bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
			int currentPage = this.CurrentPage;
			Vector2 scrollingDelta = this.getScrollingDelta(false, true);
			int num = value - currentPage;
			if (flag)
			{
				scrollingDelta.y *= (float)num;
			}
			else
			{
				scrollingDelta.x *= (float)num;
			}
			this.AdjustPanel(scrollingDelta, this.GetAutoscrollSpeed());
		}
	}

	/// <summary>
	/// Clear callback for the caches: destroys the item's button object, if it has one.
	/// </summary>
	private static void unloadItemResources(ComplexItem item)
	{
		if (item.button != null)
		{
			UnityEngine.Object.Destroy(item.button.gameObject);
		}
	}

	/// <summary>
	/// Lock pauses panel updates, and clear mode keeps Remove from changing items during the loop.
	/// Caches for each item's prefab are emptied, then callers are notified and the align handler
	/// is detached.
	/// </summary>
	public void OnDestroy()
	{
		this.Lock();
		this.bListClearMode = true;
		foreach (KeyValuePair<object, ComplexItem> current in this.items)
		{
			UIComplexList.ClearSpecificCache(current.Value.data.Prefab);
			this.Remove(current.Value.data, false);
		}
		this.items.Clear();
		if (this.PageIndicator != null)
		{
			this.PageIndicator.ClearCache();
		}
		this.bListClearMode = false;
		this.Unlock();
		if (this.onDestroy != null)
		{
			this.onDestroy();
		}
		if (this.parentDragPanel != null)
		{
			this.parentDragPanel.OnPanelNeedAlign -= new UIDraggablePanel.PanelNeedAlignHandler(this.OnPanelNeedAlign);
		}
	}

	/// <summary>
	/// Reads UIPanel and UIDraggablePanel from the parent. Lock, Unlock, CurrentPage and canScroll
	/// use the drag panel without a null check, so they need it there.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		this.parentPanel = base.transform.parent.GetComponent<UIPanel>();
		this.parentDragPanel = base.transform.parent.GetComponent<UIDraggablePanel>();
		if (this.parentDragPanel != null)
		{
			this.parentPanelInitialPosition = this.parentDragPanel.transform.localPosition;
			this.parentDragPanel.OnPanelNeedAlign += new UIDraggablePanel.PanelNeedAlignHandler(this.OnPanelNeedAlign);
			// Restricts dragging to the scroll axis of the current arrangement.
			this.parentDragPanel.dragSide = ((this.arrangement != UIComplexList.Arrangement.Vertical) ? UIDraggablePanel.DragRestriction.OnlyHorizontal : UIDraggablePanel.DragRestriction.OnlyVertical);
		}
		if (this.ScrollIndicators != null)
		{
			this.scrollIndicatorsPanel = this.ScrollIndicators.GetComponent<UIPanel>();
			UIComplexImageButton[] componentsInChildren = this.ScrollIndicators.GetComponentsInChildren<UIComplexImageButton>();
			// The first two UIComplexImageButtons found become the start and end scroll buttons;
			// with fewer, updateScrollIndicators toggles the whole indicator object instead.
			if (componentsInChildren.Length > 1)
			{
				this.FirstScrollButton = componentsInChildren[0];
				this.LastScrollButton = componentsInChildren[1];
				this.FirstScrollButton.onClick = new UIComplexImageButton.ClickDelegate(this.onScroll);
				this.LastScrollButton.onClick = new UIComplexImageButton.ClickDelegate(this.onScroll);
			}
		}
	}

	/// <summary>
	/// Empties and destroys the cached items of every prefab in the shared dictionary, for all list
	/// instances.
	/// </summary>
	public static void ClearCache(GameObject itemPrefab, UIComplexList listInstance)
	{
		foreach (KeyValuePair<GameObject, UICache<ComplexItem>> current in UIComplexList.cacheDictionary)
		{
			UICache<ComplexItem> uICache = UIComplexList.cacheDictionary[current.Key];
			uICache.Clear(new UICache<ComplexItem>.ClearObjectDelegate(UIComplexList.unloadItemResources));
		}
		UIComplexList.cacheDictionary.Clear();
	}

	/// <summary>
	/// Takes the cache out of the dictionary before clearing it, so a later GetGache for this
	/// prefab starts a fresh cache.
	/// </summary>
	public static void ClearSpecificCache(GameObject itemPrefab)
	{
		if (!UIComplexList.cacheDictionary.ContainsKey(itemPrefab))
		{
			return;
		}
		UICache<ComplexItem> uICache = UIComplexList.cacheDictionary[itemPrefab];
		UIComplexList.cacheDictionary.Remove(itemPrefab);
		uICache.Clear(new UICache<ComplexItem>.ClearObjectDelegate(UIComplexList.unloadItemResources));
	}

	/// <summary>
	/// Pair with Unlock around bulk changes; it also resets the drag panel to its start position.
	/// </summary>
	public void Lock()
	{
		this.bLock = true;
		this.parentPanel.DisableUpdates = true;
		this.parentDragPanel.DisableScrollBarsUpdate = true;
		this.parentDragPanel.ResetPosition();
	}

	/// <summary>
	/// Clears bLock first so the reposition and page indicator update in this call take effect,
	/// then restores panel updates, scrollbars and bounds.
	/// </summary>
	public void Unlock()
	{
		this.bLock = false;
		this.ForceReposition();
		this.onItemsCountChange();
		this.parentPanel.DisableUpdates = false;
		this.parentDragPanel.ResetPosition();
		this.parentDragPanel.DisableScrollBarsUpdate = false;
		this.parentDragPanel.RestrictWithinBounds(true);
	}

	public void Add(ListItemData data, bool bAnimate)
	{
		this.Insert(data, bAnimate, -1);
	}

	/// <summary>
	/// An index of -1, or one outside [0, Items), appends; otherwise the new item's transform is
	/// placed at that child position.
	/// </summary>
	public void Insert(ListItemData data, bool bAnimate, int index)
	{
		if (this.DisableAnimations)
		{
			this.insertItem(data, false, index);
			if (!this.bLock)
			{
				this.ForceReposition();
			}
		}
		else
		{
			UIComplexList.Job job = new UIComplexList.Job(UIComplexList.JobType.ADDITION, data, bAnimate);
			job.index = index;
			this.QueueJob(job);
		}
	}

	/// <summary>
	/// Builds a ListItemData carrying only the ID, which is all removeItem needs to find the item.
	/// </summary>
	public void Remove(object itemID, bool bAnimate)
	{
		ListItemData listItemData = new ListItemData();
		listItemData.ID = itemID;
		this.Remove(listItemData, bAnimate);
	}

	public void Remove(ListItemData data, bool bAnimate)
	{
		if (this.DisableAnimations)
		{
			this.removeItem(data, false);
			if (!this.bLock)
			{
				this.ForceReposition();
			}
		}
		else
		{
			UIComplexList.Job job = new UIComplexList.Job(UIComplexList.JobType.REMOVAL, data, bAnimate);
			this.QueueJob(job);
		}
	}

	/// <summary>
	/// With DisableAnimations set, clear mode makes each removal skip the map, and the map is
	/// emptied in one step after the loop.
	/// </summary>
	public void ClearAll(bool bAnimate)
	{
		if (this.DisableAnimations)
		{
			this.bListClearMode = true;
		}
		foreach (KeyValuePair<object, ComplexItem> current in this.items)
		{
			this.Remove(current.Value.data, bAnimate);
		}
		// With animations on, the removal jobs are still queued, so entries stay in the map until
		// their vanish animation ends and destroyItem removes them.
		if (this.DisableAnimations)
		{
			this.items.Clear();
		}
		this.bListClearMode = false;
		if (!this.bLock)
		{
			this.ForceReposition();
		}
		this.onItemsCountChange();
	}

	/// <summary>
	/// Drains the job queue now rather than one per frame, then finishes every item's animation.
	/// </summary>
	public void SkipAnimations()
	{
		while (this.jobsQueue.Count > 0)
		{
			this.processNextJob();
		}
		// Iterates a copy because finishing animations can remove items from the map through
		// onAnimationEnd.
		List<ComplexItem> list = new List<ComplexItem>(this.items.Count);
		foreach (KeyValuePair<object, ComplexItem> current in this.items)
		{
			list.Add(current.Value);
		}
		foreach (ComplexItem current2 in list)
		{
			current2.SkipAnimations();
		}
	}

	/// <summary>
	/// Only flags the work; the next Update reclips the colliders.
	/// </summary>
	public override void UpdateCollisions()
	{
		if (this.VariableItemsSizes)
		{
			return;
		}
		this.bUpdateCollisions = true;
	}

	/// <summary>
	/// Applies the arrangement at once and records it as already applied, so Update does not change
	/// columns and rows for it. The drag panel is rescaled by a unit vector on the new scroll axis.
	/// </summary>
	public void ForceArrangement(UIComplexList.Arrangement newArrangment)
	{
		if (this.oldArrangement == newArrangment)
		{
			return;
		}
		this.arrangement = newArrangment;
		this.oldArrangement = this.arrangement;
		if (this.parentDragPanel != null)
		{
			this.parentDragPanel.dragSide = ((this.arrangement != UIComplexList.Arrangement.Vertical) ? UIDraggablePanel.DragRestriction.OnlyHorizontal : UIDraggablePanel.DragRestriction.OnlyVertical);
			Vector3 localScale = Vector3.zero;
			if (newArrangment == UIComplexList.Arrangement.Horizontal)
			{
				localScale.x = 1f;
			}
			else
			{
				localScale.y = 1f;
			}
			this.parentDragPanel.Rescale(localScale);
		}
	}

	public UIComplexImageButton GetScrollButton(bool bFirst)
	{
		return (!bFirst) ? this.LastScrollButton : this.FirstScrollButton;
	}

	/// <summary>
	/// Once itemSize is known, forces the item size on fixed axes and centers the bounds at the
	/// origin. With variable sizes only the scroll axis keeps the base-computed length.
	/// </summary>
	protected override Bounds calculateBounds(Transform t)
	{
		bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
		Bounds result = base.calculateBounds(t);
		if (this.itemSize != Vector2.zero)
		{
			Vector3 size = result.size;
			if (flag || !this.VariableItemsSizes)
			{
				size.x = this.itemSize.x;
			}
			if (!flag || !this.VariableItemsSizes)
			{
				size.y = this.itemSize.y;
			}
			result.size = size;
			Vector3 center = result.center;
			center.x = 0f;
			center.y = 0f;
			result.center = center;
		}
		return result;
	}

	public ComplexItem GetItem(object id)
	{
		return (!this.items.ContainsKey(id)) ? null : this.items[id];
	}

	public ComplexItem GetItem(GameObject go)
	{
		return (!this.itemObjects.ContainsKey(go)) ? null : this.itemObjects[go];
	}

	/// <summary>
	/// Counts only active children, while the range check uses the total child count, so an
	/// in-range index can still return null.
	/// </summary>
	public ComplexItem GetItemByItemIndex(int index)
	{
		if (index < 0 || index >= base.gameObject.transform.childCount)
		{
			return null;
		}
		Transform transform = null;
		int num = 0;
		for (int i = 0; i < base.gameObject.transform.childCount; i++)
		{
			Transform child = base.gameObject.transform.GetChild(i);
			if (child.gameObject.active)
			{
				if (num == index)
				{
					transform = child;
					break;
				}
				num++;
			}
		}
		if (transform == null)
		{
			return null;
		}
		// Linear search: items has no index by transform.
		foreach (KeyValuePair<object, ComplexItem> current in this.items)
		{
			if (current.Value.button.transform == transform)
			{
				return current.Value;
			}
		}
		return null;
	}

	public void ForEachItem(UIComplexList.Iterator callback)
	{
		foreach (KeyValuePair<object, ComplexItem> current in this.items)
		{
			if (!callback(current.Value))
			{
				return;
			}
		}
	}

	/// <summary>
	/// Deactivates the item and parks it in its prefab's cache for reuse. With a null ID the maps
	/// and cache are left untouched, and only the count change is reported.
	/// </summary>
	protected void destroyItem(ComplexItem item, object itemID, bool bRemoveFromItemsMap)
	{
		item.Activate(this, false);
		if (itemID != null)
		{
			if (bRemoveFromItemsMap)
			{
				this.items.Remove(itemID);
			}
			if (item.button != null)
			{
				this.itemObjects.Remove(item.button.gameObject);
			}
			UICache<ComplexItem> gache = this.GetGache(item.data.Prefab);
			gache.AddObject(item);
		}
		this.onItemsCountChange();
	}

	/// <summary>
	/// Hook for subclasses that queue CUSTOM jobs.
	/// </summary>
	protected virtual void processCustomJob(UIComplexList.Job job)
	{
	}

	/// <summary>
	/// Hook for subclasses; called when an item's CUSTOM animation ends.
	/// </summary>
	protected virtual void onCustomAnimationFinish(ComplexItem item, object itemID)
	{
	}

	protected void QueueJob(UIComplexList.Job job)
	{
		this.jobsQueue.Enqueue(job);
	}

	/// <summary>
	/// Runs at most one job per call.
	/// </summary>
	private void processNextJob()
	{
		if (this.jobsQueue.Count > 0)
		{
			UIComplexList.Job job = this.jobsQueue.Dequeue();
			this.processJob(job);
		}
	}

	private void processJob(UIComplexList.Job job)
	{
		switch (job.type)
		{
		case UIComplexList.JobType.ADDITION:
			this.insertItem(job.data, job.bAnimate, job.index);
			break;
		case UIComplexList.JobType.REMOVAL:
			this.removeItem(job.data, job.bAnimate);
			break;
		case UIComplexList.JobType.CUSTOM:
			this.processCustomJob(job);
			break;
		default:
			throw new Exception("Invalid job type!");
		}
	}

	/// <summary>
	/// Creates and registers a cache for the prefab on first use.
	/// </summary>
	private UICache<ComplexItem> GetGache(GameObject itemPrefab)
	{
		UICache<ComplexItem> uICache = null;
		if (UIComplexList.cacheDictionary.ContainsKey(itemPrefab))
		{
			uICache = UIComplexList.cacheDictionary[itemPrefab];
		}
		else
		{
			uICache = new UICache<ComplexItem>();
			UIComplexList.cacheDictionary.Add(itemPrefab, uICache);
		}
		return uICache;
	}

	/// <summary>
	/// Rejects a null prefab or a duplicate ID, reuses a cached item or instantiates one, places it
	/// at index, and registers it. The first item with a collider sets itemSize.
	/// </summary>
	private void insertItem(ListItemData data, bool bAnimate, int index)
	{
		if (data.Prefab == null)
		{
			Debug.Log("Invalid item prefab!");
			return;
		}
		if (this.items.ContainsKey(data.ID))
		{
			Debug.Log("Non-unique item identifier!");
			return;
		}
		UICache<ComplexItem> gache = this.GetGache(data.Prefab);
		ComplexItem cachedObject = gache.GetCachedObject();
		bool flag = false;
		// A null button means the cache had nothing to reuse, so a new instance is created and its
		// colliders are initialized after Initialize.
		if (cachedObject.button == null)
		{
			flag = true;
			GameObject gameObject = NGUITools.AddChild(base.gameObject, data.Prefab);
			gameObject.name = "-Item-";
			cachedObject.button = gameObject.GetComponent<UIComplexImageButton>();
			if (cachedObject.button == null)
			{
				Debug.Log("Invalid item prefab!");
				return;
			}
			if (!this.DisableAnimations)
			{
				cachedObject.button.Update();
			}
		}
		else
		{
			cachedObject.Activate(this, true);
		}
		if (index >= 0 && index < this.Items && cachedObject.button != null)
		{
			// Builds the sibling sequence without the item, puts its transform at index, and
			// re-assigns each child's parent in that sequence.
			this.tempList.Clear();
			for (int i = 0; i < base.gameObject.transform.childCount; i++)
			{
				Transform child = base.gameObject.transform.GetChild(i);
				if (child.gameObject != cachedObject.button.gameObject)
				{
					this.tempList.Add(child);
				}
			}
			this.tempList.Insert(index, cachedObject.button.transform);
			for (int j = 0; j < this.tempList.Count; j++)
			{
				this.tempList[j].transform.parent = base.gameObject.transform;
			}
			this.tempList.Clear();
		}
		cachedObject.Initialize(data, new AnimationFinishDelegate(this.onAnimationEnd));
		this.items.Add(data.ID, cachedObject);
		if (flag)
		{
			cachedObject.InitializeCollisions();
		}
		if (cachedObject.button != null)
		{
			this.itemObjects.Add(cachedObject.button.gameObject, cachedObject);
		}
		if (this.itemSize == Vector2.zero)
		{
			BoxCollider boxCollider = (cachedObject.Collisions.Count <= 0) ? null : cachedObject.Collisions[0];
			if (boxCollider != null)
			{
				this.itemSize = new Vector2(boxCollider.size.x, boxCollider.size.y);
			}
		}
		// The first item gives the drag panel something to measure, so its collisions are
		// refreshed then.
		if (this.Items == 1 && this.parentDragPanel != null)
		{
			this.parentDragPanel.UpdateCollisions();
		}
		this.onItemsCountChange();
		if (!this.DisableAnimations)
		{
			// Passing !bAnimate asks the item to show its appearance state without playing the
			// clip.
			cachedObject.QueueAnimation(this.ActivationAnimation, AnimationType.APPEARANCE, !bAnimate);
		}
	}

	/// <summary>
	/// Returns false when no item has the ID; with animations on, removal completes only when the
	/// vanishing animation ends.
	/// </summary>
	private bool removeItem(ListItemData data, bool bAnimate)
	{
		ComplexItem item = this.GetItem(data.ID);
		if (item == null)
		{
			return false;
		}
		if (this.DisableAnimations)
		{
			this.destroyItem(item, data.ID, !this.bListClearMode);
		}
		else
		{
			item.QueueAnimation(this.VanishingAnimation, AnimationType.VANISHING, !bAnimate);
		}
		return true;
	}

	/// <summary>
	/// Order per frame: apply an arrangement change, step item animations and reclip colliders, run
	/// one queued job if nothing animates, reposition and resize the clip, then update the
	/// indicators.
	/// </summary>
	private void Update()
	{
		if (this.bLock || this.parentPanel.DisableUpdates)
		{
			return;
		}
		if (this.oldArrangement != this.arrangement)
		{
			if (this.arrangement == UIComplexList.Arrangement.Vertical)
			{
				// Vertical means one column; horizontal uses 1000 columns so items stay on one
				// row.
				this.columns = 1;
				this.rows = 0;
				if (this.parentDragPanel != null)
				{
					this.parentDragPanel.dragSide = UIDraggablePanel.DragRestriction.OnlyVertical;
				}
			}
			else if (this.arrangement == UIComplexList.Arrangement.Horizontal)
			{
				this.columns = 1000;
				if (this.parentDragPanel != null)
				{
					this.parentDragPanel.dragSide = UIDraggablePanel.DragRestriction.OnlyHorizontal;
				}
			}
			this.oldArrangement = this.arrangement;
		}
		bool flag = false;
		float num = 0f;
		float tableSize = 0f;
		float num2 = 0f;
		float num3 = 0f;
		// Scroll offset from the initial drag panel position, clip length, padding and item size
		// along the active axis feed recalculateItemsCollisions.
		if (this.bUpdateCollisions && this.parentPanel != null && this.parentDragPanel != null)
		{
			UIComplexList.Arrangement arrangement = this.arrangement;
			if (arrangement != UIComplexList.Arrangement.Horizontal)
			{
				if (arrangement == UIComplexList.Arrangement.Vertical)
				{
					num = this.parentPanelInitialPosition.y - this.parentDragPanel.transform.localPosition.y + base.padding.y;
					tableSize = this.parentPanel.clipRange.w;
					num2 = base.padding.y;
					num3 = this.itemSize.y;
				}
			}
			else
			{
				num = this.parentDragPanel.transform.localPosition.x - this.parentPanelInitialPosition.x;
				tableSize = this.parentPanel.clipRange.z;
				num2 = base.padding.x;
				num3 = this.itemSize.x;
			}
		}
		float num4 = 0f;
		int num5 = 0;
		this.curColumn = 0;
		// A reposition is needed if requested or if any item's Update reports a change.
		bool flag2 = this.repositionNow;
		foreach (KeyValuePair<object, ComplexItem> current in this.items)
		{
			flag2 |= current.Value.Update();
			if (current.Value.IsAnimating)
			{
				flag = true;
			}
			if (this.bUpdateCollisions)
			{
				if (this.VariableItemsSizes)
				{
					BoxCollider component = current.Value.button.GetComponent<BoxCollider>();
					num3 = (this.arrangement != UIComplexList.Arrangement.Vertical) ? component.size.x : component.size.y;
				}
				if (this.rows > 0)
				{
					num5++;
					if (num5 > this.columnsPerRow)
					{
						num5 = 0;
						num4 = 0f;
					}
				}
				num4 = this.recalculateItemsCollisions(current.Value, num4, num, tableSize, num2, num3);
			}
		}
		if (this.bUpdateCollisions)
		{
			this.bUpdateCollisions = false;
		}
		// Holding jobs while anything animates makes each queued change wait for the previous
		// animations to finish.
		if (!flag)
		{
			this.processNextJob();
		}
		if (!this.DisableAnimations && !flag2)
		{
			foreach (KeyValuePair<object, ComplexItem> current2 in this.items)
			{
				if (current2.Value.IsAnimating)
				{
					flag2 = true;
					break;
				}
			}
		}
		if (!this.DisableAnimations && flag2)
		{
			bool flag3 = true;
			if (flag3)
			{
				this.repositionNow = false;
				this.Reposition();
				UIPanel component2 = base.GetComponent<UIPanel>();
				if (component2 != null)
				{
					Vector4 clipRange = component2.clipRange;
					UIComplexList.Arrangement arrangement2 = this.arrangement;
					if (arrangement2 != UIComplexList.Arrangement.Horizontal)
					{
						if (arrangement2 == UIComplexList.Arrangement.Vertical)
						{
							// Clip length holds maxVisibleItems items with padding on both sides,
							// minus one padding: 3 items of 40 with padding 4 give 120+24-4 = 140,
							// centered at -70.
							float num6 = (float)Mathf.RoundToInt(((float)this.maxVisibleItems * this.itemSize.y + base.padding.y * 2f * (float)this.maxVisibleItems - base.padding.y) / 1f);
							clipRange.Set(clipRange.x, (float)(-(float)Mathf.RoundToInt(num6 * 0.5f)), clipRange.z, num6);
						}
					}
					else
					{
						float num7 = (float)Mathf.RoundToInt(((float)this.maxVisibleItems * this.itemSize.x + base.padding.x * 2f * (float)this.maxVisibleItems - base.padding.x) / 1f);
						if (this.ReverseDirection)
						{
							clipRange.Set((float)Mathf.RoundToInt((-this.itemSize.x - base.padding.x) * 0.5f), clipRange.y, num7, clipRange.w);
						}
						else
						{
							clipRange.Set((float)Mathf.RoundToInt(num7 * 0.5f), clipRange.y, num7, clipRange.w);
						}
					}
					component2.clipRange = clipRange;
				}
			}
		}
		this.updateScrollIndicators();
	}

	/// <summary>
	/// pos is the item's start along the scroll axis; adding panelOffset gives its position inside
	/// the clip. The first collider decides whether all of the item's colliders are zeroed, and the
	/// updated pos is returned for the next item.
	/// </summary>
	private float recalculateItemsCollisions(ComplexItem item, float pos, float panelOffset, float tableSize, float elementPadding, float elementSize)
	{
		if (this.parentPanel != null && this.parentDragPanel != null && this.parentPanel.clipping != UIPanel.ClippingMethod.None)
		{
			bool flag = this.arrangement == UIComplexList.Arrangement.Horizontal;
			float num = 0f;
			bool flag2 = false;
			bool flag3 = false;
			elementSize = (float)Mathf.RoundToInt(elementSize);
			float num2 = panelOffset + pos;
			for (int i = 0; i < item.Collisions.Count; i++)
			{
				BoxCollider boxCollider = item.Collisions[i];
				if (!(boxCollider == null))
				{
					Vector3 size = item.InitialCollisionSizes[i];
					Vector3 center = item.InitialCollisionCenters[i];
					if (i == 0)
					{
						// Keeps colliders only when 0 <= start <= tableSize - size: with a 300
						// clip and 80 items, an item at 220 stays clickable, one at 230 is zeroed.
						if ((num2 > -elementSize && num2 < 0f) || (num2 > tableSize - elementSize && num2 < tableSize) || (num2 <= -elementSize || num2 >= tableSize))
						{
							flag3 = true;
							if (num2 > tableSize - elementSize && num2 < tableSize)
							{
								elementSize -= tableSize - num2;
							}
						}
					}
					if (flag3)
					{
						size = Vector3.zero;
						center = Vector3.zero;
					}
					if (num != 0f)
					{
						if (flag)
						{
							size.x = num;
							center.x = (item.InitialCollisionSizes[i].x - size.x) * 0.5f;
							if (flag2)
							{
								center.x = -center.x;
							}
						}
						else
						{
							size.y = num;
							center.y = (item.InitialCollisionSizes[i].y - size.y) * 0.5f;
							if (flag2)
							{
								center.y = -center.y;
							}
						}
					}
					// Writes only on change to avoid touching the physics collider each frame.
					if (size != boxCollider.size)
					{
						boxCollider.size = size;
					}
					if (center != boxCollider.center)
					{
						boxCollider.center = center;
					}
					if (i == 0)
					{
						this.curColumn++;
						// Horizontal advances every item by size plus padding; vertical advances
						// once per full row by size plus twice the padding, e.g. 80 + 10 = 90.
						if (flag || this.curColumn >= this.columns)
						{
							float num3 = (!flag) ? (elementPadding + elementPadding) : elementPadding;
							pos += elementSize + num3;
							this.curColumn = 0;
						}
					}
				}
			}
		}
		return pos;
	}

	/// <summary>
	/// Outside play mode indicators are shown as if the panel could move, so they stay visible in
	/// the editor.
	/// </summary>
	public void updateScrollIndicators()
	{
		if (this.ScrollIndicators == null || this.parentDragPanel == null)
		{
			return;
		}
		bool flag = (this.arrangement != UIComplexList.Arrangement.Vertical) ? this.parentDragPanel.shouldMoveHorizontally : this.parentDragPanel.shouldMoveVertically;
		if (!Application.isPlaying)
		{
			flag = true;
		}
		if (this.FirstScrollButton != null && this.LastScrollButton != null)
		{
			this.FirstScrollButton.Visible = (flag && this.canScroll(this.FirstScrollButton));
			this.LastScrollButton.Visible = (flag && this.canScroll(this.LastScrollButton));
		}
		else if (this.ScrollIndicators.active != flag)
		{
			this.ScrollIndicators.SetActiveRecursively(flag);
		}
		if (this.scrollIndicatorsPanel != null)
		{
			this.scrollIndicatorsPanel.DisableUpdates = !flag;
		}
	}

	/// <summary>
	/// The start button inverts the delta to move back toward the first item.
	/// </summary>
	private void onScroll(UIComplexImageButton button)
	{
		if (this.parentDragPanel == null)
		{
			return;
		}
		Vector2 scrollingDelta = this.getScrollingDelta(button == this.FirstScrollButton, this.ScrollPages);
		this.AdjustPanel(scrollingDelta, this.GetAutoscrollSpeed());
	}

	public bool canScroll()
	{
		return this.canScroll(this.FirstScrollButton) || this.canScroll(this.LastScrollButton);
	}

	/// <summary>
	/// The start button needs the panel moved forward (y &gt; 0 vertically, x &lt; 0 horizontally);
	/// the end button needs remaining travel within ScrollingSize.
	/// </summary>
	private bool canScroll(UIComplexImageButton scrollButton)
	{
		bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
		Vector3 localPosition = this.parentDragPanel.transform.localPosition;
		if (scrollButton == this.FirstScrollButton)
		{
			return (!flag) ? (this.ScrollingSize.x > 0f && localPosition.x < 0f) : (this.ScrollingSize.y > 0f && localPosition.y > 0f);
		}
		return (!flag) ? (this.ScrollingSize.x > 0f && localPosition.x > -this.ScrollingSize.x) : (this.ScrollingSize.y > 0f && localPosition.y <= this.ScrollingSize.y);
	}

	/// <summary>
	/// Forward is +y vertically and -x horizontally; a vertical page with a 300 clip gives (0,
	/// 300), inverted (0, -300).
	/// </summary>
	private Vector2 getScrollingDelta(bool bInvert, bool bScrollPages)
	{
		bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
		Vector3 vector = Vector3.zero;
		float num = 0f;
		if (bScrollPages)
		{
			num = ((!flag) ? this.parentPanel.clipRange.z : this.parentPanel.clipRange.w);
		}
		else
		{
			num = ((!flag) ? this.itemSize.x : this.itemSize.y);
		}
		vector.x = ((!flag) ? (-num) : 0f);
		vector.y = ((!flag) ? 0f : num);
		if (bInvert)
		{
			vector.x = -vector.x;
			vector.y = -vector.y;
		}
		return vector;
	}

	/// <summary>
	/// Item length over 50, e.g. 80 gives a multiplier of 1.6.
	/// </summary>
	private float GetAutoscrollSpeed()
	{
		return ((this.arrangement != UIComplexList.Arrangement.Vertical) ? this.itemSize.x : this.itemSize.y) / 50f;
	}

	/// <summary>
	/// Item extents come from its first collider's initial bounds plus the button position and are
	/// compared with the clip range; a fully visible item causes no scroll.
	/// </summary>
	public void ScrollToItem(ComplexItem item)
	{
		bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
		if (item.Collisions.Count == 0)
		{
			Debug.Log("Invalid comlex list item!!!");
			return;
		}
		Vector3 vector = item.InitialCollisionSizes[0];
		Vector3 vector2 = item.InitialCollisionCenters[0];
		if (flag)
		{
			float num = vector2.y - vector.y * 0.5f + item.button.transform.localPosition.y;
			float num2 = vector2.y + vector.y * 0.5f + item.button.transform.localPosition.y;
			float num3 = this.parentPanel.clipRange.y - this.parentPanel.clipRange.w / 2f;
			float num4 = this.parentPanel.clipRange.y + this.parentPanel.clipRange.w / 2f;
			if (num >= num3 && num2 <= num4)
			{
				return;
			}
			float num5 = 0f;
			if (num > num3)
			{
				num5 = num3 - num;
			}
			else
			{
				num5 = num4 - num2 - vector.y * 0.5f;
			}
			if (num5 != 0f)
			{
				this.AdjustPanel(new Vector2(0f, num5), this.GetAutoscrollSpeed());
			}
		}
		else
		{
			float num6 = vector2.x - vector.x * 0.5f + item.button.transform.localPosition.x;
			float num7 = vector2.x + vector.x * 0.5f + item.button.transform.localPosition.x;
			float num8 = this.parentPanel.clipRange.x - this.parentPanel.clipRange.z / 2f;
			float num9 = this.parentPanel.clipRange.x + this.parentPanel.clipRange.z / 2f;
			if (num6 >= num8 && num7 <= num9)
			{
				return;
			}
			float num10 = 0f;
			if (num6 < num8)
			{
				num10 = num8 - num6;
			}
			else
			{
				num10 = num9 - num7 - vector.x * 0.5f;
			}
			if (num10 != 0f)
			{
				this.AdjustPanel(new Vector2(num10, 0f), this.GetAutoscrollSpeed());
			}
		}
	}

	/// <summary>
	/// Suppressed while locked; Unlock calls it once the lock is cleared.
	/// </summary>
	protected virtual void onItemsCountChange()
	{
		if (!this.bLock && this.PageIndicator != null)
		{
			this.PageIndicator.UpdateIndicator(this);
		}
	}

	/// <summary>
	/// Matches the finished animation to the item whose button is playing it, then requests a
	/// reposition and collider update even if none matched.
	/// </summary>
	public void onAnimationEnd(object anim)
	{
		foreach (KeyValuePair<object, ComplexItem> current in this.items)
		{
			if (current.Value.button != null && current.Value.button.CurAnimation == anim)
			{
				this.processAnimationFinish(current.Value, current.Key);
				break;
			}
		}
		this.repositionNow = true;
		this.UpdateCollisions();
	}

	/// <summary>
	/// A finished vanishing animation removes the item from the map and caches it; an appearance
	/// ending needs no action here.
	/// </summary>
	protected virtual void processAnimationFinish(ComplexItem item, object itemID)
	{
		if (item.button.CurAnimationType == AnimationType.VANISHING)
		{
			this.destroyItem(item, itemID, true);
		}
		else if (item.button.CurAnimationType == AnimationType.CUSTOM)
		{
			this.onCustomAnimationFinish(item, itemID);
		}
	}

	/// <summary>
	/// Snaps the target position to a whole item: vertically 450/80 = 5.625 floors to 5, and a
	/// fraction over 0.5 bumps it to 6. Horizontal values are negative, so ceil plus the same rule
	/// rounds away from zero.
	/// </summary>
	private void AdjustPanel(Vector2 delta, float speedMultiplier)
	{
		bool flag = this.arrangement == UIComplexList.Arrangement.Vertical;
		// Nothing scrollable along the axis means no movement.
		if ((flag && this.ScrollingSize.y == 0f) || (!flag && this.ScrollingSize.x == 0f))
		{
			return;
		}
		Vector2 a = Useful.ToXY(this.parentDragPanel.transform.localPosition);
		Vector2 vector = Useful.ToXY(this.parentDragPanel.transform.localPosition) + delta;
		Vector2 a2 = Useful.Div(vector, this.itemSize);
		Vector2 vector2 = new Vector2(Mathf.Ceil(a2.x), Mathf.Floor(a2.y));
		a2 -= vector2;
		if (Mathf.Abs(a2.x) > 0.5f)
		{
			vector2.x -= 1f;
		}
		if (Mathf.Abs(a2.y) > 0.5f)
		{
			vector2.y += 1f;
		}
		int visibleItems = this.VisibleItems;
		// Clamps so the last page still shows visibleItems items: vertical to [0, count-visible],
		// horizontal to the mirrored negative range.
		if (flag)
		{
			vector2.y = MathEx.Clamp(vector2.y, 0f, (float)(this.items.Count - visibleItems));
		}
		else
		{
			vector2.x = MathEx.Clamp(vector2.x, (float)(visibleItems - this.items.Count), 0f);
		}
		Vector2 clipSoftness = this.parentPanel.clipSoftness;
		// Adds clip softness and tweakingOffset so the snapped item edge lines up with the
		// softened clip edge.
		Vector2 b = (!flag) ? new Vector2(clipSoftness.x, 0f) : new Vector2(0f, -clipSoftness.y);
		vector = Useful.Mul(vector2, this.itemSize) + b;
		vector.x = Mathf.Floor(vector.x);
		vector.y = Mathf.Floor(vector.y);
		if (vector != a)
		{
			float? xOffset = null;
			float? yOffset = null;
			if (flag)
			{
				yOffset = new float?(vector.y - this.tweakingOffset);
			}
			else
			{
				xOffset = new float?(vector.x + this.tweakingOffset);
			}
			this.parentDragPanel.AdjustPanel(xOffset, yOffset, speedMultiplier);
		}
	}

	/// <summary>
	/// Re-snaps the current position with a zero delta when the drag panel asks for alignment.
	/// </summary>
	private void OnPanelNeedAlign(UIDraggablePanel panel)
	{
		this.AdjustPanel(Vector2.zero, this.GetAutoscrollSpeed());
	}
}
