/*
 * Loads game data definitions from JSON text, preferring downloaded copies under the documents
 * directory for the current data version and language and falling back to bundled Unity resources.
 * It stores them as raw JObjects, typed dictionaries and lazy loaders, and publishes the instance
 * through the static S. init reads localization, settings, the start movie and options first, and
 * then, if asked, runs ParseData. ParseData first verifies the downloaded files against a hashed
 * file list, then parses the remaining tables in an order where later steps depend on earlier
 * ones. Every file read goes through GetJsonFromFile, which compares the file's write time with
 * the one recorded during verification and sets DataCheater on a mismatch.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using Actions;
using BossAI;
using Events;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

namespace Data
{

    /// <summary>
    /// Each constructor runs init, which overwrites S, so the instance constructed most recently is
    /// the one reached through S.
    /// </summary>
    public class EditorParsedData
    {
		/// <summary>
		/// ParseData itself reads shops through S, so S must be assigned before ParseData runs.
		/// </summary>
		public static EditorParsedData S;
        /// <summary>
        /// Keyed by file name with extension, such as items.txt. It stays null until CheckDataFiles
        /// runs, and CheckDataFileModification skips every check while it is null.
        /// </summary>
        Dictionary<string, DataFileDesc> dataFileDescs;

        /// <summary>
        /// Set to true, and never reset here, when the file list trailer fails its check, a file's
        /// size or MD5 differs from the list, or a file's write time changes after verification.
        /// </summary>
        public bool DataCheater = false;

        /// <summary>
        /// Same as passing true: everything is parsed.
        /// </summary>
        public EditorParsedData()
        {
            init(true);
        }

         /// <summary>
         /// With false, only localization, settings, the start movie and options are read;
         /// ParseData can be called later to load the rest.
         /// </summary>
         public EditorParsedData(bool bParseAllData)
        {
            init(bParseAllData);
        }

        /// <summary>
        /// Chooses how CheckDataFiles reads the file list: through Useful.ReadEncodedFile when
        /// true, as plain UTF-8 otherwise.
        /// </summary>
        public static readonly bool EncodeFileList = true;

        public static readonly byte[] DataFileSignature = Encoding.ASCII.GetBytes("SCD");
        public static readonly string FileListNameNoExt = "fileList";
        public static readonly string ActionsFileNameNoExt = "actions";
        /// <summary>
        /// fileList.txt and actions.txt are the two names IsFileEncoded reports as encoded. When
        /// downloaded, they are read with Useful.ReadEncodedFile and skipped by the size, hash and
        /// write-time checks.
        /// </summary>
        public static readonly string FileListName = FileListNameNoExt + ".txt";
        public static readonly string ActionsFileName = ActionsFileNameNoExt + ".txt";

        /// <summary>
        /// Raw JObjects keyed by entry id, filled by ParseAsset. A missing or unreadable file
        /// leaves an empty object instead of throwing. Entries are read through LoadEntry and
        /// GetEntryType.
        /// </summary>
        public JObject Items { get; private set; }
        public JObject FilterTabs { get; private set; }

        public JObject Ships { get; private set; }
        public JObject Asteroids { get; private set; }
        public JObject Containers { get; private set; }

        public JObject DropTables { get; private set; }
        public JObject Planets { get; private set; }
        public JObject Stations { get; private set; }
        public JObject SpaceObjects { get; private set; }
        public JObject Levels { get; private set; }
        public JObject Stats { get; private set; }
        public JObject StatGroups { get; private set; }

        public JObject Races { get; private set; }
        public JObject Factions { get; private set; }
        public JObject ShipClasses { get; private set; }

        public JObject Settings { get; private set; }
        public JObject LocalizationStrings { get; private set; }

        public JObject Links { get; private set; }
        public JObject Music { get; private set; }
        public JObject ShipEffect { get; private set; }

        public JObject ShootEffect { get; private set; }
        public JObject DialogPosition { get; private set; }
        /// <summary>
        /// Typed tables from ParseAssetAsDict. A file with no '{' yields an empty dictionary, while
        /// malformed JSON throws out of ParseData.
        /// </summary>
        public Dictionary<int, BankEntryInfo> BankEntries { get; private set; }

        public Dictionary<int, AreaStaticInfo> Areas { get; private set; }
        public Dictionary<int, AreaLinkInfo> AreaLinks { get; private set; }

        public Dictionary<int, ShopSettings> Shops { get; private set; }

        public Dictionary<int, StarInfo> StarSystems { get; private set; }
        public Dictionary<int, StarLinkInfo> StarLinks { get; private set; }

        public Dictionary<int, ReputationInfo> Reputations { get; private set; }

        public Dictionary<string, PrizeInfo> Prizes { get; private set; }

        public Dictionary<ItemType, ItemTypeInfo> ItemTypes { get; private set; }

        public Dictionary<ItemGroup, ItemGroupInfo> ItemGroups { get; private set; }

        /// <summary>
        /// Lazy loaders are built from the companion '&lt;name&gt;_map' file rather than from the
        /// data file itself.
        /// </summary>
        public LazyLoaderEvents GameEvents { get; private set; }
        public Dictionary<int, GameEventLaunchInfo> GameEventLaunchInfos { get; private set; }
        public Dictionary<int, NPCStaticInfo> NPCs { get; private set; }
        public Dictionary<int, PlayerStaticInfo> PlayersInfo { get; private set; }
        public Dictionary<int, BuffStaticInfo> Buffs { get; private set; }

        public Dictionary<int, InterfaceElement> InterfaceElements { get; private set; }

        public Dictionary<int, TutorialArrowDirection> TutorialArrowDirections { get; private set; }
        public Dictionary<int, TutorialCircleShade> TutorialCircleShades { get; private set; }
        public Dictionary<int, TutorialArrowText> TutorialArrowTexts { get; private set; }

        public Dictionary<ShipGroups, ShipGroupInfo> ShipGroups { get; private set; }

        public LazyLoaderFleets NewFleets { get; private set; }

        public LazyLoader BehaviorSets { get; private set; }

        public Dictionary<BehaviorTypes, BehaviorTypeInfo> BehaviorTypes { get; private set; }

        /// <summary>
        /// Holds the same objects as BehaviorTypes, keyed by id from the file; BehaviorTypes
        /// re-keys them by each entry's Type.
        /// </summary>
        public Dictionary<int, BehaviorTypeInfo> BehaviorTypesByID { get; private set; }

        public Dictionary<WindowTypes, WindowTypeInfo> WindowTypes { get; private set; }
        public Dictionary<int, AbilityStaticInfo> Abilities { get; private set; }
        public LazyLoaderGeneratedEvents ContractGenerationInfos { get; private set; }
        public Dictionary<int, ContractGenerationLaunchInfo> ContractGenerationLaunchInfos { get; private set; }

        public Dictionary<int, CommodityStaticInfo> Commodities { get; private set; }
        public Dictionary<int, SalesPointStaticInfo> SalesPoints { get; private set; }
        public Dictionary<int, ComboEffectInfo> ComboEffects { get; private set; }
        public Dictionary<int, ChronicleInfo> Chronicles { get; private set; }
        public Dictionary<int, HangarStaticInfo> Hangars { get; private set; }
        public Dictionary<Currency, CurrencyInfo> Currencies { get; private set; }
        public Dictionary<int, SaleAction> SaleActions { get; private set; }
        public Dictionary<int, WindowInfoForStats> WindowInfoForStats { get; private set; }
        public Dictionary<int, StartMovieInfo> StartMovie { get; private set; }
        public Dictionary<int, PlayerNameInfo> PlayerName { get; private set; }
        public Dictionary<int, PushData> PushLocal { get; private set; }
        public Dictionary<int, ComplexEventStaticInfo> ComplexEvents { get; private set; }
        public Dictionary<int, BossAIStaticInfo> BossAIs { get; private set; }

        public Dictionary<string, AchievementInfo> AchievementInfos { get; private set; }

        /// <summary>
        /// Indexed by position in numeric level order, so element 0 belongs to the lowest level
        /// key.
        /// </summary>
        public List<float> QuestDefaultExpForLevel { get; private set; }


        /// <summary>
        /// The first shop whose ID equals TradeSettings.S.MainShopID; PVPShopSettings is matched
        /// the same way with PVPShopID.
        /// </summary>
        public ShopSettings DefaultShopSettings { get; private set; }

        public ShopSettings PVPShopSettings { get; private set; }


        void init(bool bParseAllData)
        {

			EditorParsedData.S = this;
            // These reads happen before ParseData, while dataFileDescs is still null, so no
            // write-time check is applied to them.
            LocalizationStrings = ParseAsset("localizationStrings");


            Settings = ParseAsset("settings");
            StartMovie = ParseAssetAsDict<int, StartMovieInfo>("startMovie");

            // The populated GameSettingsData is not stored here, so any effect comes from that
            // type itself. GameSettings is constructed only after the options have been applied.
            new JsonSerializer().Populate(new JsonTextReader(
                                              new StringReader(GetJsonFromFile("options")))
                                           , new GameSettingsData());
            new GameSettings();

            if (bParseAllData)
                ParseData();
            // Set even when bParseAllData is false, so isReady doesn't mean that ParseData has
            // run.
            isReady = true;
        }

        /// <summary>
        /// Set once init has parsed everything it was asked to; S is published before that.
        /// </summary>
        public bool isReady { get; private set; }

        /// <summary>
        /// Builds dataFileDescs from the file list and checks each downloaded .txt file against it.
        /// The list ends in a trailer starting at the last occurrence of "fileList". Its third
        /// space-separated field must equal that start index, and its fourth must be the lowercase
        /// hex MD5 of all text before it. For example, a trailer starting at index 420 must carry
        /// 420. Any failure sets DataCheater and returns with dataFileDescs empty.
        /// </summary>
        void CheckDataFiles()
        {
            dataFileDescs = new Dictionary<string, DataFileDesc>();

            string path = NativePlugin.GetDocumentsDirectory() + "jsdata/" + PlayerContext.S.DataVersion + "/" + NativePlugin.GetLanguage() + "/" + FileListName;
            if (File.Exists(path))
            {
                string s = EncodeFileList ? Useful.ReadEncodedFile(path, false) : File.ReadAllText(path, Encoding.UTF8);
                int infoPos = s.LastIndexOf(FileListNameNoExt, StringComparison.Ordinal);
                // A position of 0 fails as well, so a trailer with no listed files before it is
                // rejected like a missing one.
                if (infoPos <= 0)
                {
                    DataCheater = true;
                    return;
                }
                var hashF = MD5.Create();
                var fileStr = s.Substring(0, infoPos);
                var info = s.Substring(infoPos).Split(' ');
                var hashStr = ByteArrayToString(hashF.ComputeHash(Encoding.UTF8.GetBytes(fileStr)));
                if (infoPos != int.Parse(info[2]) || hashStr != info[3])
                {
                    DataCheater = true;
                    return;
                }
                // Each line is split as 'name crc size md5'. '.txt' is appended to the name so it
                // matches the file names found in the directory.
                var values = s.Split('\n');
                foreach (var li in values)
                {
                    var split = li.Split(' ');
                    var desc = new DataFileDesc {Name = split[0] + ".txt",
                        Crc = Int64.Parse(split[1]),
                        Size = int.Parse(split[2]), Md5 = split[3]};
                    dataFileDescs[desc.Name] = desc;
                }
            }

            // Without a file list, dataFileDescs stays empty, and each file below is only logged
            // as unknown, not flagged.
            string dataDirPath = NativePlugin.GetDocumentsDirectory() + "jsdata/" + PlayerContext.S.DataVersion + "/" + NativePlugin.GetLanguage();
            var dataDirInfo = new DirectoryInfo(dataDirPath);
            if (!dataDirInfo.Exists)
                return;
            foreach (var fileInfo in dataDirInfo.GetFiles("*.txt"))
            {
                if (IsFileEncoded(Path.GetFileNameWithoutExtension(fileInfo.Name))) // Не проверяем зашифрованные файлы
                    continue;

                DataFileDesc desc;
                dataFileDescs.TryGetValue(fileInfo.Name, out desc);
                if (desc == null)
                {
                    Log.Error($"file info not found for data file {fileInfo.Name}");
                    continue;
                }
                var md5 = MD5.Create();
                using (var fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read))
                {
                    var hash = md5.ComputeHash(fileStream);
                    var hashStr = ByteArrayToString(hash);
                    // CheckTime records the write time seen during verification.
                    // CheckDataFileModification compares against it on every later read, so a file
                    // changed after this pass is still caught.
                    desc.CheckTime = fileInfo.LastWriteTimeUtc;
                    // Both size and MD5 must match the list. The loop stops at the first mismatch,
                    // so files later in the enumeration get no recorded CheckTime.
                    if (fileInfo.Length != desc.Size || hashStr != desc.Md5)
                    {
                        DataCheater = true;
                        desc.Valid = false;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Produces two lowercase hex digits per byte, in order: {0x0A, 0xFF} gives "0aff". The MD5
        /// strings in the file list are compared against this form.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }


        /// <summary>
        /// Order matters throughout. The graphs are built after both star and area links are read,
        /// and ChronicleInfo lists after Chronicles. BehaviorTypes is filled after prefabsActions.
        /// The default and PVP shop lookups come after both the shop table and the trade settings.
        /// </summary>
        public void ParseData()
        {
            var sw = new Stopwatch();
            sw.Start();
            // Must run before any data file is read so that dataFileDescs exists when
            // CheckDataFileModification is called. The editor (no player context) reads the bundled data only.
            if (PlayerContext.S != null)
                CheckDataFiles();
            sw.Stop();
            Log.Info($"data checked in {sw.Elapsed}");
            // StringEnumConverter lets enum keys and values appear as names in the JSON.
            ItemTypes = ParseAssetAsDict<ItemType, ItemTypeInfo>("itemTypes"
                                                                 , new StringEnumConverter());
            ItemGroups = ParseAssetAsDict<ItemGroup, ItemGroupInfo>("itemGroups"
                                                                 , new StringEnumConverter());
            Buffs = ParseAssetAsDict<int, BuffStaticInfo>("impact", new StringEnumConverter()
                                                                    , new NumberedArrayJsonConverter<GunClass>());
            Items = ParseAsset("items");
            FilterTabs = ParseAsset("filterTabs");
            Ships = ParseAsset("ships");
            Asteroids = ParseAsset("asteroids");
            Containers = ParseAsset("containers");
            Areas = ParseAssetAsDict<int, AreaStaticInfo>("areas");
            StarSystems = ParseAssetAsDict<int, StarInfo>("starSystem");
            StarLinks = ParseAssetAsDict<int, StarLinkInfo>("starLinks");
            AreaLinks = ParseAssetAsDict<int, AreaLinkInfo>("areaLinks");
            // Both graphs need the link tables parsed just above.
            StarInfo.InitGraph();
            AreaStaticInfo.InitGraph();
            DropTables = ParseAsset("drops");
            Planets = ParseAsset("planets");
            Stations = ParseAsset("spaceStations");
            SpaceObjects = ParseAsset("spaceObjects");
            Levels = ParseAsset("levels");
            Stats = ParseAsset("skills");
            StatGroups = ParseAsset("skillGroups");
            Races = ParseAsset("kinds");
            Factions = ParseAsset("fractions");
            ShipClasses = ParseAsset("shipClass");
            BankEntries = ParseAssetAsDict<int, BankEntryInfo>("bank"
                                                               , new RewardJsonConverter());
            Links = ParseAsset("links");
            Music = ParseAsset("music");
            ShipEffect = ParseAsset("shipEffect");
            ShootEffect = ParseAsset("fireEffects");
            DialogPosition = ParseAsset("persPosition");
            InterfaceElements = ParseAssetAsDict<int, InterfaceElement>("components");
            TutorialCircleShades = ParseAssetAsDict<int, TutorialCircleShade>("lighting");
            TutorialArrowTexts = ParseAssetAsDict<int, TutorialArrowText>("localisationTutorial");
            ComboEffects = ParseAssetAsDict<int, ComboEffectInfo>("combEffects");
            Chronicles = ParseAssetAsDict<int, ChronicleInfo>("chronicles");
            Reputations = ParseAssetAsDict<int, ReputationInfo>("reputation");
            Prizes = ParseAssetAsDict<string, PrizeInfo>("priz");
            WindowTypes = ParseAssetAsDict<WindowTypes, WindowTypeInfo>("windowTypes");
            Currencies = ParseAssetAsDict<Currency, CurrencyInfo>("currency");
            WindowInfoForStats = ParseAssetAsDict<int, WindowInfoForStats>("gameWindow");
            // These settings objects are created and filled but not kept on this class. The trade
            // settings are read before the shop lookups near the end, which read TradeSettings.S.
            new JsonSerializer().Populate(new JsonTextReader(
                                              new StringReader(GetJsonFromFile("fightSettings")))
                                           , new BattleSettings());
            new JsonSerializer().Deserialize<ContractSystemSettings>(new JsonTextReader(
                    new StringReader(GetJsonFromFile("contractBase"))));
            new JsonSerializer().Deserialize<MiningSettings>(new JsonTextReader(
                    new StringReader(GetJsonFromFile("farmSettings"))));
            new JsonSerializer().Deserialize<TradeSettings>(new JsonTextReader(
                    new StringReader(GetJsonFromFile("tradeSetting"))));
            new JsonSerializer().Deserialize<DailyBonusInfo>(new JsonTextReader(
                    new StringReader(GetJsonFromFile("marathon"))));
            NPCs = ParseAssetAsDict<int, NPCStaticInfo>("npcs");
            PlayersInfo = ParseAssetAsDict<int, PlayerStaticInfo>("protagonist");
            TutorialArrowDirections = ParseAssetAsDict<int, TutorialArrowDirection>("arrowPosition");
            // The callback casts each object it receives to GameEventStaticInfo and calls Init on
            // it.
            GameEvents = new LazyLoaderEvents(ParseAssetLazy("events", e =>
            {
                ((GameEventStaticInfo)e).Init();
            },
                                                             typeof(GameEventStaticInfo),
                                                             new TasksJsonConverter(),
                                                             new ConditionJsonConverter(true),
                                                             new ActionJsonConverter(),
                                                             new StringEnumConverter(), new NewDialogueJsonConverter()));
            // requiring initializing and prior parsing of other data
            var jlevels = Levels.Properties().OrderBy(a => int.Parse(a.Name)).ToArray();
            // For each level, in numeric order of the keys, computes the next level's exp divided
            // by this level's numQuests. With keys 1 to 3, level 1 reads jlevels[1], which is
            // level 2: exp 300 and numQuests 6 give 50. The level whose number equals the count of
            // levels uses float.MaxValue. Any exception in the lookups or parses yields -1 for
            // that level.
            QuestDefaultExpForLevel = jlevels.Select(a =>
                                                     {
                                                         try
                                                         {
                                                             var numQuests = a.Value["numQuests"].ValueDefaultIfNull<int>();
                                                             var nexp = int.Parse(a.Name) == jlevels.Length ? float.MaxValue : jlevels[int.Parse(a.Name)].Value["exp"].Value<int>();
                                                             var avg = nexp / numQuests;
                                                             return avg;
                                                         }
                                                         catch
                                                         {
                                                             return -1f;
                                                         }
                                                     })
                              .ToList();


            GameEventLaunchInfos = ParseAssetAsDict<int, GameEventLaunchInfo>("eventsLaunchInfo"
                                                                              , new ConditionJsonConverter(true));

            // Init runs on each launch info only after all of them are deserialized.
            foreach (var e in GameEventLaunchInfos.Values)
                e.Init();

            ChronicleInfo.InitLists();
            ShipGroups = ParseAssetAsDict<ShipGroups, ShipGroupInfo>("shipGroup");

            BehaviorTypes = new Dictionary<BehaviorTypes, BehaviorTypeInfo>();
            BehaviorTypesByID = ParseAssetAsDict<int, BehaviorTypeInfo>("prefabsActions");

            // OnAllDeserialized runs before Type is read for the key. Add throws on a repeated
            // Type, so two entries sharing one stop ParseData.
            foreach(var i in BehaviorTypesByID.Values)
            {
                i.OnAllDeserialized();
                BehaviorTypes.Add(i.Type, i);
            }

            ItemUtility.Init();

            Shops = ParseAssetAsDict<int, ShopSettings>("shop");
            Commodities = ParseAssetAsDict<int, CommodityStaticInfo>("produce");
            SalesPoints = ParseAssetAsDict<int, SalesPointStaticInfo>("commerce");

            BehaviorSets = ParseAssetLazy("prefabsBehaviors"
                                          , null
                                          , typeof(BehaviorSetInfo)
                                          , new FreeSpaceBehaviorJsonConverter());

            NewFleets = new LazyLoaderFleets(ParseAssetLazy("npcFleet"
                                                            , null
                                                            , typeof(FleetStaticInfo)));
            Abilities = ParseAssetAsDict<int, AbilityStaticInfo>("ability"
                                                                 , new NumberedArrayJsonConverter<GunClass>());

            ContractGenerationInfos = new LazyLoaderGeneratedEvents(ParseAssetLazy("generatedEvents"
                                                                    , null
                                                                    , typeof(ContractGenerationInfo)));
            ContractGenerationLaunchInfos = ParseAssetAsDict<int, ContractGenerationLaunchInfo>("generatedEventsLaunchInfo");
            Hangars = ParseAssetAsDict<int, HangarStaticInfo>("hangars");
            SaleActions = ParseAssetAsDict<int, SaleAction>("actions");
            // First throws when no shop matches, so both shop IDs from the trade settings must
            // exist in the shop table.
            DefaultShopSettings = S.Shops.Values.First(a => a.ID == TradeSettings.S.MainShopID);
            PVPShopSettings = S.Shops.Values.First(a => a.ID == TradeSettings.S.PVPShopID);
            PlayerName = ParseAssetAsDict<int, PlayerNameInfo>("playerName");
            PushLocal = ParseAssetAsDict<int, PushData>("pushMessage");
            ComplexEvents = ParseAssetAsDict<int, ComplexEventStaticInfo>("worldEvents",
                                                                          new TasksJsonConverter(),
                                                                          new NewDialogueJsonConverter(),
                                                                          new ActionJsonConverter());
            BossAIs = ParseAssetAsDict<int, BossAIStaticInfo>("behaviorInFight", new BossAIActionJsonConverter());
            // Copied into a case-insensitive dictionary, so lookups ignore casing; keys that
            // differ only by case make the copy throw.
            AchievementInfos = new Dictionary<string, AchievementInfo>(ParseAssetAsDict<string, AchievementInfo>("achievements"),
                                                                        StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Never throws. A null text from GetJsonFromFile, or any read or parse error, gives an
        /// empty JObject, and errors are logged.
        /// </summary>
        JObject ParseAsset(string name)
        {
            try
            {
                var json = GetJsonFromFile(name);
                if (json == null)
                    return new JObject();
                return JObject.Parse(json);
            }
            catch (Exception err)
            {
                Log.PrintError("Can't load json file '" + name + "': " + err);
                return new JObject();
            }
        }

        /// <summary>
        /// Unlike ParseAsset, JSON errors propagate to the caller. Each call creates a fresh
        /// serializer and adds the converters in the given order.
        /// </summary>
        Dictionary<K, T> ParseAssetAsDict<K, T>(string name, params JsonConverter[] converters)
        {
            var json = GetJsonFromFile(name);
            if (json == null)
                return new Dictionary<K, T>();
            var serializer = new JsonSerializer();
            foreach (var conv in converters)
                serializer.Converters.Add(conv);
            Dictionary<K, T> result;
            result = serializer.Deserialize<Dictionary<K, T>>(new JsonTextReader(new StringReader(json)));
            return result;

        }

        /// <summary>
        /// Reads the companion '&lt;name&gt;_map' file and hands the reader, callback and
        /// converters to LazyLoader.
        /// </summary>
        LazyLoader ParseAssetLazy(string name, Action<object> onLoad, Type objectType, params JsonConverter[] converters)
        {
            var reader = new JsonTextReader(new StringReader(GetJsonFromFile(name + "_map")));
            return new LazyLoader(name, reader, onLoad, objectType, converters);
        }

        /// <summary>
        /// Reads a bundled BSON asset from Data/Json/&lt;name&gt;, without the language folder that
        /// the JSON paths use.
        /// </summary>
        Dictionary<K, T> ParseAssetAsDictBinary<K, T>(string name, params JsonConverter[] converters)
        {
            var serializer = new JsonSerializer();
            foreach (var conv in converters)
                serializer.Converters.Add(conv);

            var stream = new MemoryStream(((TextAsset)Resources.Load("Data/Json/" + name)).bytes);
            var reader = new Newtonsoft.Json.Bson.BsonReader(stream);
            var result = (Dictionary<K, T>)serializer.Deserialize(reader
                                                                  , typeof(Dictionary<K, T>));
            return result;
        }


        /// <summary>
        /// The downloaded file is opened read-only with shared read access, and the caller owns and
        /// disposes the returned stream.
        /// </summary>
        public Stream GetResourceStream(string name)
        {
            var path = NativePlugin.GetDocumentsDirectory() + "jsdata/" + PlayerContext.S.DataVersion + "/" + NativePlugin.GetLanguage() + "/" + name + ".txt";
            // Falls back to the bundled copy when the downloaded file is missing, as GetJsonFromFile does.
            if (!File.Exists(path))
                return new MemoryStream(((TextAsset)Resources.Load("Data/Json/" + NativePlugin.GetLanguage() + "/" + name)).bytes);
            CheckDataFileModification(path);
            return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Uses the downloaded file for the current data version and language if it exists,
        /// otherwise the bundled resource Data/Json/&lt;language&gt;/&lt;name&gt;. Without a player
        /// context, or with an empty DataVersion, only the bundled resource is used. A read error
        /// on the downloaded file is logged and leaves the text empty.
        /// </summary>
        string GetJsonFromFile(string name, bool cutVar = true)
        {
            string path;
            string json = string.Empty;
            if (PlayerContext.S != null && PlayerContext.S.DataVersion != String.Empty)
            {
                path = NativePlugin.GetDocumentsDirectory() + "jsdata/" + PlayerContext.S.DataVersion + "/" + NativePlugin.GetLanguage() + "/" + name + ".txt";

                if (File.Exists(path))
                {
                    CheckDataFileModification(path);
                    try
                    {
                        json = IsFileEncoded(name) ? Useful.ReadEncodedFile(path, false) : File.ReadAllText(path);
                    }
                    catch (Exception x)
                    {
                        Log.Print("Load '" + path + "' exception: " + x);
                    }
                }
                else
                {
                    var textAsset = (TextAsset)Resources.Load("Data/Json/" + NativePlugin.GetLanguage() + "/" + name);
                    json = textAsset != null ? textAsset.text : string.Empty;
                }
            }
            else
            {
                json = ((TextAsset) Resources.Load("Data/Json/" + NativePlugin.GetLanguage() + "/" + name)).text;
            }
            // With cutVar, any prefix before the first '{' is dropped, so "data = {"a":1}" becomes
            // "{"a":1}". Text with no '{', including empty text, returns null.
            int obracket = cutVar ? json.IndexOf('{') : 0;
            if (obracket < 0)
                return null;
            return json.Substring(obracket);
        }

        /// <summary>
        /// The name is compared without extension and case-sensitively.
        /// </summary>
        public static bool IsFileEncoded(string name)
        {
            return name == ActionsFileNameNoExt || name == FileListNameNoExt;
        }

        /// <summary>
        /// Flags DataCheater when a listed file's current write time differs from the CheckTime
        /// recorded by CheckDataFiles. Files absent from the list pass silently.
        /// </summary>
        void CheckDataFileModification(string filePath)
        {
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            if (IsFileEncoded(fileName)) // Не проверяем зашифрованные файлы
                return;

            if (dataFileDescs == null)
                return;

            DataFileDesc desc;
            if (dataFileDescs.TryGetValue(Path.GetFileName(filePath), out desc))
            {
                DateTime realCheckTime = File.GetLastWriteTimeUtc(filePath);
                if (desc.CheckTime != realCheckTime)
                {
                    DataCheater = true;
                }
            }
        }

        /// <summary>
        /// Fills obj from the entry under id and returns that same object; an absent id passes a
        /// null token to LoadFromEditorData.
        /// </summary>
        public T LoadEntry<T>(JObject list,
                            string id, T obj) where T : ICanBeLoadedFromEditorData
        {
            obj.LoadFromEditorData(list[id]);
            return obj;
        }

        /// <summary>
        /// Returns null when the id is absent; otherwise the entry's "type" value, read through
        /// ValueDefaultIfNull.
        /// </summary>
        public string GetEntryType(JObject list, string id)
        {
            var j = list[id];
            if (j == null)
                return null;
            return j["type"].ValueDefaultIfNull<string>();
        }

        /// <summary>
        /// Re-reads the actions table. Because actions counts as encoded, a downloaded copy is read
        /// through Useful.ReadEncodedFile and gets no write-time check.
        /// </summary>
        public void RefreshActions()
        {
            SaleActions = ParseAssetAsDict<int, SaleAction>("actions");
        }
    }
}
