/*
 * Modal window shown after a screenshot, offering close, save to photo album, and posting to
 * Facebook or Twitter. AddToScene pauses a visible ship view and pushes the window once.
 * RemoveFromScene acts only when this window is on top; it resumes the view and pops the window.
 * Every button ends in closeWindow, which starts the closing transition and unchecks the status
 * bar's screenshot button when the animation ends.
 */
using System;
using UnityEngine;
using Rewards;

public class ScreenShotWindow : MonoBehaviour
{
	public UIComplexImageButton CloseButton;

	public UIComplexImageButton OKButton;
	
	public UIComplexImageButton TwitterButton;
	
	public UIComplexImageButton FacebookButton;

	public UIComplexImageButton AlbumButton;
	
	public UILabel DescriptionLabel;
	
	public UILabel HeaderLabel;
	
	public UITexture Shade;

	public static ScreenShotWindow Instance
	{
		get; 
		set;
	} 

	public static UITexture WindowShade
	{
		get
		{
			return Instance != null ? Instance.Shade : null;
		}
	}

	public static string ScreenShotPath
	{
		get; 
		set;
	}

	public static void AddToScene()
	{
		// Only one instance is pushed; calls while it exists do nothing, so the ship view is
		// paused once.
		if (Instance != null)
		{
			return;
		}

		if(FittingModeControler.Instance.IsShipVisible)
		{
			FittingModeControler.Instance.ShipView.Pause();
		}

		Instance = WindowManager.PushWindow<ScreenShotWindow>(
				"Prefabs/UI/Common/ScreenShotWindow", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		if (!WindowManager.IsOnTop<ScreenShotWindow>())
		{
			return;
		}
		
		if (FittingModeControler.Instance.IsShipVisible)
		{
			FittingModeControler.Instance.ShipView.Resume();
		}

		WindowManager.PopWindow<ScreenShotWindow>(true);
	}

	public static void ProcessBackButton()
	{
		Instance.closeWindow();
	}

	void Awake()
	{
		CloseButton.onClick = onCloseButtonClick;
		OKButton.onClick = onCloseButtonClick;
		TwitterButton.onClick = onTwitterButtonClick;
		FacebookButton.onClick = onFacebookButtonClick;
		AlbumButton.onClick = onAlbumButtonClick;
		
		OKButton.SetText(Localization.Instance.Get("Global.Close"));
		HeaderLabel.text = Localization.Instance.Get("PostScreenshot.Title");
		DescriptionLabel.text = Localization.Instance.Get("PostScreenshot.Description");
		
		// The child anchor is applied once and then deactivated, and the shade is scaled to fit.
		var anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();
		UITools.ScaleShade(Shade);
	}
	
	void OnDestroy()
	{
		Instance = null;
	}

	private void closeWindow()
	{
		UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
		UITransitionManager.Instance.AnimationEndAction = () =>
		{
			// The status bar's screenshot button is unchecked only after the closing animation
			// finishes.
			UIStatusBar.Instance.TakeSceenshotButton.Checked = false;
		};
		UITransitionManager.Instance.StartTransition<ScreenShotWindow>(false);
	}

	#region UI callbacks
	
	private void onCloseButtonClick(UIComplexImageButton button)
	{
		closeWindow();
	}

	private void onAlbumButtonClick(UIComplexImageButton button)
	{
		// Saving to the album happens only on iOS or Android; elsewhere the button just closes the
		// window.
		if(NativePlugin.IsIOS() || NativePlugin.IsAndroid())
		{
			NativePlugin.SaveScreenshotToPhotoAlbum();
		}
		closeWindow();
	}
	
	private void onFacebookButtonClick(UIComplexImageButton button)
	{
		if (FacebookPlugin.S.IsPlatformSupported())
		{
			SocialStats.S.FbLoginPostShot();
		}
		closeWindow();
	}
	
	private void onTwitterButtonClick(UIComplexImageButton button)
	{
		if (TwitterPlugin.S.IsPlatformSupported())
		{
			string message = Localization.Instance.Get("PostScreenshot.Twitter.Text");
			if (NativePlugin.IsAndroid())
			{
				// On Android the literal lowercase "ipad" in the message is replaced with
				// "android"; the replacement is case-sensitive.
				message = message.Replace("ipad", "android");
			}

			SocialStats.S.TwLoginPostShot(message);
		}
		// The window closes whether or not posting was supported on this platform.
		closeWindow();
	}

	#endregion
}
