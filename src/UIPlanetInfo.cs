/*
 * Holds references to a ship icon and level, name and race labels.
 */
using UnityEngine;

public class UIPlanetInfo : MonoBehaviour
{
	public UISprite ShipIcon;
	public UILabel Level;
	public UILabel Name;
	public UILabel Race;
}
