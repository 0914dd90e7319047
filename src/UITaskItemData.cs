/*
 * Holds the data for a task list row that is a chronicle header with quest rows as Children, a
 * clickable quest, or a fake "to be continued" row. A user selection, or a click on an already
 * checked row, toggles expansion. Only one chronicle stays expanded, tracked in
 * TasksWindow.ExpandedTask. Expanding inserts the children after this row in order and collapsing
 * removes them, both while the owning list is locked.
 */
using System.Collections.Generic;
using UnityEngine;

public class UITaskItemData : UIVirtualListSelectedItemData
{
	public ChronicleInfo ChronicleInfo;
	public bool IsQuestCompleted;
	public bool IsFake;
	public UITaskButton.Modes Mode = UITaskButton.Modes.UNAVAILABLE_QUEST;
	public int ChronicleIndex;
	public GameEventLaunchInfo Quest;		// Если не null, то это объект кликабельного квеста (ветки квестов)
	public Races Race;

	public BetterList<UITaskItemData> Children = new BetterList<UITaskItemData>();
	private bool bExpanded;


	protected bool IsExpanded { get { return bExpanded; } }


	public override void onSetData(UIComplexImageButton button)
	{
		button.Clickable = !IsFake;
		button.Disabled = false;
		base.onSetData(button);

		UITaskButton taskButton = (UITaskButton)button;
		// Quest rows and the fake row use the shrinked layout; chronicle headers do not.
		taskButton.ShrinkedMode = (Quest != null || IsFake);

		SetData(taskButton);
	}

	public override void onRefresh(bool bFull)
	{

	}

	protected override void onSelectionChange(UICheckedImageButton checkedButton, bool bUserInput)
	{
		if (bUserInput)
			ExpandOrCollapse();

		TasksWindow.Instance.UpdateQuestInfo();
	}

	protected override GameObject processClick(UICheckedImageButton checkedButton)
	{
		GameObject clickable = base.processClick(checkedButton);

		if (clickable == null)
		{
			if (checkedButton.Checked)
				ExpandOrCollapse();
		}

		return clickable;
	}

	private void SetData(UITaskButton taskButton)
	{
		if (IsFake)
		{
			taskButton.Mode = UITaskButton.Modes.ACTIVE_QUEST;
			taskButton.Title = Localization.Instance.Get("Tasks.ToBeContinued");
			taskButton.Disabled = false;
		}
		else
		if (Quest == null)
		{
			taskButton.Mode = Mode;
			taskButton.Title = this.ChronicleInfo != null ? this.ChronicleInfo.Name : "???";
			// A chronicle row is disabled only in the unavailable mode.
			taskButton.Disabled = Mode == UITaskButton.Modes.UNAVAILABLE_QUEST;
		}
		else
		{
			if (TasksWindow.DebugAllQuestsUnlocked || EventsManager.S.Opt.CompletedEventIDs.Contains(Quest.ID))
				taskButton.Mode = UITaskButton.Modes.COMPLETED_QUEST;
			else
				taskButton.Mode = UITaskButton.Modes.ACTIVE_QUEST;

			taskButton.Title = Quest.Name;
			taskButton.Disabled = false;
		}

		taskButton.skipAnimation();
	}

	public void ExpandOrCollapse()
	{
		// Quest rows never expand.
		if (Quest != null)
			return;

		// Locks only if the caller has not, and unlocks only what it locked, so an outer lock
		// stays in place.
		bool bLocked = Owner.IsLocked;
		if (bLocked == false)
		{
			Owner.Lock();
			Owner.Reset();
		}

		if (bExpanded == false)
		{
			if (TasksWindow.ExpandedTask != null)
			{
				bool bExpandedTaskExpanded = TasksWindow.ExpandedTask.IsExpanded;
				TasksWindow.ExpandedTask.Collapse();
				// Collapsing a chronicle above this one pulls this row up by its children.
				// Example: 3 children of height 50 with the scroll at 400 give 250, clamped at 0.
				if (bExpandedTaskExpanded && ChronicleIndex > TasksWindow.ExpandedTask.ChronicleIndex)
				{
					float y = Owner.GetScrollPos() - TasksWindow.ExpandedTask.Children.size * Owner.ItemSize.y;
					if (y < 0f)
						y = 0f;

					Owner.ForceScrollPosInLockMode(y);
				}
			}

			// Each child goes after the previous one, keeping Children's order below this row.
			object prevID = ID;
			for (int i = 0; i < Children.size; ++i)
			{
				UITaskItemData childItemData = Children.buffer[i];
				Owner.InsertAfter(childItemData, prevID);
				prevID = childItemData.ID;
			}

			bExpanded = true;
			TasksWindow.ExpandedTask = this;
		}
		else
		{
			Collapse();
		}

		if (bLocked == false)
		{
			Owner.Unlock();
		}
	}

	protected void Collapse()
	{
		// Does nothing when not expanded, so calling it on whatever ExpandedTask holds is
		// harmless.
		if (bExpanded == true)
		{
			for (int i = 0; i < Children.size; ++i)
				Owner.Remove(Children.buffer[i]);

			bExpanded = false;
		}
	}
}
