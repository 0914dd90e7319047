/*
 * A checked image button for one crew member. Sprite layer 1 holds the portrait, found in Awake.
 * Its atlas is the primary atlas when that atlas contains the sprite name, and the secondary atlas
 * otherwise. Availability tints the portrait with one of two colors. Name, Type and Assigned read
 * and write the UICrewMemberData found among the children in Awake, so they need that component to
 * exist. In the editor, outside play mode, Update reapplies the tint every frame so color edits
 * show at once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UICrewButton : UICheckedImageButton
{
    private const int CrewMemberIconIndex = 1;

    #region Public members

    public UIAtlas PrimaryCrewMembersAtlas;
    public UIAtlas SecondaryCrewMembersAtlas;

    #endregion Public members

    #region private members

    private UISprite icon;
    private UICrewMemberData data;

    public Color AvailableColor = Color.white;
    public Color UnavailableColor = Color.white;

    #region Properties

    private bool bAvailable = true;

    #endregion Properties

    #endregion private members

    #region Properties

    public bool Available
    {
        get
        {
            return bAvailable;
        }
        set
        {
            bAvailable = value;
            updateIconColor();
        }
    }

    public string SpriteName
    {
        set
        {
            // The atlas is switched before the name is applied across layers.
            updateIconAtlas(value);
            SetAllLayersSprite(CrewMemberIconIndex, value);
        }
    }

    public bool Assigned
    {
        get
        {
            return data.Assigned;
        }
        set
        {
            data.Assigned = value;
        }
    }

    public string Name
    {
        get
        {
            return data.Name;
        }
        set
        {
            data.Name = value;
        }
    }

    public string Type
    {
        get
        {
            return data.Type;
        }
        set
        {
            data.Type = value;
        }
    }

    #endregion Properties

    #region Functions

    #region UIComplexImageButton functions overrides

    public override int GetLabelsCount()
    {
        // This button has no text labels.
        return 0;
    }

    #endregion UIComplexImageButton functions overrides

    #region MonoBehavior methods

    public override void Awake()
    {
        base.Awake();
        // ForEachSprite passes each sprite and its index to findIcons. If no sprite sits at index
        // 1, icon stays null and the tint and atlas updates do nothing.
        ForEachSprite(findIcons);
        data = GetComponentInChildren<UICrewMemberData>();
    }

    public override void Update()
    {
        base.Update();
        // At runtime the tint changes only through the Available setter.
        if (!Application.isPlaying)
        {
            updateIconColor();
        }
    }

    #endregion MonoBehavior methods

    #region Public methods

    public void RecalculateCollision()
    {
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider != null)
        {
            Vector3 size = collider.size;
            // Only the collider's x size follows the icon's x scale; y and z keep their values.
            // Icon must have been found in Awake.
            size.x = icon.transform.localScale.x;
            collider.size = size;
        }
    }

    #endregion

    #region Private methods

    private void updateIconColor()
    {
        if (icon != null)
        {
            icon.color = bAvailable ? AvailableColor : UnavailableColor;
        }
    }

    private void findIcons(UISprite sprite, int index)
    {
        if (index == CrewMemberIconIndex)
        {
            icon = sprite;
        }
    }

    private void updateIconAtlas(string spriteName)
    {
        if (icon!=null)
        {
            // Any name missing from the primary atlas selects the secondary atlas, whether or not
            // the secondary atlas contains it.
            icon.atlas = PrimaryCrewMembersAtlas.SpriteNames.Contains(spriteName) ? PrimaryCrewMembersAtlas : SecondaryCrewMembersAtlas;
        }
    }

    #endregion Private methods

    #endregion Functions
}
