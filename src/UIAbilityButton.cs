/*
 * Ability tile whose look is rebuilt from its properties only when updateData runs, so callers set
 * the properties and then call it. State chooses the background phase, overlays, labels and
 * whether the learn button shows. That button's click passes this tile to AbilitiesController.
 * Setting IconName loads the icon texture at once.
 */
using System;
using UnityEngine;

public class UIAbilityButton : UIComplexImageButton
{
	public UISprite Background;

	public UISprite Plate;

	public UISprite Shadow;

	public UISprite SelectionOverlay;

	public UISprite Arrow;

	public UITexture IconTexture;

	public UILabel HeaderLabel;

	public UILabel StateLabel;

	public UILabel LevelLabel;

	public UILabel LockLabel;

	public UILabel RequirementsLabel;

	public UIComplexImageButton ActionButton;

	public void updateData()
	{
		// Two background phases per type, normal then activated, in BackgroundStates order: Energy
		// (2) activated gives 2 * 2 + 1 = 5, LIGHTNING_ACTIVE.
		this.Background.Phase = (int)this.Type * 2 + ((this.State != UIAbilityButton.States.ACTIVATED) ? 0 : 1);
		this.Plate.Phase = this.Background.Phase;
		this.SelectionOverlay.alpha = ((this.State != UIAbilityButton.States.ACTIVATED) ? 0f : 1f);
		// The shadow is hidden for activated and learnable abilities and shown for learned and
		// not-yet-learnable ones.
		this.Shadow.alpha = ((this.State != UIAbilityButton.States.ACTIVATED && this.State != UIAbilityButton.States.CAN_BE_LEARNED) ? 1f : 0f);
		// Requirement and lock texts appear only for CAN_NOT_BE_LEARNED_YET.
		this.RequirementsLabel.text = ((this.State != UIAbilityButton.States.CAN_NOT_BE_LEARNED_YET) ? string.Empty : this.Requirement);
		this.LockLabel.text = ((this.State != UIAbilityButton.States.CAN_NOT_BE_LEARNED_YET) ? string.Empty : Localization.Instance.Get("Abilities.Unavailable"));
		this.LevelLabel.text = UITools.ConvertToRomanNumerals(this.Level);
		this.HeaderLabel.text = this.Name;
		this.StateLabel.Phase = ((this.State != UIAbilityButton.States.ACTIVATED) ? 0 : 1);
		// Cleared first so the states without a case below, the two learnable ones, show no state
		// text.
		this.StateLabel.text = string.Empty;
		switch (this.State)
		{
		case UIAbilityButton.States.LEARNED:
			this.StateLabel.text = Localization.Instance.Get("Abilities.States.Learned");
			break;
		case UIAbilityButton.States.ACTIVATED:
			this.StateLabel.text = Localization.Instance.Get("Abilities.States.Activated");
			break;
		}
		this.ActionButton.Visible = (this.State == UIAbilityButton.States.CAN_BE_LEARNED);
		if (this.ActionButton.Visible)
		{
			// The button phase is the crystal type's enum value, and text slot 1 carries the cost.
			this.ActionButton.Phase = (int)this.CrystalType;
			this.ActionButton.SetText(Localization.Instance.Get("Abilities.LearnFor"));
			this.ActionButton.SetText(1, this.Cost);
			// Assigned anew on each updateData call, replacing any earlier handler rather than
			// adding one.
			this.ActionButton.onClick = delegate(UIComplexImageButton b)
			{
				AbilitiesController.Instance.OnAbilityLearnClick(this);
			};
		}
	}

	public UICrystalItem.CrystalTypes CrystalType { get; set; }

	public string Requirement { get; set; }

	public string RequirementInformation { get; set; }

	public string Cost { get; set; }

	public string Name { get; set; }

	public int Level { get; set; }

	public UIAbilityButton.Types Type { get; set; }

	public UIAbilityButton.States State { get; set; }

	public AbilityStaticInfo Ability { get; set; }

	public string IconName
	{
		set
		{
			UITexturesManager.LoadTexture(this.IconTexture, "Textures/" + UIQuality.GetPath(false) + "/Icons/Abilities/", value, null, true);
			this.IconTexture.MarkAsChangedLite();
		}
	}

	public enum Types
	{
		Destruction,
		Telekinesis,
		Energy
	}

	public enum States
	{
		LEARNED,
		ACTIVATED,
		CAN_BE_LEARNED,
		CAN_NOT_BE_LEARNED_YET
	}

	private enum BackgroundStates
	{
		FLAMES_NORMAL,
		FLAMES_ACTIVE,
		TELEKINESES_NORMAL,
		TELEKINESES_ACTIVE,
		LIGHTNING_NORMAL,
		LIGHTNING_ACTIVE
	}

	private enum LabelStates
	{
		LEARNED,
		ACTIVATED
	}

	public enum ArrowStates
	{
		DOWN_RED,
		UP_RED,
		DOWN_BLUE,
		UP_BLUE,
		DOWN_GREEN,
		UP_GREEN,
		NONE
	}
}
