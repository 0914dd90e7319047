/*
 * Compile-time version constants: an integer, a string and a minimum core version code.
 */
namespace GooglePlayGames
{
	public class PluginVersion
	{
		public const int VersionInt = 2304;

		public const string VersionString = "0.9.00";

		public const long MinGmsCoreVersionCode = 4234030L;
	}
}
