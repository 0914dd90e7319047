/*
 * Abstract base for a task's static definition read from JSON. Subclasses override virtual hooks
 * for progress creation, condition checks, target lookup, icons and buying completion. Show guides
 * the player to the task's target. On a station with no target it points at the undock button. In
 * the current area it points at docking or selects the object. In any other area it moves to the
 * galaxy view and picks the target area cheapest in fuel to reach.
 */
using System;

using UnityEngine;


using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events
{
	[JsonObject(MemberSerialization.OptOut)]
	public abstract class TaskStaticInfo
	{
		protected TaskStaticInfo() : base() {}
		
		[JsonProperty("arruuid")]
		public string Id { get; set; }
		
		[JsonProperty("arrhash")]
		public string Hash { get; private set; }
		
		/// <summary>
		/// The description is read from the newer key and falls back to the older one. The setter
		/// writes only the newer key.
		/// </summary>
		[JsonProperty("input.string.1")]
		private string oldDesc;

		[JsonProperty("input.tstring.1")]
		private string newDesc;

		public string Description
		{
			get
			{
				return this.newDesc ?? this.oldDesc;
			}
			set
			{
				this.newDesc = value;
			}
		}
		
		/// <summary>
		/// Subclasses override this to return their matching progress type.
		/// </summary>
		public virtual TaskProgress CreateProgress()
		{
			return new TaskProgress(this);
		}
		
		[JsonProperty("input.number.completed.1")]
		public int MoneyForCompletion { get; private set; }

		public virtual void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
		{
		}

		public virtual bool IsConditionTask
		{
			get { return false; }
		}

		public virtual bool IsConditionTaskCompleted(TaskProgress progress)
		{
			return false;
		}
		
		public virtual string TaskProgress
		{
			get
			{
				return null;
			}
		}
		
		public virtual bool IsGenerallyPossibleToComplete(GameEventStaticInfo eventInfo)
		{
			return true;
		}
		
		public virtual bool HasShowButton(TaskProgress progress)
		{
			return true;
		}

		public virtual bool ShouldLeaveStationOnShow(TaskProgress progress)
		{
			return true;
		}
		
		/// <summary>
		/// True when any target lies in the player's current free-space area.
		/// </summary>
		public bool HasTargetsInOurFreeSpace(TaskProgress progress)
		{
			ObjectTypeAndAreaID[] targets = GetTargetObjectsWithAreas(progress);
			
			return targets.Length > 0 &&
				targets.Any(a => a.AreaID == PlayerContext.S.CurrentFreeSpaceID);
		}
		
		public virtual void Show(TaskProgress progress)
		{
			// Set first. TaskProgress.Complete clears it when this progress is the one shown.
			EventsManager.S.CurrentShownTask = progress;
			
			ObjectTypeAndAreaID[] targets = GetTargetObjectsWithAreas(progress);
			
			// With no targets this acts only on the station screen. It waits until the station
			// window is up, then picks the undock button from whichever window is on top; in
			// fitting mode that is the return button when there is no station.
			if (targets.Length == 0)
			{
				// we show a button to return to space
				if (PlayerContext.S.CurrentScreen == GameScreen.Station)
				{
					new Async()
					    .Wait(() => UIGlobal.IsInStationWindow)
					    .Do(delegate()
					{
						UIComplexImageButton undockButton = null;
						
						if (WindowManager.IsOnTop<TradingWindow>())
						{
							undockButton = TradingWindow.Instance.UndockButton;
						}
						else if (WindowManager.IsOnTop<FittingModeControler>())
						{
							undockButton = FittingModeControler.Instance.Station != null ?
								FittingModeControler.Instance.UndockButton : FittingModeControler.Instance.ReturnButton;
						}

						if (undockButton != null)
						{
							ArrowController.ShowArrow(undockButton.gameObject, TutorialArrowDirections.Left, 0);

							Useful.WaitClickOnButton(undockButton, delegate(bool isClicked)
							{
								ArrowController.HideArrow();

								if (isClicked)
								{
									// After the click it waits until there are no windows, no
									// transition, the free-space screen and no cinematic. Then it
									// calls progress.Show, which re-enters this method with the
									// new screen.
									new Async()
										.Wait(() =>
											!WindowManager.HasWindows && 
											!UITransitionManager.IsAnimationInProgress && 
											PlayerContext.S.CurrentScreen == GameScreen.FreeSpace &&
											CinematicsController.Instance == null)
										.Do(() => progress.Show() )
										.Run();
								}
							});
						}
					})
					.Run();
				}
			}
			else
			{
				// this task is located on our space
				ObjectTypeAndAreaID target = targets.
					FirstOrDefault(a => a.AreaID == PlayerContext.S.CurrentFreeSpaceID);

				if (target != null)
				{
					if (target.Type == ObjectTypes.Station || target.Type == ObjectTypes.Planet)
					{
						// we show dock button
						ArrowController.ShowArrow(FreeSpaceModeController.Instance.DockingButton.gameObject, TutorialArrowDirections.Top, 0);
						Useful.WaitClickOnButton(null, delegate(bool isClicked)
						{
							ArrowController.HideArrow();
						});
					}
					else
					{
						// Targets other than stations and planets are selected on the next arrow
						// update.
						FreeSpaceLevel.S.ShouldSelectOnUpdateArrows = true;
						FreeSpaceLevel.S.updateArrows();
					}
				}
				else
				{
					// The target is in another area, so any open trading or fitting window is
					// closed first. Among the target areas, the one with the lowest fuel cost from
					// the current area is chosen.
					if (WindowManager.IsOnTop<TradingWindow>())
					{
						TradingWindow.RemoveFromScene();
					}
					else if (WindowManager.IsOnTop<FittingModeControler>())
					{
						FittingModeControler.RemoveFromScene();
					}

					// centering camera on the nearest necessary object
					int areaId = targets.Select(a => Data.EditorParsedData.S.Areas[a.AreaID]).
						MinBy(a => Useful.FuelCostBetween(a.ID, PlayerContext.S.CurrentFreeSpaceID)).ID;

					// The selection is requested before leaving for the galaxy view.
					GalaxyView.S.RequestedSelection = GalaxyView.S.FindObject(areaId);
					
					if (PlayerContext.S != null && !WindowManager.IsOnTop<GalaxyWindow>())
					{
						FreeSpaceLevel.S.ExitToGalaxy();
					}
					
					IGalaxyObject target2 = GalaxyView.S.FindObject(areaId);
					if (target2 != null)
					{
						GalaxyView.S.ArrowedObject = target2;
					}
				}
			}
		}

		public virtual void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
		{
		}

		/// <summary>
		/// Default of no targets, which sends Show down the station-undock path.
		/// </summary>
		public virtual ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
		{
			return new ObjectTypeAndAreaID[0];
		}

		// view stuff

		public virtual QuestWindowTask.IconBackgroundState IconBackgroundState
		{
			get { return QuestWindowTask.IconBackgroundState.QUEST; }
		}

		public virtual string IconName
		{
			get { return "Quest_Unknown_Small"; }
		}
		
		public virtual bool IconIsLevel
		{
			get { return false; }
		}

		/// <summary>
		/// Deducts the price from real money when the balance covers it. Otherwise it opens the
		/// bank window and returns false.
		/// </summary>
		public virtual bool BuyCompletion(int price, TaskProgress progress)
		{
			if (PlayerContext.S.RealMoney < price)
			{
				UIGlobal.ShowGoToBankWindow();
				return false;
			}

			PlayerContext.S.RealMoney -= price;

			return true;
		}

		public virtual int GetBuyCompletionPrice(TaskProgress progress)
		{
			return 0;
		}
	}
}
