/*
 * Builds a list of feature rows inside FeaturesTable, reusing hidden rows from a cache before
 * instantiating new ones from a prefab. AddFeature and AddTextBlock both take a row through
 * getFeatureObject and record it in featuresList. ClearFeatures moves every recorded row into the
 * cache, hides it and adds it to the table's exception list, while ClearCache does the same and
 * then destroys the cached rows. RealignFeatures forces the table to reposition its rows.
 */
using UnityEngine;
using Extensions = Newtonsoft.Json.Linq.Extensions;

public class UIFeaturesPanel : UIBasePanel
{
	public float SeparatorHeight = 60f;
	public UITable FeaturesTable;
	public UILabel RequirementsLabel;
	
	/// <summary>
	/// Loaded in Awake from GetFeaturePrefabPath or replaced through PrefabOverride; a failed load
	/// leaves it null and only logs a message.
	/// </summary>
	private GameObject featurePrefab;
	/// <summary>
	/// Used only to name rows; ClearFeatures resets it to 0, so names restart at Feature 0.
	/// </summary>
	private int featureIndex;
	
	private UICache<UIEquipmentFeature> featuresCache = new UICache<UIEquipmentFeature>();
	private BetterList<UIEquipmentFeature> featuresList = new BetterList<UIEquipmentFeature>();

	public string PrefabOverride
	{
		set
		{
			featurePrefab = (GameObject)Resources.Load(value, typeof (GameObject));
			if (featurePrefab == null)
			{
				Debug.Log("Failed to load custom features panel prefab!");
				return;
			}
		}
	}

	protected virtual string GetFeaturePrefabPath()
	{
		return "Prefabs/UI/Common/EquipmentFeature";
	}

	protected override void Awake()
	{
		base.Awake();

		// Loading prefab
		featurePrefab = (GameObject)Resources.Load(GetFeaturePrefabPath(), typeof (GameObject));
		if (featurePrefab == null)
		{
			Debug.Log("Failed to load features panel prefab!");
			return;
		}
	}
	
	private void destroyFeatureObject(UIEquipmentFeature feature)
	{
		if (feature != null)
		{
			Destroy(feature.gameObject);
			feature = null;
		}
	}

	public void ClearCache()
	{
		ClearFeatures();
		featuresCache.Clear(destroyFeatureObject);
	}

	public virtual void ClearFeatures()
	{
		featureIndex = 0;

		if (RequirementsLabel != null)
		{
			RequirementsLabel.text = string.Empty;
		}
		for (int i = 0; i < featuresList.size; ++i)
		{
			var feature = featuresList.buffer[i];

			// Invalid feature
			if (feature == null)
				continue;

			// Cached rows go on the table's exception list here and come off it in
			// getFeatureObject when they are reused.
			FeaturesTable.ExceptionsList.Add(feature.cachedTransform);
			feature.name = "Feature Cache";
			featuresCache.AddObject(feature);
			feature.Visible = false;
		}
		
		featuresList.Clear();
	}

	public UIEquipmentFeature AddFeature(UIEquipmentFeature.FeatureValueType valueType)
	{
		var feature = getFeatureObject(FeaturesTable.gameObject);
		
		featuresList.Add(feature);

		feature.ValueType = valueType;
		if (feature.TextBlock != null)
		{
			feature.TextBlock.text = string.Empty;
		}

		return feature;
	}
	
	public void AddRequirement(string text)
	{
		if (RequirementsLabel != null)
		{
			RequirementsLabel.text = text;
		}
	}

	public UIEquipmentFeature AddTextBlock(string text, bool bExtend = false)
	{
		var feature = getFeatureObject(FeaturesTable.gameObject);
		// A row without a TextBlock yields null and is not added to featuresList.
		if (feature.TextBlock == null)
		{
			return null;
		}
		
		featuresList.Add(feature);
		
		feature.ValueType = UIEquipmentFeature.FeatureValueType.DEFAULT;

		// Extended blocks allow 6 lines and others allow 4.
		feature.TextBlock.maxLineCount = bExtend ? 6 : 4;
		feature.TextBlock.text = text;

		feature.Name = string.Empty;
		feature.Value = string.Empty;
		
		return feature;
	}

	public void RealignFeatures()
	{
		FeaturesTable.ForceReposition();
	}

	private UIEquipmentFeature getFeatureObject(GameObject parent)
	{
		UIEquipmentFeature feature = null;

		if (featuresCache.CachedObjectsCount == 0)
		{
			var go = NGUITools.AddChild(parent, featurePrefab);
			feature = go.GetComponent<UIEquipmentFeature>();
			// New rows take this panel's layer on every child object.
			Useful.SetLayerRecursively(feature.gameObject, gameObject.layer);
		}
		else
		{
			// A reused row is shown again and leaves the exception list, so the table handles it
			// like a new row.
			feature = featuresCache.GetCachedObject();
			FeaturesTable.ExceptionsList.Remove(feature.cachedTransform);
			feature.Visible = true;
		}

		feature.name = "Feature " + featureIndex;
		featureIndex++;

		return feature;
	}
}
