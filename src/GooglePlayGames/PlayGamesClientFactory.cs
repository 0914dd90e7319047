/*
 * Picks the Play Games client: a dummy inside the Unity editor, the Android client everywhere
 * else.
 */
using GooglePlayGames.BasicApi;
using GooglePlayGames.Android;
using UnityEngine;

namespace GooglePlayGames
{
	internal class PlayGamesClientFactory
	{
		internal static IPlayGamesClient GetPlatformPlayGamesClient()
		{
			if (Application.isEditor)
			{
				return new DummyClient();
			}
			return new AndroidClient();
		}
	}
}
