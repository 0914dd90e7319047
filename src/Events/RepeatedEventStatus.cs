/*
 * Decides whether a repeated event may launch again by combining the event's cooldown in minutes
 * with a percentage chance, and saves the time of the last failed roll.
 */
using System;

using UnityEngine;


using Newtonsoft.Json;

namespace Events
{
	[JsonObject(MemberSerialization.OptOut)]
	public class RepeatedEventStatus
	{
		public RepeatedEventStatus() {}

		public RepeatedEventStatus(int id)
		{
			EventId = id;

			lastCheck = DateTime.UtcNow;
		}
		
		[JsonProperty]
		public int EventId { get; private set; }
		
		[JsonProperty]
		DateTime lastCheck;

		public bool CanBeLaunched()
		{
			GameEventStaticInfo info = Data.EditorParsedData.S.GameEvents[EventId];
			float repeatedQuestCooldown = info.RepeatedQuestCooldown;
			
			double minutesPassed = (DateTime.UtcNow - lastCheck).TotalMinutes;
			// A negative elapsed time, when the clock reads earlier than lastCheck, also counts as
			// the cooldown having passed.
			if (minutesPassed > repeatedQuestCooldown || minutesPassed < 0)
			{
				// The probability is a percentage: 25 gives a 0.25 chance. A failed roll restarts
				// the cooldown, while a success leaves lastCheck as it was.
				if (UnityEngine.Random.value < info.RepeatedQuestProbability * 0.01f)
					return true;
				else
					lastCheck = DateTime.UtcNow;
			}

			return false;
		}
	}
}
