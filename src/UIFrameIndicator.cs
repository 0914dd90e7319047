/*
 * Lays out an indicator around a target: a health bar with background, level and name labels, an
 * action label with progress bar, and an action button. Init picks the color phase and visible
 * parts and binds an IDataProvider, whose values UpdateData copies into the widgets. Each
 * UpdatePosition call refreshes that data, clears the corner cache, and converts only the corners
 * the visible parts need into local space, reusing the matrix and corners for the rest of the
 * call. Selected and UpdatePosition rely on the collider and offsets cached in Awake.
 */
using System;

using UnityEngine;

public class UIFrameIndicator : MonoBehaviour
{
	/// <summary>
	/// Set only by Init; until then the provider is null and UpdateData does nothing.
	/// </summary>
	private ViewType _viewType;
	private IDataProvider _provider;

	public UICustomProgressBar Health;
	public UISlicedProgressBar ActionProgressBar;

	public UISprite Background;

	public UILabel Action;
	public UILabel Name;
	public UILabel Level;

	/// <summary>
	/// Gaps in local units: HealthSpacing lifts the health bar above the top-left corner,
	/// LevelSpacing insets the level label from the top-right corner on both axes, and NameSpacing
	/// drops the name below the bottom edge.
	/// </summary>
	public float HealthSpacing = 14;
	public float LevelSpacing = 12;
	public float NameSpacing = 14;

    public UIActionButton TempActionButton;

    private BoxCollider tempActionButtonCollision;

    private bool bSelected;
    /// <summary>
    /// The button shows only while selected on the free space screen, and its collider follows that
    /// visibility so a hidden button catches no clicks; UpdateData hides it again on the battle
    /// screen.
    /// </summary>
    public bool Selected { get { return bSelected; } 
        set
        {
            bSelected = value;
            TempActionButton.Visible = bSelected && PlayerContext.S.CurrentScreen == GameScreen.FreeSpace;
            tempActionButtonCollision.enabled = TempActionButton.Visible;
        }
    }

    /// <summary>
    /// Vertical offsets of the action label and bar as laid out in the prefab, read in Awake and
    /// later added to the midpoint of the top edge.
    /// </summary>
    private float yActionLabelOffset;
    private float yActionProgressBarOffset;

    /// <summary>
    /// Reads only the progress bar's visibility but sets both widgets, and UpdatePosition lays them
    /// out only when both are shown.
    /// </summary>
    public bool ShowActionProgress
    {
        get
        {
            return ActionProgressBar.Visible;
        }
        set
        {
            Action.Visible = value;
            ActionProgressBar.Visible = value;
        }
    }

    /// <summary>
    /// Returns the corner from the latest UpdatePosition call; if that call did not need this
    /// corner, it only logs and returns the earlier or zero value.
    /// </summary>
    public Vector3 GetCachedBottomLeftPoint()
    {
        if (!bCalculatedBottomLeftPoint) { Debug.Log("Damn it all!!!"); }
        return bottomLeft;
    }
    public Vector3 GetCachedBottomRightPoint()
    {
        if (!bCalculatedBottomRightPoint) { Debug.Log("Damn it all!!!"); }
        return bottomRight;
    }
    public Vector3 GetCachedTopRightPoint()
    {
        if (!bCalculatedTopRightPoint) { Debug.Log("Damn it all!!!"); }
        return topRight;
    }

    private void Awake()
    {
        yActionLabelOffset = Action.cachedTransform.localPosition.y;
        yActionProgressBarOffset = ActionProgressBar.cachedTransform.localPosition.y;

        tempActionButtonCollision = TempActionButton.GetComponent<BoxCollider>();

        ShowActionProgress = false;
    }

    private float _srcHealthWidthDelta = -1;

	/// <summary>
	/// Measures the width margin once, e.g. background scale x 160 and foreground 150 give 10, so
	/// later resizing keeps the foreground 10 units narrower than the background.
	/// </summary>
	private void Start()
	{
		if (_srcHealthWidthDelta == -1)
		{
			_srcHealthWidthDelta = Background.cachedTransform.localScale.x - Health.foreground.localScale.x;
		}
	}

	/// <summary>
	/// Maps the manager's target type to a frame type; any other value keeps the Friendly default.
	/// </summary>
	public void Init(FrameManagerPrefabController.Type type, ViewType viewType, IDataProvider provider)
	{
		FramePrefabController.FrameType frameType = FramePrefabController.FrameType.Friendly;
		switch (type)
		{
			case FrameManagerPrefabController.Type.Hostile:
				frameType = FramePrefabController.FrameType.Hostile;
				break;
			case FrameManagerPrefabController.Type.Friendly:
				frameType = FramePrefabController.FrameType.Friendly;
				break;
		}

		Init(frameType, viewType, provider);
	}

    private int prevLevel = -10000;
	/// <summary>
	/// Binds the provider and sets phases and visibility before UpdateData, because UpdateData
	/// fills only widgets that are already shown.
	/// </summary>
	public void Init(FramePrefabController.FrameType type, ViewType viewType, IDataProvider provider)
	{
		_viewType = viewType;
		_provider = provider;

        prevLevel = -1;

		// Phase index shared by name and level labels: Friendly 0, Hostile 1, Destination 2,
		// Static 3; other values keep 0.
		int phase = 0;
		switch (type)
		{
			case FramePrefabController.FrameType.Friendly:
				phase = 0;
				break;
			case FramePrefabController.FrameType.Hostile:
				phase = 1;
				break;
			case FramePrefabController.FrameType.Destination:
				phase = 2;
				break;
			case FramePrefabController.FrameType.Static:
				phase = 3;
				break;
		}

		Name.Phase = phase;
		Level.Phase = phase;

		// Free space hides the health bar and its background while battle shows them; both views
		// show name and level.
		switch (_viewType)
		{
			case ViewType.FreeSpace:
				Health.Visible = false;
				Background.alpha = 0;
				Level.alpha = 1;
				Name.alpha = 1;
				break;
			case ViewType.Battle:
				Health.Visible = true;
				Background.alpha = 1;
				Level.alpha = 1;
				Name.alpha = 1;
				break;
		}

        TempActionButton.Visible = false;

        ShowActionProgress = provider.IsActionProgressVisible;

		UpdateData();
	}

    /// <summary>
    /// Cache flags cleared at the start of each UpdatePosition, so the matrix and each corner are
    /// computed at most once per call.
    /// </summary>
    private bool bCalculatedMatrix = false;
    private bool bCalculatedTopLeftPoint = false;
    private bool bCalculatedTopRightPoint = false;
    private bool bCalculatedBottomLeftPoint = false;
    private bool bCalculatedBottomRightPoint = false;

    private Matrix4x4 worldToLocalMatrix = Matrix4x4.zero;
    private Vector3 topLeft = Vector3.zero;
    private Vector3 topRight = Vector3.zero;
    private Vector3 bottomRight = Vector3.zero;
    private Vector3 bottomLeft = Vector3.zero;

    private void calculateMatrix()
    {
        if (!bCalculatedMatrix)
        {
            worldToLocalMatrix = transform.worldToLocalMatrix;
            bCalculatedMatrix = true;
        }
    }

    /// <summary>
    /// Converts a frame corner with MultiplyVector, which applies rotation and scale but not
    /// translation, and pins z to 0.5; the other three UITargetFrame corner methods work the same
    /// way.
    /// </summary>
    private void calculateTopLeftPoint(UITargetFrame targetFrame)
    {
        if (!bCalculatedTopLeftPoint)
        {
            calculateMatrix();
            topLeft = worldToLocalMatrix.MultiplyVector(targetFrame.topLeft);
            topLeft.z = 0.5f;
            bCalculatedTopLeftPoint = true;
        }
    }
    private void calculateTopRightPoint(UITargetFrame targetFrame)
    {
        if (!bCalculatedTopRightPoint)
        {
            calculateMatrix();
            topRight = worldToLocalMatrix.MultiplyVector(targetFrame.topRight);
            topRight.z = 0.5f;
            bCalculatedTopRightPoint = true;
        }
    }
    private void calculateBottomLeftPoint(UITargetFrame targetFrame)
    {
        if (!bCalculatedBottomLeftPoint)
        {
            calculateMatrix();
            bottomLeft = worldToLocalMatrix.MultiplyVector(targetFrame.bottomLeft);
            bottomLeft.z = 0.5f;
            bCalculatedBottomLeftPoint = true;
        }
    }
    private void calculateBottomRightPoint(UITargetFrame targetFrame)
    {
        if (!bCalculatedBottomRightPoint)
        {
            calculateMatrix();
            bottomRight = worldToLocalMatrix.MultiplyVector(targetFrame.bottomRight);
            bottomRight.z = 0.5f;
            bCalculatedBottomRightPoint = true;
        }
    }

    /// <summary>
    /// With a FrameManagerTarget only the centre is used and corners sit 100 units out on each
    /// axis, e.g. a centre converted to (300, 200) gives top-left (200, 300, 0.5) and bottom-right
    /// (400, 100, 0.5).
    /// </summary>
    private void calculateTopLeftPoint(FrameManagerTarget targetFrame)
    {
        if (!bCalculatedTopLeftPoint)
        {
            calculateMatrix();
            topLeft = worldToLocalMatrix.MultiplyVector(targetFrame.centerPos) + new Vector3(-100f, 100f, 0f);
            topLeft.z = 0.5f;
            bCalculatedTopLeftPoint = true;
        }
    }
    private void calculateTopRightPoint(FrameManagerTarget targetFrame)
    {
        if (!bCalculatedTopRightPoint)
        {
            calculateMatrix();
            topRight = worldToLocalMatrix.MultiplyVector(targetFrame.centerPos) + new Vector3(100f, 100f, 0f);
            topRight.z = 0.5f;
            bCalculatedTopRightPoint = true;
        }
    }
    private void calculateBottomLeftPoint(FrameManagerTarget targetFrame)
    {
        if (!bCalculatedBottomLeftPoint)
        {
            calculateMatrix();
            bottomLeft = worldToLocalMatrix.MultiplyVector(targetFrame.centerPos) + new Vector3(-100f, -100f, 0f);
            bottomLeft.z = 0.5f;
            bCalculatedBottomLeftPoint = true;
        }
    }
    private void calculateBottomRightPoint(FrameManagerTarget targetFrame)
    {
        if (!bCalculatedBottomRightPoint)
        {
            calculateMatrix();
            bottomRight = worldToLocalMatrix.MultiplyVector(targetFrame.centerPos) + new Vector3(100f, -100f, 0f);
            bottomRight.z = 0.5f;
            bCalculatedBottomRightPoint = true;
        }
    }

    /// <summary>
    /// Extra rightward shift of the health bar, used only by the FrameManagerTarget overload.
    /// </summary>
    public float xHealthOffset = 20f;
	public void UpdatePosition(UITargetFrame targetFrame)
    {
		// Measures the width margin here when UpdatePosition runs before Start.
		if (_srcHealthWidthDelta == -1)
		{
			Start();
		}

		UpdateData();

        bCalculatedMatrix = false;
        bCalculatedTopLeftPoint = false;
        bCalculatedTopRightPoint = false;
        bCalculatedBottomLeftPoint = false;
        bCalculatedBottomRightPoint = false;

        if (Background.alpha > 0 && Health.Visible)
        {
            calculateTopLeftPoint(targetFrame);

            Vector3 pos = topLeft;
            pos.y += HealthSpacing;

            Health.cachedTransform.localPosition = pos;
            Background.cachedTransform.localPosition = pos;
        }

        if (Level.alpha > 0 && Name.alpha > 0)
        {
            calculateTopRightPoint(targetFrame);
            calculateBottomLeftPoint(targetFrame);
            calculateBottomRightPoint(targetFrame);

            // For example, top-right (100, 50) with LevelSpacing 12 puts the level at (88, 38);
            // the name is centred under the bottom edge.
            Level.cachedTransform.localPosition = topRight - new Vector3(LevelSpacing, LevelSpacing, 0f);
            Name.cachedTransform.localPosition = (bottomLeft + bottomRight) * 0.5f + new Vector3(0f, -NameSpacing, 0f);
        }

        if (Action.Visible && ActionProgressBar.Visible)
        {
            calculateTopLeftPoint(targetFrame);
            calculateTopRightPoint(targetFrame);

            // Midpoint of the top edge; the Awake offsets keep label and bar at their prefab
            // vertical spacing relative to it.
            Vector3 labelPos = (topLeft + topRight) * 0.5f;

            Action.cachedTransform.localPosition = labelPos + new Vector3(0f, yActionLabelOffset, 0f);
            ActionProgressBar.cachedTransform.localPosition = labelPos + new Vector3(0f, yActionProgressBarOffset, 0f);
        }

        if (TempActionButton.Visible)
        {
            calculateTopRightPoint(targetFrame);
            
            // The button sits at the top-right corner pushed out by a quarter of its collider,
            // rounded to whole units; a 40 by 40 collider moves it 10 right and 10 up.
            float x = Mathf.Round(topRight.x + tempActionButtonCollision.size.x * 0.25f);
            float y = Mathf.Round(topRight.y + tempActionButtonCollision.size.y * 0.25f);
            UITools.Reposition(TempActionButton.cachedTransform, x, y, topRight.z, true);
        }

        if (Background.alpha > 0 && Health.Visible)
        {
            calculateTopRightPoint(targetFrame);
            calculateTopLeftPoint(targetFrame);

            // Width is the rounded top-edge length, e.g. x from -80 to 76 gives 156; with a margin
            // of 10 the foreground gets 146.
            float healthBarWidth = Mathf.Round(topRight.x - topLeft.x);

            Vector3 backgroundBarScale = Background.cachedTransform.localScale;
            Vector3 healthBarScale = Health.foreground.localScale;
            backgroundBarScale.x = healthBarWidth;
            healthBarScale.x = healthBarWidth - _srcHealthWidthDelta;
            Background.cachedTransform.localScale = backgroundBarScale;
            Health.foreground.localScale = healthBarScale;
        }
    }

    /// <summary>
    /// Same steps as the UITargetFrame overload, but corners come from the target centre, the
    /// health bar also shifts right by xHealthOffset, and its width is fixed.
    /// </summary>
    public void UpdatePosition(FrameManagerTarget targetFrame)
    {
        if (_srcHealthWidthDelta == -1)
        {
            Start();
        }

        UpdateData();

        bCalculatedMatrix = false;
        bCalculatedTopLeftPoint = false;
        bCalculatedTopRightPoint = false;
        bCalculatedBottomLeftPoint = false;
        bCalculatedBottomRightPoint = false;

        if (Background.alpha > 0 && Health.Visible)
        {
            calculateTopLeftPoint(targetFrame);

            Vector3 pos = topLeft;
            pos.x += xHealthOffset;
            pos.y += HealthSpacing;

            Health.cachedTransform.localPosition = pos;
            Background.cachedTransform.localPosition = pos;
        }

        if (Level.alpha > 0 && Name.alpha > 0)
        {
            calculateTopRightPoint(targetFrame);
            calculateBottomLeftPoint(targetFrame);
            calculateBottomRightPoint(targetFrame);

            Level.cachedTransform.localPosition = topRight - new Vector3(LevelSpacing, LevelSpacing, 0f);
            Name.cachedTransform.localPosition = (bottomLeft + bottomRight) * 0.5f + new Vector3(0f, -NameSpacing, 0f);
        }

        if (Action.Visible && ActionProgressBar.Visible)
        {
            calculateTopLeftPoint(targetFrame);
            calculateTopRightPoint(targetFrame);

            Vector3 labelPos = (topLeft + topRight) * 0.5f;

            Action.cachedTransform.localPosition = labelPos + new Vector3(0f, yActionLabelOffset, 0f);
            ActionProgressBar.cachedTransform.localPosition = labelPos + new Vector3(0f, yActionProgressBarOffset, 0f);
        }

        if (TempActionButton.Visible)
        {
            calculateTopRightPoint(targetFrame);

            float x = Mathf.Round(topRight.x + tempActionButtonCollision.size.x * 0.25f);
            float y = Mathf.Round(topRight.y + tempActionButtonCollision.size.y * 0.25f);
            UITools.Reposition(TempActionButton.cachedTransform, x, y, topRight.z, true);
        }

        if (Background.alpha > 0 && Health.Visible)
        {
            calculateTopRightPoint(targetFrame);
            calculateTopLeftPoint(targetFrame);

            // Fixed width instead of the top-edge length; the corner calls above only fill the
            // cache and do not affect this size.
            float healthBarWidth = 156;

            Vector3 backgroundBarScale = Background.cachedTransform.localScale;
            Vector3 healthBarScale = Health.foreground.localScale;
            backgroundBarScale.x = healthBarWidth;
            healthBarScale.x = healthBarWidth - _srcHealthWidthDelta;
            Background.cachedTransform.localScale = backgroundBarScale;
            Health.foreground.localScale = healthBarScale;
        }
    }

    /// <summary>
    /// Fills name and level from a Ship instead of the provider, skipping missing or hidden labels,
    /// and leaves the health bar to UIIngameObjectsController.
    /// </summary>
    public void UpdateInfo(Ship target)
	{
		if (Name != null && Name.alpha > 0)
		{
			Name.text = target.Name;
		}

		if (Level != null && Level.alpha > 0)
		{
			Level.text = target.Level.ToString();
		}

        UIIngameObjectsController.UpdateShipInfo(target, Health);
    }

	private void UpdateData()
	{
        if (_provider == null)
        {
            return;
        }

        // Re-synced on every call, so the action widgets appear or vanish as the provider changes.
        ShowActionProgress = _provider.IsActionProgressVisible;

        if (Name.alpha > 0)
        {
            Name.text = _provider.ObjectName;
        }

        if (Level.alpha > 0)
        {
            // Asteroids always show no level, and a level of 0 or less leaves the label empty,
            // e.g. 5 shows "5" and 0 shows nothing.
            int level = (_provider is FreeSpaceAsteroid) ? 0 : _provider.Level;
            if (prevLevel != level)
            {
                Level.text = level > 0 ? level.ToString() : string.Empty;
            }
        }

        if (Health.Visible)
        {
            Health.MinValue = 0;
            // The range is reset on every call; Value is assigned only when it differs from the
            // current one.
            Health.MaxValue = _provider.MaxHealth;
            float health = _provider.Health;
            if (Health.Value != health)
            {
                Health.Value = health;
            }
        }

        if (Action.alpha > 0)
        {
            Action.text = _provider.ActionLabel;
        }

        if (ActionProgressBar.Visible)
        {
            ActionProgressBar.MinValue = 0;
            ActionProgressBar.MaxValue = _provider.MaxActionProgress;
            float actionProgress = _provider.ActionProgress;
            if (ActionProgressBar.Value != actionProgress)
            {
                ActionProgressBar.Value = actionProgress;
            }
        }

        if (TempActionButton != null)
        {
            // On the battle screen the button and its collider are turned off; while it stays
            // visible it copies phase, text and click handler from the free space controller's
            // action button so both act the same.
            if (TempActionButton.Visible && PlayerContext.S.CurrentScreen == GameScreen.Battle)
            {
                TempActionButton.Visible = false;
                tempActionButtonCollision.enabled = false;
            }

            if (TempActionButton.Visible && FreeSpaceModeController.Instance != null)
            {
                TempActionButton.Phase = FreeSpaceModeController.Instance.ActionButton.Phase;
                TempActionButton.SetText(FreeSpaceModeController.Instance.ActionButton.GetText());
                TempActionButton.onClick = FreeSpaceModeController.Instance.ActionButton.onClick;
            }
        }
    }

	public enum ViewType
	{
		FreeSpace,
		Battle
	}

	public interface IDataProvider
	{
		ViewType ViewType { get; }
		string ObjectName { get; }
		int Level { get; }
		float MaxHealth { get; }
		float Health { get; }
		float MaxActionProgress { get; }
		float ActionProgress { get; }
        bool IsActionProgressVisible { get; }
        string ActionLabel { get; }
	}
}
