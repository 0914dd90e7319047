/*
 * Writes Alpha to the "_Alpha" shader property of every listed renderer through one shared
 * property block. It writes only on frames where Alpha changed, and it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FrameAlphaAnimator : MonoBehaviour {
	public float Alpha;

	public MeshRenderer[] meshRenderers;

	protected MaterialPropertyBlock materialPropertyBlock;

	protected int alphaTagID;

	private float oldAlpha = -1f;

	private void Awake() {
		materialPropertyBlock = new MaterialPropertyBlock();
		alphaTagID = Shader.PropertyToID("_Alpha");
	}

	/// <summary>
	/// Virtual so that subclasses can call this first and then reuse materialPropertyBlock for
	/// their own renderers.
	/// </summary>
	protected virtual void LateUpdate() {
		if (Alpha != oldAlpha) {
			materialPropertyBlock.Clear();
			materialPropertyBlock.AddFloat(alphaTagID, Alpha);
			for (int i = 0; i < meshRenderers.Length; i++) {
				meshRenderers[i].SetPropertyBlock(materialPropertyBlock);
			}
			oldAlpha = Alpha;
		}
	}
}
