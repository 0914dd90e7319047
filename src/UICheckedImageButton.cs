using UnityEngine;

/// <summary>
/// Image button with a checked state. A click checks it (and unchecks it again when deselection is
/// allowed); the checked look uses the custom sprites and the custom state colours.
/// </summary>
[AddComponentMenu("NGUI/Custom/Checked Image Button")]
[ExecuteInEditMode]
public class UICheckedImageButton : UIComplexImageButton
{
	/// <summary>
	/// bUserInput is true when the state was changed by a click, false when code set Checked.
	/// </summary>
	public delegate void CheckDelegate(UICheckedImageButton button, bool bUserInput);

	/// <summary>
	/// Depth steps that the layers of a checked button rise above their unchecked depth.
	/// </summary>
	public const int CheckedDepthDelta = 2;

	public CheckDelegate onCheck;

	/// <summary>
	/// Whether a click on a checked button unchecks it.
	/// </summary>
	public bool AllowDeselection = true;

	/// <summary>
	/// When set, onCheck is called on every set of Checked, also when the value does not change.
	/// </summary>
	public bool ForceCallbacks = false;

	protected bool bChecked = false;

	public virtual bool Checked
	{
		get
		{
			return bChecked;
		}

		set
		{
			setChecked(value, false);
		}
	}

	private void setChecked(bool value, bool bUserInput)
	{
		if(bChecked != value)
		{
			skipAnimation();
			prepareStateChange();

			bChecked = value;
			ForEachSprite(Contents, this.changeSpriteDepth);
			ForEachSprite(OldStates, this.changeSpriteDepth);
			changeState();

			// The rows of a virtual list form one radio group: checking a row unchecks the others.
			BetterList<UIComplexImageButton> rows = (bChecked && VirtualListOwner != null && VirtualListOwner.ButtonsList.Contains(this)) ? VirtualListOwner.ButtonsList : null;
			for(int i = 0; rows != null && i < rows.size; i++)
			{
				UICheckedImageButton row = rows.buffer[i] as UICheckedImageButton;
				if(row != null && row != this && row.Checked)
				{
					row.Checked = false;
				}
			}
		}
		else if(ForceCallbacks == false)
		{
			return;
		}

		if(onCheck != null)
		{
			onCheck(this, bUserInput);
		}
	}

	/// <summary>
	/// Depth change of a layer after the checked state changed: up when checked, back down when not.
	/// </summary>
	protected int getDepthDelta()
	{
		return bChecked ? CheckedDepthDelta : -CheckedDepthDelta;
	}

	protected virtual void changeSpriteDepth(UISprite sprite, int index)
	{
		sprite.depth += getDepthDelta();
	}

	public override void OnClickCallback()
	{
		if(Clickable == true && Disabled == false && PopUpPanel == null)
		{
			if(bChecked == false)
			{
				setChecked(true, true);
			}
			else if(AllowDeselection == true)
			{
				setChecked(false, true);
			}
		}

		base.OnClickCallback();
	}

	protected override int GetCurStateIndex()
	{
		// Checked wins over pressed; disabled wins over both.
		if(Disabled == false && bChecked == true)
		{
			return CustomStateIndex;
		}

		return base.GetCurStateIndex();
	}

	protected override void updateSpriteNames(UISprite sprite, int index)
	{
		base.updateSpriteNames(sprite, index);

		if(index == CustomSpriteNames.Count)
		{
			CustomSpriteNames.Add(sprite.spriteName);
		}
	}

	protected override void updateSprites(UISprite sprite, int index)
	{
		if(Disabled == false && bChecked == true && index < CustomSpriteNames.Count)
		{
			float curSpriteAlpha = sprite.alpha;

			sprite.spriteName = CustomSpriteNames[index];
			sprite.MakePixelPerfect();

			if(bPhaseChange == true)
			{
				UITools.SetWidgetAlpha(sprite, curSpriteAlpha);
			}
		}
		else
		{
			base.updateSprites(sprite, index);
		}
	}
}
