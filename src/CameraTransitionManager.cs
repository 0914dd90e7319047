using UnityEngine;

/// <summary>
/// Scene component listed by ShotTransitionManager.CameraTransitions, the owner of ShotTransition
/// data set in the Inspector; the code reads nothing from it.
/// </summary>
public class CameraTransitionManager : MonoBehaviour
{
}
