namespace GooglePlayGames
{
	/// <summary>
	/// These are const values, so any code that reads them has them built in when it compiles.
	/// </summary>
	public class PluginVersion
	{
		// Token: 0x0400022D RID: 557
		public const int VersionInt = 2304;

		// Token: 0x0400022E RID: 558
		public const string VersionString = "0.9.00";

		// Token: 0x0400022F RID: 559
		public const long MinGmsCoreVersionCode = 4234030L;
	}
}
