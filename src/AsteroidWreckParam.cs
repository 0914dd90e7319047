/*
 * Holds inspector-tuned numbers for asteroid wreck pieces: an explosion factor and time, move and
 * rotate speeds, and total time, with each Max or Min field defaulting to -1.
 */
using UnityEngine;

public class AsteroidWreckParam : MonoBehaviour
{
	public float ExplodeSpeedK = 5.0f;
	public float ExplodeTime = 1.0f;
	public float MoveSpeed = 2.0f;
	public float MoveSpeedMax = -1.0f;
	public float RotateSpeed = 30.0f;
	public float RotateSpeedMax = -1.0f;
	public float TotalTime = 5.0f;
	public float TotalTimeMin = -1.0f;
}
