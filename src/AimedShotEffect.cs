/*
 * Places four corner effects on a target's UI frame and keeps them there every frame. PlayEffect
 * instantiates the four prefabs that Preload put into statics and parents them under the
 * FrameSystem node beside the main UI camera. It places them once, and Update then copies the
 * frame's four corner points onto them. When FrameSystem stops returning a frame for the target,
 * StopEffect destroys the corners and this component.
 */
using UnityEngine;
//------------------------------------------------------------------------------------
public class AimedShotEffect : MonoBehaviour {
#region Пул ресурсов
	static GameObject prefabEffect1;
	static GameObject prefabEffect2;
	static GameObject prefabEffect3;
	static GameObject prefabEffect4;

	static string nameEffect1 = "Prefabs/FX/Ability/AimedShot/FX_Abi_AimedShot_Target1";
	static string nameEffect2 = "Prefabs/FX/Ability/AimedShot/FX_Abi_AimedShot_Target2";
	static string nameEffect3 = "Prefabs/FX/Ability/AimedShot/FX_Abi_AimedShot_Target3";
	static string nameEffect4 = "Prefabs/FX/Ability/AimedShot/FX_Abi_AimedShot_Target4";

	public static void Preload(){
		prefabEffect1 = Resources.Load(nameEffect1) as GameObject;
		prefabEffect2 = Resources.Load(nameEffect2) as GameObject;
		prefabEffect3 = Resources.Load(nameEffect3) as GameObject;
		prefabEffect4 = Resources.Load(nameEffect4) as GameObject;
	}
#endregion
	GameObject effect1;
	GameObject effect2;
	GameObject effect3;
	GameObject effect4;

	GameObject targetObject;
    Material originalMaterial;
    MeshRenderer meshRenderer;

	//------------------------------------------------------------------------------------
	// Use this for initialization
	void Start () {
	
	}
	// Update is called once per frame
	void Update () {
		updatePosEffects();
	}

	void updatePosEffects(){
		// The frame is fetched again on every call, so a target that loses its frame ends the
		// effect within one Update.
		UITargetFrame frame = FrameSystem.Instance.GetFrame(targetObject);
		if (frame != null) {
			effect1.transform.position = frame.topLeft;
			effect2.transform.position = frame.topRight;
			effect3.transform.position = frame.bottomLeft;
			effect4.transform.position = frame.bottomRight;
		} else {
			StopEffect();
		}
	}

	public void StopEffect(){
        if (targetObject != null && meshRenderer != null)
        {
            meshRenderer.material = originalMaterial;
        }
        Destroy(effect1);
		Destroy(effect2);
		Destroy(effect3);
		Destroy(effect4);
		
		// Only the four corners and this component are destroyed; the target object stays.
		Destroy(this);
    }

	public void PlayEffect(GameObject target){
		targetObject = target;

		// FrameSystem is searched among the children of the UI camera's parent. If it is missing,
		// the method logs and returns before any corner is created.
		Transform mainFrameSystem = WindowManager.MainUICamera.transform.parent.FindChild("FrameSystem");
		if (mainFrameSystem == null) {
			Log.PrintError("Child 'FrameSystem' not found! Owner: " + WindowManager.MainUICamera);
			return;
		}

		effect1 = Instantiate(prefabEffect1) as GameObject;
		effect2 = Instantiate(prefabEffect2) as GameObject;
		effect3 = Instantiate(prefabEffect3) as GameObject;
		effect4 = Instantiate(prefabEffect4) as GameObject;
		
		// Scaled by 100 and put on the UI layer so the corners render at UI scale under the UI camera.
		Vector3 eScale = Vector3.one * 100f;
		effect1.transform.parent = mainFrameSystem;
		effect1.transform.localScale = eScale;
		effect1.layer = WindowManager.GUILayerIndex;
		effect2.transform.parent = mainFrameSystem;
		effect2.transform.localScale = eScale;
		effect2.layer = WindowManager.GUILayerIndex;
		effect3.transform.parent = mainFrameSystem;
		effect3.transform.localScale = eScale;
		effect3.layer = WindowManager.GUILayerIndex;
		effect4.transform.parent = mainFrameSystem;
		effect4.transform.localScale = eScale;
		effect4.layer = WindowManager.GUILayerIndex;

		// Placing the corners now means they don't spend a frame at the prefab's default position
		// before Update first runs.
		updatePosEffects();

		VisualShip visualShipTarget = targetObject.GetComponent<VisualShip>();
		ShipParams modelTarget = visualShipTarget.Model.GetComponentInChildren<ShipParams>();
	}
}
