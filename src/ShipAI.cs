/*
 * Base for battle ship AIs: holds the controlled ship, offers a no-op Update, and exposes its stun
 * state.
 */
using UnityEngine;
using Conditions;


public abstract class ShipAI {
	protected BattleShip Ship;
	
	
	public ShipAI(BattleShip ship) {
		this.Ship = ship;
	}
	
	public virtual void Update() {
		
	}
	
	public bool IsShipStunned {
		get {
			return Ship.Ship.IsShipStunned;
		}
	}
}
