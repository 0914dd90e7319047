using GooglePlayGames.BasicApi;
using GooglePlayGames.Android;
using UnityEngine;

// Token: 0x0200003C RID: 60
namespace GooglePlayGames
{
	// Token: 0x0200003D RID: 61
	internal class PlayGamesClientFactory
	{
		// Token: 0x060000D1 RID: 209 RVA: 0x0000674B File Offset: 0x0000494B
		internal static IPlayGamesClient GetPlatformPlayGamesClient()
		{
			// The editor gets a placeholder client; every other platform gets the Android client.
			if (Application.isEditor)
			{
				return new DummyClient();
			}
			return new AndroidClient();
		}
	}
}
