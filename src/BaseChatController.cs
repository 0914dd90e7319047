/*
 * Runs a two-sided persona dialogue screen with a portrait and a dialog box on each side. Start
 * hides both persona panels without animation and clears and hides both dialog boxes. It puts the
 * dialogs in manual mode and routes their next-phase buttons to the abstract updateDialog, so the
 * subclass advances every step. Subclasses call UpdateImages to load and size the portraits and
 * RaiseClosed to notify listeners. OnDestroy unloads both portrait textures.
 */
using System;
using UnityEngine;

public abstract class BaseChatController : MonoBehaviour
{
	public UIVisiblePanel LeftPersonaPanel;
	public UIVisiblePanel RightPersonaPanel;
	public UITexture LeftPersonaImage;
	public UITexture RightPersonaImage;
	public UIQuestDialogue LeftDialog;
	public UIQuestDialogue RightDialog;

	public float personaImageHeight = 1024f;

	public event Action Closed;

	protected virtual void Start()
	{
		LeftPersonaPanel.Visible = false;
		LeftPersonaPanel.SkipAnimation();
		RightPersonaPanel.Visible = false;
		RightPersonaPanel.SkipAnimation();

		initializeDialog(LeftDialog);
		initializeDialog(RightDialog);
	}

	protected virtual void OnDestroy()
	{
		UITexturesManager.UnloadTexture(LeftPersonaImage);
		UITexturesManager.UnloadTexture(RightPersonaImage);
	}

	protected void RaiseClosed()
	{
		// Closed is null when nothing has subscribed, so the check keeps RaiseClosed from failing
		// in that case.
		if (Closed != null)
		{
			Closed();
		}
	}

	private void initializeDialog(UIQuestDialogue dialog)
	{
		dialog.SetText(string.Empty);
		dialog.Visible = false;
		dialog.ManualMode = true;
		// Both sides share one handler, so a click on either dialog's button calls the same
		// updateDialog.
		dialog.NextPhaseButton.onClick = onNextPhaseButtonClick;
		dialog.NextPhaseButton.SetText(Localization.Instance.Get("FreeSpace.NextDialogPhase"));
	}

	protected void UpdateImages(string leftPersonaImageName, string rightPersonaImageName)
	{
		string personaImagesPath = @"Textures/" + UIQuality.GetPath(true) + @"/QuestNPC/";
		// When the named image is missing, the Quest_unknown image is loaded in its place.
		UITexturesManager.LoadTexture(LeftPersonaImage, personaImagesPath, leftPersonaImageName, @"Quest_unknown", true);
		UITexturesManager.LoadTexture(RightPersonaImage, personaImagesPath, rightPersonaImageName, @"Quest_unknown", true);

		scalePersonaImage(LeftPersonaImage);
		scalePersonaImage(RightPersonaImage);
	}

	private void scalePersonaImage(UITexture image)
	{
		Texture texture = image.material.mainTexture;
		if (texture != null)
		{
			NGUITools.MakePixelPerfect(image.cachedTransform);

			// Height is fixed and width follows the texture's aspect ratio. With PixelPerfect
			// scaling, activeHeight 768 gives 1024*768/1536 = 512. A 800x1600 texture then gets
			// width 800*(512/1600) = 256.
			float scaledHeight = personaImageHeight;
			if (UIRoot.Root.scalingStyle == UIRoot.Scaling.PixelPerfect)
			{
				scaledHeight = Mathf.Round(scaledHeight * UIRoot.Root.activeHeight / 1536f);
			}

			UITools.SetScaleXY(image.cachedTransform, texture.width * (scaledHeight / texture.height), scaledHeight);
		}
	}

	public abstract void updateDialog();

	private void onNextPhaseButtonClick(UIComplexImageButton button)
	{
		updateDialog();
	}
}
