/*
 * Rotates a three-slot dial: RotatedObject turns by RotationAngle over RotationDuration while the
 * top, right and bottom buttons rotate the opposite way so they stay upright. Each button's
 * current slot is tracked as an alignment index, and the button in the right slot is the checked
 * one and can't be clicked. Clicking the top button rotates clockwise and clicking the bottom one
 * rotates counterclockwise. When the animation ends, every alignment shifts one slot in that
 * direction, so the clicked button becomes the new right one.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIReactor : MonoBehaviour
{
    public GameObject RotatedObject;
    public UICheckedImageButton TopButton;
    public UICheckedImageButton RightButton;
    public UICheckedImageButton BottomButton;

    private const int TOP = 0;
    private const int RIGHT = 1;
    private const int BOTTOM = 2;
    private const int MAX_INDEX = 2;

    public float RotationDuration = 2.0f;
    public float RotationAngle = 120.0f;

    private CustomAnimation anim;

    private float rotationStartAngle;
    private bool bClockwiseRotation = true;

    /// <summary>
    /// Pairs a button with the slot index it currently occupies.
    /// </summary>
    private class ButtonData
    {
        public UICheckedImageButton button;
        public int alignment;

        public void ShiftAlignment(bool bClockwise)
        {
            // Wraps around the three slots: clockwise from BOTTOM (2) goes to TOP (0), and
            // counterclockwise from TOP goes to BOTTOM.
            alignment += bClockwise ? 1 : -1;
            if (alignment > MAX_INDEX)
            {
                alignment = TOP;
            }
            else if (alignment < TOP)
            {
                alignment = MAX_INDEX;
            }
        }
    }

    private List<ButtonData> ButtonsList = new List<ButtonData>(0);

    public void Start()
    {
        // One animation is reused for every rotation; it runs from 0 to RotationAngle and then
        // calls onAnimationEnd.
        anim = new CustomAnimation(gameObject, RotationDuration, 0.0f, RotationAngle, onAnimationEnd);

        ButtonsList.Clear();

        for (int i = 0; i <= MAX_INDEX; i++)
        {
            ButtonData data = new ButtonData();
            switch (i)
            {
                // Hardcoding but it is for real the best solution
                case TOP:
                    data.button = TopButton;
                    break;
                case RIGHT:
                    data.button = RightButton;
                    break;
                case BOTTOM:
                    data.button = BottomButton;
                    break;
                default:
                    Debug.Log("Logic failure");
                    break;
            }
            UIEventListener listener = UIEventListener.Get(data.button.gameObject);
            listener.onClick = ProcessButtonClick;
            // At start the right button is the checked one and is locked.
            if (i == RIGHT)
            {
                data.button.Clickable = false;
                data.button.Checked = true;
            }
            data.alignment = i;
            ButtonsList.Add(data);
        }
    }

    public void ProcessButtonClick(GameObject go)
    {
        // Clicks that arrive during a rotation are dropped.
        if (anim.IsAnimating)
        {
            return;
        }

        for (int i = 0; i < ButtonsList.Count; i++)
        {
            ButtonData data = ButtonsList[i];
            if (data.button.gameObject == go && data.button.Clickable && !data.button.Disabled)
            {
                Rotate(data);
                break;
            }
        }
    }

    public void onAnimationEnd()
    {
        for (int i = 0; i < ButtonsList.Count; i++)
        {
            ButtonData data = ButtonsList[i];
            data.ShiftAlignment(bClockwiseRotation);
            // Only the button now in the right slot stays unclickable.
            data.button.Clickable = (data.alignment != RIGHT);
        }
    }

    public void Update()
    {
        if (anim == null || !anim.IsAnimating)
        {
            return;
        }

        float animValue = anim.GetValue();
        if (bClockwiseRotation)
        {
            // Clockwise means a falling Z angle here, so the value is negated: a start of 0 and a
            // value of 60 give -60.
            animValue = -animValue;
        }

        RotateObject(RotatedObject, rotationStartAngle + animValue);

        for (int i = 0; i < ButtonsList.Count; i++)
        {
            // Buttons get the opposite angle, which cancels the parent's rotation.
            RotateObject(ButtonsList[i].button.gameObject, -rotationStartAngle - animValue);
        }
    }

    private void RotateObject(GameObject go, float angle)
    {
        // Only angles of 360 or more are reset to 0; negative angles pass through unchanged.
        if (angle >= 360)
        {
            angle = 0;
        }
        UITools.SetRotation(go.transform, go.transform.localEulerAngles.x, go.transform.localEulerAngles.y, angle);
    }

    private void Rotate(ButtonData data)
    {
        if (data.alignment == RIGHT)
        {
            return;
        }

        // The top button turns the dial clockwise; otherwise it is the bottom one, which turns it
        // counterclockwise.
        bClockwiseRotation = (data.alignment == TOP);

        // Captured once per rotation so that Update adds the animated value to a fixed start.
        rotationStartAngle = RotatedObject.transform.localEulerAngles.z;

        for (int i = 0; i < ButtonsList.Count; i++)
        {
            ButtonData dataToCheck = ButtonsList[i];
            // All buttons are locked during the rotation, and onAnimationEnd unlocks all but the
            // new right one.
            dataToCheck.button.Clickable = false;
            dataToCheck.button.Checked = (dataToCheck == data);
        }

        anim.StartAnimation();
    }
}
