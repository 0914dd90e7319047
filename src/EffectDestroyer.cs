/*
 * Destroys its own game object once SpaceTime.time passes DestroyTime.
 */
using UnityEngine;

class EffectDestroyer : MonoBehaviour
{
    public float DestroyTime { get; set; }

    void Update()
    {
        if (SpaceTime.time > DestroyTime)
            GameObject.DestroyObject(gameObject);
    }
}
