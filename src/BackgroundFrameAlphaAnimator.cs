/*
 * Adds a separate BackgroundAlpha for one background renderer. It is applied after the base frame
 * alpha, and only on frames where it changed.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundFrameAlphaAnimator : FrameAlphaAnimator {
	public float BackgroundAlpha;

	public MeshRenderer backgroundMeshRenderer;

	/// <summary>
	/// The -1 makes the first LateUpdate write the value unless BackgroundAlpha is itself -1.
	/// </summary>
	private float oldBackgroundAlpha = -1f;

	protected override void LateUpdate() {
		base.LateUpdate();
		if (BackgroundAlpha != oldBackgroundAlpha && backgroundMeshRenderer != null) {
			materialPropertyBlock.Clear();
			materialPropertyBlock.AddFloat(alphaTagID, BackgroundAlpha);
			backgroundMeshRenderer.SetPropertyBlock(materialPropertyBlock);
			oldBackgroundAlpha = BackgroundAlpha;
		}
	}
}
