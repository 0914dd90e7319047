/*
 * Stores a box size and center on a GameObject, with no behaviour of its own.
 */
using UnityEngine;


public class CustomBoxCollider : MonoBehaviour {

    public Vector3 size;
    public Vector3 center;
}
