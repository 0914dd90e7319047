/*
 * On each LateUpdate where Alpha differs from the texture's alpha, copies Alpha, clamped to 0..1,
 * onto the UITexture and moves the texture along X, or else Y, when that field is set. Positions
 * are scaled from a 2048×1536 reference to the working size. An Alpha of -1 turns the component
 * off.
 */
using UnityEngine;

/// <summary>
/// UITransitionTextureAnimator connects to UITexture and animates it
/// </summary>
[RequireComponent(typeof(UITexture))]
[ExecuteInEditMode]
public class UITransitionTextureAnimator : MonoBehaviour
{
	UITexture tex;

	public float Alpha = -1.0f;
	/// <summary>
	/// 3735944000 marks an axis as unset; Reset puts this value back.
	/// </summary>
	public float X = 3735944000.0f;
	public float Y = 3735944000.0f;

	float width, height;

	void Start()
	{
		tex = gameObject.GetComponent<UITexture>();

		if (tex == null)
		{
			Debug.Log("Invalid animation script usage!");
		}

		// Right now these are hardcoded values for Flash aspect ratio.

		width = 2048.0f;
		height = 1536.0f;

		// With pixel-perfect scaling, the root's active size replaces the reference size.
		if (UIRoot.Root.scalingStyle == UIRoot.Scaling.PixelPerfect)
		{
			width = UIRoot.Root.activeWidth;
			height = UIRoot.Root.activeHeight;
		}
	}

	/// <summary>
	/// Applies the current values once before clearing both positions.
	/// </summary>
	public void Reset()
	{
		LateUpdate();
		X = 3735944000.0f;
		Y = 3735944000.0f;
	}

	public void LateUpdate()
	{
		if (tex != null && Alpha != -1.0f)
		{
			// The texture moves only on a frame where the alpha changes. Example: X = 1024 with
			// width 1024 gives 1024 / 2048 × 1024 = 512.
			if (tex.alpha != Alpha)
			{
				tex.alpha = Mathf.Clamp(Alpha, 0.0f, 1.0f);

				if (X != 3735944000.0f)
				{
					UITools.RepositionXY(tex.cachedTransform, X / 2048.0f * width, 0, false);
				}
				else if (Y != 3735944000.0f)
				{
					UITools.RepositionXY(tex.cachedTransform, 0, Y / 1536.0f * height, false);
				}
			}
		}
	}
}
