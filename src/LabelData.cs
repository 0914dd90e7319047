/*
 * Serializable style for one UILabel: four font aliases, four colors and four effect colors, with
 * the colors starting black.
 */
using System;
using UnityEngine;

[Serializable]
public class LabelData
{
	public UILabel label;

	public FontAlias[] Aliases = new FontAlias[4];

	public Color[] Colors = new Color[]
	{
		Color.black,
		Color.black,
		Color.black,
		Color.black
	};

	public Color[] EffectColors = new Color[]
	{
		Color.black,
		Color.black,
		Color.black,
		Color.black
	};
}
