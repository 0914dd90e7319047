/*
 * Keeps the status bar laid out as the crystals and money labels change width. Width beyond each
 * label's Awake-time minimum becomes an offset that moves icons, the add-currency button and fuel
 * left, widens the two currency backgrounds, and shrinks the player info background and both
 * progress bars. Awake records initial positions, widths and offsets, then registers value-change
 * callbacks on both labels and both bars, each of which calls Reposition. A flag makes Reposition
 * return at once while it is already running.
 */
using UnityEngine;

public class UIFlexibleStatusBar : MonoBehaviour
{
  #region Public Fields
  public GameObject Fuel;
  public GameObject Labels;
  public UISlicedSprite CrystalsBackground;
  public UISlicedSprite CreditsBackground;
  public UISlicedSprite PlayerInfoBackground;
  public UICustomProgressBar ExperienceBar;
  public UICustomProgressBar HonorBar;
  public UIComplexImageButton AddCurrencyButton;
  public UISprite CrystalsIcon;
  public UISprite MoneyIcon;
  public UILabel CrystalsLabel;
  public UILabel MoneyLabel;
  #endregion

  #region Properties
  #endregion

  #region Callbacks
  #endregion

  #region Methods
  #endregion

  #region Private Types
  #endregion

  #region Private Fields

  /// <summary>
  /// The x of the crystals background plus its initial width; every stored offset is measured from
  /// this point.
  /// </summary>
  private float anchorPosX;
  private float initialAddCurrencyButtonPosX;
  private float initialCreditsBackgroundPosX;

  /// <summary>
  /// Widths taken in Awake are the minimums, and the backgrounds only grow beyond them.
  /// </summary>
  private float minCrystalsBackgroundWidth;
  private float minCreditsBackgroundWidth;

  private float minCrystalsIconOffset;
  private float minMoneyIconOffset;
  private float minMoneyLabelOffset;

  private float minCrystalsLabelWidth;
  private float minMoneyLabelWidth;

  private bool bReposition = false;
  private float maxPlayerInfoBackgroundWidth;
  #endregion

  #region Unity Lifecycle
  private void Awake()
  {
    minCrystalsBackgroundWidth = CrystalsBackground.transform.localScale.x;
    minCreditsBackgroundWidth = CreditsBackground.transform.localScale.x;

    // We assume that Fuel centroid is equal to (0,0)
    anchorPosX = CrystalsBackground.transform.localPosition.x + minCrystalsBackgroundWidth;

    initialAddCurrencyButtonPosX = AddCurrencyButton.transform.localPosition.x;
    initialCreditsBackgroundPosX = CreditsBackground.transform.localPosition.x;

    // anchorPosX must be set before these calls, because GetOffset reads it.
    minCrystalsIconOffset = this.GetOffset(this.CrystalsIcon);
    minMoneyIconOffset = this.GetOffset(this.MoneyIcon);
    minMoneyLabelOffset = this.GetOffset(this.MoneyLabel);

    // Label widths measured with the Awake-time text serve as the minimums for GetLabelOffset.
    minMoneyLabelWidth = UITools.getLabelWidth(this.MoneyLabel);
    minCrystalsLabelWidth = UITools.getLabelWidth(this.CrystalsLabel);

    // Add value changed callbacks
    this.CrystalsLabel.onValueChanged = this.onLabelValueChange;
    this.MoneyLabel.onValueChanged = this.onLabelValueChange;
    this.ExperienceBar.onValueChanged = this.onProgressBarValueChange;
    this.HonorBar.onValueChanged = this.onProgressBarValueChange;
    maxPlayerInfoBackgroundWidth = PlayerInfoBackground.transform.localScale.x;
  }
  #endregion

  #region Private Methods

  private float GetMinLabelWidth(UILabel label, string threshold)
  {
    string originalText = label.text;
    label.text = threshold;
    float width = UITools.getLabelWidth(label);
    label.text = originalText;
    return width;
  }

  private float GetOffset(UIWidget widget)
  {
    return this.anchorPosX - widget.transform.localPosition.x;
  }

  private float GetLabelOffset(UILabel label, float minWidth)
  {
    float offset = UITools.getLabelWidth(label) - minWidth;
    // The offset is never smaller than zero. So a label that is wider by 10 than a 40-wide
    // minimum gives 10.
    return Mathf.Max(offset, 0f);
  }

  private void SetOffset(UIWidget widget, float minOffset, float offset)
  {
    this.SetOffset(widget.gameObject, minOffset, offset);
  }

  private void SetOffset(GameObject widget, float minOffset, float offset)
  {
    // Example: anchor 100, minimum offset 30 and extra offset 12 place the widget at x = 58.
    float centroid = Mathf.Round(anchorPosX - minOffset - offset);
    UITools.RepositionX(widget.transform, centroid);
  }

  private void onLabelValueChange(UILabel label)
  {    
    this.Reposition();
  }

  private void onProgressBarValueChange(UICustomProgressBar progressBar)
  {
    this.Reposition();
  }

  private void Reposition()
  {
    if (bReposition)
    {
      return;
    }
    // Set until the end of the method, so callbacks fired by the changes below do not start a
    // second pass.
    bReposition = true;

    float offset_CrystalsLabel = this.GetLabelOffset(this.CrystalsLabel, this.minCrystalsLabelWidth);

    // Crystal
    this.SetOffset(this.CrystalsIcon, this.minCrystalsIconOffset, offset_CrystalsLabel);

    // Add Currency Button
    this.SetOffset(this.MoneyLabel, this.minMoneyLabelOffset, offset_CrystalsLabel);
    
    UITools.RepositionX(AddCurrencyButton.transform, this.initialAddCurrencyButtonPosX - offset_CrystalsLabel);
    UITools.SetScaleX(this.CrystalsBackground.transform, this.minCrystalsBackgroundWidth + offset_CrystalsLabel);
    
    // Money
    float offset_MoneyLabel = this.GetLabelOffset(this.MoneyLabel, this.minMoneyLabelWidth);
    // Money items and everything beyond them move by both label overflows.
    float summaryOffset = offset_CrystalsLabel + offset_MoneyLabel;

    this.SetOffset(this.MoneyIcon, this.minMoneyIconOffset, summaryOffset);
    // Example: a crystals overflow of 10 and a money overflow of 4 give 14; the credits background
    // moves left by 10 and grows by 4.
    UITools.RepositionX(this.CreditsBackground.transform, this.initialCreditsBackgroundPosX - summaryOffset + offset_MoneyLabel);
    UITools.SetScaleX(this.CreditsBackground.transform, this.minCreditsBackgroundWidth + offset_MoneyLabel);

    // Fuel
    UITools.RepositionX(this.Fuel.transform, -summaryOffset);

    //PlayerInfo
    UITools.SetScaleX(this.PlayerInfoBackground.transform, maxPlayerInfoBackgroundWidth-summaryOffset);

    // Experience and Honor
    float labelWidth = UITools.getLabelWidth(this.ExperienceBar.MinLabel) + UITools.getLabelWidth(this.ExperienceBar.MaxLabel);
    // The labels shift back right by half the combined width of the bars' min and max labels.
    float label_offset = Mathf.Round(labelWidth * 0.5f);
    UITools.RepositionX(Labels.transform, -summaryOffset + label_offset);
    // Both bars lose width equal to the total overflow.
    this.ExperienceBar.Width = this.ExperienceBar.MaxWidth - summaryOffset;
    this.HonorBar.Width = this.HonorBar.MaxWidth - summaryOffset;

    bReposition = false;
  }
  #endregion
}
