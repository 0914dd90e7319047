/*
 * Shows a modal news stand window with a scrolling news list, a background image and a character
 * portrait. AddToScene either instantiates a fresh window or, in Preload mode, pushes and unhides
 * the kept instance and reloads its images. In both cases it then clears the static title image
 * cache and starts an asynchronous fetch that fills _newsItems and rebuilds the list. While the
 * window is visible, Update refreshes the list items once per second. In Preload mode,
 * RemoveFromScene hides the window and unloads its images instead of destroying it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

public class NewsStandWindow : MonoBehaviour
{
    public UILabel TitleLabel;
    public UIComplexImageButton CloseButton;
    public UIVirtualList NewsList;
    public UITexture BackgroundImage;
    public UITexture Image;
    public UITexture Shade;
    public UITexture TutorialShade;

    /// <summary>
    /// Static, so cached textures outlive any single window; AddToScene empties the cache each time
    /// the window opens.
    /// </summary>
    private static Dictionary<String, Texture2D> _titleImagesCache = new Dictionary<string, Texture2D>();

    public UICamera OverlayCamera;
    private UIPanel Panel;
    private UIPanel OverlayPanel;
	private UIPanel ScrollIndicatorsPanel;

    public static NewsStandWindow Instance { get; private set; }
    public static bool Preload { get; set; }

    public static UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    private bool bVisible = true;
    private bool bInitialized = false;

    public static void AddToScene ()
    {
        if (Preload)
        {
            if (Instance == null)
            {
                var bundleObject = Resources.Load("Prefabs/UI/NewsStand/NewsStandWindow", typeof (GameObject)) as GameObject;
                Instance = UITools.AddUIObject<NewsStandWindow>(WindowManager.MainUICamera.gameObject, bundleObject);
            }
            else
            {
                UIGlobal.OnWindowOpened(Instance);

                WindowManager.PushWindow<NewsStandWindow>("Prefabs/UI/NewsStand/NewsStandWindow", WindowManager.ShowFlags.Modal, Instance);
                Instance.switchVisibility();
				// The previous items show first; the fetch started below replaces them about four
				// seconds later.
				Instance.updateNewsList();
                Instance.UpdateImages("Quest_Huckster_Window");
                Instance.TutorialShade.alpha = 0;
            }
        }
        else
        {
            if (Instance != null) { return; }

            Instance = WindowManager.PushWindow<NewsStandWindow>("Prefabs/UI/NewsStand/NewsStandWindow", WindowManager.ShowFlags.Modal);
            UIGlobal.OnWindowOpened(Instance);
        }
            
        ClearCacheForTexture();
        Instance.FetchNewsItems ();
    }

    public static void RemoveFromScene ()
    {
        if (!WindowManager.IsOnTop<NewsStandWindow>()) { return; }

        if (Preload)
        {
            Instance.switchVisibility();
            // Textures unloaded here are loaded again by UpdateImages on the next AddToScene.
            UITexturesManager.UnloadTexture(Instance.BackgroundImage);
            UITexturesManager.UnloadTexture(Instance.Image);
        }

        WindowManager.PopWindow<NewsStandWindow>(!Preload);
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    private void Awake()
    {
        Panel = GetComponent<UIPanel>();
        OverlayPanel = OverlayCamera.GetComponent<UIPanel>();
        ScrollIndicatorsPanel = NewsList.ScrollIndicators.GetComponent<UIPanel>();

		// Created here so that updateNewsList in Start finds an empty list, not null, before the
		// fetch completes.
		_newsItems = new List<NewsItem>();
    }

    public static bool CheckCacheForTexture(string key)
    {
        return _titleImagesCache.ContainsKey(key);
    }

    public static Texture2D AskCacheForTexture(string key)
    {
        // A missing key throws KeyNotFoundException, so check CheckCacheForTexture first.
        return _titleImagesCache [key];
    }

    public static void FillCacheForTexture(string key, Texture2D texture)
    {
        // Indexer assignment adds a new key or replaces the texture stored under an existing one.
        _titleImagesCache [key] = texture;
    }

    public static void ClearCacheForTexture()
    {
        _titleImagesCache.Clear ();
    }

    List<NewsItem> _newsItems;

    public void FetchNewsItems ()
    {
        // The coroutine runs on this component, so it stops if the window is destroyed before it
        // finishes.
        StartCoroutine (FetchNewsItemsRoutine());
    }

    IEnumerator FetchNewsItemsRoutine ()
    {
        // Waits two seconds, then builds five items titled HELLO 0 to HELLO 4. Each is stamped
        // with the current time and has a description of 30 to 299 W characters, since Next
        // excludes its upper bound. It waits two more seconds before rebuilding the list.
        yield return new WaitForSeconds(2);

        _newsItems.Clear ();
        var rng = new Random();
        for (int i = 0; i < 5; i++) {
            var news = new NewsItem ();
            news.Title = "HELLO " + i.ToString();
            news.Date = DateTime.Now;
            news.Description = new string('W', rng.Next(30,300));

            _newsItems.Add (news);
        }

		yield return new WaitForSeconds(2);

        updateNewsList ();
    }

    void Start()
    {
        var iconPrefab = Resources.Load("Prefabs/UI/NewsStand/NewsStandWindowItem", typeof(GameObject)) as GameObject;
        if (iconPrefab == null)
        { 
            Log.Print("List item prefab was not found!"); 
        }
            
        TitleLabel.text = Localization.Instance.Get("Global.NewsStand");

        CloseButton.onClick = onCloseButtonClick;
        NewsList.Initialize(iconPrefab, 12, null);
        for (int i = 0; i < NewsList.ButtonsList.size; ++i)
        {
            var btn = NewsList.ButtonsList.buffer[i];
            // The list buttons take the overlay panel's layer, since the list sits under
            // OverlayCamera.
            Useful.SetLayerRecursively(btn.gameObject, OverlayPanel.gameObject.layer);
        }

        TutorialShade.alpha = 0;

		updateNewsList ();

        UpdateImages ("Quest_Huckster_Window");

		var anchor = GetComponent<UIAnchor>();
		anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);

        // A preloaded window starts hidden, with both images invisible.
        if (Preload)
        {
            BackgroundImage.Visible = false;
            Image.Visible = false;
            switchVisibility();
        }

        bInitialized = true;
    }

    private void switchVisibility()
    {
        bVisible = !bVisible;

        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            child.RepositionX(child.localPosition.x + (bVisible ? 15000f : -15000f));
        }

        // Children of the overlay camera belong to the window too, so they shift with it and the
        // camera is switched on or off with bVisible.
        for (int i = 0; i < OverlayCamera.transform.childCount; i++)
        {
            Transform child = OverlayCamera.transform.GetChild(i);
            child.RepositionX(child.localPosition.x + (bVisible ? 15000f : -15000f));
        }

        if (bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(transform);
            UITools.ForceAllWidgetsUpdate(OverlayCamera.transform);
        }

        UITools.SetCameraState(OverlayCamera,bVisible);
        NewsList.Panel.DisableUpdates = !bVisible;
		ScrollIndicatorsPanel.DisableUpdates = !bVisible;
        Panel.DisableUpdates = !bVisible;
        OverlayPanel.DisableUpdates = !bVisible;
    }

    void OnDestroy()
    {
        UITexturesManager.UnloadTexture(BackgroundImage);
        UITexturesManager.UnloadTexture(Image);
        Instance = null;
    }

	public void Update()
	{
		if (!bVisible) { return; }

		// nextUpdate starts at 0, so the first visible frame refreshes items; after that,
		// refreshes happen at most once per real-time second. NewsList.Reset still runs on every
		// visible frame.
		if (SpaceTime.realtimeSinceStartup > nextUpdate)
		{ 
			nextUpdate = SpaceTime.realtimeSinceStartup + 1f;
			NewsList.UpdateItems();
		}

		NewsList.Reset();
	}

    public void updateNewsList()
    {
        NewsList.Lock();
        NewsList.ClearAll();
        NewsList.ResetScrolling();

        System.Collections.Generic.List<UINewsListItemData> itemsList = new System.Collections.Generic.List<UINewsListItemData>();
        for (int i = 0; i < _newsItems.Count; ++i)
        {
            var newsItem = _newsItems[i];
            UINewsListItemData itemData = new UINewsListItemData();
            // The ID equals the item's index in _newsItems.
            itemData.ID = i;
            itemData.newsItem = newsItem;
            itemsList.Add(itemData);
        }
                    
        foreach (UINewsListItemData data in itemsList)
        {
            NewsList.Add(data);
        }

        NewsList.Unlock();
    }

    private void UpdateImages (string personaName)
    {
        // Both paths include the UIQuality folder, and the persona name selects the portrait under
        // QuestNPC.
        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" + UIQuality.GetPath() + "/", "Artefact_bg");
        UITexturesManager.LoadTexture(Image, "Textures/" + UIQuality.GetPath() + "/QuestNPC/", personaName, "Quest_unknown");
        UITexturesManager.SetPlatformScale(Image);
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void closeWindow ()
    {
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<NewsStandWindow>(false);
    }

	/// <summary>
	/// Real-time moment after which Update next refreshes the list items.
	/// </summary>
	private float nextUpdate;
}
