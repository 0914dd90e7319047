using UnityEngine;

public class EffectParams : MonoBehaviour {
	// Hit    : влияет на количество партиклов эффекта столкновения (дополнительный эффект в точке попадания).
	// Shoot  : влияет на количество эффектов дополнительных выстрелов.
	// Trace  : влияет на количество партиклов следа от trail (пример в prefabs/Fx/FX_Missiles/FX_Missile_shardsPart).
	// Trail  : влияет на количество партиклов trail (пример в prefabs/Fx/FX_Missiles/FX_Missile_shardsPart).
	public float hitEffectValue, shootEffectValue, traceOrTrailEffectValue;	
	// Delay ром ремени для появления частиц
	public float delayBeforeTrail, delayBeforeHit;
	// Эффекты с освещением
	public bool isLightingEffect;
	
	// Для FX_Missile_shardsPart
	public int countTextureSegmentX, countTextureSegmentY, countTrisInSegment;
	public float sizeSegmentX, sizeSegmentY; 
	public float probabilityChangeTexture; 
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}
