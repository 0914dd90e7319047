/*
 * Adds HelperAlpha for a set of helper renderers. It is applied after the base classes have set
 * their own alphas, and it reuses the same property block.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ArrowedFrameAlphaAnimator : BackgroundFrameAlphaAnimator {
	public float HelperAlpha;

	public MeshRenderer[] helperMeshRenderers;

	private float oldHelperAlpha = -1f;

	protected override void LateUpdate() {
		base.LateUpdate();
		// Like the base alphas, this is written only when the value changes.
		if (HelperAlpha != oldHelperAlpha && helperMeshRenderers.Length > 0) {
			materialPropertyBlock.Clear();
			materialPropertyBlock.AddFloat(alphaTagID, HelperAlpha);
			for (int i = 0; i < helperMeshRenderers.Length; i++) {
				helperMeshRenderers[i].SetPropertyBlock(materialPropertyBlock);
			}
			oldHelperAlpha = HelperAlpha;
		}
	}
}
