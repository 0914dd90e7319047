/*
 * Keeps a stack of UI windows, with the newest on top. PushWindow pauses the game, captures the
 * scene into a shared render texture as a backdrop, hides the UI below the new window and zeroes
 * the game camera culling masks. PopWindow undoes each of these steps when the stack empties or a
 * lower window resurfaces. A fullscreen window pushed over another fullscreen window tears the old
 * one down through its static RemoveFromScene while _destroyingWindow is set, so its entry stays
 * on the stack with saved state. When that entry is on top again, RestoreWindow calls its static
 * AddToScene with _restoringWindow set, and PushWindow reuses the entry and calls LoadState.
 * Initialize must create the render textures before any capture.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public static class WindowManager
{
    private class WindowData
    {
        /// <summary>
        /// Pause state saved before the push forced a pause; PopWindow puts it back.
        /// </summary>
        public bool gamePauseState = false;
        public bool backgroundSet = false;
        public bool bRestoreTrackedTasks = false;
        public GameObject gameObject = null;
        public object instance = null;
        public ShowFlags showFlags = (ShowFlags)0;
        public Type windowType = null;
        /// <summary>
        /// Filled by the window's SaveState when the window is torn down, and handed to LoadState
        /// when it is rebuilt.
        /// </summary>
        public Dictionary<object, object> windowState = null;
        /// <summary>
        /// Widgets this window's push hid, so that its pop can show exactly those again.
        /// </summary>
        public Dictionary<Transform, UIVisibility.HiddenWidgetData> hiddenWidgetsMap = new Dictionary<Transform, UIVisibility.HiddenWidgetData>(0);
        public List<GameObject> hiddenFrames = new List<GameObject>();
        /// <summary>
        /// The child texture that shows the backdrop; it is found lazily by SetBackgroundTexture.
        /// </summary>
        public UITexture screenshot = null;
        /// <summary>
        /// A per-window texture taken from the shared render texture. SetBackgroundTexture prefers
        /// it to the render texture, which later pushes overwrite. It is owned here and destroyed
        /// by PurgeCache.
        /// </summary>
        public Texture2D cachedScreenshot = null;

        public void PurgeCache()
        {
            if (cachedScreenshot != null)
                UnityEngine.Object.Destroy(cachedScreenshot);
            cachedScreenshot = null;
        }

        public void SetupCache(Texture2D texture)
        {
            PurgeCache();
            cachedScreenshot = texture;
        }

        /// <summary>
        /// The Modal bit is never tested: any window that is neither Fullscreen nor UtilityWindow
        /// counts as modal, including one with flags 0 or only Background.
        /// </summary>
        public bool IsModal { get { return !IsFullscreen && !IsUtilityWindow; } }
        public bool IsFullscreen { get { return (showFlags & ShowFlags.Fullscreen) == ShowFlags.Fullscreen; } }
        public bool IsUtilityWindow { get { return (showFlags & ShowFlags.UtilityWindow) == ShowFlags.UtilityWindow; } }
        /// <summary>
        /// Example: Fullscreen|Background needs a backdrop, while plain Fullscreen does not.
        /// </summary>
        public bool NeedScreenshot { get { return IsModal || (showFlags & ShowFlags.Background) == ShowFlags.Background; } }
    }

    [Flags]
    public enum ShowFlags
    {
        Modal = 2,
        Fullscreen = 4,
        UtilityWindow = 8,
        TrackedTasks = 16,
        Background = 32
    }

    private const string F_AddToScene                   = "AddToScene";
    private const string F_RemoveFromScene              = "RemoveFromScene";
    private const string F_SaveState                    = "SaveState";
    private const string F_LoadState                    = "LoadState";

    /// <summary>
    /// Two shared captures: one for fullscreen and utility windows, one for modal windows. The
    /// shade flags below record that each already holds a current capture.
    /// </summary>
    private static RenderTexture rtFullscreen = null;
    private static RenderTexture rtModal = null;
    private static bool bForcedScreenshot               = false;
    private static bool bFullscreenShade                = false;
    private static bool bModalShade                     = false;
    private static Stack<WindowData> windowStack        = new Stack<WindowData>();
    /// <summary>
    /// Saved main camera mask while windows are open; 0 means nothing is saved. A real mask of 0
    /// therefore leaves nothing to restore, which gives the same result.
    /// </summary>
    private static int cameraCulling                    = 0;
    private static int minimapCameraCulling             = 0;
    /// <summary>
    /// Scratch buffer reused by each push for the transforms that must stay visible when the UI
    /// below is hidden.
    /// </summary>
    private static BetterList<Transform> ignoreItems    = new BetterList<Transform>(5);
    /// <summary>
    /// Set only while RestoreWindow runs AddToScene or DestroyWindow runs RemoveFromScene, so that
    /// the nested PushWindow or PopWindow reuses or keeps the stack entry.
    /// </summary>
    private static bool _restoringWindow                = false;
    private static bool _destroyingWindow               = false;

    public const int GUILayerIndex                      = 10;
    public const int GUIOverlayLayerIndex               = 18;

    public const int GUISecondOverlayLayerIndex         = 22;
    public const int GUIThirdOverlayLayerIndex          = 23;

    private static Async changedEventOperation          = null;

    public static Action<Type> OnBeforeShowWindow;
    public static event Action<Type> TopWindowChanged;

    /// <summary>
    /// Returns null only when no preloaded instance is given and the prefab can't be loaded. While
    /// restoring, the top stack entry is reused and its flags win over showFlags. The pause,
    /// culling and push steps are skipped, and LoadState is called instead.
    /// </summary>
    public static T PushWindow<T>(string prefabName, ShowFlags showFlags = ShowFlags.Modal, T preloadedInstance = null) where T : Component
    {
        if (SoundManager.instance != null)
        {
            SoundManager.instance.PlayAudioUI(UISoundPreset.S.OpenWindow);
        }
        // The prefab is loaded only when no preloaded instance is supplied.
        GameObject resource = preloadedInstance == null ? (GameObject)Resources.Load(prefabName, typeof(GameObject)) : null;
        if(preloadedInstance == null && resource == null)
        {
            Log.Print("Failed to load window prefab '" + prefabName + "'!!!");
            return null;
        }

        if(OnBeforeShowWindow != null)
        {
            OnBeforeShowWindow(typeof(T));
        }

        WindowData windowData = null;

        if (_restoringWindow)
        {
            windowData = windowStack.Peek();
        }
        else
        {
            windowData = new WindowData { showFlags = showFlags, windowType = typeof(T) };
            // Fullscreen windows are later torn down and rebuilt by reflection through
            // parameterless static RemoveFromScene and AddToScene. Their absence is reported here,
            // at push time. GetMethod can throw, for example on an ambiguous match, so failures
            // are logged rather than aborting the push.
            try
            {
                if (windowData.IsFullscreen && windowData.windowType.GetMethod(F_AddToScene, Type.EmptyTypes) == null)
                {
                    Log.PrintWarning("Type " + windowData.windowType.Name + ": Method 'static void AddToScene()' expected!");
                }

                if (windowData.IsFullscreen && windowData.windowType.GetMethod(F_RemoveFromScene, Type.EmptyTypes) == null)
                {
                    Log.PrintWarning("Type " + windowData.windowType.Name + ": Method 'static void RemoveFromScene()' expected!");
                }
            }
            catch(Exception e)
            {
                Log.PrintWarning("Type " + windowData.windowType.Name + ": " + e);
            }
            // Forces a fresh pause reading before saving it, so PopWindow restores the state as it
            // was just before this window.
            if (PlayerContext.S != null)
            {
                PlayerContext.S.ForcePauseStateUpdate();
                windowData.gamePauseState = PlayerContext.S.IsPaused;
                PlayerContext.S.IsPaused = true;
            }
        }

        ignoreItems.Clear();

        if (ActionScreenCamera.S != null && ActionScreenCamera.S.MinimapCamera != null)
        {
            var m = ActionScreenCamera.S.MinimapCamera.GetComponent<MinimapCamera>();
            if (m != null)
                m.SkipAnimation();
        }

        // Hide arrow if visible
        if (ArrowController.Visible)
            ArrowController.HideArrow();

        if (!windowData.IsUtilityWindow)
        {
            if (UIStatusBar.Instance != null)
                UIStatusBar.Instance.PauseButton.skipAnimation();
            if (UIPlayersInformation.Instance != null)
                UIPlayersInformation.Instance.Target.SkipAnimation();
            if (BattleModeController.Instance != null && BattleModeController.Instance.IsMining && BattleModeController.Instance.View.MiningIndicator != null)
                BattleModeController.Instance.View.MiningIndicator.SkipAnimation();
            if (FreeSpaceModeController.Instance != null && FreeSpaceModeController.Instance.ActionsList.IsScrollingInProgress)
                FreeSpaceModeController.Instance.ActionsList.SkipScrolling();
            if (FreeSpaceModeController.Instance != null)
                FreeSpaceModeController.Instance.ActionsList.Visible = false;
        }

        if (windowData.NeedScreenshot && !DisableGameCameraDeactivation)
        {
            CreateScreenshot(windowData);
        }

        if (!windowData.IsUtilityWindow)
        {
            if (UIStatusBar.Instance != null)
                ignoreItems.Add(UIStatusBar.Instance.transform);
            if (UIGlobalMenu.Instance != null)
                ignoreItems.Add(UIGlobalMenu.Instance.transform);
            if (TutorialController.Instance != null)
                ignoreItems.Add(TutorialController.Instance.transform);
            // With TrackedTasks the tracked-tasks panel stays visible over the window; otherwise
            // its scrolling and animations are finished before it is hidden.
            if (FreeSpaceModeController.Instance != null && (showFlags & ShowFlags.TrackedTasks) == ShowFlags.TrackedTasks)
                ignoreItems.Add(FreeSpaceModeController.Instance.TrackedTasksList.transform.parent.transform);
            else if (FreeSpaceModeController.Instance != null)
            {
                FreeSpaceModeController.Instance.TrackedTasksList.SkipScrolling();
                FreeSpaceModeController.Instance.TrackedTasksList.SkipAnimations();
            }
            if (FreeSpaceModeController.Instance != null)
            {
                FreeSpaceModeController.Instance.RegisterIgnoredItems(ignoreItems);
                FreeSpaceModeController.Instance.HideIndicators();
            }
            if (preloadedInstance != null)
            {
                var c = preloadedInstance;
                ignoreItems.Add(c.transform);
            }
        }
        else if (FreeSpaceModeController.Instance != null)
            FreeSpaceModeController.Instance.HideIndicators();

        // The previous top window drops its backdrop, and its position offset is undone, before
        // the new window takes its place.
        WindowData lastWindow = windowStack.Count > 0 ? windowStack.Peek() : null;

        if (lastWindow != null && lastWindow.NeedScreenshot)
        {
            SetBackgroundTexture(lastWindow, false);
        }

        if (!windowData.IsUtilityWindow && !_restoringWindow)
        {
            // A fullscreen window replaces a fullscreen one below it, which is torn down but left
            // on the stack. Over a modal window only an error is logged, and the push goes on.
            if (windowData.IsFullscreen && lastWindow != null)
            {
                if (lastWindow.IsFullscreen)
                    DestroyWindow(lastWindow);
                else
                    Log.PrintError("ERROR: Trying to open FULLSCREEN window '"+ resource + "' from MODAL window '" + lastWindow.gameObject.name + "'!");
            }

            // Skipped when the previous window has just been torn down. Otherwise everything under
            // the previous top, or under the main UI camera when the stack is empty, is hidden and
            // recorded in this window's map.
            if (lastWindow == null || lastWindow.gameObject != null)
            {
                if (UIArrows.Instance != null)
                    UIArrows.Instance.Hidden = true;

                Transform top = lastWindow != null ? lastWindow.gameObject.transform : WindowManager.MainUICamera.transform;
                UIVisibility.ShowUI(top, false, ref windowData.hiddenWidgetsMap, ignoreItems.ToArray());
                if (lastWindow !=null && FreeSpaceModeController.Instance != null && (lastWindow.showFlags & ShowFlags.TrackedTasks) == ShowFlags.TrackedTasks)
                {
                    windowData.bRestoreTrackedTasks = true;
                    UIVisibility.ShowUI(FreeSpaceModeController.Instance.TrackedTasksList.transform.parent.transform, false, ref windowData.hiddenWidgetsMap, null);
                }

                FrameSystem.Instance.HideAll(ref windowData.hiddenFrames);

                ignoreItems.Clear();
            }
        }

        // New windows are created under the main UI camera.
        T instance = preloadedInstance != null ? preloadedInstance : UITools.AddUIObject<T>(MainUICamera.gameObject, resource);

        windowData.gameObject = instance.gameObject;
        windowData.instance = instance;

        if (windowData.NeedScreenshot)
        {
            SetBackgroundTexture(windowData, true);
        }

        if (_restoringWindow)
        {
            MethodInfo m = windowData.windowType.GetMethod(F_LoadState);
            if (m != null)
            {
                object[] args = { windowData.windowState };
                try
                {
                    m.Invoke(windowData.instance, args);
                }
                catch (Exception e)
                {
                    Log.PrintError(windowData.windowType.Name + ": ERROR restoring window state: " + e);
                }
            }
        }
        else
        {
            windowStack.Push(windowData);

            NotifyChanged();

            if (!windowData.IsUtilityWindow && !DisableGameCameraDeactivation)
            {
                // Only the first non-utility push saves the masks; later pushes find them non-zero
                // and leave them alone.
                if (cameraCulling == 0 && Camera.main != null)
                {
                    cameraCulling = Camera.main.cullingMask;
                    Camera.main.cullingMask = 0;
                }
                if(minimapCameraCulling == 0 && FreeSpaceLevel.S !=null && FreeSpaceLevel.S.IsInMinimapMode && ActionScreenCamera.S != null && ActionScreenCamera.S.MinimapCamera !=null)
                {
                    minimapCameraCulling = ActionScreenCamera.S.MinimapCamera.camera.cullingMask;
                    ActionScreenCamera.S.MinimapCamera.camera.cullingMask = 0;
                }
            }
        }

        // A fullscreen window invalidates the modal capture, so the next modal window takes a new
        // one.
        if(windowData.IsFullscreen && bModalShade)
            bModalShade = false;

        if(!windowData.IsUtilityWindow && UIGlobalMenu.Instance != null)
            UIGlobalMenu.Instance.UpdateMenu(null);

        if(UIStatusBar.Instance !=null)
            UIStatusBar.Instance.Panel.ForceNodesUpdate();

        return instance;
    }

    /// <summary>
    /// Pops only if T's window is on top; otherwise it logs the stack from top to bottom and
    /// returns. Example: A on top of B gives "1: A" and "2: B". bUnload false leaves the GameObject
    /// alive but still clears the entry.
    /// </summary>
    public static void PopWindow<T>(bool bUnload = true) where T : Component
    {
        WindowData windowData = windowStack.Count > 0 ? windowStack.Peek() : null;

        if (windowData == null || windowData.windowType != typeof(T))
        {
            var stackLog = string.Empty;
            var num = 1;

            foreach (var item in windowStack)
            {
                stackLog += num++ + 
                            ": " + 
                            item.windowType.Name + 
                            "\n";
            }

            if (stackLog.Length == 0)
            {
                stackLog = "[EMPTY]";
            }

            Log.PrintError("Trying to Pop window '" + typeof(T).Name + "'. Current stack is:\n" + stackLog);

            return;
        }

        // During a teardown the entry stays on the stack so that it can be rebuilt later.
        if(!_destroyingWindow)
        {
            windowStack.Pop();

            NotifyChanged();
        }

        // A teardown saves state into a fresh dictionary and keeps the game paused. A normal pop
        // restores the pause state saved at push.
        if (_destroyingWindow)
        {
            MethodInfo m = windowData.windowType.GetMethod(F_SaveState);
            if (m != null)
            {
                windowData.windowState = new Dictionary<object, object>();
                object[] args = { windowData.windowState };
                try
                {
                    m.Invoke(windowData.instance, args);
                }
                catch (Exception e)
                {
                    Log.PrintError(windowData.windowType.Name + ": ERROR saving window state: " + e);
                }
            }
        }
        else if (PlayerContext.S != null)
        {
            PlayerContext.S.IsPaused = windowData.gamePauseState;
        }

        if (windowData.NeedScreenshot && !DisableGameCameraDeactivation)
        {
            SetBackgroundTexture(windowData, false);
        }

        if(bUnload)
            UnityEngine.Object.Destroy(windowData.gameObject);
        windowData.gameObject = null;
        windowData.instance = null;

        windowData.PurgeCache();
        // A teardown stops here: the replacing fullscreen window is about to take over, so nothing
        // below is shown again.
        if(_destroyingWindow)
        {
            return;
        }

        WindowData newTopWindow = windowStack.Count > 0 ? windowStack.Peek() : null;
        // An entry left without a GameObject was torn down by a fullscreen replacement and is
        // rebuilt through AddToScene. Its own push handles hiding and backdrops.
        if (newTopWindow != null && newTopWindow.gameObject == null)
        {
            RestoreWindow(newTopWindow);
        }
        else
        {
            if (UIArrows.Instance != null)
                UIArrows.Instance.Hidden = false;

            Transform top = newTopWindow != null ? newTopWindow.gameObject.transform : WindowManager.MainUICamera.transform;
            // Shows again the widgets this window's push hid, searching under the new top or under
            // the main UI camera.
            UIVisibility.ShowUI(top, true, ref windowData.hiddenWidgetsMap);

            if (windowData.bRestoreTrackedTasks)
                UIVisibility.ShowUI(FreeSpaceModeController.Instance.TrackedTasksList.transform.parent.transform, true, ref windowData.hiddenWidgetsMap);

            FrameSystem.Instance.ShowAll(windowData.hiddenFrames);

            // With no windows left, the shade flags are cleared so the next push captures a new
            // scene, and the saved camera masks are restored and reset to 0.
            if (windowStack.Count == 0)
            {
                if (!DisableShadeUpdate)
                {
                    if (bModalShade)
                        bModalShade = false;
                    if (bFullscreenShade)
                        bFullscreenShade = false;
                }
                if (FreeSpaceModeController.Instance != null && BattleInstance.S == null && MiningInstance.S == null)
                    FreeSpaceModeController.Instance.ActionsList.Visible = true;

                if (!DisableGameCameraDeactivation)
                {
                    if (cameraCulling != 0 && Camera.main != null)
                    {
                        Camera.main.cullingMask = cameraCulling;
                        cameraCulling = 0;
                    }
                    if(minimapCameraCulling != 0 && FreeSpaceLevel.S !=null && FreeSpaceLevel.S.IsInMinimapMode && ActionScreenCamera.S != null && ActionScreenCamera.S.MinimapCamera !=null)
                    {
                        ActionScreenCamera.S.MinimapCamera.camera.cullingMask = minimapCameraCulling;
                        minimapCameraCulling = 0;
                    }
                }
            }
            else if (newTopWindow.NeedScreenshot)
            {
                SetBackgroundTexture(newTopWindow, true);
            }
        }

        if( newTopWindow !=null && newTopWindow.IsFullscreen && bModalShade)
            bModalShade = false;

        // The fullscreen capture is also used by utility windows, so popping one forces a new
        // capture next time.
        if (windowData != null && windowData.IsUtilityWindow && bFullscreenShade)
        {
            bFullscreenShade = false;
        }

        if(!windowData.IsUtilityWindow && UIGlobalMenu.Instance != null)
            UIGlobalMenu.Instance.UpdateMenu(null);
    }

    public static bool IsOnTop<T>() where T : Component
    {
        return IsOnTop(typeof(T));
    }

    public static bool IsInStack<T>() where T : Component
    {
        return IsInStack(typeof(T));
    }

    /// <summary>
    /// Both checks report false while a window is being rebuilt, because the stack then holds an
    /// entry whose window is only half created.
    /// </summary>
    public static bool IsOnTop(Type type)
    {
        return !_restoringWindow && windowStack.Count > 0 && windowStack.Peek().windowType == type;
    }

    public static bool IsInStack(Type type)
    {
        if (!_restoringWindow && windowStack.Count > 0)
        {
            foreach (WindowData data in windowStack)
                if (data.windowType == type)
                    return true;
        }
        return false;
    }

    /// <summary>
    /// Capture is skipped when the matching shade flag shows the render texture already holds a
    /// capture. Each window still stores its own texture taken from that render texture, and keeps
    /// it after the next capture.
    /// </summary>
    private static void CreateScreenshot(WindowData data)
    {
        if (DisableShadeUpdate)
            return;

        if (!bForcedScreenshot)
        {
            if (data.IsFullscreen || data.IsUtilityWindow)
            {
                if (bFullscreenShade)
                    return;
                bFullscreenShade = true;
                _CreateScreenshot(rtFullscreen, data);
            }
            else
            {
                if (bModalShade)
                    return;
                bModalShade = true;
                _CreateScreenshot(rtModal, data);
            }
        }

        if (data.cachedScreenshot == null)
        {
            data.SetupCache((data.IsFullscreen || data.IsUtilityWindow) ? Useful.SaveToTexture2D(rtFullscreen) : Useful.SaveToTexture2D(rtModal));
        }

        bForcedScreenshot = false;
    }
    
    private static void _CreateScreenshot(RenderTexture rt, WindowData data)
    {
        // Backdrops of windows already open are switched off during the capture so they don't
        // appear in the new one, then switched back on.
        foreach (WindowData window in windowStack)
        {
            if (window.backgroundSet && (window.screenshot != null))
                UITools.SetGameObjectActiveState(window.screenshot.gameObject, false);
        }

        UITools.MakeScreenshot(rt, autoFindActionScreenCamera: true);

        foreach (WindowData window in windowStack)
        {
            if (window.backgroundSet && (window.screenshot != null))
                UITools.SetGameObjectActiveState(window.screenshot.gameObject, true);
        }
    }
    
    /// <summary>
    /// Does nothing if the window still exists. The restoring flag is reset even when AddToScene
    /// throws, and the exception is logged.
    /// </summary>
    private static void RestoreWindow(WindowData data)
    {
        if(data.gameObject != null)
            return;

        MethodInfo m = data.windowType.GetMethod(F_AddToScene, Type.EmptyTypes);
        _restoringWindow = true;
        try
        {
            m.Invoke(null, new object[0]);
        }
        catch (Exception e)
        {
            Log.PrintError("ERROR: Trying to recreating window '" + data.windowType.Name + "': " + e);
        }
        _restoringWindow = false;
    }
    
    /// <summary>
    /// Tears down a live window through its static RemoveFromScene and clears the entry's
    /// references whether or not that call succeeds.
    /// </summary>
    private static void DestroyWindow(WindowData data)
    {
        if(data.gameObject == null)
            return;

        _destroyingWindow = true;

        MethodInfo m = data.windowType.GetMethod(F_RemoveFromScene, Type.EmptyTypes);
        try
        {
            m.Invoke(null, new object[0]);
        }
        catch (Exception e)
        {
            Log.PrintError("ERROR: Trying to destroy window '" + data.windowType.Name + "': " + e);
        }

        data.gameObject = null;
        data.instance = null;

        _destroyingWindow = false;
    }

    /// <summary>
    /// Showing finds the backdrop texture once: the child UITexture named "Shade" is used if
    /// present, otherwise the first one. On Windows the backdrop is shifted by (-1, -1) while
    /// shown, and backgroundSet ensures the shift is applied and undone only once. Example: a local
    /// position of (0, 0) becomes (-1, -1) on show and (0, 0) again on hide.
    /// </summary>
    private static void SetBackgroundTexture(WindowData window, bool visible)
    {
        if (window == null || window.gameObject == null)
            return;

        if (visible)
        {
            if (window.screenshot == null)
            {
                window.screenshot = window.gameObject.GetComponentInChildren<UITexture>();
                UITexture[] textures = window.gameObject.GetComponentsInChildren<UITexture>();
                for (int i = 0; i < textures.Length; ++i)
                {
                    UITexture tx = textures[i];
                    if (i == 0)
                        window.screenshot = tx;
                    if (tx.name == "Shade")
                    {
                        window.screenshot = tx;
                        break;
                    }
                }
            }
        }

        if(window.screenshot == null || window.screenshot.material == null)
            return;

        Vector3 pos = window.screenshot.gameObject.transform.localPosition;
        Vector2 offset = UIQuality.IsWindows() ? new Vector2(-1f, -1f) : new Vector2(0f, 0f);

        if (visible)
        {
            // The per-window cached texture is preferred; the shared render texture is used only
            // when no cache exists.
            if (window.cachedScreenshot != null)
                window.screenshot.material.mainTexture = window.cachedScreenshot;
            else
                window.screenshot.material.mainTexture = (window.IsFullscreen || window.IsUtilityWindow) ? rtFullscreen : rtModal;

            if (!window.backgroundSet)
            {
                pos.x += offset.x;
                pos.y += offset.y;
                window.backgroundSet = true;
            }
        }
        else if (window.backgroundSet)
        {
            pos.x -= offset.x;
            pos.y -= offset.y;
            window.backgroundSet = false;
        }

        window.screenshot.gameObject.transform.localPosition = pos;
    }

    public static bool HasWindows
    {
        get { return windowStack.Count > 0; }
    }

    public static int SavedMainCameraCullingMask
    {
        get { return cameraCulling; }
    }

    public static int WindowStackSize
    {
        get { return windowStack.Count; }
    }

    public static Type TopWindowType
    {
        get
        {
            if (windowStack.Count > 0)
            {
                WindowData data = windowStack.Peek();
                if(data!=null)
                    return data.windowType;
            }
            return null;
        }
    }

    public static object TopWindowInstance
    {
        get
        {
            if (windowStack.Count > 0)
            {
                WindowData data = windowStack.Peek();
                if(data!=null)
                    return data.instance;
            }
            return null;
        }
    }

    /// <summary>
    /// ToArray lists the stack from top to bottom, so index 1 is the window just below the top.
    /// </summary>
    public static Type PreviousWindowType
    {
        get
        {
            if(windowStack.Count > 1)
            {
                WindowData[] items = windowStack.ToArray();
                WindowData data = items[1];
                if(data!=null)
                    return data.windowType;
            }
            return null;
        }
    }

    public static string TopWindowName
    {
        get
        {
            if(windowStack.Count > 0)
            {
                WindowData data = windowStack.Peek();
                if(data!=null && data.gameObject!=null)
                    return data.gameObject.name;
            }
            return "Unknown";
        }
    }

    /// <summary>
    /// Both textures take the screen size at the time of the call and have a 16-bit depth buffer.
    /// </summary>
    public static void Initialize()
    {
        rtFullscreen = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
        rtModal = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);

        rtFullscreen.Create();
        rtModal.Create();
    }

    public static UICamera MainUICamera
    {
        get { return UICamera.FindCameraForLayer(GUILayerIndex); }
    }

    public static UICamera OverlayUICamera
    {
        get { return UICamera.FindCameraForLayer(GUIOverlayLayerIndex); }
    }

    public static bool DisableGameCameraDeactivation { get; set; }

    public static bool DisableShadeUpdate { get; set; }


    /// <summary>
    /// Each stack change cancels any pending notification, so only the latest one fires. It fires
    /// once no UI transition animation is running, and reports the top type at that moment.
    /// </summary>
    private static void NotifyChanged()
    {
        if (changedEventOperation != null && !changedEventOperation.IsDisposed)
        {
            changedEventOperation.Dispose();
        }

        changedEventOperation = new Async().Wait(() => !UITransitionManager.IsAnimationInProgress)
            .Do(() =>
                {
                    if (TopWindowChanged != null)
                    {
                        TopWindowChanged(TopWindowType);
                    }
                })
            .RunImmediate();
    }
}
