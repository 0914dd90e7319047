/*
 * Keeps a health indicator over a world object: Set stores the object and shows child widgets only
 * when it is non-null, and UpdatePosition projects it from the main camera into UI space, adds
 * Offset and rounds to whole units.
 */
using UnityEngine;

public class UIIndicator : MonoBehaviour
{
	private GameObject go;
	
	public UICustomProgressBar Health;

	public Vector2 Offset = Vector2.zero;

	public void Set(GameObject go)
	{
		this.go = go;
		UITools.ForEachWidget(transform, changeChildrenVisibility);
	}

	public void UpdatePosition()
	{
		if (go == null)
		{
			return;
		}

		transform.position = UITools.ProjectWorldPointToUIPosition(go.transform.position, Camera.main, WindowManager.MainUICamera);
        transform.localPosition = new Vector3(Mathf.Round(transform.localPosition.x + Offset.x), Mathf.Round(transform.localPosition.y + Offset.y), 0f);
	}

	public void UpdateInfo(Ship target)
	{
        UIIngameObjectsController.UpdateShipInfo(target, Health);
    }

	private void changeChildrenVisibility(UIWidget widget)
	{
		widget.Visible = go != null;
	}
}
