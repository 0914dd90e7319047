/*
 * The base for all sale and bonus actions loaded from JSON. Create reads the type from
 * settings.func and builds the matching subclass. The serializer then fills the opted-in
 * properties, the paying-player flags are set, and AdditionalDeserialize runs; subclasses extend
 * it after calling the base, which sets the timeline and defaults. IsActive filters on whether the
 * player has any transactions, and OnStart and OnRemove are the hooks subclasses fill in.
 */
using System;
using System.Linq;
using Conditions;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// With OptIn, Populate fills only members marked JsonProperty; every other property is set by
/// Create or AdditionalDeserialize.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
[JsonConverter(typeof(SaleActionJsonConverter))]
public class SaleAction : IAdditionalDeserializable
{
    [JsonProperty("id")]
    public int ID { get; private set; }

    [JsonProperty("title")]
    private string systemName;

    [JsonProperty("shortName")]
    private string gameName;

    /// <summary>
    /// Don't use this property. It means nothing. Instead use - if (action.IsActive)
    /// This thing only means that action can be in Sales/Bonus lists or not
    /// and doesn't mean that action can start at current moment.
    /// It can easily confuse if you mix them up.
    /// </summary>
    [JsonProperty("active")]
    private bool isEnabled;

    /// <summary>
    /// The shortName wins when non-empty, otherwise the title is used, e.g. an empty shortName with
    /// title X gives X.
    /// </summary>
    public string Name { get { return string.IsNullOrEmpty(gameName) ? systemName : gameName; } }
    /// <summary>
    /// Don't mix this property with "IsActive". The "IsEnabled" property means nothing. It only means that
    /// acton can be in whatever state or can potentialy be activated third-party ways.
    /// </summary>
    public bool IsEnabled { get { return isEnabled; } }
    [JsonProperty("showIconBackground")]
    private bool bShowBackground;
    public bool ShouldBackgroundBeShown { get { return bShowBackground; } }

    [JsonProperty("description")]
    public string Description { get; private set; }

    [JsonProperty("icon")]
    public string Icon { get; private set; }

    [JsonProperty("image")]
    public string BackgroundImage { get; private set; }

    [JsonProperty("condActivation")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Condition ActivationCondition { get; private set; }

    [JsonProperty("condInstantActivation")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Condition InstantActivationCondition { get; private set; }

    [JsonProperty("needOnline")]
    public bool NeedsConnectionToServer { get; private set; }

    [JsonProperty("condShowWindow")]
    [JsonConverter(typeof(ConditionJsonConverter))]
    public Condition ShowWindowCondition { get; private set; }

    [JsonProperty("priority")]
    public int Priority { get; private set; }

    [JsonProperty("unique")]
    public string UniqueGroupID { get; private set; }

    [JsonProperty("timeBetweenActionDisplays")]
    public float WindowShowMinIntervalHours { get; private set; }

    [JsonProperty("commonAction")]
    public bool IsNotGlobalCooldownAction { get; private set; }

    public bool WasActivationConditionTrueOnLastUpdate { get; set; }

    public BonusAndSaleTimeLine TimeLine { get; private set; }

    public virtual SaleActionIconTypes IconType { get { return SaleActionIconTypes.Action; } }

    public bool IsActive {
        get {
            // With both flags off, every player qualifies. The paying flag needs at least one
            // transaction and the non-paying flag needs none, so setting both means the action is
            // never active.
            return (!WorksOnlyForPayingPlayer ||
                    SocialStats.S.transactions.Values.Count() > 0) &&
                   (!WorksOnlyForNonPayingPlayer ||
                    SocialStats.S.transactions.Values.Count() == 0);
        }
    }

    public bool WorksOnlyForPayingPlayer { get; private set; }

    public bool WorksOnlyForNonPayingPlayer { get; private set; }

    public TimeSpan TimeLeftTillEnd { get { return TimeLine.TimeLeftTillEnd; } }

    public virtual void AdditionalDeserialize(JsonSerializer serializer, JObject obj) {
        // Tournament actions get a permanent timeline and never read special.1; every other type
        // builds its timeline from that settings node and the action ID.
        if (this is PvpTournamentAction) {
            TimeLine = BonusAndSaleTimeLine.CreatePermanent();
        }
        else {
            TimeLine = new BonusAndSaleTimeLine(ID, serializer, obj["settings"]["special.1"]);
        }

        // A missing or zero display interval falls back to 4 hours.
        if (WindowShowMinIntervalHours == 0) {
            WindowShowMinIntervalHours = 4;
        }

        // After this step the instant activation condition is never null, since a missing one
        // becomes a TrueCondition.
        if (InstantActivationCondition == null) {
            InstantActivationCondition = new TrueCondition();
        }
    }

    public static SaleAction Create(JsonSerializer ser, JObject t) {
        // The "special." prefix is cut off, e.g. special.fuelAction selects FuelAction.
        string type = t["settings"]["func"].Value<string>().Substring("special.".Length);
        SaleAction action = null;

        switch (type) {
            case "actionX2X3":
                action = new BankSaleAction();
                break;
            case "starterPack":
                action = new StarterPackAction();
                break;
            case "bonusBoxes":
                action = new BonusBoxAction();
                break;
            case "connectionToFacebook":
                action = new SocialAction(SocialAction.Types.Facebook);
                break;
            case "connectionToTwitter":
                action = new SocialAction(SocialAction.Types.Twitter);
                break;
            case "voting":
                action = new VotingAction();
                break;
            case "directPayment":
                action = new DirectItemBuyAction();
                break;
            case "fuelAction":
                action = new FuelAction();
                break;
            case "pvpTournament":
                action = new PvpTournamentAction();
                break;
            default:
                // An unlisted func gets no action object at all; the exception reaches the caller
                // of Create.
                throw new InvalidOperationException("WTF");
        }

        // Populate must run first, because ID and the JSON properties have to be set before
        // AdditionalDeserialize builds the timeline from ID.
        ser.Populate(t.CreateReader(), action);
        // These two flags are not JSON-mapped members, so they are read by hand from the settings
        // node.
        action.WorksOnlyForPayingPlayer = t["settings"]["input.bool.1"].ValueDefaultIfNull<bool>();
        action.WorksOnlyForNonPayingPlayer = t["settings"]["input.bool.NotPaying.1"].ValueDefaultIfNull<bool>();

        action.AdditionalDeserialize(ser, t);
        return action;
    }

    /// <summary>
    /// Subclasses override these hooks; FuelAction passes isNew on to its reward rolling, while
    /// others only refresh currency info.
    /// </summary>
    public virtual void OnStart(bool isNew) { }

    public virtual void OnRemove() { }
}
