/*
 * Defines item templates loaded from editor JSON and the bags that hold them in inventories. A
 * JsonItemFactory builds a fresh item for one template id. UniqueItemBag (always one item) and
 * ItemStack (a counted amount) each call Produce once and link the item back through Item.Bag.
 * Moving items between bag kinds never reuses an item object: a new bag produces a new item,
 * copies battles left, expiration time and energy over, and takes a fresh UID from
 * PlayerContext.S.ItemNextBagID. Item reads its template in LoadFromEditorData, then derives
 * descriptions, shop names and a ranking score from a cached stat list built by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using System.Text.RegularExpressions;
using Items;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Produces items of one template id. Two factories are equal when their ids match, and Equals
/// casts the other factory to JsonItemFactory&lt;T&gt;, so comparing with any other factory kind
/// throws.
/// </summary>
public class JsonItemFactory<T> : IItemFactory<T>, IEquatable<IItemFactory<T>> where T:ICanBeLoadedFromEditorData, new()
{
	public JsonItemFactory ( string id )
	{
		this.id = id;
	}

    public T Produce ()
	{
        // A new instance is made on each call, so every bag owns its own item. LoadEntry fills it
        // from the Items entry with this id, and its result is what callers get.
        T instance = new T();
		return EditorParsedData.S.LoadEntry<T>( EditorParsedData.S.Items, id, instance ); 
	}

    public bool Equals( IItemFactory<T> other )
    {
        return ( ( JsonItemFactory<T> )other ).id == id;
    }

    private readonly string id;
}

/// <summary>
/// Holds exactly one item. Amount is 1 until Remove(1), Repackage or ConvertToStack empties the
/// bag; it then stays 0 for good, and Item throws.
/// </summary>
internal class UniqueItemBag<T> : IUniqueItemBag where T:Item
{
	public UniqueItemBag( CommonContext context, IItemFactory<T> factory )
	{
		Context = context;
	    this.factory = factory;
		// Producing here gives the bag its own item. The item's Bag points back so that
		// Item.Context and Item.Amount resolve through this bag.
		item = factory.Produce();
		item.Bag = this;
        exists = true;
	}

    public int UID { get; set; }

    public CommonContext Context { get; private set; }

	public int Amount { get { return exists ? 1 : 0; } }

	public IInventory Inventory { get; set; }

	public T Item 
	{
		get
		{
			if( Amount == 0 ) throw new InvalidOperationException( "Check Amount for zero before using item!" );
			return item;
		}
	}

	public Item BaseItem { get { return ( Item )item; } }

	public void Remove( int n )
	{
		// Only a whole removal is allowed: any n other than 1, or a second removal, throws.
		if( n != 1 || !exists ) throw new InvalidOperationException();
		exists = false;
	}

	/// <summary>
	/// Moves the item into a new unique bag with the same factory and runtime state, and this bag
	/// ends empty. The item field is read directly, so the Amount check in Item is bypassed, but
	/// Remove still throws if this bag was already emptied.
	/// </summary>
	public IUniqueItemBag Repackage()
	{
		int battlesLimit = item.BattlesLimitLeft;
		DateTime? expirationTime = item.ExpirationTime;
		int energy = item.JediEnergyLeft;

		// The post-increment hands out the current counter value and advances the shared counter,
		// so each new bag gets a distinct UID.
		var producedBag = new UniqueItemBag<T>( Context, factory ) { UID = PlayerContext.S.ItemNextBagID++ };
	    producedBag.BaseItem.BattlesLimitLeft = battlesLimit;
		producedBag.BaseItem.ExpirationTime = expirationTime;
		producedBag.BaseItem.JediEnergyLeft = energy;
		Remove( 1 );
		return producedBag;
	}

	public IUniqueItemBag TakeUnique()
	{
		return Repackage();
	}

	/// <summary>
	/// Works like Repackage but yields a one-item ItemStack. The state is copied before Remove(1)
	/// marks this bag empty.
	/// </summary>
	public IItemStack ConvertToStack()
	{
		int battlesLimit = item.BattlesLimitLeft;
		DateTime? expirationTime = item.ExpirationTime;
		int energy = item.JediEnergyLeft;

	    var producedStack = new ItemStack<T>( Context, factory, 1 ) { UID = PlayerContext.S.ItemNextBagID++ };
	    producedStack.BaseItem.BattlesLimitLeft = battlesLimit;
		producedStack.BaseItem.ExpirationTime = expirationTime;
		producedStack.BaseItem.JediEnergyLeft = energy;
		Remove( 1 );
		return producedStack;
	}

	private bool exists;
	private readonly IItemFactory<T> factory;
	private T item;
}

/// <summary>
/// A counted pile of one template that shares a single item object for its runtime state. Amount
/// may reach zero, and Item then throws.
/// </summary>
public class ItemStack<T> : IItemStack where T:Item
{
	public ItemStack( CommonContext context, IItemFactory<T> factory, int amount )
	{
		Context = context;
		this.factory = factory;
		Amount = amount;
		item = factory.Produce();
		item.Bag = this;
	}

	public int UID { get; set; }

    public CommonContext Context { get; private set; }

	public int Amount { get; private set; }

	public IInventory Inventory { get; set; }

	public T Item
	{
		get
		{
			if( Amount == 0 ) throw new InvalidOperationException( "Check Amount for zero before using item!" );
			return item;
		}
	}

	public Item BaseItem { get { return ( Item )item; } }

	/// <summary>
	/// Takes amount out of this stack into a new one. Remove runs first, so an amount below zero or
	/// above Amount throws before anything is created. For example, Split(3) on 5 leaves 2 here and
	/// returns a stack of 3 with the same battles, expiration and energy.
	/// </summary>
	public IItemStack Split( int amount )
	{
		int battlesLimit = item.BattlesLimitLeft;
		DateTime? expirationTime = item.ExpirationTime;
		int energy = item.JediEnergyLeft;

		Remove( amount );
		var producedStack = new ItemStack<T>( Context, factory, amount );
		// Without a PlayerContext, the new stack keeps the default UID of 0.
		if( PlayerContext.S != null ) producedStack.UID = PlayerContext.S.ItemNextBagID++;
		producedStack.BaseItem.BattlesLimitLeft = battlesLimit;
		producedStack.BaseItem.ExpirationTime = expirationTime;
		producedStack.BaseItem.JediEnergyLeft = energy;
		return producedStack;
	}

	public IItemStack Repackage()
	{
		// Moves everything: this stack drops to 0 and the returned stack holds the full amount.
		return Split( Amount );
	}

	public void Grow( int amount )
	{
		// Adds to Amount as given, with no range check.
		Amount += amount;
	}

	public void Remove( int n )
	{
		// n may run from 0 up to Amount. Emptying the stack leaves the object in place with Amount
		// 0.
		if( n < 0 || n > Amount ) throw new InvalidOperationException();
		Amount -= n;
	}

	/// <summary>
	/// Peels one item off into a UniqueItemBag and copies the runtime state. It needs Amount of at
	/// least 1 and PlayerContext.S set, because the UID is always drawn from it.
	/// </summary>
	public IUniqueItemBag TakeUnique()
	{
		if( Amount < 1 ) throw new InvalidOperationException();
		int battlesLimit = item.BattlesLimitLeft;
		DateTime? expirationTime = item.ExpirationTime;
		int energy = item.JediEnergyLeft;

		Amount -= 1;
		var producedBag = new UniqueItemBag<T>( Context, factory ) { UID = PlayerContext.S.ItemNextBagID++ };
	    producedBag.BaseItem.BattlesLimitLeft = battlesLimit;
		producedBag.BaseItem.ExpirationTime = expirationTime;
		producedBag.BaseItem.JediEnergyLeft = energy;
		return producedBag;
	}

	public IItemStack ConvertToStack()
	{
		// The object is already a stack, so the same object is returned rather than a copy.
		return this;
	}

	private T item;
	private readonly IItemFactory<T> factory;
}

/// <summary>
/// Base for all item templates. Subclasses add their own Stat-marked properties, which loading and
/// AllStats discover by reflection.
/// </summary>
public abstract class Item : ICanBeLoadedFromEditorData, IHaveContext, FittingModeControler.IAggregatedItem
{
    public Item()
    {
    }

    /// <summary>
    /// Items made by name default to Level 1. The parameterless constructor, used through
    /// JsonItemFactory, leaves Level to LoadFromEditorData.
    /// </summary>
    public Item( string name )
    {
        Name = name;
        Level = 1;
    }

    Item FittingModeControler.IAggregatedItem.Item
    {
        get { return this; }
    }

    /// <summary>
    /// Reads the item template. Subclasses call this first and then read their own keys. Every
    /// property marked with a non-calculated Stat is filled from "stats" by its code (its default
    /// when absent), and the "stats" entries named after EffectTypes members become Effects. The
    /// type's info gives TypeString, the tooltip flag and the descriptions the item leaves out.
    /// </summary>
    public virtual void LoadFromEditorData( JToken t )
    {
        TemplateID = t[ "id" ].Value<int>();
        systemName = t[ "title" ].ValueDefaultIfNull<string>();
        // shortname wins when present; otherwise the display name is the title.
        Name = t[ "shortname" ] != null ? t[ "shortname" ].Value<string>() : systemName;
        Source = t[ "source" ].ValueDefaultIfNull<string>();
        Icon = t[ "icon" ].ValueDefaultIfNull<string>();
        Level = t[ "level" ].ValueDefaultIfNull<int>();
        TechLevel = t[ "techLevel" ].ValueDefaultIfNull<int>();

        Type = Useful.EnumParse<ItemType>( t[ "type" ].Value<string>() );
        Group = Useful.EnumParse<ItemGroup>( t[ "group" ].Value<string>() );
        // The type must have an entry in ItemTypes, because the tooltip flag and the default
        // descriptions come from it.
        var typeInfo = EditorParsedData.S.ItemTypes[ Type ];
        TypeString = typeInfo.Name;
        ShowDescriptionInTooltip = typeInfo.ShowDescriptionInTooltip;
        UniqueGroup = t[ "unique" ].ValueDefaultIfNull<string>();
        // A missing quality reads as Common.
        Quality = t[ "quality" ].ValueDefaultIfNull<string>() == null ? ItemQuality.Common : Useful.EnumParse<ItemQuality>( t[ "quality" ].Value<string>() );
        Race = Useful.TryEnumParse<Races>( t[ "race" ].ValueDefaultIfNull<string>() );

        // "price" and "repear" map currency names to amounts; the shown price is the original one
        // less StoreDiscount percent.
        StoreDiscount = t[ "discount" ].ValueDefaultIfNull<int>();
        OriginalPrice = ReadPrices( t[ "price" ] );
        // A price of 250 with a discount of 20 becomes Mathf.RoundToInt(250 * 80 * 0.01f) = 200. A
        // price of 99 with 15 gives 84.15, which rounds to 84.
        Price = OriginalPrice.Select( a => new Price( a.Currency, Mathf.RoundToInt( a.Value * ( 100 - StoreDiscount ) * 0.01f ) ) ).ToList();
        RepairCost = ReadPrices( t[ "repear" ] );

        StoreStack = t[ "stack" ].ValueDefaultIfNullOrZero( 1 );
        StoreTags = t[ "tag" ] == null ? ShopItemTags.None : Useful.EnumParse<ShopItemTags>( t[ "tag" ].Value<string>() );
        StoreSortOrder = t[ "sort" ].ValueDefaultIfNull<int>();
        CantBeSold = t[ "cantBeSold" ].ValueDefaultIfNull<bool>();
        LimitedAmount = t[ "limit" ].ValueDefaultIfNull<int>();
        RecommendedShopFilterGroup = t[ "filterGroup" ].ValueDefaultIfNull<int>();
        ChangesShipModelTo = t[ "shipModel" ].ValueDefaultIfNull<string>();
        DroneShipID = t[ "droneShip" ].ValueDefaultIfNull<int>();
        NeededPvpRating = t[ "pvpRating" ].ValueDefaultIfNull<int>();
        var reputationToken = t[ "reputation" ];
        if( reputationToken != null ) NeededReputation = EditorParsedData.S.Reputations[ reputationToken.Value<int>() ];
        DontShowInShopIfCantBeGained = t[ "hideIfCantBeGained" ].ValueDefaultIfNull<bool>();

        // Without a condition the item can always be gained.
        if( t[ "condition" ] == null )
        {
            itemGainCondition = new Conditions.TrueCondition();
        }
        else
        {
            // A dedicated serializer with ConditionJsonConverter turns the condition JSON into a
            // Conditions.Condition tree.
            var ser = new Newtonsoft.Json.JsonSerializer();
            ser.Converters.Add( new ConditionJsonConverter() );
            itemGainCondition = ser.Deserialize<Conditions.Condition>( t[ "condition" ].CreateReader() );
        }

        // A missing or non-object stats entry is treated as empty, so every stat takes its
        // attribute default.
        var stats = t[ "stats" ] as JObject ?? new JObject();
        foreach( var prop in GetType().GetProperties() )
        {
            var attr = ( Items.StatAttribute )Attribute.GetCustomAttribute( prop, typeof( Items.StatAttribute ) );
            if( attr == null || attr.IsCalculated ) continue;
            var token = stats[ attr.Code ];
            object value;
            // A RandomRange stat accepts either an array, read by RandomRange(JArray), or a single
            // number used for both ends, so 5 gives (5, 5). When the stat is absent, both ends
            // take the default. Other stats are read as float and converted to the property type,
            // so 2.7 into an int property becomes 3.
            if( prop.PropertyType == typeof( RandomRange ) )
                value = token == null ? new RandomRange( attr.DefaultValue, attr.DefaultValue )
                    : token.Type == JTokenType.Array ? new RandomRange( ( JArray )token ) : new RandomRange( token.Value<float>(), token.Value<float>() );
            else
                value = Convert.ChangeType( token == null ? attr.DefaultValue : token.Value<float>(), prop.PropertyType );
            // The setter may be private to the declaring class, so it is looked up there.
            prop.DeclaringType.GetProperty( prop.Name, prop.PropertyType ).GetSetMethod( true ).Invoke( this, new[] { value } );
        }

        BattlesLimitMax = stats[ "itemDurability" ].ValueDefaultIfNull<int>();
        // Freshly loaded items start with full durability; saved state is applied afterwards by
        // ItemBagJsonConverter.
        BattlesLimitLeft = BattlesLimitMax;
        JediEnergyMax = stats[ "energyCapacity" ].ValueDefaultIfNull<int>();
        ExpirationMinutes = stats[ "lifeTime" ].ValueDefaultIfNull<int>();

        // Every stats entry is offered to Effect.TryParse, and only ShipParameterEffect results
        // are kept. Entries that yield nothing or another kind of effect drop out.
        Effects = stats.Properties().Select( a => Effect.TryParse( a ) ).OfType<ShipParameterEffect>().ToList();
        // Must run after Effects is set, because ProcessEffects adds to that list.
        ProcessEffects();

        var impacts = t[ "impacts" ] as JArray;
        // No impacts gives an empty array, never null, which the impacts and buffDesc placeholders
        // rely on.
        ControlledBuffs = impacts == null ? new BuffControl[ 0 ] : impacts.Select( a => new BuffControl( a ) ).ToArray();

        // ControlledBuffs must be set before this line, because the placeholders read it. The
        // item's own text falls back to the type's text.
        InfoWindowDescription = ProcessDescription( t[ "description" ].ValueDefaultIfNull<string>() ?? typeInfo.InfoWindowDescription, t );
        PanelDescription = ProcessDescription( t[ "specification" ].ValueDefaultIfNull<string>() ?? typeInfo.PanelDescription, t );
        // The descriptions read the stats before the subclass has finished loading.
        ClearAllStatsCache();
    }

    /// <summary>
    /// Each property name must be a Currency member and its value an integer. A missing or
    /// non-object token yields an empty list.
    /// </summary>
    private static List<Price> ReadPrices( JToken t )
    {
        var prices = new List<Price>();
        var obj = t as JObject;
        if( obj != null )
        {
            foreach( var p in obj.Properties() )
                prices.Add( new Price( Useful.EnumParse<Currency>( p.Name ), p.Value.Value<int>() ) );
        }
        return prices;
    }

    public int TemplateID { get; protected set; }

    public string Name { get; protected set; }

    /// <summary>
    /// Quest items, goods, chest boxes and titles with either listed prefix show the bare Name. A
    /// name made only of digits uses the nameFormForItemWithDigits setting with the arguments
    /// (null, TypeString, Name), so that format reads {1} and {2}. Other names use nameFormForItem
    /// with {0} as TypeString and {1} as Name. An empty Name counts as all digits, because All is
    /// true when there are no characters.
    /// </summary>
    public string StoreName
    {
        get
        {
            if( Type == ItemType.QuestItem || Group == ItemGroup.Goods || Type == ItemType.ChestBox )
                return Name;

            if( systemName != null && ( systemName.StartsWith( "Halloween" ) || systemName.StartsWith( "TGD" ) ) )
                return Name;

            if( Name.ToCharArray().All( c => char.IsDigit( c ) ) )
                return string.Format( ( ( JToken )EditorParsedData.S.Settings[ "nameFormForItemWithDigits" ] ).Value<string>(), null, TypeString, Name );

            return string.Format( ( ( JToken )EditorParsedData.S.Settings[ "nameFormForItem" ] ).Value<string>(), TypeString, Name );
        }
    }

    public string Source { get; protected set; }

    public string InfoWindowDescription { get; protected set; }

    public string PanelDescription { get; protected set; }

    public string Icon { get; protected set; }

    public int Level { get; protected set; }

    public int TechLevel { get; protected set; }

    public bool Enchanted
    {
        get
        {
            return false;
        }
    }

    public ItemType Type { get; protected set; }

    public ItemGroup Group { get; protected set; }

    public virtual string TypeString { get; private set; }

    public string UniqueGroup { get; protected set; }

    public ItemQuality Quality { get; protected set; }

    public List<Price> OriginalPrice { get; protected set; }

    public List<Price> Price { get; protected set; }

    public List<Price> RepairCost { get; protected set; }

    public Races? Race { get; protected set; }

    public IItemBag Bag { get; set; }

    /// <summary>
    /// Requires a bag; an item outside a bag has no context to return.
    /// </summary>
    public CommonContext Context { get { return Bag.Context; } }

    public int StackSize 
    {
        get
        {
            // NPC inventories stack everything. Elsewhere equipment never stacks (size 1), and all
            // other items stack to 100000.
            if( Bag.Context is NPCContext ) return 100000;
            return ( IsEquipment ? 1 : 100000 );
        }
    }

	public virtual bool DoesntTakeASlot
	{
		get
		{
			// Effects must be loaded first. Any AddCapacity effect frees the item from taking a
			// slot.
			return Group == ItemGroup.QuestItems || Group == ItemGroup.Artefacts || Effects.Any( a => a.Type == EffectTypes.AddCapacity );
		}
	}

    public List<ShipParameterEffect> Effects { get; protected set; }

    public int StoreStack { get; protected set; }

    public ShopItemTags StoreTags { get; private set; }

    public int StoreDiscount { get; private set; }

    public bool CantBeSold { get; private set; }

    public bool IsItemUtilityReference { get; set; }

    public ReputationInfo NeededReputation { get; protected set; }

    public int NeededPvpRating { get; protected set; }

    public string ChangesShipModelTo { get; private set; }

    public int StoreSortOrder { get; private set; }

    public int LimitedAmount { get; private set; }

    public int RecommendedShopFilterGroup { get; private set; }

    public int PowerGridConsumption { get { return 0; } }

    /// <summary>
    /// Covers the eight ship-fitting groups, plus fuel tanks by type whatever their group.
    /// </summary>
    public bool IsEquipment
    {
        get
        {
            switch( Group )
            {
                case ItemGroup.Shield:
                case ItemGroup.Armor:
                case ItemGroup.HyperDrive:
                case ItemGroup.Engine:
                case ItemGroup.Subsystems:
                case ItemGroup.Launcher:
                case ItemGroup.PrimaryWeapon:
                case ItemGroup.SecondaryWeapon:
                    return true;

                default:
                    return Type == ItemType.FuelTank;
            }
        }
    }

    /// <summary>
    /// Matches IsEquipment but also counts artefacts and ships.
    /// </summary>
    public bool IsEquipmentIcon
    {
        get
        {
            switch( Group )
            {
                case ItemGroup.Shield:
                case ItemGroup.Armor:
                case ItemGroup.HyperDrive:
                case ItemGroup.Engine:
                case ItemGroup.Subsystems:
                case ItemGroup.Launcher:
                case ItemGroup.PrimaryWeapon:
                case ItemGroup.SecondaryWeapon:
                case ItemGroup.Artefacts:
                case ItemGroup.Ships:
                    return true;

                default:
                    return Type == ItemType.FuelTank;
            }
        }
    }

    public bool IsConsumable
    {
        get
        {
            switch ( Group )
            {
                case ItemGroup.Equipment:
                case ItemGroup.Ammunition:
                    return true;

                default:
                    return false;
            }
        }
    }

    public bool CanBeUsedInSpace
    {
        get
        {
            switch( Type )
            {
				case ItemType.Nanite:
				case ItemType.Canister:
				case ItemType.Artefact:
                    return true;

                default:
                    return false;
            }
        }
    }
    public int BattlesLimitMax { get; private set; }
    public int BattlesLimitLeft { get; set; }

	public int JediEnergyMax { get; private set; }
	public int JediEnergyLeft { get; set; }

    public DateTime? ExpirationTime { get; set; }
    public int ExpirationMinutes { get; set; }

    public bool ShowDescriptionInTooltip { get; private set; }

    public bool CanBeGained
    {
        get
        {
			// The item's own condition must hold, with Condition used directly as a bool. After
			// that, ships pass outright. Other types pass when their type has no condition or when
			// that condition holds.
			return itemGainCondition && (Type == ItemType.Ship || EditorParsedData.S.ItemTypes[Type].ItemGainCondition == null || EditorParsedData.S.ItemTypes[Type].ItemGainCondition);
        }
    }
    public bool DontShowInShopIfCantBeGained { get; private set; }

    public BuffControl[] ControlledBuffs { get; private set; }

    public int DroneShipID { get; private set; }

    /// <summary>
    /// Replaces each {code} in desc and copies the text between matches unchanged. The code impacts
    /// lists the names of all controlled buffs joined by ", ", and buffDesc joins their
    /// descriptions with ". ". Any other code takes the matching stat from AllStats, otherwise the
    /// raw value under stats in jt, rounded up. For example, "Hull {armor}" with an armor stat of
    /// 12.3 gives "Hull 13". Two stats sharing a code make SingleOrDefault throw. When jt has no
    /// stats, an unknown code is dropped.
    /// </summary>
    private string ProcessDescription( string desc, JToken jt = null )
    {
        if( desc == null ) return null;

        var sb = new System.Text.StringBuilder();
        int startIndex = 0;
        foreach( Match m in descProcessRegex.Matches( desc ) )
        {
            sb.Append( desc, startIndex, m.Index - startIndex );
            string value = m.Groups[ 1 ].Value;
            if( value == "impacts" )
            {
                sb.Append( string.Join(", ", ControlledBuffs.SelectMany( cb => cb.BuffIDs ).Select( bid => EditorParsedData.S.Buffs[bid].Name ).ToArray()));
            }
            else if( value == "buffDesc" )
            {
                sb.Append( string.Join( ". ", ControlledBuffs.SelectMany( cb => cb.BuffIDs ).Select( bid => EditorParsedData.S.Buffs[ bid ].Description ).ToArray() ) );
            }
            else
            {
                var stat = AllStats.SingleOrDefault( a => a.Stat.Code == value );
                if( stat != null )
                {
                    float val = ( float )stat.Value;
                    sb.Append( Mathf.CeilToInt( val ) );
                }
                else
                {
                    if( jt != null && jt[ "stats" ] != null )
                    {
                        float val = jt[ "stats" ][ value ].ValueDefaultIfNull<float>();
                        sb.Append( Mathf.CeilToInt( val ) );
                    }
                }
            }
            // Moves past the braces so the next copy starts after this placeholder.
            startIndex = m.Index + m.Length;
        }
        // Copies the tail after the last match; with no matches this is the whole string.
        sb.Append( desc, startIndex, desc.Length - startIndex );
        return sb.ToString();
    }

    /// <summary>
    /// The UniqueGroup values roboDigger and superComp each add one zero-valued auto-gather effect
    /// after the parsed ones.
    /// </summary>
    private void ProcessEffects()
    {
        if( UniqueGroup == "roboDigger" )
        {
            Effects.Add( new ShipParameterEffect( EffectTypes.AutoGatherMining, new RandomRange( 0f, 0f ) ) );
        }
        else if( UniqueGroup == "superComp" )
        {
            Effects.Add( new ShipParameterEffect( EffectTypes.AutoGatherFreeSpace, new RandomRange( 0f, 0f ) ) );
        }
    }

    public override string ToString()
    {
        return TypeString + " " + Name + " [" + TemplateID + "]";
    }

    /// <summary>
    /// Only the AllStats list is reset; a computed Awesomeness stays cached.
    /// </summary>
    public void ClearAllStatsCache()
    {
        cachedAllStats = null;
    }

	protected string systemName;
	protected Conditions.Condition itemGainCondition;
	/// <summary>
	/// Captures the text inside a pair of braces, stopping at the first closing brace.
	/// </summary>
	private static Regex descProcessRegex = new Regex( @"\{([^}]+)\}", RegexOptions.Singleline );
	/// <summary>
	/// Built lazily by AllStats and kept until ClearAllStatsCache.
	/// </summary>
	private System.Collections.Generic.List<Items.ItemStatAndValue> cachedAllStats;
	private float? cachedAwesomeness;

	public class BuffControl
	{
		public BuffControl( JToken t )
		{
			// IsRemove is true exactly when the cond.1 function is cond.cancelled.
			IsRemove = t[ "cond.1" ][ "func" ].Value<string>() == "cond.cancelled";
			// The value is stored as a percentage, so 25 becomes 0.25.
			Probability = t[ "input.number.1" ].Value<int>() * 0.01f;
			// Each element of the array carries one buff id.
			BuffIDs = t[ "arr.window.impact.number.1" ].Select( arrEl => arrEl[ "id" ].Value<int>() ).ToArray();
		}

		public bool IsRemove;
		public int[] BuffIDs;
		public float Probability;
	}

    /// <summary>
    /// Sums, over the counted stats in AllStats, (|value - Stat.Min| * AwesomenessMod) raised to
    /// 1.7095, then returns 2 * sum^0.584966364434045 + 1. The result is cached after the first
    /// call. Speed is ignored for torpedoes and missiles, and zero values are skipped, so an item
    /// with no counted stat scores 1.
    /// </summary>
    public float Awesomeness
    {
        get
        {
            if ( cachedAwesomeness.HasValue )
            {
                return cachedAwesomeness.Value;
            }

            double sum = 0;
            foreach( Items.ItemStatAndValue statValue in AllStats)
            {
                if ( !statValue.Stat.AwesomenessConsider || ( ( Type == ItemType.Torpedo || Type == ItemType.Missile ) && statValue.Stat.Code == "speed" ) )
                    continue;

                double value = 0;

                var rr = statValue.Value as RandomRange;
                if( rr != null )
                {
                    // Range stats are valued by the item's average total damage. Any item with a
                    // counted RandomRange stat must implement IHasDamage, or this cast throws.
                    value = ( ( Items.IHasDamage )this ).AverageTotalDamage;
                }
                else
                    value = Convert.ToSingle(statValue.Value);

                if ( value == 0 ) 
                    continue;

                var stat = Math.Pow( Math.Abs( value - statValue.Stat.Min ) * statValue.Stat.AwesomenessMod, 1.7095 );
                sum += stat;
            }

            cachedAwesomeness = 2f * ( float )Math.Pow( sum, 0.584966364434045 ) + 1f;
            return cachedAwesomeness.Value;
        }
    }

    /// <summary>
    /// Builds every stat shown for the item, once per cache reset. It takes Stat-marked properties
    /// (calculated ones included) whose code is known to ItemUtility.ItemStats, and each effect
    /// under its type name. It then adds whichever of the durability, lifetime, energy,
    /// shield-ignore and drone-ship entries apply.
    /// </summary>
    public List<ItemStatAndValue> AllStats
    {
		get
		{
			if (cachedAllStats != null)
			{
				return cachedAllStats;
			}
	        var stats = new List<ItemStatAndValue>();

            System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties();

            foreach (var prop in properties)
            {
                Items.StatAttribute attr = ( Items.StatAttribute ) System.Attribute.GetCustomAttribute (prop, typeof( Items.StatAttribute ) );
                if( attr == null ) continue;
                if ( !ItemUtility.ItemStats.ContainsKey( attr.Code ) )
                {
                    // Unknown codes are logged and left out rather than failing.
                    Log.Print ( "Cant find stat with code: " + attr.Code );
                    continue;
                }
                Items.ItemStat stat = ItemUtility.ItemStats[attr.Code];

				object value = prop.GetValue(this, null);
				if (!(value is RandomRange))
				{
					// Numbers are converted to float so callers can cast Value the same way;
					// ranges are kept as they are.
					value = Convert.ToSingle(value);
				}
                stats.Add ( new ItemStatAndValue( stat, value ) );
            }

            foreach( var effect in Effects )
            {
                // Each effect type name must be a key in ItemStats.
                Items.ItemStat stat = ItemUtility.ItemStats[ effect.Type.ToString() ];
                stats.Add( new Items.ItemStatAndValue( stat, effect.Value ) );
            }

            if( BattlesLimitMax > 0 )
            {
                // Shows the battles left, not the maximum.
                stats.Add( new Items.ItemStatAndValue( ItemUtility.ItemStats[ "itemDurability" ], ( float )BattlesLimitLeft ) );
            }

            if( ExpirationMinutes > 0 )
            {
                // ExpirationTime must be set whenever ExpirationMinutes is positive; the bag
                // converter sets it on load.
                stats.Add( new Items.ItemStatAndValue( ItemUtility.ItemStats[ "lifeTime" ], ExpirationTime.Value ) );
            }

			if( JediEnergyMax > 0 )
			{
				stats.Add( new Items.ItemStatAndValue( ItemUtility.ItemStats[ "energyCapacity" ], ( float )JediEnergyMax ) );
				stats.Add( new Items.ItemStatAndValue( ItemUtility.ItemStats[ "energyStored" ], ( float )JediEnergyLeft ) );
			}

            if( this is Items.Rocket )
            {
                var rocket = this as Items.Rocket;
                if( rocket.IsIgnoringShield )
                {
                    stats.Add( new Items.ItemStatAndValue( ItemUtility.ItemStats[ "shieldIgnore" ], 100f ) );
                }
            }

            if ( Type == ItemType.Drone || Type == ItemType.Droid )
            {
                // Drones and droids report stats of a ship loaded from the Ships template keyed by
                // DroneShipID.
                var ship = Ship.CreateWithoutContext();
                ship.LoadFromEditorData( EditorParsedData.S.Ships[ DroneShipID.ToString() ] );
				stats.Add( new Items.ItemStatAndValue( ItemUtility.ItemStats[ "durability" ], ship.MaxHP ) );

                if ( Type == ItemType.Drone )
                {
                    // Damage is turret damage times shots, scaled by AttackPower as a percent. For
                    // example, 10 damage, 3 shots and 150 power give 45.
                    stats.Add( new Items.ItemStatAndValue( ItemUtility.ItemStats[ "damage" ], ship.ItemsInSlots.Turret.Damage * ship.ItemsInSlots.Turret.NumShots * ship.AttackPower * 0.01f ) );
                }
            }
			cachedAllStats = stats;
            return stats;
		}
    }
    public int Amount
    {
        get
        {
            // An item outside any bag counts as one.
            return Bag != null ? Bag.Amount : 1;
        }
    }

    /// <summary>
    /// Hooks for subclasses around equipping; the base accepts everything.
    /// </summary>
    public virtual OperationStatus OnPreEquip( int invid )
    {
        return OperationStatus.Success();
    }

    public virtual void OnPostEquip( int invid )
    {
    }

    public virtual OperationStatus OnPreUnequip()
    {
        if (Context is PlayerContext)
        {
            int numComp = 0;

            var slots = (PlayerShipSlotInventory)Context.Ship.ItemsInSlots;
            for (int i = 0; i < numComp; ++i)
            {
                int index = 8 + slots.Ship.NumAuxEquipSlots - 1 - i;
                if (slots[index] != null)
                {
                    ((PlayerContext)Context).RemoveItemFromShip(index);
                }
                
            }
        }
        return OperationStatus.Success();
    }
	
    public virtual void OnPostUnequip()
    {
    }
}
