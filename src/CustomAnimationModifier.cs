/*
 * Marks a span of an animation, in seconds from its start, and the speed factor applied within it.
 */
using UnityEngine;

/// <summary>
/// Модификатор для анимации 
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("NGUI/Custom/Custom Animation Modifier")]
public class CustomAnimationModifier : MonoBehaviour
{
    public float StartTime;
    public float EndTime;
    public float SpeedKoef = 1f;
}
