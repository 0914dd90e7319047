using UnityEngine;

/// <summary>
/// Destroys its object once game time reaches Duration, which is an absolute time, not a length.
/// </summary>
public class HitPoint : MonoBehaviour
{
  public float Duration;

	void Start ()
  {
	
	}
	
	// Update is called once per frame
  void Update()
  {
    if (Duration <= SpaceTime.time)
      Destroy(this.gameObject);
  }
}
