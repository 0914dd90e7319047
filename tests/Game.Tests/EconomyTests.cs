using Xunit;

namespace Game.Tests.Economy
{
	/// <summary>
	/// The economy's windows as the start program builds them from its tables and the game opens them.
	/// </summary>
	public class EconomyTests
	{
		// A run from init into the saved area, with a tap on a window's button once free space is there.
		static string TapInFreeSpace(string button)
		{
			return StartRun.Run(StartRun.NewFolder(), "240", "init", "230:click:" + button);
		}

		// The free-space interface preloads the fitting window, hidden until the menu's Shop or Ship button shows it:
		// once the saved area is entered from init, the window's own buttons are there and run its code.
		[Fact]
		public void EnteringFreeSpace_PreloadsTheFittingWindow()
		{
			var log = TapInFreeSpace("UndockButton");
			Assert.Contains("FittingUI(Clone)/UndockButton OnClickCallback, Clickable: True, Disabled: False, onClick: True", log);
			Assert.Contains("StartTransition False: FittingModeControler", log);
			Assert.DoesNotContain("at FittingModeControler", log);
		}

		// The start ship carries its hyper drive and fuel tank in a hold of no capacity: auto-fitting refuses with the
		// cargo-overload warning (which offers the main shop's cargo optimizer for crystals) instead of moving items.
		[Fact]
		public void AutoFitWithAFullHold_WarnsOfTheOverload()
		{
			var log = TapInFreeSpace("AutoFitButton");
			Assert.Contains("StartTransition True: WarningMessageBox", log);
			Assert.DoesNotContain("at PlayerContext.WarnCargoOverload", log);
		}
	}
}
