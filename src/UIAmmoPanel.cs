/*
 * Builds a battle ammo panel from prefabs, reusing hidden panels and slot buttons through two
 * static UICache pools. Show loads the item prefab once, takes a pooled panel or instantiates one
 * under the parent, and fills its table with one slot button per TempItem. It then lays out the
 * table and stretches the background to the table width. Hide returns the slots and the panel to
 * the pools, and ClearCache destroys everything pooled and unloads unused assets.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("NGUI/Custom/Ammo Panel")]
[ExecuteInEditMode]
public class UIAmmoPanel : MonoBehaviour
{
  private const string AmmoPanelPrefabsPath = "Prefabs/UI/Battle/";

  /// <summary>
  /// Loaded on the first Show and kept for every later panel.
  /// </summary>
  private static GameObject itemPrefab = null;
  private static UICache<UIAmmoPanel> cache = new UICache<UIAmmoPanel>();
  private static UICache<UISlotButton> itemsCache = new UICache<UISlotButton>();

  /// <summary>
  /// Slots this panel currently shows; Hide moves them into itemsCache.
  /// </summary>
  private List<UISlotButton> items = new List<UISlotButton>();

  public void Hide()
  {
    for(int i = 0; i < items.Count; i++)
    {
      UISlotButton item = items[i];
      NGUITools.SetActive(item.gameObject, false);
      // The deactivated slot keeps its current parent until a later Show reparents it.
      itemsCache.AddObject(item);
    }
    items.Clear();

    gameObject.active = false;
    cache.AddObject(this);
  }

  static internal void destroyPanelItem(UISlotButton slotButton)
  {
    Destroy(slotButton.gameObject);
  }

  static internal void destroyPanel(UIAmmoPanel panel)
  {
    Destroy(panel.gameObject);
  }

  public static void ClearCache()
  {
    itemsCache.Clear(destroyPanelItem);
    cache.Clear(destroyPanel);
    // Runs after the pooled objects are destroyed, so assets that only they used can be freed.
    Resources.UnloadUnusedAssets();
  }

  public struct TempItem
  {
    public string spriteName;
    public int ammount;
  }

  public static UIAmmoPanel Show(GameObject parent, List<TempItem> itemsList, UIEventListener.VoidDelegate itemClickDelegate)
  {
    if (parent == null)
    {
      Debug.Log("Failed to show panel - invalid data!");
      return null;
    }

    if (itemPrefab == null)
    {
      itemPrefab = Resources.Load(AmmoPanelPrefabsPath + "Item", typeof(GameObject)) as GameObject;
    }

    if (itemPrefab == null)
    {
      Debug.Log("Failed to load ammo panel items prefab: " + AmmoPanelPrefabsPath + "Item!");
      return null;
    }
    
    UIAmmoPanel panel = null;
    // Example: after one Hide the panel pool holds one entry, so the next Show reuses that panel
    // instead of loading the prefab.
    if (cache.CachedObjectsCount == 0)
    {
      GameObject panelPrefab = Resources.Load(AmmoPanelPrefabsPath + "AmmoPanel", typeof(GameObject)) as GameObject;
      if (panelPrefab == null)
      {
        Debug.Log("Failed to load ammo panel prefab: " + AmmoPanelPrefabsPath + "AmmoPanel!");
        return null;
      }
      
      GameObject panelGO = NGUITools.AddChild(parent, panelPrefab);
      panel = panelGO.GetComponent<UIAmmoPanel>();
    }
    else
    {
      panel = cache.GetCachedObject();
      panel.gameObject.active = true;
      NGUITools.ReParent(panel.gameObject, parent);
    }

    UISlicedSprite bgSprite = panel.GetComponentInChildren<UISlicedSprite>();
    UITable table = panel.GetComponentInChildren<UITable>();

    if (table == null)
    {
      Debug.Log("Failed to show panel - invalid panel prefab!");
      // Hide also returns this panel to the pool.
      panel.Hide();
      return null;
    }

    for (int i = 0; i < itemsList.Count; i++)
    {
      TempItem newItem = itemsList[i];

      UISlotButton slotButton = null;
      if (itemsCache.CachedObjectsCount == 0)
      {
        GameObject itemGO = NGUITools.AddChild(table.gameObject, itemPrefab);
        slotButton = itemGO.GetComponent<UISlotButton>();
      }
      else
      {
        slotButton = itemsCache.GetCachedObject();
        NGUITools.SetActive(slotButton.gameObject, true);
        NGUITools.ReParent(slotButton.gameObject, table.gameObject);
      }
      // Tracked so that Hide can return the slot to the pool.
      panel.items.Add(slotButton);

      slotButton.Disabled = false;
      UITools.SetScale(slotButton.transform, 2f, 2f, 2f);

      slotButton.IconSprite = newItem.spriteName;
      // The count is shown as plain text; 12 becomes "12".
      slotButton.Value = "" + newItem.ammount;

      UIEventListener listener = UIEventListener.Get(slotButton.gameObject);
      listener.onClick = itemClickDelegate;
    }
    // The table is laid out before TableSize is read for the background width.
    table.ForceReposition();

    if (bgSprite != null)
    {
      UITools.SetScale(bgSprite.transform, table.TableSize.x, bgSprite.transform.localScale.y, bgSprite.transform.localScale.z);
    }

    return panel;
  }

}
