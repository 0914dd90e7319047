// Stands in for the NGUI library: UIDrawCall, the batch of one panel's widgets that share a
// material. Nothing is drawn; it keeps the material and, when the panel clips, its clipped copy.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None,
		HardClip,
		AlphaClip,
		SoftClip,
	}

	Material mMat;
	Material mClippedMat;
	Clipping mClipping = Clipping.None;

	public Material material { get { return mMat; } set { mMat = value; UpdateMaterials(); } }

	public Material clippedMaterial { get { return mClippedMat; } }

	public Clipping clipping { get { return mClipping; } set { if (mClipping != value) { mClipping = value; UpdateMaterials(); } } }

	public Vector4 clipRange;
	public Vector2 clipSoftness;
	public int depth;

	// Brings the clipped copy in line with the shared material.
	public void UpdateMaterials()
	{
		if (mMat == null || mClipping == Clipping.None)
		{
			if (mClippedMat != null) Destroy(mClippedMat);
			mClippedMat = null;
			return;
		}
		if (mClippedMat == null) mClippedMat = new Material(mMat);
		else mClippedMat.CopyPropertiesFromMaterial(mMat);
	}

	void OnDestroy()
	{
		if (mClippedMat != null) Destroy(mClippedMat);
	}
}
