/*
 * Shows a crew member's sprite, name and type. Setting Assigned switches all three widgets
 * together between two visual phases, while Name and Type read and write the label text directly.
 */
using UnityEngine;

public class UICrewMemberData : MonoBehaviour
{
    public UISprite Image;
    public UILabel NameLabel;
    public UILabel TypeLabel;

    private CrewMemberState state;

    public string Name
    {
        get { return NameLabel.text; }
        set { NameLabel.text = value; }
    }

    public string Type
    {
        get { return TypeLabel.text; }
        set { TypeLabel.text = value; }
    }

    public bool Assigned
    {
        get { return state == CrewMemberState.ASSIGNED; }
        set
        {
            state = value ? CrewMemberState.ASSIGNED : CrewMemberState.UNASSIGNED;
            // ASSIGNED maps to phase 0 and UNASSIGNED to phase 1. Before the first set, state
            // defaults to ASSIGNED, but the widgets have not been given a phase yet.
            int phase = (int)state;
            Image.Phase = phase;
            NameLabel.Phase = phase;
            TypeLabel.Phase = phase;
        }
    }

    private enum CrewMemberState
    {
        ASSIGNED = 0,
        UNASSIGNED = 1,
    }
}
