/*
 * Switches a ship between an off-screen arrow in UIArrows and an on-screen frame in FrameSystem,
 * depending on whether the ship's mesh is visible to a camera. Each instance joins a static
 * registry when it is constructed. Init then supplies the renderer, and tick compares its
 * visibility with IsVisibleArrow and acts only when they differ. EnableArrow turns arrow tracking
 * on or off separately from frames, QuestArrow replaces the arrow type and selects the destination
 * frame style, and enableFrames resets or hides frames for every registered instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class FreeSpaceArrowed {

	//информация о текущем состоянии объекта
	public bool Enable { get; private set; }
	public GameObject Owner { get; private set; }
	/// <summary>
	/// Base arrow type used when QuestArrow is false; RefreshArrow's argument never replaces it, so
	/// later tracking goes back to this value.
	/// </summary>
	ArrowType arrowType;
	public string ShipIconName { get; private set; }
	/// <summary>
	/// True while the ship's mesh is off-camera, meaning the arrow side is active and the frame
	/// hidden.
	/// </summary>
	public bool IsVisibleArrow { get; private set; }
	public bool QuestArrow { get; set; }
	private bool bElite;

	//внутренние переменные
	private Renderer render;

	/// <summary>
	/// Registry used by enableFrames; entries whose Owner has been destroyed compare equal to null
	/// under Unity's rules and are pruned on each construction and each enableFrames call.
	/// </summary>
	static List<FreeSpaceArrowed> listAllObjects = new List<FreeSpaceArrowed>();

	//конструктор
	public FreeSpaceArrowed(GameObject owner, ArrowType at, bool bElite, string shipIconName)
	{
		Owner = owner;
		arrowType = at;
		this.bElite = bElite;
		ShipIconName = shipIconName;
	    Enable = false;
		IsVisibleArrow = false;
		QuestArrow = false;
        listAllObjects.RemoveAll(a => a.Owner == null);
        listAllObjects.Add(this);
	}

	/// <summary>
	/// Until this runs render stays null, so tick does nothing and EnableArrow never starts
	/// tracking.
	/// </summary>
	public void Init(GameObject factoryShip)
	{
		this.render = factoryShip.transform.GetComponentInChildren<MeshRenderer>();
	}

    /// <summary>
    /// Clearing the flag makes the next tick re-run the off-screen branch if the mesh is still
    /// off-camera, which tracks the arrow again.
    /// </summary>
    public void ForceVisibilityUpdate()
    {
        IsVisibleArrow = false;
    }

	//режимы
    public void EnableArrow(bool enable)
    {
        if (Enable == enable)
            return;

		// Returns before Enable changes, so a later call with the same value retries instead of
		// being skipped by the check above.
		if(UIArrows.Instance == null)
		    return;

        Enable = enable;

        if (!Enable)
        {
            UIArrows.Instance.StopTracking(Owner, false);
        }
        else if (render != null && !render.isVisible && IsVisibleArrow)
        {
            // Tracking starts here only if the ship is already off-camera; otherwise tick starts
            // it when the mesh leaves view. A quest arrow overrides the stored type.
            ArrowType type = (ArrowType)(QuestArrow ? ArrowType.QUEST : arrowType);
            UIArrows.Instance.Track(Owner, type, ShipIconName, false, false, bElite, true);
            UIArrows.Instance.SetArrowButtonCallbacks(Owner, clickArrow, doubleClickArrow);
        }
    }

	public void RefreshArrow(ArrowType type)
	{
        // Re-tracks with the new type only when an arrow is already shown; the stored arrowType is
        // left untouched.
        if (UIArrows.Instance.IsTracking(Owner))
        {
            ArrowType type2 = (ArrowType)(QuestArrow ? ArrowType.QUEST : type);
            UIArrows.Instance.StopTracking(Owner, false);
            UIArrows.Instance.Track(Owner, type2, ShipIconName, false, false, bElite, true);
        }
	}

	//проверяем видимость и управляем стрелкой связи
	private void calcTrackAndVisible()
	{
        if (render == null)
            return;
            
		// Each branch flips IsVisibleArrow, so the UI calls run once per change of camera
		// visibility, not on every tick.
		if (!render.isVisible)
		{
			if (!IsVisibleArrow)
			{
				IsVisibleArrow = true;
				if (Enable)
				{
					ArrowType type = (ArrowType)(QuestArrow ? ArrowType.QUEST : arrowType);
					UIArrows.Instance.Track(Owner, type, ShipIconName, false, false, bElite, false);
					UIArrows.Instance.SetArrowButtonCallbacks(Owner, clickArrow, doubleClickArrow);
				}

				// In minimap mode the frame is left as it is.
				if(!FreeSpaceLevel.S.IsInMinimapMode)
					FrameSystem.Instance.Hide(Owner);
			}
		}
        else if (IsVisibleArrow)
        {
            IsVisibleArrow = false;

            if (Enable)
            {
                // Stopping is guarded by Enable because tracking only starts while enabled.
                UIArrows.Instance.StopTracking(Owner, true);
            }

            if (FreeSpaceLevel.S != null && !FreeSpaceLevel.S.IsInMinimapMode)
            {
                FrameSystem.Instance.Show(Owner);

                if (QuestArrow)
                {
                    FrameSystem.Instance.SetDestination(Owner);
                }
                else
                {
                    FrameSystem.Instance.SetNormal(Owner);
                }
            }
        }
	}

	/// <summary>
	/// Reapplies the frame style, for example after QuestArrow changes, but only while the ship is
	/// on-camera and minimap mode is off.
	/// </summary>
	public void recalcFrame()
	{
		if (!FreeSpaceLevel.S.IsInMinimapMode && !IsVisibleArrow)
		{
			if (QuestArrow)
			{
				FrameSystem.Instance.SetDestination(Owner);
			}
			else
			{
				FrameSystem.Instance.SetNormal(Owner);
			}
		}
	}

	public void ReturnArrowType()
	{
	}

	//обработка событий
	public void tick()
	{
		calcTrackAndVisible();
	}

	public bool IsIntersect( FreeSpaceArrowed anotherArrow )
	{
		return UIArrows.Instance.DoObjectsIntersect (Owner, anotherArrow.Owner);
	}

	void clickArrow(UIComplexImageButton button)
	{
		PlayerContext.S.FreeSpacePlayer.OnFrameTap(Owner, false);
	}

	void doubleClickArrow(UIComplexImageButton button)
	{
		PlayerContext.S.FreeSpacePlayer.ActionActivated = true;
	}

    private void OnDestroy()
    {
        listAllObjects.Remove(this);
    }

    /// <summary>
    /// Enabling resets every IsVisibleArrow, so the next tick of an off-camera ship re-tracks its
    /// arrow and hides its frame again; disabling only hides frames.
    /// </summary>
    public static void enableFrames(bool enable)
    {
        listAllObjects.RemoveAll(a => a.Owner == null);
        foreach (FreeSpaceArrowed arrow in listAllObjects)
        {
            if (enable)
            {
                arrow.IsVisibleArrow = false;
                FrameSystem.Instance.Hide(arrow.Owner);
                FrameSystem.Instance.Show(arrow.Owner);

                if (arrow.QuestArrow)
                {
                    FrameSystem.Instance.SetDestination(arrow.Owner);
                }
                else
                {
                    FrameSystem.Instance.SetNormal(arrow.Owner);
                }
            }
            else
            {
                FrameSystem.Instance.Hide(arrow.Owner);
            }
        }
    }
}
