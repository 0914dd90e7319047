/*
 * Holds the inspector-assigned prefabs for an asteroid's model, its wreck pieces and its death and
 * mineral-spawn effects, and how long the death effect lasts.
 */
using UnityEngine;

public class AsteroidParam : MonoBehaviour
{
	public GameObject Model;
	public GameObject ModelWreck;
	public GameObject ModelWreckAdd;
	public GameObject EffectDie;
	public GameObject EffectSpawnMineral;
	public float EffectDieTime = 5.0f;
}
