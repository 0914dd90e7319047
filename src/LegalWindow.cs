/*
 * Shows the privacy policy or terms of service, chosen by RequestedMode, in a modal scrolling
 * list. Awake sets the header and buttons, creates 30 pooled rows and keeps the first row to
 * measure text. Start loads the text asset for the device language, splits it at "<H>" markers
 * into header and body parts, and word-wraps each part into one list row per line. Closing starts
 * the transition out and queues the settings window to open when the animation ends.
 */
using UnityEngine;
using System;

public class LegalWindow : MonoBehaviour
{
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;
    public UILabel HeaderLabel;
    public UIVirtualList TermsList;
    public UITexture Shade;

    public Color UnorderedListItemsColor;

    /// <summary>
    /// The first pooled row; its header and text labels supply the font and line width that
    /// addTextItems uses for wrapping.
    /// </summary>
    private UITermsButton referenceButton;
    
    static public LegalWindow Instance
    {
        get;
        set;
    }
    
    static public UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    /// <summary>
    /// Must be set before AddToScene, since Awake and Start read it.
    /// </summary>
    static public Modes RequestedMode
    {
        get;
        set;
    }
    
    static public void AddToScene()
    {
        Instance = WindowManager.PushWindow<LegalWindow>("Prefabs/UI/Common/LegalWindow", WindowManager.ShowFlags.Modal);
    }
    
    static public void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<LegalWindow>())
        {
            return;
        }

        WindowManager.PopWindow<LegalWindow>();

        // Assigning the current value back makes the fitting controller's setter run again once
        // the fitting screen is back on top.
        if (WindowManager.IsOnTop<FittingModeControler>())
        {
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
        }
    }
    
    static public void ProcessBackButton()
    {
        Instance.closeWindow();
    }
    
    void Awake()
    {
        HeaderLabel.text = Localization.Instance.Get(RequestedMode == Modes.PRIVACY_POLICY ? "Global.PrivacyPolicy" : "Global.TermsOfService");
        
        CloseButton.onClick = onCloseButtonClick;
        ActionButton.onClick = onActionButtonClick;
        
        ActionButton.SetText(Localization.Instance.Get("Global.Close"));
        
        // A missing prefab is only logged; Initialize is still called with it.
        GameObject listItemPrefab = (GameObject)Resources.Load("Prefabs/UI/Common/TermsListItem");
        
        if (listItemPrefab == null)
        {
            Log.Print("Legal window list item prefab was not found!");
        }
        
        TermsList.Initialize(listItemPrefab, 30);
        
        // Each pooled row gets the list's layer so it renders with the list.
        for (int i = 0; i < TermsList.ButtonsList.size; ++i)
        {
            TermsList.ButtonsList[i].gameObject.SetLayerRecursively(TermsList.gameObject.layer);
        }
        
        referenceButton = (UITermsButton)TermsList.ButtonsList.buffer[0];
        
        UIAnchor anchor = GetComponentInChildren<UIAnchor>();
        
        anchor.UpdateAndDeactivate();
        
        UITools.ScaleShade(Shade);
    }
    
    private void Start()
    {
        string prefix = (RequestedMode == Modes.PRIVACY_POLICY ? "PrivacyPolicy_" : "TermsOfService_");
        
        TextAsset textFile = (TextAsset)Resources.Load("Prefabs/UI/Common/" + prefix + NativePlugin.GetLanguage(), typeof(TextAsset));
        
        // Each "<*>" marker becomes an asterisk wrapped in NGUI color markup, using
        // UnorderedListItemsColor, followed by a space.
        string unorderedListItemPrefix = "[" + NGUITools.EncodeColor(UnorderedListItemsColor) + "]*[-] ";
        string text = textFile.text.Replace("<*>", unorderedListItemPrefix);
        
        int from = 0;
        
        // The list is locked and emptied before rows are added and unlocked after the last one.
        TermsList.Lock();
        TermsList.ClearAll();
        TermsList.ResetScrolling();
        
        // Example: "Intro\n<H>Title\nBody\n" (length 20). The first pass has posFrom 0 and from 6
        // and gives block "Intro". The next pass has posFrom 9, finds no marker so from becomes
        // 20, and gives block "Title\nBody", which is split into header "Title" and body "Body".
        // After that, from becomes 23 and the loop ends.
        while (from < text.Length)
        {
            int posFrom = from;
            
            from = text.IndexOf("<H>", from);
            
            if (from == -1)
            {
                from = text.Length;
            }

            // The minus one drops the character just before the marker or before the end of the
            // text, which is assumed to be a line break. A text that starts with the marker has
            // no part before it.
            string block = text.Substring(posFrom, Math.Max(from - posFrom - 1, 0));
            
            // Text before the first marker becomes body rows, but only if the text does not begin
            // with a marker.
            if (posFrom == 0)
            {
                if (from > 0)
                    addTextItems(block, false);
            }
            else
            {
                int linefeedPos = block.IndexOf("\n");
                // If the block has no line break, or starts with one, the whole block goes to the
                // header, minus its last character, and the body is empty.
                int headerEnd = (linefeedPos > 0 ? linefeedPos + 1 : block.Length);
                
                string header = block.Substring(0, headerEnd - 1);
                block = block.Substring(headerEnd, block.Length - headerEnd);
                
                addTextItems(header, true);
                addTextItems(block, false);
            }

            from += "<H>".Length;
        }
        
        TermsList.Unlock();
        
        // The text asset is released once all rows are built.
        Resources.UnloadAsset(textFile);
    }

    private void addTextItems(string text, bool bHeader)
    {
        UILabel label = (bHeader ? referenceButton.HeaderLabel : referenceButton.TextLabel);

        // The line width is divided by the label's x scale so the text wraps in the font's
        // unscaled units.
        string wrappedText = label.font.WrapText(text, (float)label.lineWidth / label.cachedTransform.localScale.x, 0, true);
        string[] lines = wrappedText.Split('\n');

        for (int i = 0; i < lines.Length; ++i)
        {
            UITermsListItemData itemData = new UITermsListItemData();
            
            // Each entry uses itself as its list ID.
            itemData.ID = itemData;
            itemData.bHeader = bHeader;
            itemData.text = lines[i];
            
            TermsList.Add(itemData);
        }
    }

    void OnDestroy()
    {
        Instance = null;
    }
    
    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }
    
    private void onActionButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }
    
    private void closeWindow()
    {
        // Closing queues the settings window to open after the animation and turns off
        // window-opening emulation for this transition.
        UITransitionManager.Instance.AnimationEndAction = delegate() { UITransitionManager.Instance.StartTransition<SettingsWindow>(true); };
        UITransitionManager.Instance.AllowWindowOpeningEmulation = false;
        UITransitionManager.Instance.StartTransition<LegalWindow>(false);
    }

    public enum Modes
    {
        PRIVACY_POLICY,
        TERMS_OF_USE
    }
}
