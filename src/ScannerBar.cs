/*
 * Models the mining timing bar on a track from 0 to 1: a scanner sweeps back and forth while a
 * target zone narrows over time and by one step on each reset. Each Update moves the scanner,
 * shrinks the zone and pushes both to the HUD, and the hit test itself is read from the HUD's
 * intersection flag.
 */
using System;
using UnityEngine;

public class ScannerBar
{
	private int moveDirection = 1;
	private int currentShrinkStep = 0;

    private float greenZonePosition;
    private float greenZoneWidth;
    private float greenZoneWidthInitial;
    private float greenZoneWidthStep;

    private float scannerSpeed;
    private float scannerSpeedInitial;
    private float scannerSpeedStep;
    private float scannerPosition;

    public event Action DirectionChanged;
    
	/// <summary>
	/// The reported width is the stored width times MiningAreaMultiplier, and shrink amounts are
	/// divided by that multiplier, so a larger multiplier both widens the zone and slows its
	/// narrowing.
	/// </summary>
	public float ZoneWidth
	{
		get
		{
			return greenZoneWidth * MiningAreaMultiplier;
		}
	}

	public float MiningAreaMultiplier { get; set; }
	public float MiningSpeedMultiplier { get; set; }

	public bool IsScannerInZone
	{
		get { return BattleModeController.Instance.View.MiningIndicator.IsIntersection; }
	}

	/// <summary>
	/// True in the middle half of the zone: a zone centred at 0.5 with width 0.2 gives 0.45 to
	/// 0.55.
	/// </summary>
	public bool TutorialIsScannerInCentralPartOfZone
	{
		get
		{
			const float ThresholdCoefficient = 0.5f;
			return scannerPosition > greenZonePosition - ZoneWidth*ThresholdCoefficient*0.5f && scannerPosition < greenZonePosition + ZoneWidth*ThresholdCoefficient*0.5f;
		}
	}

	public ScannerBar(float zoneWidthInitial, float zoneWidthStep, int nShrinkSteps, float speedInitial, float speedStep)
	{
		greenZoneWidthInitial = zoneWidthInitial;
		greenZoneWidthStep = zoneWidthStep;
		greenZoneWidth = zoneWidthInitial;

		scannerSpeedInitial = speedInitial;
		scannerSpeedStep = speedStep;
		scannerPosition = 0;
		currentShrinkStep = 0;
		moveDirection = 1;
		MiningAreaMultiplier = 1;
		MiningSpeedMultiplier = 1;
	}

	public void Update()
	{
		scannerPosition += moveDirection * SpaceTime.deltaTime * scannerSpeed * MiningSpeedMultiplier;
		// Clamping makes the ends exactly 0 or 1, so the equality test below reliably reverses
		// direction.
		scannerPosition = Mathf.Clamp01(scannerPosition);

		if (scannerPosition == 0 || scannerPosition == 1)
		{
			moveDirection = -moveDirection;
			if (DirectionChanged != null)
				DirectionChanged();
		}
		greenZoneWidth -= SpaceTime.deltaTime * scannerSpeed * MiningSettings.S.ShrinkSpeed * .01f *
						  (1 / MiningAreaMultiplier);
		UpdateInterfaceScanner();
	}

	public bool Shrink()
	{
		currentShrinkStep++;
		UpdateAll();
		return true;
	}

	public bool WillShrink()
	{
		return true;
	}

	/// <summary>
	/// The zone centre is drawn so the unscaled width fits on the track. Speed grows linearly, so
	/// initial 0.5 and step 0.1 give 0.7 after two Shrink calls.
	/// </summary>
	public void UpdateAll()
	{
		scannerPosition = 0;
		moveDirection = 1;
		greenZoneWidth -= greenZoneWidthStep * (1 / MiningAreaMultiplier);
		greenZonePosition = UnityEngine.Random.Range(greenZoneWidth * 0.5f, 1 - greenZoneWidth * 0.5f);
		scannerSpeed = scannerSpeedInitial + scannerSpeedStep * currentShrinkStep;

		SetOverlay();
		UpdateInterfaceScanner();
	}

	private void UpdateInterfaceScanner()
	{
		var hud = BattleModeController.Instance.View.MiningIndicator;
		hud.IndicatorPosition = scannerPosition;

		SetOverlay();
	}

	private void SetOverlay()
	{
		var hud = BattleModeController.Instance.View.MiningIndicator;
		var width = ZoneWidth;
		var leftEdgeOfOverlay = Mathf.Max(0, greenZonePosition - width * 0.5f);
		var rightEdgeOfOverlay = Mathf.Min(1, greenZonePosition + width * 0.5f);
		width = rightEdgeOfOverlay - leftEdgeOfOverlay;
		// The HUD places the overlay within the free travel of 1 - width: a left edge of 0.4 with
		// width 0.2 gives 0.4 / 0.8 = 0.5.
		var overlayPosition = leftEdgeOfOverlay / (1 - width); // hud.overlayPosition = x * (1 - width)  <=>  leftEdgeOfOverlay = hud.overlayPosition
		
		hud.OverlaySize = width;
		hud.OverlayPosition = overlayPosition;
	}
}
