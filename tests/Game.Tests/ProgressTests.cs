using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Xunit;

namespace Game.Tests.Progress
{
	public class ProgressTests : IDisposable
	{
		static readonly string[] Files = { "localizationStrings", "settings", "startMovie", "options", "itemTypes", "itemGroups", "impact", "items", "filterTabs", "ships", "asteroids", "containers", "areas", "starSystem", "starLinks", "areaLinks", "drops", "planets", "spaceStations", "spaceObjects", "levels", "skills", "skillGroups", "kinds", "fractions", "shipClass", "bank", "links", "music", "shipEffect", "fireEffects", "persPosition", "components", "lighting", "localisationTutorial", "combEffects", "chronicles", "reputation", "priz", "windowTypes", "currency", "gameWindow", "fightSettings", "contractBase", "farmSettings", "tradeSetting", "marathon", "npcs", "protagonist", "arrowPosition", "events_map", "eventsLaunchInfo", "shipGroup", "prefabsActions", "shop", "produce", "commerce", "prefabsBehaviors_map", "npcFleet_map", "ability", "generatedEvents_map", "generatedEventsLaunchInfo", "hangars", "actions", "playerName", "pushMessage", "worldEvents", "behaviorInFight", "achievements" };
		readonly string oldRes = EngineHost.ResourcesPath, res = Path.Combine(Path.GetTempPath(), "prog" + Guid.NewGuid().ToString("N"));
		PlayerContext pc;

		// The data files are read from the documents data folder (Resources caches its assets for the whole run).
		void MakeData(string[] events, params (string name, string json)[] data)
		{
			pc = new GameObject("pc").AddComponent<PlayerContext>();
			// Start's InitialDataProcess sets data version "0" (the bundled data copied to the documents folder).
			typeof(PlayerContext).GetProperty("DataVersion").SetValue(pc, "0");
			var dir = NativePlugin.GetDocumentsDirectory() + "jsdata/" + pc.DataVersion + "/ru/";
			Directory.CreateDirectory(dir);
			foreach (var f in Files) File.WriteAllText(dir + f + ".txt", "{}");
			File.WriteAllText(dir + "marathon.txt", "{'firstArtefactPart':[['a','b']],'secondArtefactPart':[['a','b']],'thirdArtefactPart':[['a','b']],'fourthArtefactPart':[['a','b']]}");
			File.WriteAllText(dir + "shop.txt", "{'1':{'id':1,'currencyExchange':[],'products':[]}}");
			File.WriteAllText(dir + "tradeSetting.txt", "{'mainShop':1,'pvpShop':1}");
			File.WriteAllText(dir + "items.txt", "{'1':{'id':1,'type':'Mineral','group':'Special','model':'m'},'2':{'id':2,'type':'ForcedFuel','group':'Special'},'3':{'id':3,'type':'PowerCrystal','group':'Special','unique':'redCrystall'},'4':{'id':4,'type':'PowerCrystal','group':'Special','unique':'blueCrystall'},'5':{'id':5,'type':'PowerCrystal','group':'Special','unique':'purpleCrystall'}}");
			File.WriteAllText(dir + "itemTypes.txt", "{'Mineral':{},'ForcedFuel':{},'PowerCrystal':{}}");
			File.WriteAllText(dir + "ships.txt", "{'9':{'id':9,'title':'S','class':'Shuttle','level':1,'quality':'Common','model':'m','stats':{'manoeuver':1,'attackPower':1,'rotateRadius':1}}}");
			foreach (var d in data) File.WriteAllText(dir + d.name + ".txt", d.json);
			Lazy(dir, "events", events);
			Lazy(dir, "generatedEvents", data.Where(a => a.name == "generatedEvents").Select(a => a.json).ToArray());
			EngineHost.ResourcesPath = res;
			new Data.EditorParsedData();
		}

		// Loads a player save through the game's own path (Start: LoadFromAsset, ExperimentalPlayerContextLoad); autosave
		// off, as its report to the server needs the network.
		const string Player = "{'isAutoSaveDisabled':true,'gameMoney':500,'realMoney':7,'level':1,'experience':1234,'PlayerName':'Ann','StationStorage':{'Bags':[]},'Inventory':{'Bags':[]},'Reputation':{},'Events':{},'ArtifactBuffs':{},'SavedAsyncOps':{},'Ship':{'TemplateID':9,'ItemsInSlots':{'$type':'PlayerShipSlotInventory, Assembly-CSharp','slots':[null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null,null]}}}";
		void LoadPlayer(string data = "{}", int version = 146)
		{
			var save = Newtonsoft.Json.Linq.JObject.Parse(Player);
			save.Merge(Newtonsoft.Json.Linq.JObject.Parse(data));
			var name = "s" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(Path.Combine(res, "Data"));
			File.WriteAllText(Path.Combine(res, "Data", name + ".txt"), "{'playercontext':{'version':" + version + ",'data':" + save + "}}");
			new SaveManager().LoadFromAsset("Data/" + name);
			Assert.True(SaveManager.S.ExperimentalPlayerContextLoad());
			new SocialStats();
			var sound = new GameObject("sound");
			sound.AddComponent<AudioSource>();
			sound.AddComponent<SoundManager>();
			sound.AddComponent<UISoundPreset>();
		}

		// Lazily read tables: the items one after another, and an id -> [offset, length] map.
		static void Lazy(string dir, string name, string[] items)
		{
			var text = ""; var map = new Newtonsoft.Json.Linq.JObject();
			foreach (var e in items)
			{
				var o = Newtonsoft.Json.Linq.JObject.Parse(e);
				map[(o["ID"] ?? o["id"]).ToString()] = new Newtonsoft.Json.Linq.JArray(text.Length, e.Length);
				text += e;
			}
			File.WriteAllText(dir + name + "_map.txt", map.ToString());
			File.WriteAllText(dir + name + ".txt", text);
		}

		public void Dispose()
		{
			EngineHost.ResourcesPath = oldRes;
			foreach (var go in new[] { "pc", "pc2", "sound", "tutorial", "menu" }.Select(GameObject.Find).Where(a => a != null)) UnityEngine.Object.DestroyImmediate(go);
			// Singletons set by the data, the save and the managers it creates.
			foreach (var t in new[] { typeof(PlayerContext), typeof(Data.EditorParsedData), typeof(SaveManager), typeof(EventsManager), typeof(SocialStats), typeof(SavedAsyncOpsManager),
				typeof(DailyBonusManager), typeof(SoundManager), typeof(UISoundPreset), typeof(GameSettingsData), typeof(GameSettings), typeof(BattleSettings), typeof(TradeSettings),
				typeof(DailyBonusInfo), typeof(MiningSettings), typeof(ContractSystemSettings) })
			{
				var f = t.GetField("S") ?? t.GetField("instance");
				if (f != null) f.SetValue(null, null); else t.GetProperty("S", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
			}
			UIComplexImageButton.ClearTutorialButtons();
			// Contract generation seeds the engine's random and sets back the seed it read (0 here): unseed it again.
			UnityEngine.Random.seed = Guid.NewGuid().GetHashCode();
			if (Directory.Exists(res)) Directory.Delete(res, true);
			var data = NativePlugin.GetDocumentsDirectory() + "jsdata/0";
			if (Directory.Exists(data)) Directory.Delete(data, true);
		}

		const string Quest = "{'ID':100,'Type':'DialogContract','character':7,'startAction':[{'func':'action.lockInterface'}],'finishAction':[{'func':'action.unlockInterface'}],'Tasks':[{'func':'BuyShip','arruuid':'t1','window.ships.number.1':{'id':9}}]}";
		const string Npc = "{'7':{'ID':7}}", Levels = "{'1':{'exp':0,'questExp':20,'questMoney':50,'contExp':0,'contMoney':70},'2':{'exp':5000}}";

		// The quest's launch actions lock the interface and its finish actions unlock it.
		[Fact]
		public void QuestTaskCompletesAndRewardIsGiven()
		{
			MakeData(new[] { Quest }, ("npcs", Npc), ("levels", Levels));
			LoadPlayer();
			var quest = (QuestGameEvent)EventsManager.S.LaunchEvent(100);
			Assert.Contains(quest, EventsManager.S.ActiveEvents);
			Assert.True(pc.TutorialInterfaceState.IsInterfaceLocked);
			EventsManager.S.BuyShip(8);
			Assert.False(quest.IsAllTasksCompleted);
			EventsManager.S.BuyShip(9);
			Assert.True(quest.IsAllTasksCompleted);
			Assert.False(pc.TutorialInterfaceState.IsInterfaceLocked);
			quest.RemoveFromListAndCompleteEvent();
			Assert.Equal(new[] { 550, 1254, 1 }, new[] { pc.GameMoney, pc.Experience, pc.Level });
			Assert.Empty(EventsManager.S.ActiveEvents);
			Assert.Contains(100, EventsManager.S.CompletedEvents);
		}

		// A designer contract is offered when the player's level is in its range and its condition holds.
		[Theory]
		[InlineData("[50]", 2, true)]
		[InlineData("[]", 2, false)]
		[InlineData("[50]", 6, false)]
		public void ContractIsOfferedOnlyWhenConditionAndLevelAllow(string completed, int level, bool offered)
		{
			const string contract = "{'ID':200,'Type':'Contract','character':7,'contractLevels':{'1':[1,5]},'conditions':[{'func':'cond.eventCompleted','window.events.number.1':{'id':50}}],'Tasks':[{'func':'BuyShip','arruuid':'t1','window.ships.number.1':{'id':9}}]}";
			MakeData(new[] { contract }, ("npcs", Npc), ("levels", "{'1':{'contExp':0,'contMoney':70},'2':{'contExp':0,'contMoney':70}}"), ("eventsLaunchInfo", "{'200':" + contract + "}"),
				("contractBase", "{'contractListReloadTime':[[60,1,100]],'contractAtLevels':[[3,1,100]]}"));
			LoadPlayer("{'level':" + level + ",'Events':{'CompletedEvents':" + completed + "}}");
			var contracts = EventsManager.S.Contracts;
			contracts.Update();
			Assert.Equal(offered, contracts.AllContracts.Any(a => a.I.ID == 200 && !a.IsTaken));
			if (!offered) return;
			Assert.Equal(70, contracts.AllContracts.Single().Money);
			Assert.Contains(200, contracts.ContractsThatHaveExclamationMark);
			contracts.TakeContract(Data.EditorParsedData.S.GameEvents[200]);
			Assert.Empty(contracts.AllContracts);
			Assert.Empty(contracts.ContractsThatHaveExclamationMark);
		}

		// A login on the next day extends the streak (five days make an artifact part), the same day grants nothing,
		// a gap resets it.
		[Theory]
		[InlineData(1, 2, 0, 3, 0, true)]
		[InlineData(1, 4, 1, 5, 2, true)]
		[InlineData(1, 5, 2, 1, 2, true)]
		[InlineData(1, 0, 4, 1, 0, true)]
		[InlineData(0, 2, 0, 2, 0, false)]
		[InlineData(3, 2, 0, 0, 0, false)]
		public void DailyBonusLoginFollowsTheStreak(int daysAgo, int days, int parts, int newDays, int newParts, bool rewarded)
		{
			MakeData(new string[0], ("marathon", "{'condActivation':[],'firstArtefactPart':[['a','b']],'secondArtefactPart':[['a','b']],'thirdArtefactPart':[['a','b']],'fourthArtefactPart':[['a','b']]}"));
			LoadPlayer("{'LastAltTabIntoGameDate':" + DateTime.UtcNow.Date.AddDays(-daysAgo).Ticks + ",'DailyBonus':{'CompletedDays':" + days + ",'CompletedArtifactParts':" + parts + "}}");
			pc.DailyBonus.Login();
			Assert.Equal(new[] { newDays, newParts }, new[] { pc.DailyBonus.CompletedDays, pc.DailyBonus.CompletedArtifactParts });
			Assert.Equal(rewarded, SavedAsyncOpsManager.S.Ops.OfType<SavedAsyncOps.ClaimDailyBonusReward>().Any());
		}

		// Two taken contracts come from the save; the one past its finish time expires on the list refresh and is dropped
		// (a repeating one goes on cooldown). The other counts only its own container, up to its need.
		[Fact]
		public void ContractExpiresAndTaskCountsUpToItsNeed()
		{
			Func<int, int, string> contract = (id, box) => "{'ID':" + id + ",'Type':'Contract','character':7,'repeat':true,'cooldown':60,'ContractDuration':30,'Tasks':[{'func':'OpenContainers','arruuid':'t1','input.number.1':2,'window.containers.number.1':{'id':" + box + "}}]}";
			MakeData(new[] { contract(200, 40), contract(201, 41) }, ("npcs", Npc), ("levels", Levels),
				("eventsLaunchInfo", "{'200':" + contract(200, 40) + ",'201':" + contract(201, 41) + "}"),
				("contractBase", "{'contractListReloadTime':[[60,1,100]],'contractAtLevels':[[3,1,100]]}"));
			Func<int, int, string> taken = (id, minutes) => "{'$type':'ContractGameEvent, Assembly-CSharp','TemplateID':" + id + ",'WasDialogPlayed':true,'TaskProgress':[],'ContractFinishTime':" + DateTime.UtcNow.AddMinutes(minutes).Ticks + "}";
			LoadPlayer("{'Stats':{},'Events':{'ActiveEvents':[" + taken(200, -1) + "," + taken(201, 20) + "]}}");
			EventsManager.S.Init(false);
			EventsManager.S.Contracts.RefreshGeneratedContracts();
			var left = (ContractGameEvent)Assert.Single(EventsManager.S.ActiveEvents);
			Assert.Equal(201, left.TemplateID);
			Assert.False(EventsManager.S.RepeatedEventCanBeLaunched(200));

			var task = (Events.CountTaskProgress)left.TaskProgress.Single();
			EventsManager.S.OpenContainer(40);
			EventsManager.S.OpenContainer(41);
			Assert.Equal(1, task.Count);
			Assert.False(task.IsCompleted);
			task.Increase(5);
			Assert.Equal(2, task.Count);
			Assert.True(left.IsAllTasksCompleted);
			Assert.Equal(1, pc.Stats.CompletedContracts);
		}

		// A reward op still pending in the save runs once loading is over, and only once.
		[Fact]
		public void PendingRewardOpRunsAfterLoad()
		{
			MakeData(new string[0]);
			LoadPlayer("{'SavedAsyncOps':{'Ops':[{'$type':'SavedAsyncOps.GainResource, Assembly-CSharp','amount':30,'resType':'Money'}]}}");
			Run(0);
			Assert.Equal(500, pc.GameMoney);
			pc.IsLoading = false;
			Run(0);
			Assert.Equal(530, pc.GameMoney);
			Assert.Empty(SavedAsyncOpsManager.S.Ops);
			Run(0);
			Assert.Equal(530, pc.GameMoney);
		}

		// One generated contract is offered per distinct target: the second mining contract on the same asteroid is
		// refused. The save keeps only its seed, and loading rebuilds the same contract.
		[Fact]
		public void GeneratedContractIsOfferedAndRebuiltFromItsSeed()
		{
			MakeData(new string[0], ("npcs", Npc), ("levels", Levels), ("starSystem", "{'1':{'id':1,'title':'Sol'}}"), ("areas", "{'5':{'id':5,'parent':1,'title':'Belt'}}"),
				("asteroids", "{'30':{'id':30,'title':'Rock','area':{'1':5}}}"),
				("generatedEvents", "{'id':60,'title':'Mine','characters':{'1':7},'type':'Extraction','task':'t','description':'Mine {Count} {Asteroid} in {InFreeSpace}','settings':{'select.difficulty.string.1':'Easy','input.number.1':10,'input.number.2':10,'input.number.3':1,'special.1':{'func':'special.genExtractAsteroids','arr.window.asteroids.number.1':[{'id':30}],'input.number.1':3,'input.number.2':9,'input.number.3':1}}}"),
				("generatedEventsLaunchInfo", "{'60':{'id':60,'type':'Extraction','conditions':[]}}"),
				("contractBase", "{'contractListReloadTime':[[60,1,100]],'contractAtLevels':[[3,1,100]],'contractLevels':{'1':[1,10]},'genSettings':[{'func':'subject.creditsForComplet','input.number.2':1},{'func':'subject.expForComplet'},{'func':'subject.realsForProlong'},{'func':'subject.difficultySettings','input.number.1':100}]}"));
			LoadPlayer("{'CurrentFreeSpaceID':5}");
			var contracts = EventsManager.S.Contracts;
			contracts.CheckRefreshGeneratedContracts();
			var offered = Assert.Single(contracts.AllContracts);
			Assert.True(offered.I.IsAutoGenerated);
			Assert.Equal(int.MinValue, offered.I.ID);
			Assert.Equal(70, offered.Money);
			var task = Assert.IsType<Events.TaskStaticInfos.ExtractMultipleAsteroids>(offered.I.Tasks.Single());
			Assert.Equal("Mine " + task.Count + " Rock in Belt", offered.I.QuestDescription);
			Assert.InRange(task.Count, 3, 9);
			Assert.True(contracts.NextContractsListRefresh > DateTime.UtcNow.AddMinutes(59));

			var saved = JsonConvert.SerializeObject(contracts, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
			Data.EditorParsedData.S.GameEvents.Remove(offered.I.ID);
			var loaded = JsonConvert.DeserializeObject<ContractsManager>(saved, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
			loaded.OnDeserializedInit();
			var rebuilt = Data.EditorParsedData.S.GameEvents[int.MinValue];
			Assert.Equal(offered.I.QuestDescription, rebuilt.QuestDescription);
			Assert.Equal(task.Count, ((Events.TaskStaticInfos.ExtractMultipleAsteroids)rebuilt.Tasks.Single()).Count);
		}


		// The launch poll starts an ownerless event once its condition holds; a tutorial waits for its own delay only,
		// not for the global quest delay.
		[Theory]
		[InlineData(0, 0.6)]
		[InlineData(1, 1.8)]
		public void OwnerlessEventLaunchesWhenItsConditionHolds(int delay, double seconds)
		{
			var tutorial = "{'ID':300,'Type':'Tutorial','delay':" + delay + ",'conditions':[{'func':'cond.eventCompleted','window.events.number.1':{'id':50}}],'startAction':[{'func':'action.lockInterface'}]}";
			MakeData(new[] { tutorial }, ("eventsLaunchInfo", "{'300':" + tutorial + "}"), ("settings", "{'questDelay':5}"),
				("contractBase", "{'contractListReloadTime':[[60,1,100]],'contractAtLevels':[[0,1,100]]}"));
			LoadPlayer("{'Events':{'NextChronicleQuest':{'Human':-1,'Geredo':-1,'Aury':-1},'IsChronicleStarted':{'Human':false,'Geredo':false,'Aury':false}}}");
			pc.IsLoading = false;
			EventsManager.S.Start();
			Run(0.5);
			Assert.DoesNotContain(300, EventsManager.S.Opt.ActiveEventIDs);
			EventsManager.S.AddToCompleted(50);
			if (delay > 0)
			{
				Run(0.5);
				Assert.DoesNotContain(300, EventsManager.S.Opt.ActiveEventIDs);
			}
			Run(seconds);
			Assert.Contains(300, EventsManager.S.Opt.ActiveEventIDs);
			Assert.True(pc.TutorialInterfaceState.IsInterfaceLocked);
		}

		static T Part<T>(GameObject root, string name) where T : Component
		{
			var go = new GameObject(name);
			go.transform.parent = root.transform;
			return go.AddComponent<T>();
		}

		// The tutorial UI prefab (and the arrow's) isn't here: the controller is put together from its widgets, and its
		// Next button is registered as showPhrase does.
		[Fact]
		public void TutorialStepLocksInterfaceAndRegisteredButtonUnlocksIt()
		{
			MakeData(new[] { "{'ID':300,'Type':'Tutorial','startAction':[{'func':'action.lockInterface'}],'finishAction':[{'func':'action.unlockInterface'}]}" }, ("levels", Levels));
			LoadPlayer();
			EventsManager.S.LaunchEvent(300);
			Assert.True(pc.TutorialInterfaceState.IsInterfaceLocked);

			var ui = new GameObject("tutorial");
			ui.SetActive(false);
			var tc = ui.AddComponent<TutorialController>();
			tc.CharacterPanel = Part<UIVisiblePanel>(ui, "panel");
			tc.LeftPersonaImage = Part<UITexture>(ui, "left");
			tc.RightPersonaImage = Part<UITexture>(ui, "right");
			tc.PhraseMessage = Part<UITutorialMessage>(ui, "phrase");
			tc.HintMessage = Part<UITutorialMessage>(ui, "hint");
			tc.NextButton = Part<UIComplexImageButton>(ui, "next");
			tc.MiddleShade = new GameObject("m"); tc.SmallShade = new GameObject("s"); tc.TopWindowShade = new GameObject("t");
			ui.SetActive(true);
			var other = Part<UIComplexImageButton>(new GameObject("menu"), "other");
			bool otherClicked = false;
			other.onClick = b => otherClicked = true;
			UIComplexImageButton.RegisterTutorialButton(tc.NextButton);

			UICamera.Click(other.gameObject);
			Assert.False(otherClicked);
			Assert.Contains(300, EventsManager.S.Opt.ActiveEventIDs);
			UICamera.Click(tc.NextButton.gameObject);
			Assert.False(pc.TutorialInterfaceState.IsInterfaceLocked);
			Assert.Contains(300, EventsManager.S.CompletedEvents);
			UICamera.Click(other.gameObject);
			Assert.True(otherClicked);
		}

		// No save on disk and none bundled starts an empty state; a save that isn't in the binary format fails to load.
		[Fact]
		public void MissingSaveStartsEmptyAndCorruptSaveThrows()
		{
			File.Delete(SavePath);
			EngineHost.ResourcesPath = res;
			new SaveManager().LoadFromDisk();
			Assert.True(SaveManager.S.isReady);
			Assert.False(SaveManager.S.isSaveLoaded);
			File.WriteAllText(SavePath, "{'playercontext':{}}");
			try { Assert.Throws<Exception>(() => new SaveManager().LoadFromDisk()); }
			finally { File.Delete(SavePath); }
		}

		// A save from version 145 goes through the 145 -> 146 migration (level 30 experience fixed).
		[Fact]
		public void OldSaveIsMigratedOnLoad()
		{
			MakeData(new string[0]);
			LoadPlayer("{'level':30,'experience':5}", 145);
			Assert.Equal(1588950, pc.Experience);
		}

		// A returning player: the first session fights the raiders (the adventure's chronicle event starts, the raiders wait out
		// of the area) and opens the container (the boss event starts, the container is spent); the next start in
		// the same folder loads that save, its events and its area with the area's fleets, and opens the persona selection.
		[Fact]
		public void SecondStartLoadsTheSessionsEventsAndSpentObjects()
		{
			var tmp = StartRun.NewFolder();
			const string adventure = "UI Root/UI Camera/AdventureActionWindow(Clone)/CloseButton", container = "FreeSpaceContainer - Container";
			var first = StartRun.Run(tmp, new[] { "3000", "init" }.Concat(FreeSpace.FreeSpaceTests.ChoosePlayer).Concat(FreeSpace.FreeSpaceTests.CloseOffer).Concat(new[] {
				"+45-90:tap:Raiders  [200] {0}", "+20-300:tap:Raiders  [200] {0}", "+3:tap:Raiders  [200] {0}", "+40:click:CloseButton",
				"+1-1500:wait:" + adventure, "+30:click:" + adventure, "+45-90:tap:" + container, "+20-300:tap:" + container, "+3:tap:" + container }).ToArray());
			Assert.Contains("FreeSpaceSpawnsManager.AddObjectSpawn: Container", first.Substring(first.IndexOf("StartTransition True: AdventureActionWindow")));
			var log = StartRun.Run(tmp, "500", "init");
			Assert.Contains("Signature check: True", log);
			Assert.Matches("FreeSpaceLevel loaded in .*Patrol  \\[100\\] \\{0\\}", log);
			Assert.Contains("StartTransition True: PlayerSelectionWindow", log);
			Assert.DoesNotContain("[Fatal]", log);
		}

		// Steps the player's async chains as PlayerContext.Update does first each frame, for a while of real time (their
		// waits use the wall clock). The player's Start isn't run: it would load the data and save again from the
		// shared folders.
		static void Run(double seconds)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			do { PlayerContext.S.Asyncs.Filter(a => a.Update()); System.Threading.Thread.Sleep(20); } while (DateTime.UtcNow < end);
		}

		static string SavePath { get { return NativePlugin.GetDocumentsDirectory() + "save.txt"; } }

		// The player's state written by FastSave to the binary save and read back by FastLoad: money, level, name,
		// completed and active events (with the interface lock their actions set), pending reward ops.
		[Fact]
		public void SaveWrittenAndReadBackGivesSameState()
		{
			MakeData(new[] { Quest }, ("npcs", Npc), ("levels", Levels));
			LoadPlayer("{'level':3,'Events':{'CompletedEvents':[11,12]}}");
			EventsManager.S.LaunchEvent(100);
			SavedAsyncOpsManager.S.LaunchOp(new SavedAsyncOps.GainResource(SavedAsyncOps.GainResource.ResourceType.Money, 30));
			try
			{
				// What PlayerContext.SaveToDisk does (its report to the server afterwards needs the network).
				SaveManager.S.ExperimentalSave("playercontext", pc.FastSave);
				SaveManager.S.SaveToDisk();
				var loaded = new GameObject("pc2").AddComponent<PlayerContext>();
				new SaveManager().LoadFromDisk();
				Assert.True(SaveManager.S.ExperimentalPlayerContextLoad());
				Assert.Same(loaded, PlayerContext.S);
				Assert.Equal(new[] { 500, 7, 3 }, new[] { loaded.GameMoney, loaded.RealMoney, loaded.Level });
				Assert.Equal("Ann", loaded.PlayerName);
				Assert.Equal(new[] { 11, 12 }, EventsManager.S.CompletedEvents);
				Assert.True(EventsManager.S.Opt.CompletedEventIDs.SetEquals(new[] { 11, 12 }));
				EventsManager.S.Init(false);
				var quest = Assert.IsType<QuestGameEvent>(Assert.Single(EventsManager.S.ActiveEvents));
				Assert.True(loaded.TutorialInterfaceState.IsInterfaceLocked);
				EventsManager.S.BuyShip(9);
				Assert.True(quest.IsAllTasksCompleted);
				Assert.False(loaded.TutorialInterfaceState.IsInterfaceLocked);
				var op = Assert.Single(SavedAsyncOpsManager.S.Ops);
				op.ExecuteAfterLoad();
				Assert.Equal(530, loaded.GameMoney);
				Assert.Empty(SavedAsyncOpsManager.S.Ops);
			}
			finally { File.Delete(SavePath); }
		}
	}
}
