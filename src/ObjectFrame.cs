/*
 * Gives a game object a target frame, a select frame and an optional indicator, all borrowed from
 * FrameSystem while visible. Show borrows them and Hide hands them back. Deselect may keep the
 * select frame alive until its end animation finishes, and LateUpdate then releases it. The
 * set*Type methods rebuild the frames with another prefab type by hiding and showing again.
 */
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// ObjFrame - Кадр объекта. Состоит из кадра цели и кадра выбора
/// </summary>
public class ObjectFrame : MonoBehaviour {
	private UITargetFrame		targetFrame;
	private UISelectFrame		selectFrame;
	private UIFrameIndicator	indicator;
	private UIFrameIndicator.IDataProvider dataProvider;

	private GameObject	owner;
	private FramePrefabController.FrameType		typeNormal;

	private FramePrefabController.FrameType		type;
	private float		zOffset;
	public	bool		IsSelect			{ get; private set; }
	public	bool		IsVisible			{ get; private set; }
	/// <summary>
	/// Time at which a deselect animation ends and its select frame is due for release;
	/// float.MaxValue means nothing is pending.
	/// </summary>
	private	float		timeToEndAnimForDeselect = float.MaxValue;

	public void Init( GameObject owner, FramePrefabController.FrameType type, float zOffset, UIFrameIndicator.IDataProvider dataProvider ) {
		this.zOffset = zOffset;
		IsVisible = false;
		this.owner = owner;
		typeNormal = type;
		this.type  = type;
		this.dataProvider = dataProvider;
		gameObject.isStatic = true;
	}

    public void changeType(FramePrefabController.FrameType type)
    {
    }
	public UITargetFrame GetTragetFrame() {
		if ( IsSelect ) {
			return selectFrame;
		} else {
			return targetFrame;
		}
	}

	public UIFrameIndicator GetIndicator()
	{
		return indicator;
	}

	public void Select( bool vis ) {

		if ( IsSelect ) return;
		// A select frame still playing its deselect animation is released first, so a fresh one is
		// borrowed below.
		if ( selectFrame != null && timeToEndAnimForDeselect != float.MaxValue ) {
			FrameSystem.Instance.removeSelectFrame(selectFrame);
			selectFrame = null;
		}

		if( indicator != null ) indicator.Selected = true;

		IsSelect = true;
		selectFrame = FrameSystem.Instance.getSelectFrame(owner, type);
		// When vis is false the frame is still borrowed but kept hidden.
		if (vis) {
			selectFrame.Show(zOffset);
			selectFrame.playStart();
		} else {
			selectFrame.Hide ();
		}
		
		timeToEndAnimForDeselect = float.MaxValue;
	}


	public void Deselect(bool bImmediate = false) {
		if (!IsSelect) return;
		IsSelect = false;
		if (selectFrame != null) {
			if (!bImmediate) {
				// The frame stays until the end time returned by playEnd, which LateUpdate then
				// checks.
				timeToEndAnimForDeselect = selectFrame.playEnd();
			} else {
				timeToEndAnimForDeselect = float.MaxValue;
				FrameSystem.Instance.removeSelectFrame(selectFrame);
				selectFrame = null;
			}
		}

		if (indicator != null) indicator.Selected = false;
	}


	public void Show() {
		if (IsVisible) return;

        IsVisible = true;
		targetFrame = FrameSystem.Instance.getTargetFrame(owner,type);
		targetFrame.Show(zOffset);

		// The select frame is replaced and opened on its default animation, without the select
		// intro.
		if( IsSelect )
		{
			FrameSystem.Instance.removeSelectFrame(selectFrame);
			selectFrame = FrameSystem.Instance.getSelectFrame(owner,type);
			selectFrame.Show(zOffset);
			selectFrame.playDefault();
		}

		if( dataProvider != null  )
		{
			indicator = FrameSystem.Instance.getIndicator();
			indicator.Init(type, dataProvider.ViewType, dataProvider);

			indicator.UpdatePosition(targetFrame);
            indicator.Selected = IsSelect;
		}
	}

	public void Hide() {

		// A hidden object with a deselect release still pending gives its select frame back at
		// once.
		if (!IsVisible && timeToEndAnimForDeselect != float.MaxValue && selectFrame != null) {
			FrameSystem.Instance.removeSelectFrame(selectFrame);
			selectFrame = null;
		}
		timeToEndAnimForDeselect = float.MaxValue;

		if (!IsVisible) return;

		IsVisible = false;

		timeToEndAnimForDeselect = float.MaxValue;
		FrameSystem.Instance.removeTargetFrame(targetFrame);
		FrameSystem.Instance.removeSelectFrame(selectFrame);
		FrameSystem.Instance.removeIndicator(indicator);

		targetFrame = null;
		selectFrame = null;
		indicator = null;

	}

	/// <summary>
	/// Hiding before the type change and showing after it means the new frames come from the new
	/// prefab type; a hidden object only records the type.
	/// </summary>
	public void setDestination () {
		bool isVisible = IsVisible;
		if (isVisible) {
			Hide();
		}
		type = FramePrefabController.FrameType.Destination;

		if (isVisible) {
			Show();
		}
	}

	public void setStatic () {
		bool isVisible = IsVisible;
		if (isVisible) {
			Hide();
		}

		type = FramePrefabController.FrameType.Static;
				
		if (isVisible) {
			Show();
		}
	}

	public void setNormal () {
		bool isVisible = IsVisible;
		if (isVisible) {
			Hide();
		}

		type = typeNormal;

		if (isVisible) {
			Show();
		}
	}

	private void LateUpdate () {
		if ( targetFrame != null ) targetFrame.tick();
		if ( selectFrame != null ) selectFrame.tick();

		if( targetFrame != null && indicator != null )
			indicator.UpdatePosition(targetFrame);


		// Once the deselect animation has ended, the select frame goes back to FrameSystem.
		if ( timeToEndAnimForDeselect < SpaceTime.realtimeSinceStartup ) {
			timeToEndAnimForDeselect = float.MaxValue;
			FrameSystem.Instance.removeSelectFrame(selectFrame);
			selectFrame = null;
		}
	}

	private void OnDestroy () {}
}
