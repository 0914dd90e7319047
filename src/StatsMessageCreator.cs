/*
 * Generic factory that returns a new T through its parameterless constructor.
 */
using System;

public class StatsMessageCreator<T> : IStatsMessageCreator where T : StatsMessageResponse {
	public StatsMessageResponse Create() {
		return Activator.CreateInstance<T>();
	}
}
