/*
 * Keeps one lazily created arrow effect under the main UI camera; ShowArrow moves it beside a
 * target object and HideArrow switches it off. State lives in statics: whether the arrow is shown,
 * whether it is idle, the current target, and the effect size measured once from the spawned
 * effect's collider. ShowArrow spawns the effect on first use, enables the controller's camera,
 * then positions and rotates the placeholder. HideArrow disables the placeholder and the camera
 * again.
 */
using UnityEngine;

// Эмуляция tutorial'а. Позволяет отображать стрелочку в указанном месте.
// Предназначено для stand alone объектов, так как располагается на своей вьюпорт-камере.
[ExecuteInEditMode()]
public class ArrowController : MonoBehaviour
{
	#region components
	/// <summary>
	/// Effect spawn placeholder.
	/// </summary>
	public GameObject EffectPlaceholder;
    #endregion

    #region properties
    private static ArrowController instance = null;

	private static bool bVisibleArrow = false;

	private static Vector2 effectSize = Vector2.zero;

	private static ArrowController Instance
	{
		get
		{
			// The prefab is loaded on first access; if it is missing, the property logs and
			// returns null, and the next access tries again.
			if ( instance == null )
			{
				GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Common/ArrowController", typeof(GameObject));

				if ( prefab == null )
				{
					Log.Print("Failed to load arrow controller UI prefab!!!");
					return null;
				}

				instance = UITools.AddUIObject<ArrowController>(WindowManager.MainUICamera.gameObject, prefab);
			}
			return instance;
		}
	}

	public static bool Visible { get { return bVisibleArrow; } }
    public static bool IsIdleArrow { get; private set; }
    public static GameObject CurrentTarget { get; private set; }

	/// <summary>
	/// Null unless the arrow is currently visible.
	/// </summary>
	public static UICamera OverlayCamera
	{
		get { return (Instance != null && bVisibleArrow)? Instance.GetComponent<UICamera>() : null; }
	}
	#endregion

	#region interface
	/// <summary>
	/// Показывает стрелку возле указанного объекта.
	/// </summary>
	/// <param name="direction">Сторона объекта, с которой отображается стрелка.</param>
	/// <param name="offset">Отступ в процентах (0..100) от размеров объекта, смещающий стрелку к объекту.</param>
    public static void ShowArrow(GameObject obj, TutorialArrowDirections direction, int offsetInPercents = 0, bool isIdleArrow = false)
    {
		// Out-of-range offsets are clamped after a warning, so 150 becomes 100 and -5 becomes 0.
		if ( offsetInPercents < 0 || offsetInPercents > 100 )
		{
			Log.PrintWarning("Offset " + offsetInPercents + " is invalid - it should be in range 0..100!");
			offsetInPercents = Mathf.Clamp(offsetInPercents, 0, 100);
		}

        Log.Info(Log.Subsystems.Interface, "ArrowController.ShowArrow: " + Useful.GameObjectToString(obj));

        CurrentTarget = obj;

		Vector2 size = Vector2.zero;
		Vector2 objPos = TutorialController.GetObjectPos(obj, out size);
		
		// The effect is spawned only once; after HideArrow it stays as a child and is just
		// reactivated.
		if ( Instance.EffectPlaceholder.transform.childCount == 0 )
			UITools.SpawnUIEffect("Prefabs/FX/Interface/Helper/FX_Arrow", Instance.EffectPlaceholder);
		
		Instance.EffectPlaceholder.SetActiveRecursively(true);
        UITools.SetCameraState(Instance.GetComponent<UICamera>(), true);

		// Measured once from the collider of the placeholder's first grandchild, scaled by that
		// object's local scale, then cached for all later arrows.
		if ( effectSize == Vector2.zero )
		{
			Transform FX_Arrow = Instance.EffectPlaceholder.transform.GetChild(0).GetChild(0);
			BoxCollider BC = FX_Arrow.GetComponent<BoxCollider>();
			effectSize = new Vector2(BC.size.x * FX_Arrow.localScale.x, BC.size.y * FX_Arrow.localScale.y);
		}

		float angle = 0f;
		float shiftX = 0f;
		float shiftY = 0f;

		float offsetShiftX = (offsetInPercents == 0)? 0f : size.x * ((float)offsetInPercents / 100f);
		float offsetShiftY = (offsetInPercents == 0)? 0f : size.y * ((float)offsetInPercents / 100f);

		// The arrow's centre moves from the object's centre by half the object plus half the
		// arrow, less the offset. For Left with object width 200, arrow width 40 and offset 25,
		// offsetShiftX is 50, so x moves left by 120 - 50 = 70. Each side sets its own rotation of
		// 0, 180, 270 or 90 degrees; any other direction leaves the position and angle unchanged.
		switch ( direction )
		{
			case TutorialArrowDirections.Left:
				objPos.x -= ((size.x + effectSize.x) * 0.5f) - offsetShiftX;
				shiftX -= effectSize.x * 0.5f;
				angle = 0f;
			break;

			case TutorialArrowDirections.Right:
                objPos.x += ((size.x + effectSize.x) * 0.5f) - offsetShiftX;
				shiftX += effectSize.x * 0.5f;
				angle = 180f;
			break;

			case TutorialArrowDirections.Top:
                objPos.y += ((size.y + effectSize.y) * 0.5f) - offsetShiftY;
				shiftY += effectSize.y * 0.5f;
				angle = 270f;
			break;

			case TutorialArrowDirections.Bottom:
                objPos.y -= ((size.y + effectSize.y) * 0.5f) - offsetShiftY;
				shiftY -= effectSize.y * 0.5f;
				angle = 90f;
			break;
		}

		UITools.RepositionXY(Instance.EffectPlaceholder.transform, objPos.x, objPos.y, true);
		UITools.SetRotationZ(Instance.EffectPlaceholder.transform, angle);
        
		bVisibleArrow = true;
        IsIdleArrow = isIdleArrow;
	}

	/// <summary>
	/// Скрывает стрелку.
	/// </summary>
	public static void HideArrow()
	{
        CurrentTarget = null;

		Instance.EffectPlaceholder.SetActiveRecursively(false);
        UITools.SetCameraState(Instance.GetComponent<UICamera>(), false);
        
		bVisibleArrow = false;
	}
	#endregion

	#region unity events
	/// <summary>
	/// Event.Awake
	/// </summary>
	private void Awake()
	{
		UIAnchor Anchor = GetComponent<UIAnchor>();
		Anchor.UpdateAndDeactivate();
	}
	#endregion
}
