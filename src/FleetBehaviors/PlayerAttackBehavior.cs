/*
 * Chases the player's free-space ship and starts a battle on contact. Each frame, Update first
 * ends the behavior if the player can't be engaged. Within 80 units it ends the behavior and calls
 * TransitionIntoBattle. CreateNavigators aims a ToObjectNavigator at the player, with boosted
 * values when SpeedUp is set.
 */
using AIFreeSpace.Navigators;
using Data;
using Navigators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace FleetBehaviors
{
	internal class PlayerAttackBehavior : FleetBehavior
	{
		public override bool ShouldEnd
		{
			get
			{
				return this.shouldEnd;
			}
			protected set
			{
				this.shouldEnd = value;
			}
		}

		public override void Update()
		{
			base.Update();
			// Checked before the distance test, so no battle starts while any of these player or
			// mode states holds.
			if (PlayerContext.S.Ship.IsWounded || PlayerContext.S.FreeSpacePlayer.IsInvisibleAfterDeath || !PlayerContext.S.FreeSpacePlayer.IsControlled || PlayerContext.S.IsPrepareHyper || PlayerContext.S.FreeSpacePlayer.IsFlyingToOrFromStation || ((BattleModeController.Instance != null && BattleModeController.Instance.IsAnimationInProgress) || !FreeSpaceModeController.IsInitialized))
			{
				this.shouldEnd = true;
				return;
			}
			// 6400 is 80 squared (BattleStartDist).
			if ((this.Fleet.GamePosition - PlayerContext.S.FreeSpacePlayer.GamePosition).sqrMagnitude < 6400f)
			{
				this.shouldEnd = true;
				FreeSpaceLevel.S.TransitionIntoBattle(this.Fleet, null, false);
			}
		}

		protected override List<INavigator> CreateNavigators()
		{
			ToObjectNavigator toObjectNavigator;
			if (((PlayerAttackBehaviorStaticInfo)this.I).SpeedUp)
			{
				float num = EditorParsedData.S.Settings["afterburnSpeed"].Value<float>() * 0.1f;
				// With afterburnSpeed 300, num is 30 and the middle value is 30 * 30 / TurnRadius,
				// e.g. 900 / 50 = 18.
				toObjectNavigator = new ToObjectNavigator(this.Fleet, 0, new float?(num), new float?(num * num / this.Fleet.Context.Ship.TurnRadius), new float?(num));
			}
			else
			{
				toObjectNavigator = new ToObjectNavigator(this.Fleet, 0, null, null, null);
			}
			toObjectNavigator.Object = PlayerContext.S.FreeSpacePlayer;
			return new List<INavigator>
			{
				toObjectNavigator
			};
		}

		private const float BattleStartDist = 80f;

		private bool shouldEnd;
	}
}
