/*
 * Builds a collectible container from editor JSON, gives it a visual, places it on the level, and
 * on player contact either opens it at once or goes through a key check and a confirmation dialog.
 * LoadFromEditorData must run before Init, because Init reads the icon and Keys it sets, and
 * OnSpawn reads the Areas list it fills. Opening records the event and stats, hides the object,
 * schedules a respawn or disables it, and drops a loot object. The loot's reward is the fixed loot
 * plus extra quest items rolled for each matching task.
 */
using Conditions;
using Data;
using Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rewards;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class FreeSpaceContainer : FreeSpaceObject, ICanBeLoadedFromEditorData, IHasTrait<FreeSpaceArrowed>, ISelectable
{
    private string model = null;
    private string icon = null;
    private float rotationSpeed;

    [JsonProperty]
    public string CurrentArea { get; private set; }

    public List<string> Areas { get; private set; }
    public KeyIDAndPriority[] Keys { get; private set; }

    /// <summary>
    /// One accepted key item template. When the player holds several accepted keys, the one whose
    /// entry has the lowest Priority is chosen.
    /// </summary>
    public class KeyIDAndPriority
    {
        public int ID = 0;
        public int Priority = 0;
    }

    private MultipleRewards Rewards { get; set; }
    public bool AppearsOnlyForQuest { get; private set; }

    public override UIMinimapButton.Types MinimapButtonType { get { return UIMinimapButton.Types.CONTAINER; } }

    public override string Icon { get { return icon; } }

    public void LoadFromEditorData(JToken t, string areas = null)
    {
        base.LoadFromEditorData(t);

        AppearsOnlyForQuest = t["isQuestContainer"].ValueDefaultIfNull(false);

        // Quest containers ignore condActivation. They activate when any referenced event is
        // assigned, and never when there are no referenced events.
        if (AppearsOnlyForQuest)
        {
            if (refEvents == null || refEvents.Length == 0)
            {
                ActivationCondition = new FalseCondition();
            }
            else
            {
                ActivationCondition = new OrCondition(refEvents.Select(a => new EventAssignedCondition(a) as Condition));
            }
        }
        else
        {
            ActivationCondition = Condition.ParseArrayDefaultsToAnd(t["condActivation"].ValueDefaultIfNull<JArray>(), true);
        }

        // Areas is set only when a non-empty list is passed. Otherwise it stays unset, and OnSpawn
        // places the container anywhere inside the level border.
        if (!string.IsNullOrEmpty(areas))
        {
            Areas = areas.SplitNice(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        // The key field is an object whose property values are two-element arrays [ID, Priority],
        // and the property names are ignored. For example, {"k": [12, 2]} gives ID 12 and Priority
        // 2. A missing key field gives an empty array, so Keys is never null after loading.
        Keys = t["key"] == null ? new KeyIDAndPriority[] { } :
            (from a in ((JObject)t["key"]).Properties()
             select new KeyIDAndPriority { ID = (int)((JArray)a.Value)[0], Priority = (int)((JArray)a.Value)[1] }).ToArray();

        if (t["loot"] != null)
        {
            this.Rewards = new MultipleRewards((JArray)t["loot"]);
        }

        // Disposable containers switch to single activation. Otherwise the activation type set by
        // the base loader is kept.
        if (t["disposable"].ValueDefaultIfNull(false))
        {
            this.ActivationType = ObjectActivation.SingleActivation;
        }

        this.icon = t["icon"].ValueDefaultIfNull("dummy");
    }

    public void Init(bool creatingNew)
    {
        ArrowIconName = icon;

        this.UIArrowType = ArrowType.CONTAINER;
        this.FrameTypeNew = FrameManager.FrameManagerType.Container;
        this.FrameTypeNewMinimap = FrameManager.FrameManagerType.MinimapCase;

        // Picks one model at random from Model on each Init. When Model is empty, the model field
        // keeps its earlier value.
        if (Model != null && Model.Length > 0)
        {
            model = Model.Random();
        }

        var prefab = Useful.loadResourcesAndCheck(model);
        GameObject fsContainer = null;
        if (prefab != null)
        {
            // Prefabs that carry ShipParams are built through the ship factory, and all other
            // prefabs are instantiated directly.
            if (prefab.GetComponent<ShipParams>() != null)
            {
                fsContainer = VisualFactory.createShip(prefab, null);
            }
            else
            {
                fsContainer = GameObject.Instantiate(prefab) as GameObject;
            }
        }
        else
        {
            Log.PrintError("Cannot load model '" + Model + "' for object '" + this.Title + "'");

            fsContainer = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            fsContainer.transform.localScale = new Vector3(5, 5, 5);

            // The fallback sphere is tinted red when the container needs a key, so locked
            // containers can still be told apart when their model is missing.
            if (Keys.Length > 0)
            {
                fsContainer.renderer.material.color = Color.red;
            }
        }

        // The visual sits at this object's origin with no local rotation, so the spin in OnUpdate
        // turns it about its own centre.
        fsContainer.transform.parent = this.gameObject.transform;
        fsContainer.transform.localPosition = Vector3.zero;
        fsContainer.transform.localRotation = Quaternion.identity;
        fsContainer.transform.localScale = new Vector3(scale1, scale1, scale1);

        this.rotationSpeed = rotSpeed.Value;

        // When restoring rather than creating, the game-plane position is recovered by casting a
        // ray from the current position back along the camera's view onto the y=0 plane. This
        // undoes the depth offset that SetPosition adds.
        if (!creatingNew)
            this._gamePlaneProj = Useful.ToGamePlane(Useful.RayPlaneIntersection(new Plane(Vector3.up, Vector3.zero), new Ray(this.transform.position, -Camera.main.transform.forward)));

        this.Init(fsContainer, creatingNew);
    }

    protected override void OnUpdate()
    {
        // The angle is rotationSpeed times SpaceTime.deltaTime, so the spin follows that clock
        // rather than frame count.
        Visual.transform.Rotate(this.rotAxis, rotationSpeed * SpaceTime.deltaTime);
    }

    protected override void OnSpawn()
    {
        var level = FreeSpaceLevel.S.Borderline;

        if (Areas == null || Areas.Count == 0)
        {
            // Without areas, the position is uniform over the level border rectangle.
            this.SetPosition(UnityEngine.Random.Range(level.xMin, level.xMax), UnityEngine.Random.Range(level.yMin, level.yMax));
        }
        else
        {
            // With areas, the code picks a random area, then a random passable cell in it, then a
            // random point inside that cell. For example, xMin 0, cell.X 3, cell size 10 and a
            // random value of 0.25 give x = (3 + 0.25) * 10 = 32.5.
            this.CurrentArea = Areas.Random();

            var pathing = (FreeSpaceAreaPathing)FreeSpaceLevel.S.Pathings[CurrentArea];

            var cell = pathing.PassablePoints.Random();
            var cs = FreeSpaceLevel.S.GridCellSize;
            this.SetPosition(level.xMin + (cell.X + UnityEngine.Random.value) * cs, level.yMin + (cell.Y + UnityEngine.Random.value) * cs);
        }
    }

    private Vector2 _gamePlaneProj;
    public override Vector2 GamePosition { get { return _gamePlaneProj; } }

    public void SetPosition(float x, float z)
    {
        var v = Camera.main.transform.forward;
        // The transform is offset along the camera's forward direction by zdepth, while
        // GamePosition keeps the plain x, z pair.
        this.transform.position = v.Scale(zdepth) + new Vector3(x, 0, z);

        this._gamePlaneProj = new Vector2(x, z);
    }

    protected override bool OnPlayerContact()
    {
        if (FreeSpaceLevel.S.IsInMinimapMode)
        {
            FreeSpaceLevel.S.EndDisableMinimap();
        }

        // for tutorial
        if (PlayerContext.S.TutorialInterfaceState.State == TutorialInterfaceState.States.CanGatherContainers)
        {
            EventsManager.S.TutorialInterfaceActionDone();
        }

        // A full inventory blocks opening unless this is a quest container or overloading is
        // allowed. This check runs before the key dialog, so no key is spent on a container that
        // can't be looted.
        if (!PlayerContext.S.Inventory.HasFreeSlots && !this.AppearsOnlyForQuest && !PlayerContext.S.IsCargoOverloadingAllowed)
        {
            PlayerContext.S.WarnCargoOverload();
            return false;
        }

        if (Keys.Length > 0)
        {
            // Only held items whose template matches a key ID count. The item with the lowest
            // Priority wins, and its priority is looked up from the first key entry with that ID.
            var keys = PlayerContext.S.Inventory.Items.Where(a => Keys.Any(b => b.ID == a.TemplateID));

            Item keyItem = keys.MinBy(a => Keys.First(b => b.ID == a.TemplateID).Priority);
            // A held key whose bag is empty counts as no key.
            var bNoKey = keyItem == null || keyItem.Bag.Amount == 0;

            if (bNoKey)
                SoundManager.instance.PlayAudioUI(UISoundPreset.S.NeedKey);

            MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
            MessageBox.DescriptionText = Localization.Instance.Get(bNoKey ? "FreeSpace.NeedKey" : "FreeSpace.KeyUsageConfirmation");
            MessageBox.AllowCancelButton = true;
            MessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
            MessageBox.CancelButtonText = Localization.Instance.Get("Global.No");

            // Yes does one of two things. Without a key, it opens the store with the
            // lowest-priority electronic key preselected. With a key, it starts a timed progress
            // bar, and only when the bar completes is one key spent and the container opened.
            MessageBox.OkButtonClick = delegate
            {
                if (bNoKey)
                {
                    FittingModeControler.Instance.RequestedSelectedItem = ItemUtility.ElectronicKeys.Where(a => Keys.Any(b => b.ID == a.TemplateID)).MinBy(a => Keys.First(b => b.ID == a.TemplateID).Priority);

                    FittingModeControler.Instance.RequestedSelectedFilter = f => f.Cast<ItemFilter>().FirstOrDefault(a => a.Group != ItemGroup.Special && a.EntryInfos.Contains(new ItemFilter.EntryInfo(FittingModeControler.Instance.RequestedSelectedItem.TemplateID)));

                    UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
                }
                else
                {
                    // The action camera turns to the container only for timed actions, and it is
                    // handed back to the player when the operation finishes.
                    if (this.ActionTime > 0)
                    {
                        ActionScreenCamera.S.Target = this;
                        ActionScreenCamera.S.OnTargetSwitch();
                    }

                    PlayerContext.S.FreeSpacePlayer.LaunchProgressBarOperation(this, true, true, this.ActionText, this.ActionTime, () =>
                    {
                        //use
                        keyItem.Bag.Remove(1);
                        PlayerContext.S.FixInventoryBagsAndReferences();

                        // A constant-activation container opened with a key is deactivated
                        // afterwards.
                        if (openContainer() && this.ActivationType == ObjectActivation.ConstantActivation)
                        {
                            this.IsActive = false;
                        }

                        ActionScreenCamera.S.Target = PlayerContext.S.FreeSpacePlayer;
                        ActionScreenCamera.S.OnTargetSwitch();
                    });
                }
            };

            UITransitionManager.Instance.StartTransition<MessageBox>(true);
            return false;
        }

        return openContainer();
    }

    /// <summary>
    /// Returns true on every path.
    /// </summary>
    private bool openContainer()
    {
        PlayerContext.S.Events.OpenContainer(this.TemplateID);
        PlayerContext.S.Stats.OpenContainer(this.TemplateID);
        PlayerContext.S.FreeSpacePlayer.ShowInScrollCombatText(FlyingNumbers.FlyNumberType.DamageNormal, this.ObjectName);

        SoundManager.instance.PlayAudioUI(UISoundPreset.S.OpenContainer);

        this.Hide();

        // Constant containers are queued for respawn, and other containers are marked so they
        // never respawn.
        if (this.ActivationType == ObjectActivation.ConstantActivation)
        {
            if (this.RespawnDelay == 0)   // бесконечный контейнер (контейнер квестового ключа)
            {
                FreeSpaceSpawnsManager.S.AddObjectSpawn(this, DateTime.MaxValue);
            }
            else
            {
                FreeSpaceSpawnsManager.S.AddObjectSpawn(this, DateTime.UtcNow + TimeSpan.FromMinutes(this.RespawnDelay));
            }
        }
        else
        {
            this.DisableRespawn = true;
        }

        // The loot is a sibling object at the container's position, because the container itself
        // has just been hidden.
        GameObject loot = new GameObject("loot");
        loot.transform.parent = transform.parent;
        loot.transform.position = transform.position;
        var flc = Useful.AddShimComponent<FreeSpaceBattleLoot>(loot);

        var reward = this.GetReward();
        flc.Init(new[] { this.model }, this, reward);

        // The first reward item in the quest items group is also granted through a saved async
        // operation held by the loot object.
        var newQuestItemReward = reward.GetItems().FirstOrDefault(a => ItemUtility.ItemReferences[a.ItemTemplateID].Group == ItemGroup.QuestItems);
        if (newQuestItemReward != null)
        {
            flc.GainQuestItemSavedOp = new SavedAsyncOps.GainItem(newQuestItemReward);
            SavedAsyncOpsManager.S.LaunchOp(flc.GainQuestItemSavedOp);
        }

        //arrow
        if (FreeSpaceLevel.S.currentQuestArrow != null && FreeSpaceLevel.S.currentQuestArrow.Owner == this.gameObject)
        {
            FreeSpaceLevel.S.ShouldSelectOnUpdateArrows = true;
        }

        return true;
    }

    /// <summary>
    /// Starts from the fixed loot and adds task items for quest tasks whose containers trait lists
    /// this template. A matching task must also carry GatherItemsTrait, or the cast throws.
    /// </summary>
    private MultipleRewards GetReward()
    {
        var resultRewards = new List<Reward> { this.Rewards };

        foreach (var t in EventsManager.S.GetQuestItemsRelatedTasks)
        {
            var ct = t.I as IHasTrait<Events.TaskStaticInfos.ContainersTrait>;

            if (ct == null || !ct.Trait.ContainerTemplateIDs.Contains(this.TemplateID))
                continue;

            var taskGaIt = ((IHasTrait<Events.TaskStaticInfos.GatherItemsTrait>)t.I).Trait;

            int inInventoryCount = ItemUtility.CountItems(taskGaIt.ItemTemplateID, ItemUtility.CountItemsLocation.AllOnBoard);
            // For example, with Amount 10, 6 items on board and 1 in loot containers, 3 are still
            // needed. A DropAmount of 4.6 rounds to 5, so min(5, 3) gives 3, and those 3 are added
            // with chance DropProbability.
            int itemsNeeded = taskGaIt.Amount - inInventoryCount - ItemUtility.CountItemsInFreeSpaceLootContainers(taskGaIt.ItemTemplateID);

            int dropAmount = Math.Min(Mathf.RoundToInt(taskGaIt.DropAmount.Value), itemsNeeded);

            if (dropAmount > 0 && UnityEngine.Random.value < taskGaIt.DropProbability)
            {
                var i = new ItemReward(taskGaIt.ItemTemplateID, dropAmount);
                resultRewards.Add(i);
            }
        }

        return new MultipleRewards(resultRewards);
    }
}
