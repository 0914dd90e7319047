/*
 * Switches a UISprite between a default and a selected sprite name as Selected changes, resizing
 * it to the sprite's pixel size each time; if no target is assigned, it uses the first UISprite
 * among its children.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Selectable Sprite")]
public class UISelectableSprite : MonoBehaviour
{
    public UISprite target;

    public string defaultSprite;
    public string selectedSprite;

    private bool bSelected;

    public bool Selected
    {
        get
        {
            return bSelected;
        }
        set
        {
            // While no target is set, the change is ignored and the flag keeps its old value.
            if (target != null && bSelected != value)
            {
                bSelected = value;
                target.spriteName = bSelected ? selectedSprite : defaultSprite;
                target.MakePixelPerfect();
            }
        }
    }

    protected virtual void Start()
    {
        if (target == null)
        {
            target = GetComponentInChildren<UISprite>();
        }

        if (target != null)
        {
            // Start shows the default sprite whatever Selected was set to before.
            target.spriteName = defaultSprite;
            target.MakePixelPerfect();
        }
    }
}
