/*
 * Declares an abstract MonoBehaviour base whose only member is an empty protected constructor.
 */
using UnityEngine;

public abstract class SpacerComponent : MonoBehaviour
{
	protected SpacerComponent()
	{
	}
}
