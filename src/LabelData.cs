using System;
using UnityEngine;

// Token: 0x020000D9 RID: 217
[Serializable]
public class LabelData
{
	// Token: 0x04000674 RID: 1652
	public UILabel label;

	// Token: 0x04000675 RID: 1653
	public FontAlias[] Aliases = new FontAlias[4];

	// Token: 0x04000676 RID: 1654
	public Color[] Colors = new Color[]
	{
		Color.black,
		Color.black,
		Color.black,
		Color.black
	};

	// Token: 0x04000677 RID: 1655
	public Color[] EffectColors = new Color[]
	{
		Color.black,
		Color.black,
		Color.black,
		Color.black
	};
}
