/*
 * Destroys its game object on the first frame when SpaceTime's real time passes DestroyTime.
 * DestroyTime defaults to 0, so it must be set before the first Update or the object goes at once.
 */
using UnityEngine;
using System;

class UIEffectDestroyer : MonoBehaviour
{
    public float DestroyTime { get; set; }

    private void Update()
    {
        if (SpaceTime.realtimeSinceStartup > DestroyTime)
        {
            UnityEngine.Object.DestroyObject(gameObject);
        }
    }
}
