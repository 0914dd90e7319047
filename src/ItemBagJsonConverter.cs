/*
 * Saves and restores an inventory bag as a small JSON object holding its UID, template id, amount
 * and per-item runtime state. Reading rebuilds the bag through ItemUtility.CreateItemsForPlayer.
 * It then applies battles left, stored energy and expiration only for templates that track them,
 * under the same conditions WriteJson uses to emit those keys. Bags written as unique are read
 * back as a stack and then turned into a unique bag.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

internal class ItemBagJsonConverter : JsonConverter
{
    public override bool CanConvert( Type objectType )
	{
		return typeof( IItemBag ).IsAssignableFrom( objectType );
	}

	public override object ReadJson( JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer )
	{
		if ( reader.TokenType == JsonToken.Null )
			return null;

		var jsonContent = JObject.Load( reader );
		// Can be missing on created items
		int uid = jsonContent[ "uid" ].ValueDefaultIfNull( -1 );
        int id = jsonContent[ "id" ].Value<int>();
        int amount = jsonContent[ "amount" ].Value<int>();

	    // A uid of -1 means none was saved, and null is passed instead.
	    IItemBag itemBag = ItemUtility.CreateItemsForPlayer( id, amount, uid == -1 ? null : ( int? )uid );

		if ( itemBag.BaseItem.BattlesLimitMax > 0 )
		{
			int battlesLimit = jsonContent[ "battlesLimit" ].ValueDefaultIfNull<int>();
			// A zero or missing value restores full durability, so a saved count of 0 reads back
			// as the maximum.
			if ( battlesLimit == 0 )
			{
				itemBag.BaseItem.BattlesLimitLeft = itemBag.BaseItem.BattlesLimitMax;
			}
			else
			{
				itemBag.BaseItem.BattlesLimitLeft = battlesLimit;
			}
		}

		if( itemBag.BaseItem.JediEnergyMax > 0 )
		{
			int energyPreserved = jsonContent[ "energyPreserved" ].ValueDefaultIfNull<int>();
			itemBag.BaseItem.JediEnergyLeft = energyPreserved;
		}

        if( itemBag.BaseItem.ExpirationMinutes > 0 )
        {
            var ticks = jsonContent[ "expirationTime" ].ValueDefaultIfNull<long>();
            // With no saved time, the lifetime starts now in UTC; otherwise the ticks are read as
            // a UTC instant.
            if( ticks == 0 )
            {
                itemBag.BaseItem.ExpirationTime = DateTime.UtcNow + TimeSpan.FromMinutes( itemBag.BaseItem.ExpirationMinutes );
            }
            else
            {
                itemBag.BaseItem.ExpirationTime = new DateTime( ticks, DateTimeKind.Utc );
            }
        }

		if( jsonContent[ "unique" ] != null && jsonContent[ "unique" ].Value<bool>() )
		{
			// TakeUnique draws a new UID, so the saved one is put back, or -1 if none was saved.
			itemBag = itemBag.TakeUnique();
			itemBag.UID = uid;
		}

		return itemBag;
	}

	public override void WriteJson( JsonWriter writer, object value, JsonSerializer serializer )
	{
		IItemBag itemBag = ( IItemBag )value;
		writer.WriteStartObject();
		writer.WritePropertyName( "uid" );
		writer.WriteValue( itemBag.UID );
		writer.WritePropertyName( "id" );
		writer.WriteValue( itemBag.BaseItem.TemplateID );
		writer.WritePropertyName( "amount" );
		writer.WriteValue( itemBag.Amount );

		if ( itemBag.BaseItem.BattlesLimitMax > 0 )
		{
			writer.WritePropertyName( "battlesLimit" );
			writer.WriteValue( itemBag.BaseItem.BattlesLimitLeft );
		}
		
		if( itemBag.BaseItem.JediEnergyMax > 0 )
		{
			writer.WritePropertyName( "energyPreserved" );
			writer.WriteValue( itemBag.BaseItem.JediEnergyLeft );
		}

        if( itemBag.BaseItem.ExpirationMinutes > 0 )
        {
            writer.WritePropertyName( "expirationTime" );
            // Requires ExpirationTime to be set for templates with a lifetime.
            writer.WriteValue( itemBag.BaseItem.ExpirationTime.Value.Ticks );
        }

		if( value is IUniqueItemBag )
		{
			writer.WritePropertyName( "unique" );
			writer.WriteValue( true );
		}
		
		writer.WriteEndObject();
	}
}
