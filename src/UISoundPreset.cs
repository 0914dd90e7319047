/*
 * Holds UI sound clips assigned on a scene component, reachable through the static S once Awake
 * has run; Start and Update do nothing.
 */
using UnityEngine;

public class UISoundPreset : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so it refers to the most recently awakened instance and stays null until one
	/// has awoken.
	/// </summary>
	public static UISoundPreset S;
	public AudioClip Attack;
	public AudioClip AsteroidBreak;
	public AudioClip Booster;
	public AudioClip Buy;
	public AudioClip Dock;
	public AudioClip DrilFail;
	public AudioClip DrilStart;
	public AudioClip DrilWin;
	public AudioClip EnergyPick;
	public AudioClip FightLose;
	public AudioClip FightWin;
	public AudioClip GreenEnergy;
	public AudioClip InstallEquipment;
	public AudioClip LevelUp;
	public AudioClip MineralDrop;
	public AudioClip MineralTap;
	public AudioClip MiniMapIn;
	public AudioClip MiniMapOut;
	public AudioClip NeedKey;
	public AudioClip OpenContainer;
	public AudioClip OpenWindow;
	public AudioClip SpaceClick;
	public AudioClip SpeedUp;
	public AudioClip TakePhoto;
	public AudioClip TargetSelect;
	public AudioClip TaskComplete;
	public AudioClip TimerTick;
	public AudioClip VioletEnergy;
	public AudioClip Pulling;
	
	void Awake () {
		S = this;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
