/*
 * Fills one row of a virtual list that shows either contracts or messages on a contract button,
 * taking its data from whichever source Mode selects. When a button is bound, onSetData fills the
 * whole row. onRefresh does the same on a full refresh; otherwise it only redraws the countdown,
 * and only on active contracts. SetData handles the text, icon and flags, including a placeholder
 * row when neither Contract nor Message is set. SetTime handles only the duration label and value.
 * Selecting a row asks ContractsController to update its info panel.
 */
using System;

public class UIContractsListItemData : UIVirtualListSelectedItemData
{
    public ContractsController.Modes Mode;
    public ListedContract Contract;
    public MessagesManager.Message Message;

    public override void onSetData(UIComplexImageButton button)
    {
        UIContractButton contractButton = (UIContractButton)button;
        SetData(contractButton);
        SetTime(contractButton);
        base.onSetData(button);
    }

    public override void onRefresh(bool bFull)
    {
        UIContractButton contractButton = (UIContractButton)cachedButton;
        // A partial refresh only updates the timer of ACTIVE rows, because the other statuses show
        // fixed text that does not change over time.
        if (bFull)
        {
            SetData(contractButton);
            SetTime(contractButton);
        }
        else if (contractButton.Status == UIContractButton.ContractStatus.ACTIVE)
        {
            SetTime(contractButton);
        }
    }

    protected override void onSelectionChange(UICheckedImageButton checkedButton, bool bUserInput)
    {
        ContractsController.Instance.UpdateInfo(true);
    }

    private void SetData(UIContractButton contractButton)
    {
        // A row with neither a contract nor a message is a placeholder. If the row is not empty,
        // the object matching Mode must be set, because the branches below dereference it without
        // a null check.
        bool isEmpty = Contract == null && Message == null;
        bool isContracts = Mode == ContractsController.Modes.CONTRACTS;
        // In contract mode the icon comes from the quest NPC. In message mode an NPCID of 0 means
        // no icon; any other ID is looked up in the parsed NPC table.
        string iconName = isEmpty ? null
            : isContracts ? Contract.I.QuestNPC.Icon
            : Message.NPCID == 0 ? null : Data.EditorParsedData.S.NPCs[Message.NPCID].Icon;
        contractButton.IconName = iconName;

        if (isEmpty)
        {
            contractButton.New = false;
            contractButton.Status = UIContractButton.ContractStatus.NORMAL;
            contractButton.HideContractIcons = true;
            contractButton.ShowIconFrame = false;
            contractButton.Name = string.Empty;
            contractButton.Difficulty = string.Empty;
            contractButton.DifficultyTypeLabel.text = string.Empty;
            contractButton.Duration = string.Empty;
            contractButton.Rewards = string.Empty;
            contractButton.Experience = string.Empty;
            contractButton.Money = string.Empty;
            contractButton.TextBlock = string.Empty;
            // The placeholder shows only decorative text, chosen by mode: the no-contracts or the
            // no-messages string.
            contractButton.DecorativeText = Localization.Instance.Get(isContracts ? "Contracts.NoAvailableContracts" : "Messages.NoAvailableMessages");
        }
        else
        {
            // For a contract, the new flag means its ID is in the exclamation-mark set. For a
            // message, it is the message's own IsNew.
            contractButton.New = isContracts ? EventsManager.S.Contracts.ContractsThatHaveExclamationMark.Contains(Contract.I.ID) : Message.IsNew;
            contractButton.Status = isContracts ? Contract.Status : UIContractButton.ContractStatus.NORMAL;
            contractButton.HideContractIcons = !isContracts;
            contractButton.ShowIconFrame = true;
            contractButton.Name = isContracts ? Contract.I.Name : Message.Title;
            contractButton.Difficulty = isContracts ? Localization.Instance.Get("Contracts.Difficulty") : string.Empty;
            contractButton.Rewards = isContracts ? Localization.Instance.Get("QuestWindow.Awards") : string.Empty;
            contractButton.Experience = isContracts ? Contract.Exp.ToString() : string.Empty;
            contractButton.Money = isContracts ? Contract.Money.ToString() : string.Empty;
            contractButton.DecorativeText = string.Empty;
            // Contract mode leaves Duration to SetTime and sets DifficultyType. Message mode
            // clears the difficulty label and duration and shows the message body. Any other mode
            // leaves those fields as they were.
            if (isContracts)
            {
                contractButton.DifficultyType = Contract.I.Difficulty;
                contractButton.TextBlock = string.Empty;
            }
            else if (Mode == ContractsController.Modes.MESSAGES)
            {
                contractButton.DifficultyTypeLabel.text = string.Empty;
                contractButton.TextBlock = Message.Text;
                contractButton.Duration = string.Empty;
            }
        }
    }

    private void SetTime(UIContractButton contractButton)
    {
        // Only contract mode with a contract shows time. Every other case clears both fields.
        if (Mode == ContractsController.Modes.CONTRACTS && Contract != null)
        {
            string duration = string.Empty;
            string durationValue = string.Empty;
            // Unlimited contracts show the duration label with an infinity sign, whatever their
            // status.
            if (Contract.I.IsContractUnlimitedDuration)
            {
                duration = Localization.Instance.Get("Contracts.Duration");
                durationValue = UIGlobal.InfinitySymbol.ToString();
            }
            else
            {
                switch (Contract.Status)
                {
                    case UIContractButton.ContractStatus.NORMAL:
                    case UIContractButton.ContractStatus.ACTIVE:
                        // A taken contract counts down its remaining time. An untaken one shows
                        // its full length, given in minutes: 90 becomes 1h 30m.
                        TimeSpan timeLeft = Contract.TakenContract != null
                            ? Contract.TakenContract.TimeLeft
                            : TimeSpan.FromMinutes(Contract.I.ContractDuration);
                        duration = Localization.Instance.Get("Contracts.Duration");
                        // Hours appear only when nonzero. For example, 0:05:03 renders as minutes
                        // and seconds only, while 1:30:00 renders all three parts.
                        durationValue = (timeLeft.Hours > 0 ? UITools.GetHours(timeLeft) + " " : string.Empty) + UITools.GetMinutes(timeLeft) + " " + UITools.GetSeconds(timeLeft);
                        break;
                    // Completed and overdue rows show only a status text; durationValue stays
                    // empty.
                    case UIContractButton.ContractStatus.COMPLETED:
                        duration = Localization.Instance.Get("Contracts.ContractIsCompleted");
                        break;
                    case UIContractButton.ContractStatus.OVERDUE:
                        duration = Localization.Instance.Get("Contracts.ContractIsExpired");
                        break;
                }
            }
            contractButton.Duration = duration;
            contractButton.DurationValue = durationValue;
        }
        else
        {
            contractButton.Duration = string.Empty;
            contractButton.DurationValue = string.Empty;
        }
    }
}
