/*
 * Floating HUD bar for a unit. LateUpdate is skipped during the battle-start phase; otherwise it
 * keeps the first child placed above the parent on screen. updateData is called from outside,
 * resizes the HP and energy fills and fades three pairs of shield segments. It redoes this only
 * when an input has changed since the last call.
 */
using UnityEngine;

public class UnitBar : MonoBehaviour
{
	float maxHPWidth;
	float maxEnergyWidth;
	
	
	public GUITexture hpTexture, energyTexture;
	
	public GUITexture 	shield99_l, shield66_l, shield33_l;
	public GUITexture 	shield99_r, shield66_r, shield33_r;
	
	float 				lastArmor, lastHull, lastShield, lastEnergy;
	float 				lastMaxHp, lastMaxEnergy;
	
	void Awake()
	{	
		// Full widths as set up in the scene; fills are scaled against these, so they must be read
		// before any resize.
		maxHPWidth = hpTexture.pixelInset.width;
		maxEnergyWidth = energyTexture.pixelInset.width;
	}
	
	void Update()
	{
		
	}
	
	void LateUpdate()
	{
		if (BattleInstance.S.CurrentPhase == BattleInstance.Phase.BattleStart)
			return;
				
		// Set HUD pos
		Vector3 v = Camera.main.WorldToScreenPoint(transform.parent.position);
		float xpos = v.x / Camera.main.pixelWidth;
		// Converts to 0..1 of the camera's pixel size, 60 pixels above the parent's screen point,
		// then clamps so the bar stays on screen.
		float ypos = (v.y + 60) / Camera.main.pixelHeight;
		xpos = Mathf.Clamp(xpos, 0.05f, 0.9f);
		ypos = Mathf.Clamp(ypos, 0.01f, 0.97f);
		v = new Vector3(xpos, ypos, 0);
		transform.GetChild(0).position = v;		
		
		// Fix widget depth
		int count = transform.GetChild(0).childCount;
		var z = transform.GetChild(0).localPosition.z;
		for(int i = 0; i < count; i++)
		{
			// Every child of the first child is reset to its origin, with z 100 above the
			// container's local z.
			transform.GetChild(0).GetChild(i).localPosition = new Vector3(0, 0, z + 100);
		}	
	}
	
	public void updateData(float armor, float hull, float shield, float energy, float maxhp, float maxenergy)
	{		
		if (hpTexture != null)
		{		
			if (armor != lastArmor || hull != lastHull || shield != lastShield || energy != lastEnergy ||
				maxhp != lastMaxHp || maxenergy != lastMaxEnergy)
			{
				lastArmor = armor; lastEnergy = energy; lastHull = hull; lastMaxEnergy = maxenergy; lastMaxHp = maxhp; lastShield = shield;
				
				// HP
				Rect textureRect = new Rect(hpTexture.pixelInset);
				// Example: hull 50, maxhp 200 and full width 120 give 30 pixels.
				textureRect.width = (int)(hull / maxhp * maxHPWidth);
				hpTexture.pixelInset = textureRect;
				// Energy
				textureRect = new Rect(energyTexture.pixelInset);
				textureRect.width = maxenergy == 0 ? 0 : (int)(energy / maxenergy * maxEnergyWidth);
				energyTexture.pixelInset = textureRect;
				
				// Shield is a fraction, and each segment pair covers a third: alpha = (shield -
				// start) / 0.33, clamped to 0..1. For shield 0.5 the first pair is opaque, the
				// middle pair gets about 0.52 and the last pair 0.
				float alpha;
				// Shield 33% left
				if (shield > 0.33f)
					alpha = 1.0f;
				else
					alpha = shield / 0.33f;
				alpha = Mathf.Clamp01(alpha);
				shield33_l.color = new Color(shield33_l.color.r, shield33_l.color.g, shield33_l.color.b, alpha);
				// Shield 33% right
				shield33_r.color = new Color(shield33_r.color.r, shield33_r.color.g, shield33_r.color.b, alpha);
				
				
				// Shield 33%-66% left
				if (shield > 0.66f)
					alpha = 1.0f;
				else
					alpha = (shield - 0.33f) / 0.33f;
				alpha = Mathf.Clamp01(alpha);
				shield66_l.color = new Color(shield66_l.color.r, shield66_l.color.g, shield66_l.color.b, alpha);
				// Shield 33%- 66% right
				shield66_r.color = new Color(shield66_r.color.r, shield66_r.color.g, shield66_r.color.b, alpha);				
				
				
				if (shield > 0.99f)
					alpha = 1.0f;
				else
					alpha = (shield - 0.66f) / 0.33f;
				alpha = Mathf.Clamp01(alpha);				
				shield99_l.color = new Color(shield99_l.color.r, shield99_l.color.g, shield99_l.color.b, alpha);
				shield99_r.color = new Color(shield99_r.color.r, shield99_r.color.g, shield99_r.color.b, alpha);
			}
		}
	}
}
