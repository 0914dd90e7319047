// The host's tables for quests, events, contracts, the tutorial, cinematics, the persona, settings and legal
// windows, the screenshot window and the free-space editor (see Tables.cs and Program.Build for the form of a line).
public static partial class Program
{
    // scene name, then its objects
    static readonly string[][] EventsScenes =
    {
        // The level's background, which the free-space editor reads.
        new[] { "fsp_base", "FreeSpaceLevel: ; Background: MeshRenderer" },
    };

    // prefab path: its root's components; its children
    static readonly string[] EventsPrefabs =
    {
        "Prefabs/UI/Common/TutorialUI: TutorialController*; NextButton: UIComplexImageButton+, BoxCollider; PhraseMessage: UITutorialMessage*; HintMessage: UITutorialMessage*",
        "Prefabs/UI/Common/ArrowController: ArrowController*, Camera, UICamera, UIAnchor",
        "Prefabs/FX/Interface/Helper/FX_Arrow: Transform; Arrow: BoxCollider",
        "Prefabs/UI/Common/CinematicsUI: CinematicsController*; TopFramePanel: UIVisiblePanel*, Animation; BottomFramePanel: UIVisiblePanel*, Animation; TopDialogPanel: UIDialogPanel*; TopDialogPanel/DefaultButton: UIComplexImageButton+, BoxCollider; TopDialogPanel/AdditionalButton: UIComplexImageButton+, BoxCollider; TopDialogPanel/InteractiveCollision: UIInteractiveCollision, BoxCollider; BottomDialogPanel: UIDialogPanel*; BottomDialogPanel/DefaultButton: UIComplexImageButton+, BoxCollider; BottomDialogPanel/AdditionalButton: UIComplexImageButton+, BoxCollider; BottomDialogPanel/InteractiveCollision: UIInteractiveCollision, BoxCollider; NextDialogPhaseButton: UIComplexImageButton+, BoxCollider; SkipDialogButton: UIComplexImageButton+, BoxCollider; InteractiveCollision: UIInteractiveCollision, BoxCollider",
        "Prefabs/UI/PlayerSelection/PlayerSelectionWindow: PlayerSelectionWindow*, UIAnchor; PersonasList: UIVirtualList*, UIPanel, clipRange=0 0 600 200, BoxCollider; PersonasList/ScrollIndicators; PersonasList/ScrollIndicators/Up: UIComplexImageButton+; PersonasList/ScrollIndicators/Down: UIComplexImageButton+; CloseButton: UIComplexImageButton+, BoxCollider; OkButton: UIComplexImageButton+, BoxCollider; BackgroundImage: UITexture*; Shade: UITexture*",
        "Prefabs/UI/Persona/PersonaNameChangeWindow: PersonaNameChangeWindow*, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; OKButton: UIComplexImageButton+, BoxCollider; CancelButton: UIComplexImageButton+, BoxCollider; Image: UITexture*; Shade: UITexture*; EditBox: UIInput*; globalCollision: UIInteractiveCollision, BoxCollider",
        "Prefabs/UI/Persona/PersonaUI: PersonaWindow*, UIPanel, UIAnchor; OverlayCamera: Camera, UICamera, UIPanel; CloseButton: UIComplexImageButton+, BoxCollider; OkButton: UIComplexImageButton+, BoxCollider; AvatarChangeButton: UIComplexImageButton+, BoxCollider; NameChangeButton: UIComplexImageButton+, BoxCollider; HonorProgressBar: UISlicedProgressBar*; RatingProgressBar: UISlicedProgressBar*; GeredoProgressBar: UISlicedProgressBar*; AuryProgressBar: UISlicedProgressBar*; PersonaBackgroundImage: UITexture*; PersonaImage: UITexture*; RankImage: UITexture*; Shade: UITexture*; TutorialShade: UITexture*; LevelIconCollision: UIInteractiveCollision, BoxCollider; RankIconCollision: UIInteractiveCollision, BoxCollider; HonorIconCollision: UIInteractiveCollision, BoxCollider; RatingIconCollision: UIInteractiveCollision, BoxCollider; AuryIconCollision: UIInteractiveCollision, BoxCollider; GeredoIconCollision: UIInteractiveCollision, BoxCollider; PersonaCategoryButton: UICheckedImageButton+, BoxCollider; AbilitiesCategoryButton: UICheckedImageButton+, BoxCollider",
        "Prefabs/UI/Settings/SettingsWindow: SettingsWindow*, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; OKButton: UIComplexImageButton+, BoxCollider; CancelButton: UIComplexImageButton+, BoxCollider; SupportButton: UIComplexImageButton+, BoxCollider; MusicVolumeSlider: UISlicedSlider*; MusicVolumeSlider/SliderButton: UIComplexImageButton+, BoxCollider; EffectsVolumeSlider: UISlicedSlider*; EffectsVolumeSlider/SliderButton: UIComplexImageButton+, BoxCollider; UIVolumeSlider: UISlicedSlider*; UIVolumeSlider/SliderButton: UIComplexImageButton+, BoxCollider; PrivacyPollicyCollision: UIInteractiveCollision, BoxCollider; TermsOfUseCollision: UIInteractiveCollision, BoxCollider; Shade: UITexture*; TutorialShade: UITexture*; CheckBoxObjects; CheckBoxObjects/AutoSpeedUp: UICheckboxButton+, BoxCollider; CheckBoxObjects/AutoContractsTracking: UICheckboxButton+, BoxCollider; CheckBoxObjects/AlwaysPlayIntro: UICheckboxButton+, BoxCollider",
        "Prefabs/UI/Common/LegalWindow: LegalWindow*, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider; TermsList: UIVirtualList*, UIPanel, BoxCollider; TermsList/ScrollIndicators; TermsList/ScrollIndicators/Up: UIComplexImageButton+; TermsList/ScrollIndicators/Down: UIComplexImageButton+; Shade: UITexture*",
        "Prefabs/UI/Rating/RatingWindow: RatingWindow*, UIPanel, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; ActionButton: UIComplexImageButton+, BoxCollider; UpdateButton: UIComplexImageButton+, BoxCollider; Shade: UITexture*; TutorialShade: UITexture*; BackgroundImage: UITexture*",
        "Prefabs/UI/Quests/QuestWindowUI: QuestWindow*, UIPanel, UIAnchor; OverlayCamera: Camera, UICamera, UIPanel; PersonaBackgroundImage: UITexture*; PersonaImage: UITexture*; TutorialShade: UITexture*; CloseButton: UIComplexImageButton+, BoxCollider; OkButton: UIComplexImageButton+, BoxCollider; DebugQuestFinishButton: UIComplexImageButton+, BoxCollider; TasksProgress: UICustomProgressBar*; Shade: UITexture*",
        "Prefabs/UI/Tasks/TasksWindow: TasksWindow*, UIPanel, UIAnchor; OverlayCamera: Camera, UICamera, UIPanel; QuestsList: UIVirtualList*, UIPanel, BoxCollider; QuestsList/ScrollIndicators; QuestsList/ScrollIndicators/Up: UIComplexImageButton+; QuestsList/ScrollIndicators/Down: UIComplexImageButton+; TasksProgress: UISlicedProgressBar*; CloseButton: UIComplexImageButton+, BoxCollider",
        "Prefabs/UI/Contracts/ContractsUI: ContractsController*, UIPanel, UIAnchor; OverlayCamera: Camera, UICamera, UIPanel; ContractsList: UIVirtualList*, UIPanel, clipRange=0 0 200 600, BoxCollider; ContractsList/ScrollIndicators; ContractsList/ScrollIndicators/Up: UIComplexImageButton+; ContractsList/ScrollIndicators/Down: UIComplexImageButton+; FirstTask: QuestWindowTask*; SecondTask: QuestWindowTask*; CloseButton: UIComplexImageButton+, BoxCollider; ContractActionButton: UIEquipmentActionButton+, BoxCollider; RefreshContractsButton: UIComplexImageButton+, BoxCollider; MarkAllMessagesButton: UIComplexImageButton+, BoxCollider; DebugContractFinishButton: UIComplexImageButton+, BoxCollider; BackgroundImage: UITexture*; Shade: UITexture*",
        "Prefabs/UI/Common/ScreenShotWindow: ScreenShotWindow*, UIAnchor; CloseButton: UIComplexImageButton+, BoxCollider; OKButton: UIComplexImageButton+, BoxCollider; TwitterButton: UIComplexImageButton+, BoxCollider; FacebookButton: UIComplexImageButton+, BoxCollider; AlbumButton: UIComplexImageButton+, BoxCollider; Shade: UITexture*",
        "Prefabs/UI/Common/TermsListItem: UITermsButton*, UITermsButton+, CustomBoxCollider",
        "Prefabs/UI/PlayerSelection/PersonasListItem: UIPersonaButton+, CustomBoxCollider, size=200 200 0; IconTexture: UITexture*",
        "Prefabs/UI/Tasks/QuestListItem: UIComplexImageButton+, CustomBoxCollider",
        "Prefabs/UI/Tasks/QuestTask: QuestWindowTask*; PurchaseButton: UIComplexImageButton+, BoxCollider; ShowButton: UIComplexImageButton+, BoxCollider; TrackButton: UICheckedImageButton+, BoxCollider; IconTexture: UITexture*",
        "Prefabs/UI/Quests/QuestTask: QuestWindowTask*; PurchaseButton: UIComplexImageButton+, BoxCollider; ShowButton: UIComplexImageButton+, BoxCollider; TrackButton: UICheckedImageButton+, BoxCollider; IconTexture: UITexture*",
        "Prefabs/UI/Contracts/ContractsListItem: UIContractButton*, UIContractButton+, CustomBoxCollider, size=200 200 0; IconTexture: UITexture*",
        "Prefabs/UI/Contracts/ContractEquipmentRewardButton: UIEquipmentButton+, BoxCollider",
        "Prefabs/UI/Contracts/ContractSimpleRewardButton: UIRewardButton*",
        "Prefabs/UI/Quests/QuestEquipmentRewardButton: UIEquipmentButton+, BoxCollider",
        "Prefabs/UI/Quests/QuestSimpleRewardButton: UIRewardButton*",
        "Prefabs/FSP_Camera: Camera, Starfield, FreeSpaceCamera, ActionScreenCamera",
        "Prefabs/Plane: MeshRenderer",
        "Prefabs/FSEditorCell: MeshRenderer",
        "Prefabs/FSEditorCellText: TextMesh",
    };
}
