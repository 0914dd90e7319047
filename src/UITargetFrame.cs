/*
 * Places four corner objects around an owner, each one borrowed through FrameSystem and reused
 * between owners. Init picks a prefab and InitFrames creates the corners once, then sizes the
 * frame from an interaction entry, the first collider or a mesh renderer. tick runs every frame
 * while the frame is shown and sets the corner positions, either from the entry's screen rectangle
 * or from a square facing the camera that is projected into UI space. Hide and Show only switch
 * the corner renderers, so the objects survive for reuse.
 */
using UnityEngine;
using System.Collections.Generic;



/// <summary>
/// TargetFrame - рамка для объекта. Требует наличия коллайдера у объекта, иначе будет использоватся размер модели
/// </summary>
public class UITargetFrame
{
	private InteractionManager.Entry interactionEntry;

	protected 	GameObject 					owner;

	public	FramePrefabController.FrameType		Type		{ get; private set; }

    protected GameObject prefabFrame;
    protected List<UIFrame> frames = new List<UIFrame>();

    protected float sizeFrame;
    private float zOffset;

    public Vector3 topRight;
    public Vector3 topLeft;
    public Vector3 bottomLeft;
    public Vector3 bottomRight;
    public Vector3 posDelta;

	/// <summary>
	/// Set once the corners exist; Hide does nothing until then.
	/// </summary>
	private bool isVisible;

    public void Init( GameObject owner, FramePrefabController.FrameType type )
	{
        this.owner = owner;
		Type = type;
		// Virtual, so UISelectFrame can pick its select prefab before the corners are built.
		prefabFrame = getPrefab();
		InitFrames();

    }

	protected virtual GameObject getPrefab() {
		return FramePrefabController.FramePrefabController.Instance.getPrefabTarget( Type );
	}

	protected void InitFrames ()
	{
		GameObject parent = null;

		// With no FrameSystem object there are no corners, and tick skips its work because frames
		// is empty.
		var n = WindowManager.MainUICamera.transform.parent.FindChild ( "FrameSystem" );
		if ( n == null ) {
			Log.PrintError ( "Child 'FrameSystem' not found! Owner: " + WindowManager.MainUICamera );
			return;
		} else {
			parent = n.gameObject;
		}

		if ( frames.Count == 0 ) {
			var angle = 0.0f;
			// создает 4 угла
			for ( int i = 0; i < 4; i++ ) {
				GameObject	gameObject = Object.Instantiate( prefabFrame ) as GameObject;
				UIFrame		frame = gameObject.AddComponent<UIFrame>();
				gameObject.transform.parent = parent.transform;
				gameObject.transform.position = Vector3.zero;
				gameObject.transform.localScale = Vector3.one * 100f;
				// On the UI layer; tick also tests it to treat an owner as a GUI object.
				gameObject.layer	= WindowManager.GUILayerIndex;

				// The angle is converted from degrees to radians before the call.
				gameObject.transform.RotateAround( new Vector3( 0, 0, 1 ), Mathf.PI / 180 * angle );

				angle += 90;

				frames.Add( frame );
				isVisible = true;
			}
		} else {
			// A reused frame keeps its corners and is shown again with the stored zOffset.
			Show ( zOffset );

		}

		IHasInteraction interactionInterface = Useful.GetInterfaceComponent<IHasInteraction>( owner );

		if ( interactionInterface != null ) {
			interactionEntry = interactionInterface.InteractionEntry;
		} else {
            interactionEntry = null;
            Collider collider = null;
            foreach (var col in owner.GetComponentsInChildren<Collider>())
            {
                collider = col;
                break;
            }
            if (null != collider)
            {
                // индикация кораблей в radar галактической карты. Изменяем радиус корректно, иначе индикация не появится. Не наносим вреда другим машам.
                SphereCollider colliderSp = null;
                // Minimap types switch their sphere collider on only while the bounds are read,
                // then switch it off again.
                if (Type == FramePrefabController.FrameType.MiniMap_Friendly || Type == FramePrefabController.FrameType.MiniMap_Hostile || Type == FramePrefabController.FrameType.MiniMap_Object)
                {
                    colliderSp = collider.GetComponent<SphereCollider>();
                    if (colliderSp != null)
                    {
                        colliderSp.enabled = true;
                    }
                }

                // Half the collider width, with posDelta moving the frame to the bounds centre.
                sizeFrame = collider.bounds.size.x / 2;
                //сдвиг рамки
                posDelta = collider.bounds.center - owner.transform.position;
                if (colliderSp != null)
                {
                    colliderSp.enabled = false;
                }
            }
            else // если не нашли коллайдер - берем размер модели
            {
                var b = owner.GetComponentInChildren<MeshRenderer>();
                if (b == null)
                {
                    Log.PrintError("Cannot get MeshRenderer for '" + owner.name + "'");
                    return;
                }
                var bounds	= b.bounds;
                // Half of the average of width and height, at least 8; e.g. sizes 10 and 6 give 16
                // / 4 = 4, which is raised to 8.
                sizeFrame	= (bounds.size.x + bounds.size.y) / 4;
                // проверка, чтобы рамка не получилась меньше нужного размера
                sizeFrame = Mathf.Max(sizeFrame, 8f);
                posDelta = Vector3.zero;
            }
		}
	}

    /// <summary>
    /// Выключить
    /// </summary>
	public void Hide()
	{
		// Only the renderers are switched off; corners that are null or destroyed are skipped.
		if( !isVisible) return;

		isVisible = false;

		foreach ( var frame in frames ) {
			if ( frame == null || frame.gameObject == null ) continue;
			var renderers = frame.gameObject.GetComponentsInChildren<MeshRenderer>();
			foreach ( var r in renderers ) {
				r.enabled = false;
			}
		}
	}


	/// <summary>
	/// Включить рамку
	/// </summary>
	public void Show(float zOffset)
	{
		isVisible = true;
		this.zOffset = zOffset;
		foreach ( var frame in frames ) {
			var renderers = frame.gameObject.GetComponentsInChildren<MeshRenderer>();
			foreach ( var r in renderers ) {
				r.enabled = true;
				// Alpha and scale are reset on each Show.
				r.material.SetFloat ( "_Alpha", 1f );
				r.transform.localScale = Vector3.one;
			}
		}
        
		// Ticks at once so the corners move before they are drawn.
		tick();
	}

    /// <summary>
    /// Drops the list without destroying the corner objects.
    /// </summary>
    public void Clear() {
        frames.Clear();
    }

	/// <summary>
    /// Сброса ссылки на владельца
    /// </summary>
    public void ResetOwner()
    {
        // With no owner, tick leaves the corners where they are.
        this.owner = null;
	}

	/// <summary>
	/// Обновляет позиции и размеры для рамки. Вызывается каждый кадр, если рамка включена
	/// </summary>
	public virtual void tick()
	{
		if ( owner != null && isVisible && frames.Count > 0 )
		{
			// The entry's rectangle is mapped from 0..1 to -1..1 with x scaled by aspect; e.g.
			// xMax 0.6 at aspect 1.5 gives 0.2 * 1.5 = 0.3.
			if (interactionEntry != null && interactionEntry.GameObject != null) {
				interactionEntry.UpdateObjectRect ();
				var aspectCamera = WindowManager.MainUICamera.camera.aspect;

				topRight = new Vector3(
					(interactionEntry.ObjectRect.xMax * 2 - 1)*aspectCamera,
					2*interactionEntry.ObjectRect.yMax - 1,
					zOffset
				);
				topLeft = new Vector3(
					(interactionEntry.ObjectRect.xMin * 2 - 1)*aspectCamera,
					2*interactionEntry.ObjectRect.yMax - 1,
					zOffset
				);
				bottomLeft = new Vector3(
					(interactionEntry.ObjectRect.xMin * 2 - 1)*aspectCamera,
					2*interactionEntry.ObjectRect.yMin - 1,
					zOffset
				);
				bottomRight = new Vector3(
					(interactionEntry.ObjectRect.xMax * 2 - 1)*aspectCamera,
					2*interactionEntry.ObjectRect.yMin - 1,
					zOffset
				);
			} else {
				var isInGalaxyMode = GalaxyView.IsInGalaxyMode();

				Transform camera;
				// Фрейм для GUI
				if ( owner.layer == WindowManager.GUILayerIndex ) {
					camera = WindowManager.MainUICamera.transform;
				} else {
					camera = isInGalaxyMode ? GalaxyModeController.GalacticCamera.transform : Camera.main.transform;
				}

				var pos = owner.transform.position + posDelta;

				var right = camera.right;
				var up = camera.up;

				// Builds a square facing the camera, its corners sizeFrame along both the right
				// and up axes from the centre.
				topRight    = pos + ( right + up  )	* sizeFrame;
				topLeft     = pos + ( -right + up )	* sizeFrame;
				bottomLeft  = pos + ( -right - up )	* sizeFrame;
				bottomRight = pos + ( right - up  )	* sizeFrame;
				// Трансформим если не GUI
				if ( owner.layer != WindowManager.GUILayerIndex ) {
					var frameCamera = isInGalaxyMode ? GalaxyModeController.GalacticCamera : Camera.main;
					var uiCamera = WindowManager.MainUICamera;
					topRight	= UITools.ProjectWorldPointToUIPosition( topRight,		frameCamera, uiCamera, zOffset );
					topLeft     = UITools.ProjectWorldPointToUIPosition( topLeft,       frameCamera, uiCamera, zOffset );
					bottomLeft  = UITools.ProjectWorldPointToUIPosition( bottomLeft,    frameCamera, uiCamera, zOffset );
					bottomRight = UITools.ProjectWorldPointToUIPosition( bottomRight,   frameCamera, uiCamera, zOffset );
				}
			}
			// The index order matches the rotations given to the corners in InitFrames.
			frames[0].transform.position = topRight;
			frames[1].transform.position = topLeft;
			frames[2].transform.position = bottomLeft;
			frames[3].transform.position = bottomRight;
		}
	}
}
