/*
 * Wraps a MonoBehaviour held in ShimMonoBehavior so a plain class can expose the usual component
 * members, each forwarding to that behaviour or to UnityEngine.Object statics. Equality and
 * hashing also go through the wrapped behaviour.
 */
using System;
using UnityEngine;

public abstract class MonoBehaviorShimInterface {
  /// <summary>
  /// Must be assigned before any instance member is used, since each one dereferences it and the
  /// constructor leaves it unset.
  /// </summary>
  public MonoBehaviour ShimMonoBehavior;
  
  protected MonoBehaviorShimInterface () {
  }

  public string name { get { return ShimMonoBehavior.name; } }

  public AudioSource audio {
    get {
      return ShimMonoBehavior.audio;
    }
  }
  
  public bool enabled {
    get {
      return ShimMonoBehavior.enabled;
    }
    set {
      ShimMonoBehavior.enabled = value;
    }
  }
  
  public Transform transform  {
    get {
      return ShimMonoBehavior.transform;
    }
  }

  public GameObject gameObject  {
    get {
      return ShimMonoBehavior.gameObject;
    }
  }

  /// <summary>
  /// Empty by default so subclasses override only the hooks they need.
  /// </summary>
  public virtual void Awake () {
  }

  public virtual void Start () {
  }

  public virtual void Update () {
  }

  public virtual void LateUpdate () {
  }

  public virtual void OnDestroy () {
  }

  public Component GetComponent (Type t) {
    return ShimMonoBehavior.GetComponent (t);
  }

  public T GetComponent<T> () where T : Component {
    return ShimMonoBehavior.GetComponent<T> ();
  }

  public static UnityEngine.Object Instantiate (UnityEngine.Object original) {
    return UnityEngine.Object.Instantiate (original);
  }

  public static void Destroy (UnityEngine.Object obj) {
    UnityEngine.Object.Destroy (obj);
  }

  public static void DestroyImmediate (UnityEngine.Object obj) {
    UnityEngine.Object.DestroyImmediate (obj);
  }

  public Component[] GetComponentsInChildren (Type t) {
    return ShimMonoBehavior.GetComponentsInChildren (t);
  }

  public override bool Equals(object obj) {
    MonoBehaviorShimInterface msi = obj as MonoBehaviorShimInterface;
    // Uses the overloaded == below, so two shims wrapping the same behaviour count as equal.
    return msi != null && msi == this;
  }

  public override int GetHashCode() {
    // Hashes the wrapped behaviour so shims that compare equal hash alike.
    return ShimMonoBehavior.GetHashCode();
  }

  public static bool operator==(MonoBehaviorShimInterface a, MonoBehaviorShimInterface b) {
    // A null shim equals a shim whose wrapped behaviour compares equal to null, such as one never
    // assigned; otherwise the wrapped behaviours are compared with Unity's operator.
    return (object)a == null && (object)b == null ||
          ((object)a == null && b.ShimMonoBehavior == null) ||
          ((object)b == null && a.ShimMonoBehavior == null) ||
          ((object)a != null && (object)b != null && a.ShimMonoBehavior == b.ShimMonoBehavior);
  }

  public static bool operator!=(MonoBehaviorShimInterface a, MonoBehaviorShimInterface b) {
    return !(a == b);
  }
}
