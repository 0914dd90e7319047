/*
 * Builds the thanks event settings, keeping the item requirements for mining asteroids from the
 * first entry of arr.special.1.
 */
using System;
using Newtonsoft.Json.Linq;

public class ThanksEventStaticInfo : SpecificComplexEventStaticInfo
{
	public ThanksEventStaticInfo(JObject settings)
	{
		// ParseExact and TimeSpan.Parse throw on malformed values, which makes construction fail.
		var start = DateTime.ParseExact(settings["input.days.string.1"].ValueDefaultIfNull("01.01.2013"), "dd.MM.yyyy", null);
		var time = TimeSpan.Parse(settings["input.tstring.time.1"].ValueDefaultIfNull("00:00"));
		ItemsNeededToMineAsteroids = new ItemsNeededToInteract((JObject)settings["arr.special.1"][0]);
	}

	public ItemsNeededToInteract ItemsNeededToMineAsteroids { get; private set; }
}
