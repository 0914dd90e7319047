using UnityEngine;

/// <summary>
/// One task of an event window: icon on a background for the task's icon type, the task text,
/// its progress and a mark once completed. The window loads the icon (sprite or texture) itself.
/// </summary>
public class EventTaskItem : MonoBehaviour
{
	public UISprite IconBackground;
	public UISprite Icon;
	public UITexture IconTexture;
	public UILabel TextLabel;
	public UILabel QuantityLabel;
	public UISprite CompletionIcon;
	/// <summary>
	/// Size of IconTexture for persona portraits; other pictures keep the prefab size.
	/// </summary>
	public Vector2 PersonaTextureSize;

	private Events.TaskProgress taskProgress;
	private Vector2 defaultTextureSize;
	private bool bPersonaTextureMode = false;
	private bool bCompleted = false;

	public Events.TaskProgress TaskProgress
	{
		get { return taskProgress; }
		set
		{
			taskProgress = value;
			TextLabel.text = value.I.Description;
			if (IconBackground != null)
				IconBackground.Phase = (int)value.I.IconBackgroundState;
		}
	}

	public bool PersonaTextureMode
	{
		get { return bPersonaTextureMode; }
		set
		{
			bPersonaTextureMode = value;
			Vector2 size = bPersonaTextureMode ? PersonaTextureSize : defaultTextureSize;
			UITools.SetScaleXY(IconTexture.cachedTransform, size.x, size.y);
		}
	}

	public string Quantity
	{
		get { return QuantityLabel.text; }
		set { QuantityLabel.text = value; }
	}

	public bool IsCompleted
	{
		get { return bCompleted; }
		set
		{
			bCompleted = value;
			if (CompletionIcon != null)
				CompletionIcon.Visible = bCompleted;
		}
	}

	private void Awake()
	{
		Vector3 scale = IconTexture.cachedTransform.localScale;
		defaultTextureSize = new Vector2(scale.x, scale.y);
	}

	private void OnDestroy()
	{
		// Releases the icon texture the window loaded into IconTexture.
		UITexturesManager.UnloadTexture(IconTexture);
	}
}
