/*
 * Keeps the whole game save as one JSON tree in SavedState, which features read and write by
 * slash-separated path through Save, ExperimentalSave, Load and Delete. Each path holds a
 * "version" and a "data" object, and Load runs Migrate on data older than Version before
 * populating the target object. SaveToDisk masks four player numbers, writes the tree as BSON
 * behind a marker byte into saveBuffer, stores a MurmurHash2 of those bytes in a separate file,
 * writes the bytes, and then restores the numbers. LoadFromDisk reverses this: it checks the hash,
 * unmasks the numbers and runs GlobalMigrate, or falls back to a bundled asset or an empty tree.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.IO;
using System.Text;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using Debug = UnityEngine.Debug;

/// <summary>
/// A single instance is expected: the constructor publishes itself in S, and the rest of the game
/// reaches it through that field.
/// </summary>
public class SaveManager
{
    /// <summary>
    /// Each construction replaces S, so the instance built last is the one S refers to.
    /// </summary>
    public SaveManager()
    {
        S = this;

        // 512KiB initial capacity for the buffer.
        saveBuffer = new MemoryStream(1024 * 512);
        new CustomContractResolver();
    }

    /// <summary>
    /// Always true here, so SaveToDisk takes the BSON branch and the file starts with
    /// BinarySaveFirstChar, which is the only format loadStream accepts.
    /// </summary>
    protected readonly bool _useBinarySave = true;
    /// <summary>
    /// Written as "version" beside every path's data; Load migrates data whose stored version is
    /// lower than this.
    /// </summary>
    public const int Version = 146;
    public static int BundleVersionCode = 30;
    public static readonly string ClientVersion = "1.6.11";
    public const string VersionBundle = "1.6.11";
    public const bool SaveGameAutomatically = true;
    /// <summary>
    /// Files whose playercontext version is above this get their bytes checked against the stored
    /// hash when loaded.
    /// </summary>
    public const int LastVersionWithoutSignature = 139;
    /// <summary>
    /// Files above this version hold the four player numbers as masked hex strings under the
    /// "colour" names.
    /// </summary>
    public const int LastVersionWithoutNumericObfuscation = 139;
    /// <summary>
    /// The first byte of a binary save; loadStream reads it before the BSON reader starts, so the
    /// reader sees only the BSON document.
    /// </summary>
    private const byte BinarySaveFirstChar = 253;
    private const string SaveFilePathWithoutExt = "save";
    private const string SignatureFileName = "tmp";

    public static SaveManager S;

    public JObject SavedState { get; private set; }

    /// <summary>
    /// True once a save state exists, loaded or newly initialized.
    /// </summary>
    public bool isReady { get { return SavedState != null; } }

    /// <summary>
    /// True when the state holds a player save, read from disk or an asset; a newly initialized
    /// state has none.
    /// </summary>
    public bool isSaveLoaded { get { return SavedState != null && SavedState["playercontext"] != null; } }

    private MemoryStream saveBuffer;

    /// <summary>
    /// Directory.CreateDirectory also creates any missing parent folders; an existing folder is
    /// left as it is.
    /// </summary>
    public void initDir (string nameDir) {
        if (!Directory.Exists(nameDir)) {
            Directory.CreateDirectory(nameDir);
        }
    }

    /// <summary>
    /// Saving is refused while PlayerContext.S reports a load in progress, so a half-restored
    /// context is not written out.
    /// </summary>
    public bool CanSave()
    {
        return !PlayerContext.S.IsLoading;
    }

    public void SaveToDisk()
    {
        SaveToDisk(SaveFilePath);
    }

    public void SaveToDisk(string nameFile)
    {
        Obfuscate(SavedState);
        SetSaveBuffer();
        SetSignature();

        using (Stream fs = File.Open(nameFile, System.IO.FileMode.Create, FileAccess.Write))
        {
            if(_useBinarySave)
            {
                // GetBuffer returns the whole backing array, which is usually longer than the
                // data, so only Length bytes are written.
                fs.Write(saveBuffer.GetBuffer(), 0, (int)saveBuffer.Length);
                fs.Flush();
                fs.Close();
            }
            else
            {
                JsonWriter writer;
                (writer = new JsonTextWriter (new StreamWriter(fs, System.Text.Encoding.UTF8))).Formatting = Formatting.Indented;
                SavedState.WriteTo(writer);
                writer.Flush();
                fs.Flush();
                fs.Close();
            }
        }
        // Only the file holds the obfuscated numbers: the state in memory is read on, as by the start's load.
        Deobfuscate(SavedState);
    }

    static string SaveFilePath { get { return Useful.GetSavePath() + SaveFilePathWithoutExt + ".txt"; } }

    /// <summary>
    /// Returns false on any exception, including a wrong first byte, a missing playercontext
    /// version or a failing migration; the caller decides what to do with a false result. A failed
    /// hash check does not stop the load: it is logged, passed to WSrvClient.S.ReportHack when a
    /// client exists, and the state is still used.
    /// </summary>
    private bool loadStream(string saveName)
    {
        Stream stream = null;
        try
        {
            stream = File.Open(saveName, System.IO.FileMode.Open, FileAccess.Read, FileShare.Read);

            JsonReader reader;
            // The marker byte is consumed here, so the BsonReader below starts at the BSON
            // document itself.
            int readByte = stream.ReadByte();
            if(readByte == BinarySaveFirstChar)
            {
                reader = new Newtonsoft.Json.Bson.BsonReader(stream);
            }
            else
            {
                throw new Exception("Can't load save!");
            }
            SavedState = (JObject)JObject.ReadFrom(reader);

            // The file-level checks and GlobalMigrate go by the version stored under
            // playercontext, not by the versions of other paths.
            var version = SavedState["playercontext"]["version"].Value<int>();
            if(version > LastVersionWithoutSignature)
            {
                // The signature is of the bytes written, as RecreateSignature takes them: BSON read back
                // holds its Int32 numbers as Int64, so writing the state again would give other bytes.
                saveBuffer.Position = 0;
                saveBuffer.SetLength(0);
                var written = File.ReadAllBytes(saveName);
                saveBuffer.Write(written, 0, written.Length);
                var sigCheck = CheckSignature(version);

                Log.Print("Signature check: " + sigCheck);

                if((!sigCheck) && WSrvClient.S != null)
                    WSrvClient.S.ReportHack();
            }
            // Masked values are turned back into plain ints before migration, because the
            // migrations read fields such as level directly.
            if(version > LastVersionWithoutNumericObfuscation)
            {
                Deobfuscate(SavedState);
            }

            var state = SavedState;
            GlobalMigrate(ref state, version);
            SavedState = state;

            return true;
        }
        catch(Exception e)
        {
            Debug.Log(e.ToString());
            Log.Error(Log.Subsystems.General, "Failed to load save, using backup");
            return false;
        }
        finally
        {
            if(stream != null)
            {
                stream.Close();
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// Reads a Resources TextAsset as plain JSON text, not BSON, and no hash is checked. A missing
    /// asset makes budWorld null, and the text access then throws.
    /// </summary>
    public void LoadFromAsset(string asset)
    {
        TextAsset budWorld = (TextAsset)Resources.Load(asset);
        JsonTextReader jsonR = new JsonTextReader(new StringReader(budWorld.text));
        SavedState = (JObject)JToken.ReadFrom(jsonR);

        var version = SavedState["playercontext"]["version"].Value<int>();
        if(version > LastVersionWithoutNumericObfuscation)
        {
            Deobfuscate(SavedState);
        }

        var state = SavedState;
        GlobalMigrate(ref state, version);
        SavedState = state;
    }

    /// <summary>
    /// Order of sources: the save file on disk, then a bundled TextAsset named "save", then an
    /// empty tree. Only a file that exists but fails to load makes this method throw.
    /// </summary>
    public void LoadFromDisk()
    {
        var fileName = SaveFilePath;

        if(!File.Exists(fileName))
        {
            fileName = SaveFilePathWithoutExt;
            var saveAsset = (TextAsset)Resources.Load(fileName, typeof(TextAsset));

            if(saveAsset != null)
            {
                // Anything before the first '{' in the asset text is skipped; text with no '{'
                // makes IndexOf return -1, and Substring then throws.
                var saveString = saveAsset.text.Substring(saveAsset.text.IndexOf('{'));
                SavedState = JObject.Parse(saveString);
                var version = SavedState["playercontext"]["version"].Value<int>();
                var state = SavedState;
                GlobalMigrate(ref state, version);
                SavedState = state;
            }
            else
            {
                // An empty tree makes isReady true but isSaveLoaded false, because there is no
                // playercontext yet.
                InitializeSavedState();
            }

            return;
        }

        if(!loadStream(fileName))
            throw new Exception("Can't load save!");
    }

    public void DeleteSaveFromDisk()
    {
        if (File.Exists(SaveFilePath))
            File.Delete(SaveFilePath);
    }

    /// <summary>
    /// The hash file written by SetSignature is left in place by both delete methods.
    /// </summary>
    public void DeleteSaveAndBackupFromDisk()
    {
        if (File.Exists(SaveFilePath))
            File.Delete(SaveFilePath);
        if (File.Exists(SaveFilePath + ".bak"))
            File.Delete(SaveFilePath + ".bak");
    }

    //this method is saving data in game, it takes an action which must do the saving work and converters that will be added to the serializer
    // after saving this token will be in the property so we wont need to return anything
    public void ExperimentalSave(string path, Action<JsonWriter, JsonSerializer> saveFunc, params JsonConverter[] converters)
    {
        // FindOrCreatePath creates any missing nodes, and the assignment below replaces the node's
        // whole value, so anything stored under deeper paths below it is dropped. For example,
        // Save("a") after Save("a/b") removes "a/b".
        var save = FindOrCreatePath(path);
        var dataProperty = new JProperty("data");
        save.Value = new JObject(new JProperty("version", Version), dataProperty);
        // DefaultValueHandling.Ignore leaves out members that hold their default value; on Load,
        // Populate then leaves those members as they already are on the target.
        // TypeNameHandling.Auto writes "$type" where the runtime type differs from the declared
        // one, which is the string the migrations rewrite.
        var serializer = new JsonSerializer
        {
            ContractResolver = CustomContractResolver.S,
            TypeNameHandling = TypeNameHandling.Auto,
            DefaultValueHandling = DefaultValueHandling.Ignore
        };

        foreach (JsonConverter converter in converters)
            serializer.Converters.Add(converter);
        serializer.Converters.Add(new DateTimeJsonConverter());

        JTokenWriter writer = new JTokenWriter();
        // saveFunc must write exactly one complete token to the writer; writer.Token is what
        // becomes the path's data.
        saveFunc(writer, serializer);
        dataProperty.Value = writer.Token;
    }

    public void Save(string path, object obj, params JsonConverter[] converters)
    {
        var save = FindOrCreatePath(path);
        var dataProperty = new JProperty("data");
        save.Value = new JObject(new JProperty("version", Version), dataProperty);
        var serializer = new JsonSerializer
        {
            ContractResolver = CustomContractResolver.S,
            TypeNameHandling = TypeNameHandling.Auto,
            DefaultValueHandling = DefaultValueHandling.Ignore
        };
        foreach (JsonConverter converter in converters)
            serializer.Converters.Add(converter);
        serializer.Converters.Add(new DateTimeJsonConverter());
        JTokenWriter writer = new JTokenWriter();
        serializer.Serialize(writer, obj);
        dataProperty.Value = writer.Token;
    }

    /// <summary>
    /// Leaves the node as an empty object, so a later Load of the same path finds no "data" and
    /// returns false.
    /// </summary>
    public void Delete(string path)
    {
        FindOrCreatePath(path).Value = new JObject();
    }

    public bool ExperimentalPlayerContextLoad()
    {
        var load = FindOrCreatePath("playercontext");
        var data = load.Value["data"];
        if (data == null) return false;
        var version = load.Value["version"].Value<int>();
        var dataValue = data.Value<JObject>();
        if (dataValue == null) return false;
        // Data older than Version is changed in place by Migrate before it is read, so the
        // migrated values also stay in SavedState.
        if (version < Version && !Migrate("playercontext", dataValue, version)) return false;
        var serializer = new JsonSerializer
        {
            ContractResolver = CustomContractResolver.S,
            TypeNameHandling = TypeNameHandling.Auto
        };
        serializer.Converters.Add(new ItemBagJsonConverter());
        serializer.Converters.Add(new DateTimeJsonConverter());
        var reader = new JTokenReader(dataValue);
        // Moves the reader onto the data object's start token, so FastLoad begins reading at the
        // object and not before it.
        reader.Read();

        PlayerContext.S.FastLoad(reader, serializer);

        return true;
    }

    /// <summary>
    /// Returns false when the path has never been saved or was deleted. Otherwise Populate fills
    /// the existing members of obj, so obj has to be created beforehand.
    /// </summary>
    public bool Load(string path, object obj, params JsonConverter[] converters)
    {
        var load = FindOrCreatePath(path);
        var data = load.Value["data"];
        if (data == null) return false;
        var version = load.Value["version"].Value<int>();
        var dataValue = data.Value<JObject>();
        if (dataValue == null) return false;
        if (version < Version && !Migrate(path, dataValue, version)) return false;
        var serializer = new JsonSerializer
        {
            ContractResolver = CustomContractResolver.S,
            TypeNameHandling = TypeNameHandling.Auto
        };
        foreach (JsonConverter converter in converters) serializer.Converters.Add(converter);
        serializer.Converters.Add(new DateTimeJsonConverter());
        var reader = new JTokenReader(dataValue);
        serializer.Populate(reader, obj);
        return true;
    }

    /// <summary>
    /// Walks SavedState one name at a time, adding an empty object for each missing name; "a//b/"
    /// splits to ["a","b"] and returns the property b. The cast throws if an existing node on the
    /// path is not an object. An empty path returns null, and SavedState must already exist.
    /// </summary>
    JProperty FindOrCreatePath(string path)
    {
        var pathNames = Useful.SplitNice(path, new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        var currentNode = SavedState;
        JProperty lastNode = null;
        foreach (var node in pathNames)
        {
            lastNode = currentNode.Property(node);
            if (lastNode == null)
            {
                lastNode = new JProperty(node, new JObject());
                currentNode.Add(lastNode);
            }
            currentNode = (JObject)lastNode.Value;
        }
        return lastNode;
    }

    private void InitializeSavedState()
    {
        SavedState = new JObject();
    }

    /// <summary>
    /// Works on the whole tree, not on one path's data. It takes o by ref because
    /// GlobalFrom143To144 can replace the tree. Each step raises fromVersion so the following ones
    /// also run: from 136 the first step is skipped, 137To138 runs (136 &lt;= 137), and 143To144
    /// runs (138 &lt;= 143).
    /// </summary>
    private void GlobalMigrate(ref JObject o, int fromVersion)
    {
        if (fromVersion <= 135) { GlobalFrom135To136(o); fromVersion = 136; }
        if (fromVersion <= 137) { GlobalFrom137To138(o); fromVersion = 138; }
        if (fromVersion <= 143) { GlobalFrom143To144(ref o); fromVersion = 144; }
    }

    /// <summary>
    /// Steps run in order, each one raising fromVersion for the next. From 140 the chain runs
    /// 140To141, 141To142 and 142To143, then 144To145 because 143 &lt;= 144, then 145To146. Every
    /// step except From134To135 acts only on the "playercontext" path. Always returns true.
    /// </summary>
    private bool Migrate(string path, JObject o, int fromVersion)
    {
        if (fromVersion <= 134) { From134To135(path, o); fromVersion = 135; }
        if (fromVersion <= 137) { From137To138(path, o); fromVersion = 138; }
        if (fromVersion <= 138) { From138To139(path, o); fromVersion = 139; }
        if (fromVersion <= 140) { From140To141(path, o); fromVersion = 141; }
        if (fromVersion <= 141) { From141To142(path, o); fromVersion = 142; }
        if (fromVersion <= 142) { From142To143(path, o); fromVersion = 143; }
        if (fromVersion <= 144) { From144To145(path, o); fromVersion = 145; }
        if (fromVersion <= 145) { From145To146(path, o); fromVersion = Version; }
        return true;
    }

    private void GlobalFrom135To136(JObject o)
    {
        o.Remove("freespace");
        o.Remove("freespacezip");
    }

    private void GlobalFrom137To138(JObject o)
    {
        // Any missing node along the path throws; the exception is caught and logged, so the rest
        // of GlobalMigrate still runs.
        try
        {
            //turning the old tutorial step event into a contract event
            var sourceEvent = o["playercontext"]["data"]["Events"]["ActiveEvents"].FirstOrDefault(a =>
                a["TemplateID"].Value<int>() == 5244 && a["$type"].Value<string>() == "TutorialGameEvent, Assembly-CSharp");
            if (sourceEvent != null)
            {
                sourceEvent["$type"] = "ContractGameEvent, Assembly-CSharp";
                sourceEvent["ContractTakenTime"] = DateTime.UtcNow;
            }
        }
        catch (Exception e) 
        { 
           Log.Error("GlobalFrom137To138 exception: " + e);
        }
    }

    /// <summary>
    /// The &amp;&amp; inside check1 binds more tightly than ||, so the test means "Events exists
    /// and event 1746 is either active or among the completed IDs". If it holds, the listed IDs are
    /// taken out of the progress and the chronicle events are added as completed. If it does not
    /// hold, the whole save is replaced by a fresh start save that keeps only the player's identity
    /// and purchased amounts.
    /// </summary>
    private void GlobalFrom143To144(ref JObject o) // Completed Ex-Worlds Redistribution 
    {
        var playerContext = o["playercontext"]["data"];

        bool check1 = playerContext["Events"] != null &&
                      (playerContext["Events"]["ActiveEvents"] != null &&
                       playerContext["Events"]["ActiveEvents"].Any(evnt => evnt["TemplateID"].Value<int>() == 1746) ||
                       playerContext["Events"]["CompletedEvents"] != null &&
                       ((JArray)playerContext["Events"]["CompletedEvents"]).Any(id => id.Value<int>() == 1746));

        if (check1)
        {
            var transitionalQuestGroup = new[]{5041, 5898, 5059, 5398, 5369, 5173, 5905, 5907, 5908, 5909, 5222, 5206, 6344, 6431, 5911, 5419,   5581, 6347, 6355, 5403, 6372, 5255, 5408, 6375, 6118, 5912, 5498,  6116, 6010, 5421, 5921, 5913, 5914, 5915,  5436, 6083, 6426, 5350,  6440, 5028, 6537, 6100, 6539, 6533, 6094,
                                               5096, 4960, 4963, 5300, 4964, 5302, 5303, 5198, 4971, 5138, 5154, 4965, 6815, 6478, 5497, 6383, 6052, 4979, 4980, 5022, 5944, 5024, 6818, 5029, 5871, 5880, 5031, 5032, 5034, 5035, 5036, 5379, 6388, 1632, 5068, 5069, 5039, 6838, 5210, 5211, 5066, 5390, 2274, 2291, 2292, 2293,
                                               5374, 6508, 6509, 5365, 5358, 6036, 5363, 6393, 6394, 6050, 5402, 6367, 6368, 6369, 6370, 6358, 6008, 5412, 5405, 5432, 5438, 5440, 5442, 6051, 5495, 5410, 6017, 5956, 5961, 5964, 6842,
                                               5285, 5287, 5289, 5984, 5986, 6722, 5969, 5970, 5971, 5992, 5996, 6009, 6123, 6125, 6133, 6034, 6415, 6683, 6417, 6418, 6442, 6443, 6444, 6446, 6028, 2529, 6084,
                                               5272, 5271, 6378, 6427, 6436, 6435, 5004};
            if (playerContext["Events"]["CompletedEvents"] == null)
                playerContext["Events"]["CompletedEvents"] = new JArray();
            // FirstOrDefault finds one entry, so only the first matching completed ID and the
            // first matching permanent action are removed for each ID in the list.
            foreach (var rid in transitionalQuestGroup)
            {
                var eventToDelete =
                    playerContext["Events"]["CompletedEvents"].FirstOrDefault(id => id.Value<int>() == rid);
                if(eventToDelete != null)
                eventToDelete.Remove();
                var permanentsEventsToDelete = playerContext["Events"]["PermanentActions"] == null ? null :
                    playerContext["Events"]["PermanentActions"].FirstOrDefault(id => id["EventID"].Value<int>() == rid);
                if(permanentsEventsToDelete != null)
                permanentsEventsToDelete.Remove();
            }

               // replace quest (1746) with completed quests (7804, 7717)
            var retroQuestChanges = Data.EditorParsedData.S.GameEventLaunchInfos.Values.Where(e=> e.ChronicleID == 7804 || e.ChronicleID == 7717);
            // This adds the IDs of every launch info in those two chronicles, taken from the
            // editor data and not from the player's save.
            foreach (var e in retroQuestChanges) ((JArray)playerContext["Events"]["CompletedEvents"]).Add(e.ID);
        }
        else
        {
            var playerInfoID = playerContext["PlayerInfoID"].Value<int>();
            var playerName = playerContext["PlayerName"].Value<string>();
            int premiumCredits = 0;
            int premiumCurrency = 0;
            var savedUserId = playerContext["SavedUserID"].Value<string>();

            if (o["socialstats"]["data"]["transactions"] != null)
            {
                JsonSerializer tranSerializer = new JsonSerializer();
                tranSerializer.Converters.Add(new DateTimeJsonConverter());
                Dictionary<string, SSTransaction> trs =
                    tranSerializer.Deserialize<Dictionary<string, SSTransaction>>(
                        o["socialstats"]["data"]["transactions"].CreateReader());
                // Only transactions with sentToServer of at least 2 whose productID matches a bank
                // entry's AppleID are counted. For example, two such purchases of 100 and 50
                // credits add 150 to gameMoney.
                foreach (SSTransaction tr in trs.Values)
                {
                    if (tr.sentToServer < 2)
                        continue;
                    var entry = Data.EditorParsedData.S.BankEntries.Values.FirstOrDefault(a => a.AppleID == tr.productID);

                    if (entry != null)
                    {
                        premiumCredits += tr.credits_x;
                        premiumCurrency += tr.diamonds_x;
                    }
                }
            }

            var budWorld = (TextAsset)Resources.Load("Data/new_tutor_start_save");
            var jsonR = new JsonTextReader(new StringReader(budWorld.text));
            // Replacing o here discards all other paths of the old save. This is why GlobalMigrate
            // and its callers pass the tree by ref and store the result back into SavedState.
            o = (JObject)JToken.ReadFrom(jsonR);
            // The start-save asset holds masked values, so they are turned back into ints before
            // the money fields are added to as numbers.
            Deobfuscate(o);
            playerContext = o["playercontext"]["data"];
            playerContext["gameMoney"] = playerContext["gameMoney"].Value<int>() + premiumCredits;
            playerContext["realMoney"] = playerContext["realMoney"].Value<int>() + premiumCurrency;
            playerContext["PlayerName"] = playerName;
            playerContext["PlayerInfoID"] = playerInfoID;
            playerContext["SavedUserID"] = savedUserId;
        }
    }

    private void From134To135(string path, JObject o)
	{
	}

    /// <summary>
    /// Needs at least 16 slots before the four nulls are added, because indexes up to 19 are used.
    /// In slots 8 to 15, a LaserDrill item is moved to slot 18 and a WarpDrive item to slot 19, and
    /// the old slot is set to null. Any other item stays where it is.
    /// </summary>
    private void From137To138(string path, JObject o)
    {
        if (path != "playercontext") return;

        var slots = (JArray) o["Ship"]["ItemsInSlots"]["slots"];
        for (int i = 0; i < 4/*num of slots added in version 137*/; i++)
        {
            slots.Add(null);
        }
        for (int i = 8; i<16; i++)
        {
            var item = slots[i];
            if (item.Type != JTokenType.Null)
            {
                var itemData = ItemUtility.ItemReferences[item["id"].Value<int>()];
                if (itemData.Type == ItemType.LaserDrill)
                {
                    slots[18] = item;
                    slots[i] = null;
                } 
                else if (itemData.Type == ItemType.WarpDrive)
                {
                    slots[19] = item;
                    slots[i] = null;
                }

            }
        }
    }

    private void From138To139(string path, JObject o) // Ex-worlds. Compensating for segregated transit contracts.
    {
        if (path != "playercontext") return;
        if (o["Events"]["PermanentActions"] == null) return;

        // remove the permanent action of the taken quest step once its follow-up is completed
        var exQuestStepTaken = ((JArray)o["Events"]["PermanentActions"]).FirstOrDefault(e =>
                e["EventID"] != null && e["EventID"].Value<int>() == 5173);
        if (exQuestStepTaken != null)
        {
            if (((JArray)o["Events"]["CompletedEvents"]).Select(e => e.Value<int>()).ToArray().Contains(5905))
                ((JArray)o["Events"]["PermanentActions"]).Remove(exQuestStepTaken);
        }
    }

    /// <summary>
    /// Rewrites the "$type" string, so the TypeNameHandling.Auto serializer in Load builds
    /// SimpleComplexEvent for these entries.
    /// </summary>
    private void From140To141(string path, JObject o) // Ex-worlds. Destroy Fleets Complex Event - backwards compatibility fix
    {
        if (path != "playercontext") return;
        var complexEvents = o["ComplexEvents"];
        if (complexEvents == null) return;
        var activeEvents = complexEvents["ActiveEvents"];
        if (activeEvents == null) return;
        foreach (var activeEvent in activeEvents)
        {
            if (activeEvent["$type"].Value<string>() == "DestroyFleetsComplexEvent, Assembly-CSharp") activeEvent["$type"] = "SimpleComplexEvent, Assembly-CSharp";
        }
    }

    private void From141To142(string path, JObject o)
    {
        if (path != "playercontext") return;
        if (o["CurrentFreeSpaceID"].Value<int>() == 7201) o["CurrentFreeSpaceID"] = 117;
    }

    private void From142To143(string path, JObject o)
    {
        if (path != "playercontext") return;
        // 7339 is Contaminated Grown
        RemoveQuestsFromChronicles(o, 7339, 7205, 7226);
    }

    private void From144To145(string path, JObject o)
    {
        if (path != "playercontext") return;
        // 7624 is Mars Troubles
        RemoveQuestsFromChronicles(o, 7624, 7534, 7550);
    }

    private void From145To146(string path, JObject o)
    {
        if (path != "playercontext") return;
        if (o["level"].Value<int>() == 30)
            o["experience"] = 1588950;
    }

    /// <summary>
    /// Matches are gathered into toRemove and removed after each loop, because removing from a
    /// JArray while enumerating it throws. Template IDs missing from GameEventLaunchInfos are kept.
    /// Events.ActiveEvents, CompletedEvents and Contracts.nonGeneratedContractsThatCanBeTaken must
    /// exist; ComplexEvents is optional.
    /// </summary>
    private void RemoveQuestsFromChronicles(JObject o, int evntId, params int[] chrIds)
    {
        var toRemove = new List<JToken>();
        foreach (JObject activeEvent in o["Events"]["ActiveEvents"])
        {
            var templateID = activeEvent["TemplateID"].Value<int>();
            if (templateID == evntId)
                toRemove.Add(activeEvent);
            else
            {
                GameEventLaunchInfo launchInfo;
                if (!Data.EditorParsedData.S.GameEventLaunchInfos.TryGetValue(templateID, out launchInfo))
                    continue;
                if(launchInfo.ChronicleID.HasValue && chrIds.Contains(launchInfo.ChronicleID.Value))
                    toRemove.Add(activeEvent);
            }
        }
        foreach (var r in toRemove) ((JArray) o["Events"]["ActiveEvents"]).Remove(r);
        toRemove.Clear();

        // that obsolete chain of quests has only parent events, no children
        if (o["ComplexEvents"] != null)
        {
            foreach (JObject activeEvent in o["ComplexEvents"]["ActiveEvents"])
            {
                var templateID = activeEvent["TemplateID"].Value<int>();
                if (templateID == evntId)
                    toRemove.Add(activeEvent);
            }
            foreach (var r in toRemove)
                ((JArray)o["ComplexEvents"]["ActiveEvents"]).Remove(r);
            toRemove.Clear();
        }

        foreach (var completedEvent in o["Events"]["CompletedEvents"])
        {
            var templateID = completedEvent.Value<int>();
            GameEventLaunchInfo evnt;
            if (!Data.EditorParsedData.S.GameEventLaunchInfos.TryGetValue(templateID, out evnt))
                continue;
            if (evnt.ChronicleID.HasValue && chrIds.Contains(evnt.ChronicleID.Value))
                toRemove.Add(completedEvent);
        }
        foreach (var r in toRemove)
            ((JArray)o["Events"]["CompletedEvents"]).Remove(r);
        toRemove.Clear();

        // drop stored contracts that belong to those chronicles
        foreach (JObject storedContract in o["Events"]["Contracts"]["nonGeneratedContractsThatCanBeTaken"])
        {
            var templateID = storedContract["ID"].Value<int>();
            GameEventLaunchInfo evnt;
            if (!Data.EditorParsedData.S.GameEventLaunchInfos.TryGetValue(templateID, out evnt))
                continue;
            if (evnt.ChronicleID.HasValue && chrIds.Contains(evnt.ChronicleID.Value))
                toRemove.Add(storedContract);
        }
        foreach (var r in toRemove)
            ((JArray)o["Events"]["Contracts"]["nonGeneratedContractsThatCanBeTaken"]).Remove(r);
    }

    /// <summary>
    /// Resetting both Position and Length keeps bytes of a longer earlier save from staying behind
    /// the new data. The marker byte goes first, so the hash and the file both include it.
    /// </summary>
    private void SetSaveBuffer()
    {
        saveBuffer.Position = 0;
        saveBuffer.SetLength(0);

        saveBuffer.WriteByte(BinarySaveFirstChar);
        var bsonW = new Newtonsoft.Json.Bson.BsonWriter(saveBuffer);
        SavedState.WriteTo(bsonW);
        bsonW.Flush();
    }

    /// <summary>
    /// Hashes the file as it is on disk, not SavedState, so the stored hash matches the bytes
    /// loadStream will compare against later.
    /// </summary>
    public void RecreateSignature()
    {
        Log.Print("Recreating signature");
        saveBuffer.Position = 0;
        saveBuffer.SetLength(0);

        var b = File.ReadAllBytes(SaveFilePath);
        saveBuffer.Write(b, 0, b.Length);
        SetSignature();
    }

    private void SetSignature()
    {
        var sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        // The Length passed limits the hash to the written bytes, not the whole backing array
        // returned by GetBuffer.
        UInt32 hash = Useful.MurmurHash2 (saveBuffer.GetBuffer(), (int)saveBuffer.Length);
        
        using (Stream fs = File.Open(Useful.GetSavePath() + SignatureFileName, System.IO.FileMode.Create, FileAccess.Write))
        {
            // BinaryWriter writes the uint as 4 little-endian bytes, and CheckSignature reads it
            // back with ReadUInt32 in the same way.
            BinaryWriter sr = new BinaryWriter(fs);
            sr.Write(hash);
            sr.Flush();
        }
        sw.Stop();
    }

    /// <summary>
    /// A missing hash file counts as a failed check. The comparison uses whatever bytes are in
    /// saveBuffer at the time, so loadStream fills it from the file before calling this.
    /// </summary>
    private bool CheckSignature(int saveVersion)
    {
        if (!File.Exists(Useful.GetSavePath() + SignatureFileName))
            return false;

        UInt32 localHash;
        using (Stream sigFS = File.Open(Useful.GetSavePath() + SignatureFileName, System.IO.FileMode.Open, FileAccess.Read))
        {
            BinaryReader sr = new BinaryReader(sigFS);
            localHash = sr.ReadUInt32();
        }

        UInt32 cbh = Useful.MurmurHash2(saveBuffer.GetBuffer(), (int)saveBuffer.Length);
        return localHash == cbh;
    }

    #region Numeric obfuscation

    private void Obfuscate(JObject o)
    {
        var pc = (JObject)o["playercontext"]["data"];
        ObfuscationChangePropertyNameAndInt(pc, "realMoney", "colour1");
        ObfuscationChangePropertyNameAndInt(pc, "gameMoney", "colour2");
        ObfuscationChangePropertyNameAndInt(pc, "experience", "colour3");
        ObfuscationChangePropertyNameAndInt(pc, "level", "colour4");
    }

    private void Deobfuscate(JObject o)
    {
        var pc = (JObject)o["playercontext"]["data"];
        ObfuscationRestorePropertyNameAndInt(pc, "level", "colour4");
        ObfuscationRestorePropertyNameAndInt(pc, "experience", "colour3");
        ObfuscationRestorePropertyNameAndInt(pc, "gameMoney", "colour2");
        ObfuscationRestorePropertyNameAndInt(pc, "realMoney", "colour1");
    }

    private void ObfuscationChangePropertyNameAndInt(JObject o, string oldPropertyName, string newPropertyName)
    {
        // An absent property is left absent rather than written as a masked zero.
        if (o[oldPropertyName] == null) return;
        var intVal = o[oldPropertyName].Value<int>();
        o.Remove(oldPropertyName);
        o[newPropertyName] = ObfuscateInt(intVal);
    }

    private void ObfuscationRestorePropertyNameAndInt(JObject o, string oldPropertyName, string newPropertyName)
    {
        if (o[newPropertyName] == null) return;
        var strVal = o[newPropertyName].Value<string>();
        o.Remove(newPropertyName);
        o.AddFirst(new JProperty(oldPropertyName, DeobfuscateInt(strVal)));
    }

    private static byte []obfuscationSeq = {0x00, 0x00, 0x00, 0x00};

    public static int DeobfuscateInt(string s)
    {
        // Reads the uppercase hex made by ToString("X") without a "0x" prefix. An 8-digit value
        // with the top bit set parses back to a negative int.
        int ensc = int.Parse(s, NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowHexSpecifier);

        var b0 = (byte)((ensc & 0xff) ^ obfuscationSeq[0]);
        var b1 = (byte)(((ensc >> 8) & 0xff) ^ obfuscationSeq[1]);
        var b2 = (byte)(((ensc >> 16) & 0xff) ^ obfuscationSeq[2]);
        var b3 = (byte)(((ensc >> 24) & 0xff) ^ obfuscationSeq[3]);

        // The top byte shifted by 24 wraps into the sign bit, so negative inputs come back with
        // their sign.
        var intVal = b0 + (b1 << 8) + (b2 << 16) + (b3 << 24);

        return intVal;
    }

    /// <summary>
    /// n is split into four bytes from low to high, so 1000 = 0x3E8 gives E8, 03, 00, 00 before
    /// masking. ToString("X") drops leading zeros, so the string length varies with the value.
    /// </summary>
    public static string ObfuscateInt(int n)
    {
        var b0 = (byte)((n & 0xff) ^ obfuscationSeq[0]);
        var b1 = (byte)(((n >> 8) & 0xff) ^ obfuscationSeq[1]);
        var b2 = (byte)(((n >> 16) & 0xff) ^ obfuscationSeq[2]);
        var b3 = (byte)(((n >> 24) & 0xff) ^ obfuscationSeq[3]);

        return (b0 + (b1 << 8) + (b2 << 16) + (b3 << 24)).ToString("X");
    }

    #endregion

    /// <summary>
    /// Only the save file on disk is checked; the bundled "save" asset that LoadFromDisk falls back
    /// to is not counted.
    /// </summary>
    public static bool ExistSaveFile()
    {
        return File.Exists(SaveFilePath);
    }
}
