/*
 * Describes a shop's configuration as read from JSON: identity, names, sale percent, race, level
 * range, owners, currency exchange rates and item filters. Plain keys map through JsonProperty.
 * The exchange rates and filters are instead built by AdditionalDeserialize from the raw JObject,
 * which the class exposes through IAdditionalDeserializable for its converter.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[JsonObject(MemberSerialization.OptIn), JsonConverter(typeof(AdditionalDeserializeJsonConverter<ShopSettings>))]
public class ShopSettings : IAdditionalDeserializable
{    
    public ShopSettings()
    {
    }

    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("title")]
    private string systemName;

    [JsonProperty("shortName")]
    private string gameName;

    [JsonProperty("saleCost")]
    public int SalePercent { get; private set; }

    [JsonProperty("stickersSortedFirst")]
    public bool MoveSpecialsFist { get; private set; }

    public class CurrencyExchange
    {
        public Currency First;
        public Currency Second;
        public int FirstAmount;
        public int SecondAmount;

        /// <summary>
        /// Expects a four-element array laid out as [FirstAmount, First, SecondAmount, Second],
        /// with both currencies given as enum names.
        /// </summary>
        public CurrencyExchange(JToken t)
        {
            var a = (JArray)t;
            this.First = Useful.EnumParse<Currency>(a[1].Value<string>());
            this.Second = Useful.EnumParse<Currency>(a[3].Value<string>());
            this.FirstAmount = a[0].Value<int>();
            this.SecondAmount = a[2].Value<int>();
        }

        /// <summary>
        /// Float division: amounts 10 and 4 give 2.5; a SecondAmount of 0 gives infinity rather
        /// than throwing.
        /// </summary>
        public float Rate { get { return (float)FirstAmount / (float)SecondAmount; } }
    }

    public List<CurrencyExchange> CurrencyExchangeRates;

    [JsonProperty("race"), JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public Races Race { get; private set; }

    [JsonProperty("minLevel")]
    public int MinLevel { get; private set; }

    [JsonProperty("maxLevel")]
    public int MaxLevel { get; private set; }

    /// <summary>
    /// Falls back to the title when shortName is null or empty.
    /// </summary>
    public string Name
    {
        get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; }
    }

    [JsonProperty("owner"), JsonConverter(typeof(Events.OwnersJsonConverter))]
    public ObjectTypeAndId[] Owners { get; private set; }

    public List<ItemFilter> Filters { get; private set; }

    public void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
    {
        // Needs the currencyExchange key; if it is missing, the cast yields null and Select
        // throws.
        CurrencyExchangeRates = ((JArray)obj["currencyExchange"]).Select(a => new CurrencyExchange(a)).ToList();
        // Passes MinLevel, MaxLevel and Race as they stand at this call into each filter, then
        // sorts the filters by ascending Order.
        Filters = obj["products"].Select(a => ItemFilter.CreateShopFilter(a, MinLevel, MaxLevel, Race)).OrderBy(a => a.Order).ToList();
    }
}
