/*
 * Shows the galaxy-map label for one location: a name and station text, a lock icon, a quest count
 * with a row of quest icons, and a warning note with a button. Init stores the location ID and
 * sets the text, the lock and an empty quest display. SetQuestData rebuilds the quest row, and
 * Visible and WarningMode combine so the warning parts appear only when both are on. Quest icon
 * items are pooled: ClearQuestItems unloads their textures and hides them into the cache, and
 * getQuestItem reuses cached items before creating new ones from the prefab loaded in Awake. A
 * click on the warning button passes the location ID on to GalaxyView.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Custom/Galaxy Label")]
[ExecuteInEditMode]
public class UIGalaxyLabel : MonoBehaviour
{
	public UISprite LockIcon;
	public UISprite QuestsIcon;
	public UISprite WarningNote;
	public UILabel ObjectName;
	public UILabel StationName;
	public UILabel QuestsLabel;
	public UITable QuestsTable;
	public UIComplexImageButton WarningButton;
	
	/// <summary>
	/// Indexed by curMaterialIndex, which advances once for each newly created quest item, so the
	/// array needs an entry for every item this label ever creates.
	/// </summary>
	public Material[] ImageMaterials;
	
	
	Transform _transform = null;
	UICache<UIGalaxyLabelQuest> questItemsCache = new UICache<UIGalaxyLabelQuest>();
	BetterList<UIGalaxyLabelQuest> questItemsList = new BetterList<UIGalaxyLabelQuest>(3);
	GameObject questItemPrefab;
	int locationID = -1;
	/// <summary>
	/// The quests table's Y position as read in Awake; SetQuestData offsets from it.
	/// </summary>
	float yDefaultQuestsTablePos;
	int curMaterialIndex = 0;
	bool bWarningMode = false;
	bool bLocked = false;
	bool bVisible = true;

	public Transform cachedTransform
	{
		get
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			return _transform;
		}
	}

	public bool Visible
	{
		set
		{
			bVisible = value;
			// The lock icon also needs the locked flag, and the warning parts also need the
			// warning mode.
			LockIcon.alpha = value && bLocked ? 1.0f : 0.0f;
			QuestsIcon.alpha = value ? 1.0f : 0.0f;
			ObjectName.Visible = value;
			StationName.Visible = value;
			QuestsLabel.alpha = value ? 1.0f : 0.0f;
			WarningNote.alpha = value && WarningMode ? 1.0f : 0.0f;
			WarningButton.Visible = value && WarningMode;

			// Hiding the label sends its quest items back to the cache; showing it again does not
			// rebuild them.
			if (!value)
			{
				ClearQuestItems();
			}
		}
	}

	public bool WarningMode
	{
		get { return bWarningMode; }
		// This shows the warning parts only when the mode is on and the label itself is visible.
		set
		{
			bWarningMode = value;
			WarningNote.alpha = bVisible && bWarningMode ? 1.0f : 0.0f;
			WarningButton.Visible = bVisible && bWarningMode;
		}
	}

	static void destroyQuestItem(UIGalaxyLabelQuest questItem)
	{
		if (questItem != null)
		{
			Object.Destroy(questItem.gameObject);
			questItem = null;
		}
	}
	
	public void Init(int locationID, string name, string stationName, bool bLocked)
	{
		this.locationID = locationID;
		ObjectName.text = name;
		StationName.text = stationName;
		SetLock(bLocked);
		// A zero count hides the quest icon and count text, and a null list leaves the table
		// empty.
		SetQuestData(0, null);
	}
	
	public void SetLock(bool bLocked)
	{
		this.bLocked = bLocked;
		LockIcon.alpha = bLocked ? 1.0f : 0.0f;
	}
	
	public void SetQuestData(int questsCount, List<string> questIconsList)
	{
		QuestsIcon.alpha = questsCount > 0 ? 1.0f : 0.0f;
		QuestsLabel.text = questsCount > 0 ? questsCount.ToString() : string.Empty;

		ClearQuestItems();
		if (questIconsList != null)
		{
			// Because of NGUI we need to correct quests table pos by hand:
			float correctY = yDefaultQuestsTablePos + (StationName.text.Length > 0 ? -StationName.cachedTransform.localScale.y : 0.0f);
			if (correctY % 2 != 0.0f)
			{
				correctY++;
			}
			UITools.RepositionY(QuestsTable.cachedTransform, correctY);
			
			for (int idx = 0; idx < questIconsList.Count; idx++)
			{
				AddQuestItem(questIconsList[idx]);
			}
			// The table must be laid out before its size is read for centering.
			QuestsTable.ForceReposition();

			// Positioning quests table by X:
			float correctX = -Mathf.Round(QuestsTable.TableSize.x * 0.5f);
			UITools.RepositionX(QuestsTable.cachedTransform, correctX);
		}
	}
	
	void Awake()
	{
		// A missing prefab is only logged, but creating new quest items later depends on it.
		questItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Galaxy/GalaxyLabelQuestItem", typeof(GameObject));
		if (questItemPrefab == null)
		{
			Debug.Log("Galaxy label's quest item prefab was not found!");
		}
		yDefaultQuestsTablePos = QuestsTable.cachedTransform.localPosition.y;
		WarningButton.onClick = onWarningButtonClick;
	}
	
	void onWarningButtonClick(UIComplexImageButton button)
	{
		GalaxyView.S.ProcessWarningButtonClick(locationID);
	}
	
	void ClearQuestItems()
	{
		for (int idx = 0; idx < questItemsList.size; idx++)
		{
			UIGalaxyLabelQuest questItem = questItemsList.buffer[idx];
			if (questItem == null) { continue; }
			questItemsCache.AddObject(questItem);
			// The texture is released before pooling because AddQuestItem loads a fresh one when
			// the item is reused.
			UITexturesManager.UnloadTexture(questItem.Image);
			questItem.transform.parent = transform;
			questItem.gameObject.SetActiveRecursively(false);
			questItem.Visible = false;
		}
		questItemsList.Clear();
	}

	UIGalaxyLabelQuest AddQuestItem(string iconName)
	{
		UIGalaxyLabelQuest questItem = getQuestItem(QuestsTable.gameObject);
		// The ship icon folder is tried first; if no texture loads, the persona icon folder is
		// tried instead.
		Texture shipImage = UITexturesManager.LoadTexture(questItem.Image, "Textures/" + UIQuality.GetPath() + "/Icons/Ships/", iconName);
		if (shipImage == null)
		{
			UITexturesManager.LoadTexture(questItem.Image, "Textures/" + UIQuality.GetPath() + "/Icons/Personas/", iconName, "Quest_Unknown_Small", true);
		}
		questItem.Image.MarkAsChangedLite();
		questItemsList.Add(questItem);
		return questItem;
	}

	UIGalaxyLabelQuest getQuestItem(GameObject parent)
	{
		UIGalaxyLabelQuest questItem = null;
		if (questItemsCache.CachedObjectsCount == 0)
		{
			// list is empty, create new data item:
			questItem = UITools.AddUIObject<UIGalaxyLabelQuest>(parent, questItemPrefab);
			Useful.SetLayerRecursively(questItem.gameObject, gameObject.layer);
			questItem.Image.material = ImageMaterials[curMaterialIndex];
			curMaterialIndex++;
		}
		else
		{
			// ClearQuestItems hid cached items and parented them to the label, so here they are
			// moved under the table and shown again.
			questItem = questItemsCache.GetCachedObject();
			questItem.transform.parent = parent.transform;
			questItem.gameObject.SetActiveRecursively(true);
			questItem.Visible = true;
		}
		return questItem;
	}
}
