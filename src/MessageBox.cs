/*
 * Shows a modal message box whose title, text, icon, button labels and click callbacks come from
 * static properties, which callers set before AddToScene because Awake copies them into the
 * widgets only once. AddToScene pushes the prefab and keeps the component in Instance, and
 * OnDestroy clears Instance. OK and Cancel hand their callback to UITransitionManager so that it
 * runs when the closing transition ends. The close button, a click outside the box and the back
 * button close the box without a callback.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour
{
	#region INNER TYPES
	public delegate void ClickDelegate();

	public enum IconTypes
	{
		DEFAULT,
		TIME,
		UPDATE
	}
	#endregion

	public UIComplexImageButton CloseButton;
	public UIComplexImageButton OKButton;
	public UIComplexImageButton CancelButton;
	public UISlicedSprite       Background;
	public UISprite             Icon;
	public UILabel              DescriptionLabel;
	public UILabel              TitleLabel;
	public UIInteractiveCollision globalCollision;
	public UITexture			Shade;

	public static string TitleText                { get; set; }
	public static string DescriptionText          { get; set; }
	
	public static string OkButtonText             { get; set; }
	public static string CancelButtonText         { get; set; }

	public static ClickDelegate OkButtonClick     { get; set; }
	public static ClickDelegate CancelButtonClick { get; set; }

	/// <summary>
	/// These are read only in Awake, so changing them while a box is open does not alter that box.
	/// </summary>
	public static IconTypes IconType = IconTypes.DEFAULT;
	public static bool AllowCancelButton = false;

	public static UITexture WindowShade
	{
		get	{ return Instance.Shade; }
	}

	public static MessageBox Instance       { get; set; }

	public static void AddToScene()
	{
		// While a box is open, a second call returns at once and the new text is not shown.
		if (Instance != null) { return; }

		Instance = WindowManager.PushWindow<MessageBox>("Prefabs/UI/Common/MessageBox", WindowManager.ShowFlags.Modal);
	}

	public static void RemoveFromScene()
	{
		// The box is popped only when it is the top window; otherwise the call does nothing.
		if (!WindowManager.IsOnTop<MessageBox>()) { return; }

		WindowManager.PopWindow<MessageBox>();
	}

	public static void ProcessBackButton()
	{
		Instance.onGlobalCollisionClick();
	}

	private void Awake()
	{
		CloseButton.onClick = (button) => { onGlobalCollisionClick(); };
		OKButton.onClick = onOkButtonClick;
		CancelButton.onClick = onCancelButtonClick;

		globalCollision.onClick = onGlobalCollisionClick;

		OKButton.SetText(OkButtonText);
		Icon.Phase = (int)IconType;
		TitleLabel.text = TitleText;
		DescriptionLabel.text = DescriptionText;
		CancelButton.Visible = AllowCancelButton;
		CancelButton.SetText(AllowCancelButton ? CancelButtonText : string.Empty);
		// With no Cancel button, OK moves to local x 0 and stands alone.
		if (!AllowCancelButton)
		{
			UITools.RepositionX(OKButton.cachedTransform, 0);
		}

		// Text taller than 4 units makes the window taller. With relativeSize.y 4.55 and a label
		// scale of 20, offset rounds to 11 and is raised to 12 so that halfOffset, 6, is a whole
		// number. The background grows by 12, the header parts move up 6 and the buttons move down
		// 6.
		if (DescriptionLabel.relativeSize.y > 4)
		{
			float offset = Mathf.Round((DescriptionLabel.relativeSize.y - 4) * DescriptionLabel.cachedTransform.localScale.y);
			if (offset % 2 != 0)
			{
				++offset;
			}
			UITools.SetScaleY(Background.cachedTransform, Background.cachedTransform.localScale.y + offset);

			var halfOffset = offset * 0.5f;
			UITools.RepositionY(CloseButton.cachedTransform, CloseButton.cachedTransform.localPosition.y + halfOffset);
			UITools.RepositionY(Icon.cachedTransform, Icon.cachedTransform.localPosition.y + halfOffset);
			UITools.RepositionY(TitleLabel.cachedTransform, TitleLabel.cachedTransform.localPosition.y + halfOffset);
			UITools.RepositionY(DescriptionLabel.cachedTransform, DescriptionLabel.cachedTransform.localPosition.y + halfOffset);
			UITools.RepositionY(OKButton.cachedTransform, OKButton.cachedTransform.localPosition.y - halfOffset);
			UITools.RepositionY(CancelButton.cachedTransform, CancelButton.cachedTransform.localPosition.y - halfOffset);
		}

		var anchor = GetComponentInChildren<UIAnchor>();
		anchor.UpdateAndDeactivate();

		UITools.ScaleShade(Shade);
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	void onOkButtonClick(UIComplexImageButton button)
	{
		if (OkButtonClick != null)
		{
			// The callback is copied and the static is cleared before the transition, so it runs
			// once, at animation end, and a later box does not inherit it.
			var callback = OkButtonClick;
			OkButtonClick = null;
			UITransitionManager.Instance.AnimationEndAction = () =>
			{
				callback();
			};
		}
		else
		{
			UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
		}

		UITransitionManager.Instance.StartTransition<MessageBox>(false);
	}

    void onCancelButtonClick(UIComplexImageButton button)
    {
        if (CancelButtonClick != null)
        {
            var callback = CancelButtonClick;
            CancelButtonClick = null;
            UITransitionManager.Instance.AnimationEndAction = () =>
            {
                callback();
            };
        }
        else
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        }

        UITransitionManager.Instance.StartTransition<MessageBox>(false);
    }

    /// <summary>
    /// Used by the close button, outside clicks and the back button. Neither callback runs or is
    /// cleared.
    /// </summary>
    void onGlobalCollisionClick()
    {
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        UITransitionManager.Instance.StartTransition<MessageBox>(false);
    }

}
