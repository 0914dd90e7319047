/*
 * Holds sprite-name lists and label styles for a button phase, and can copy them. Clone builds a
 * fresh instance and appends every sprite name into its empty lists. It rebuilds each LabelData
 * with the same label assigned and its alias and color arrays copied slot by slot, so the new
 * lists and arrays can be edited without touching the sample.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ButtonPhaseData
{
	public static ButtonPhaseData Clone(ButtonPhaseData sample)
	{
		ButtonPhaseData result = new ButtonPhaseData();
		ButtonPhaseData.copyList(ref sample.normalSpriteNames, ref result.normalSpriteNames);
		ButtonPhaseData.copyList(ref sample.pushedSpriteNames, ref result.pushedSpriteNames);
		ButtonPhaseData.copyList(ref sample.disabledSpriteNames, ref result.disabledSpriteNames);
		ButtonPhaseData.copyList(ref sample.customSpriteNames, ref result.customSpriteNames);
		ButtonPhaseData.copyList(ref sample.additionalCustomSpriteNames, ref result.additionalCustomSpriteNames);
		ButtonPhaseData.copyLabels(ref sample.labels, ref result.labels);
		return result;
	}

	/// <summary>
	/// Appends rather than replaces, so destination keeps anything it already held; Clone passes
	/// the new instance's empty list.
	/// </summary>
	private static void copyLabels(ref List<LabelData> source, ref List<LabelData> destination)
	{
		for (int i = 0; i < source.Count; i++)
		{
			LabelData sourceLabel = source[i];
			LabelData copy = new LabelData();
			copy.label = sourceLabel.label;
			ButtonPhaseData.copyAliases(ref sourceLabel.Aliases, ref copy.Aliases);
			ButtonPhaseData.copyColors(ref sourceLabel.Colors, ref copy.Colors);
			ButtonPhaseData.copyColors(ref sourceLabel.EffectColors, ref copy.EffectColors);
			destination.Add(copy);
		}
	}

	private static void copyList(ref List<string> source, ref List<string> destination)
	{
		for (int i = 0; i < source.Count; i++)
		{
			destination.Add(source[i]);
		}
	}

	/// <summary>
	/// Writes into the existing destination array by index, so destination must be at least as long
	/// as source; a new LabelData gives four slots for aliases and for each color array.
	/// </summary>
	private static void copyAliases(ref FontAlias[] source, ref FontAlias[] destination)
	{
		for (int i = 0; i < source.Length; i++)
		{
			destination[i] = source[i];
		}
	}

	private static void copyColors(ref Color[] source, ref Color[] destination)
	{
		for (int i = 0; i < source.Length; i++)
		{
			destination[i] = source[i];
		}
	}

	public List<string> normalSpriteNames = new List<string>(0);

	public List<string> pushedSpriteNames = new List<string>(0);

	public List<string> disabledSpriteNames = new List<string>(0);

	public List<string> customSpriteNames = new List<string>(0);

	public List<string> additionalCustomSpriteNames = new List<string>(0);

	public List<LabelData> labels = new List<LabelData>(0);
}
