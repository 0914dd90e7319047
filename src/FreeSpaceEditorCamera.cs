/*
 * Sets up a top-down orthographic view and lets the user pan it by dragging with the right mouse
 * button and zoom it with the scroll wheel. Each zoom step asks FreeSpaceEditor.S to readjust its
 * grid gaps.
 */
using UnityEngine;

public class FreeSpaceEditorCamera : MonoBehaviour
{
	private const float ScrollSpeed = 1.02f;

	public static FreeSpaceEditorCamera S;  // static singleton field

	Vector2 oldMousePos;   
	
	void Start()
	{
		S = this; 
		// Looking straight down -Y means screen x maps to world x and screen y maps to world z,
		// which is what the pan step below relies on.
		camera.transform.rotation = Quaternion.LookRotation(new Vector3(0,-1,0));
		camera.transform.position	= new Vector3(0,100,0);
		camera.orthographic = true;
		camera.orthographicSize = 2000;
	}
	
	
	void Update()
	{
		if(CustomInput.GetMouseButtonDown(1))
		{
			oldMousePos = CustomInput.mousePosition;
		}
		if(CustomInput.GetMouseButton(1))
		{
			Vector2 delta = (Vector2)CustomInput.mousePosition - oldMousePos;
			// orthographicSize is half the view height in world units, so doubling
			// size/pixelHeight gives world units per pixel; for example, size 2000 at 1000 px
			// gives 4.
			float dragGrid = Camera.main.orthographicSize / Camera.main.pixelHeight;
			dragGrid *= 2;
           
			camera.transform.position -= new Vector3(delta.x * dragGrid, 0, delta.y * dragGrid);

			oldMousePos = CustomInput.mousePosition;			
		}

		if(CustomInput.GetAxis("Mouse ScrollWheel") < 0)
		{
			// The power makes zoom exponential, so each notch is a larger step when zoomed out;
			// 2000^1.02 is about 2328, and the opposite branch's power 1/1.02 undoes it exactly.
			camera.orthographicSize = Mathf.Pow(camera.orthographicSize, ScrollSpeed);
			FreeSpaceEditor.S.AdjustGridGaps();
		}
		if(CustomInput.GetAxis("Mouse ScrollWheel") > 0)
		{
			camera.orthographicSize = Mathf.Pow(camera.orthographicSize, 1/ScrollSpeed);
			FreeSpaceEditor.S.AdjustGridGaps();
		}
	}
}
