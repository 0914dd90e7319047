/*
 * A planet marker on the galaxy map. Awake copies its title, description and level from the area
 * data for LocationID. Setting Active to true starts frame tracking through FrameManager when it
 * is enabled, or FrameSystem otherwise; it also counts the area's tasks, collects their distinct
 * icons and registers a label once. Setting Active to false deselects, stops tracking and destroys
 * the label. Selected and Active do nothing for a LocationID of zero or less.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Data;
using Events;
using System.Linq;

[ExecuteInEditMode]
public class GalaxyPlanetView : MonoBehaviour, IGalaxyObject
{
	public int LocationID;

    public Vector3 Position { get { return transform.position; } }
    
	public int QuestsCount {get; private set;}

	/// <summary>
	/// The parent transform must carry an IGalaxyObject, because IsLocked reads Parent.IsLocked.
	/// </summary>
	public IGalaxyObject Parent { get { return (IGalaxyObject)transform.parent.GetComponent(typeof(IGalaxyObject)); } }

	public string Title { get; private set; }
	public string Description { get; private set; }
	public string RecommendedLevel { get; private set; }

	public string StationName { get { return Useful.GetStationNameForFreeSpace(LocationID, false); } }

	public InteractionManager.Entry Interaction
	{
		get
		{
			if(interactionValue == null && FrameManager.Enable && LocationID > 0)
			{
				// Registered once on first use, and only when FrameManager is enabled and the ID
				// is positive; otherwise this returns null.
				interactionValue = InteractionManager.Register(gameObject, GalaxyCamera.S.camera, Vector2.zero, OnClick);
			}
			return interactionValue;
		}
	}

	bool bSelected = false;
	public bool IsLocked 
	{
		get
		{
			// Locked if the location is not opened, if its parent is locked, or if there is no
			// hyperdrive and this is not the current planet.
			return !PlayerContext.S.Stats.OpenedLocations.Contains(LocationID) || Parent.IsLocked || 
				(PlayerContext.S.ShipSlots.HyperDrive == null && this != GalaxyView.S.CurrentPlanet);
		}
	}

	public bool Selected 
	{
		get { return bSelected; }
		set
		{
			if(bSelected != value && LocationID > 0)
			{
				bSelected = value;
				if(label != null)
				{
					// A selected planet shows its icon list with a count of 0; an unselected one
					// shows the count and no icons.
					label.SetQuestData(Selected? 0: QuestsCount, Selected? questIconsList : null);
				}
				if(FrameManager.Enable)
				{
					if(bSelected)
					{
						FrameManager.Instance.Select(Interaction);
					}
					else
					{
						FrameManager.Instance.Deselect(Interaction);
					}
				}
				else
				{
					if (bSelected)
					{
						FrameSystem.Instance.Select(gameObject, true);
					}
					else
					{
						// When animations are not allowed, the second argument is true.
						FrameSystem.Instance.Deselect(gameObject, !GalaxyView.S.AllowAnimations);
					}
				}
			}
		}
	}

	UIGalaxyLabel label;

	List<string> questIconsList = new List<string>(6);

	InteractionManager.Entry interactionValue;

	public bool Active 
	{
		set
		{
			if(LocationID <= 0)
			{
				return;
			}
			if (value == (true))
			{
				if(FrameManager.Enable)
				{
					FrameManager.FrameManagerType trackingType;
					if (GalaxyView.S.IsLocationBeingDevoured(LocationID))
					{
						trackingType = FrameManager.FrameManagerType.GalaxyHostile;
					}
					else
					{
						trackingType = FrameManager.FrameManagerType.GalaxyFrendly;
					}
					FrameManager.Instance.Track(Interaction, trackingType, null, FrameManager.VisFlags.Galaxy);
				}
				else
				{
					// Tracking starts with the frame hidden.
					FrameSystem.Instance.Track(gameObject, FramePrefabController.FrameType.Friendly, FrameSystem.Layer.BelowUI);
					FrameSystem.Instance.Hide(gameObject);
				}

				List<TaskProgress> tasks = null;
				if (GalaxyWindow.TasksByArea != null)
					GalaxyWindow.TasksByArea.TryGetValue(LocationID, out tasks);

				// A missing entry or a missing table becomes an empty list, so QuestsCount is 0.
				if (tasks == null)
					tasks = new List<TaskProgress>();

				QuestsCount = tasks.Count();

				questIconsList.Clear();
				// Complex events are skipped; quests use the task's icon and other events use the
				// NPC's icon, and Distinct collapses repeats, so three tasks from one NPC give one
				// icon.
				questIconsList.AddRange(tasks.Where(a => a.Event.I.Type != GameEventType.ComplexEvent)
				                             .Select(a => a.Event.I.Type == GameEventType.Quest ? a.I.IconName : a.Event.I.QuestNPC.Icon)
				                             .Distinct());

				// The label is created only once per activation and only when area data exists for
				// this ID.
				if (!label && EditorParsedData.S.Areas.ContainsKey(LocationID))
				{
					AreaStaticInfo areaData = EditorParsedData.S.Areas[LocationID];

					string SectorDescription = GalaxyStarView.MakeDescription(areaData);
					label = GalaxyModeController.RegisterPlanetLabel(LocationID, Title, StationName, SectorDescription, gameObject, IsLocked);
					label.SetQuestData(QuestsCount, Selected ? questIconsList : null);
					label.WarningMode = GalaxyView.S.IsLocationBeingDevoured(LocationID);
				}
			}
			else
			{
				// Clearing the selection first releases the selection frame before tracking stops.
				Selected = false;
				if(FrameManager.Enable)
				{
					FrameManager.Instance.StopTrack(Interaction);
				}
				else
				{
					FrameSystem.Instance.StopTracking(gameObject);
				}
				if (label != null)
				{
					GalaxyModeController.DestroySpaceLabel(label);
					label = null;
				}
			}
		}
	}

	// методы вызываемые из подписок (инициализация/выделение/доступность)

	public void OnSelectionCompleted() { GalaxyWindow.Instance.UpdateData();}

    void Awake()
	{
		// If the data is missing or LocationID is not positive, Title, Description and
		// RecommendedLevel stay null.
		if(EditorParsedData.S != null && LocationID > 0 && EditorParsedData.S.Areas.ContainsKey(LocationID))
		{
			AreaStaticInfo areaData = EditorParsedData.S.Areas[LocationID];
			Title = areaData.Name;
			Description = areaData.Description;
			RecommendedLevel = areaData.Level.ToString();
		}
    }

	private bool OnClick()
	{
		return true;
	}

	void OnDestroy()
	{
		if(FrameManager.Enable)
		{
			// Unregisters only when FrameManager is enabled, the only case in which Interaction
			// registers an entry.
			InteractionManager.Unregister(gameObject);
		}
		if (label != null)
		{
			GalaxyModeController.DestroySpaceLabel(label);
		}
	}
}
