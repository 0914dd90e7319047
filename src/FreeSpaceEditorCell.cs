/*
 * Represents one cell of the free-space editor grid with its coordinates and size. It tints its
 * material by enabled state and shows an optional number through a child text object. Init must
 * run before IsEnabled is used, because the setter writes to mat.
 */
using UnityEngine;

public class FreeSpaceEditorCell : MonoBehaviour
{
	public int X { get; set; }
	public int Y { get; set; }
	public float Size { get; set; }
	
	Material mat;

	GameObject text;
	/// <summary>
	/// Starts as null, so Init's assignment of false counts as a change and applies the grey tint.
	/// </summary>
	bool? isEnabled;
	public bool? IsEnabled
	{
		get { return isEnabled; }
		set
		{
			if (isEnabled != value)
			{
				isEnabled = value;
				if (isEnabled == true)
				{
					mat.SetColor("_TintColor", new Color(0, 1, 1, 0.3f));
				}
				else
				{
					mat.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.1f));
				}
			}
        }
	}
	int? number;
	public int? Number
	{
		get { return number; }
		set
		{
			if (number != value)
			{
				if (value == null)
				{
					Destroy(text);
				}
				else
				{
					// The text object is created only when the number goes from null to a value;
					// later values reuse it, and setting null destroys it.
					if (number == null)
					{
                        text = (GameObject)Instantiate(Resources.Load("Prefabs/FSEditorCellText"));
						text.name = "Number";
						text.transform.parent = gameObject.transform;
						text.transform.localPosition = Vector3.zero;
						text.transform.localScale = Vector3.one / 40;
					}
					text.GetComponent<TextMesh>().text = value.ToString();
				}
				number = value;
			}
		}
	}

	public void Init()
	{
		mat = gameObject.GetComponent<MeshRenderer>().material;
		IsEnabled = false;
	}
}
