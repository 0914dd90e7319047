/*
 * Copies the public Alpha to the sibling UITexture every LateUpdate, clamped to 0..1; the value -1
 * leaves the texture's alpha untouched.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
[ExecuteInEditMode]
[AddComponentMenu("NGUI/Animation/UITexture Animator")]
public class UITextureAlphaAnimator : MonoBehaviour
{
	public float Alpha = -1f;

	private UITexture tex;


	private void Start()
	{
		tex = GetComponent<UITexture>();
		if (tex == null)
			Debug.Log("Invalid animation script usage!");
	}

	public void LateUpdate()
	{
		if (tex != null && Alpha != -1f && tex.alpha != Alpha)
			tex.alpha = Mathf.Clamp(Alpha, 0f, 1f);
	}
}
