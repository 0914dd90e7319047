/*
 * Drives up to four renderers with independent alphas. Renderer i gets Alpha i written to its
 * "_Alpha" shader property. The write happens only when the value differs from the last one
 * written, so unchanged alphas trigger no property block update.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ExtendedFrameAlphaAnimator : MonoBehaviour {
	public float Alpha0;

	public float Alpha1;

	public float Alpha2;

	public float Alpha3;

	public MeshRenderer[] meshRenderers;

	protected MaterialPropertyBlock materialPropertyBlock;

	protected int alphaTagID;

	private float oldAlpha0;

	private float oldAlpha1;

	private float oldAlpha2;

	private float oldAlpha3;

	private void Awake() {
		materialPropertyBlock = new MaterialPropertyBlock();
		alphaTagID = Shader.PropertyToID("_Alpha");
		// -1 marks each alpha as never written, so the first LateUpdate applies every value unless
		// that value is itself -1.
		oldAlpha0 = -1f;
		oldAlpha1 = -1f;
		oldAlpha2 = -1f;
		oldAlpha3 = -1f;
	}

	private void LateUpdate() {
		for (int i = 0; i < meshRenderers.Length; i++) {
			// Indexes above 3 match no case, so a fifth or later renderer is never touched. With
			// fewer than four renderers, the extra alphas are never applied.
			switch (i) {
			case 0:
				if (Alpha0 != oldAlpha0) {
					materialPropertyBlock.Clear();
					materialPropertyBlock.AddFloat(alphaTagID, Alpha0);
					meshRenderers[i].SetPropertyBlock(materialPropertyBlock);
					oldAlpha0 = Alpha0;
				}
				break;
			case 1:
				if (Alpha1 != oldAlpha1) {
					materialPropertyBlock.Clear();
					materialPropertyBlock.AddFloat(alphaTagID, Alpha1);
					meshRenderers[i].SetPropertyBlock(materialPropertyBlock);
					oldAlpha1 = Alpha1;
				}
				break;
			case 2:
				if (Alpha2 != oldAlpha2) {
					materialPropertyBlock.Clear();
					materialPropertyBlock.AddFloat(alphaTagID, Alpha2);
					meshRenderers[i].SetPropertyBlock(materialPropertyBlock);
					oldAlpha2 = Alpha2;
				}
				break;
			case 3:
				if (Alpha3 != oldAlpha3) {
					materialPropertyBlock.Clear();
					materialPropertyBlock.AddFloat(alphaTagID, Alpha3);
					meshRenderers[i].SetPropertyBlock(materialPropertyBlock);
					oldAlpha3 = Alpha3;
				}
				break;
			}
		}
	}
}
