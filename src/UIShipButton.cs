/*
 * Ship selection button whose phase doubles as a NORMAL or LOCKED state.
 */
using UnityEngine;


[ExecuteInEditMode]
public class UIShipButton : UICheckedImageButton
{
    public enum ButtonState
    {
        NORMAL,
        LOCKED
    }

    private int maxTypeIndex;


    public int Index { get; set; }


    public Ship Ship { get; set; }


    public ButtonState State
    {
        get
        { return (ButtonState)Phase; }
        set
        { Phase = (int)value; }
    }


    /// <summary>
    /// Phases 0 and 1 are described by their ButtonState names and all others by the base class.
    /// Until Awake sets the bound it is 0, so every phase goes to the base.
    /// </summary>
    public override string GetPhaseDescription(int phase)
    {
        if (phase >= maxTypeIndex)
        {
            return base.GetPhaseDescription(phase);
        }
        else
        {
            var description = (ButtonState)phase;
            return description.ToString();
        }
    }


    public override void Awake()
    {
        base.Awake();
        maxTypeIndex = System.Enum.GetValues(typeof(ButtonState)).Length;
    }
}
