/*
 * Plays background music that follows the current game screen and looks up ship, shooting and UI
 * sounds. Awake sorts the editor music presets into battle, free-space and galaxy lists. While
 * music is enabled, Update runs a fade cycle, or starts one through playMusic once the track
 * stops. Each cycle lowers the volume, calls playMusicWithFade to pick a clip through getClip and
 * play it, then raises the volume. cachedAudioClip keeps the last non-battle track for resuming
 * after a battle.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Data;

/** class to store value for music */
public class SoundManager : MonoBehaviour
{
	
	public static SoundManager instance;
	private List<MusicPreset> listPresetBattle = new List<MusicPreset>();
	private List<MusicPreset> listPresetFreeSpace = new List<MusicPreset>();
	private List<MusicPreset> listPresetGalaxy = new List<MusicPreset>();
	private List<ShipSoundPreset> listShipEffect= new List <ShipSoundPreset>();
	private List<ShootSoundPreset> listShootEffect = new List <ShootSoundPreset>();
	
	// control variable to determine what clip plays.
	private AudioClip cachedAudioClip = null;
	private GameScreen? cachedGameScreen = null;
	/// <summary>
	/// True when the next battle or mining pass should load a new battle clip; false replays the
	/// clip already loaded.
	/// </summary>
	private bool changeClip = true;
	
	// Fade in / out
	private float timeStartFade;
	private float timeEndFade;
	private bool bEnableFade;
	private float timeFadeIn = 4f;
	private float timeFadeOut = 2f;
	/// <summary>
	/// False in the volume-lowering phase of a fade cycle, true in the phase that raises it.
	/// </summary>
	private bool bFadeIn;
	
	// ambient
	private bool isAmbient = false;
	private string prevBattleClipName = string.Empty;
	private string prevFreespaceClipName = string.Empty;
	private string prevGalaxyClipName = string.Empty;
	
	private AudioClip prevBattleClip;
	private AudioClip prevFreespaceClip;
	private AudioClip prevGalaxyClip;
	
	private bool bForceGameScreen = false;
	private GameScreen forceGameScreen;
	
	/// <summary>
	/// Set when a forced screen is used; the next playMusic call then only clears it instead of
	/// starting a fade.
	/// </summary>
	private bool bNextBattleMusicNotRun = false;
	
	/// <summary>
	/// Two sources so two UI sounds can overlap; Start fills them from the first UIRoot, and
	/// ApplyVolume and PlayAudioUI read both.
	/// </summary>
	private AudioSource[] UISource = new AudioSource[2];
	
	public void ApplyVolume()
	{
		audio.volume = GameSettings.S.MusicVolume;
		for(int i = 0 ; i < UISource.Length ; ++i)
		{
			UISource[i].volume = GameSettings.S.UIVolume;
		}

	}

	void Awake()
	{
		instance = this;
		audio.ignoreListenerVolume = true;
		foreach (JToken el in EditorParsedData.S.Music.Values())
		{
			MusicPreset music = new MusicPreset(el);
			
			switch (music.musicLocation)
			{
				case MusicSpace.onBattle:
					listPresetBattle.Add(music);
					break;
				case MusicSpace.onFreeSpace:
					listPresetFreeSpace.Add(music);
					break;
				case MusicSpace.onGalacticMap:
					listPresetGalaxy.Add(music);
					break;
				default:
					break;
			}
		}
		
		foreach ( JToken el in EditorParsedData.S.ShipEffect.Values())
		{
			listShipEffect.Add(new ShipSoundPreset(el));
		}
		
		foreach ( JToken el in EditorParsedData.S.ShootEffect.Values())
		{
			listShootEffect.Add(new ShootSoundPreset(el));
		}
	}

	void Start()
	{		
		audio.volume = GameSettings.S.MusicVolume;
		AudioListener.volume = 1.0f;
		
		if(UIRoot.list.Count > 0)
		{
			UISource[0] = UIRoot.list[0].audio;
			UISource[1] = (UIRoot.list[0].transform.FindChild("SoundObjectForUI") as Transform).audio;
		}
	}
	
	void Update()
	{
		if(!PlayerContext.S.IsMusicEnable)
			return;

		if(bEnableFade)
		{
			if(!bFadeIn)
			{
				// Volume falls linearly over timeFadeIn: with MusicVolume 0.8, one second in gives
				// 0.8 - 0.25*0.8 = 0.6.
				audio.volume = (GameSettings.S.MusicVolume -(SpaceTime.realtimeSinceStartup - timeStartFade) / timeFadeIn * GameSettings.S.MusicVolume);
				audio.volume = Mathf.Clamp(audio.volume, 0, GameSettings.S.MusicVolume);
				if(SpaceTime.realtimeSinceStartup >= timeEndFade)
				{
					bFadeIn = true;
					timeEndFade = SpaceTime.realtimeSinceStartup + timeFadeIn;
					timeStartFade = SpaceTime.realtimeSinceStartup;
					playMusicWithFade();
				}
			}
			else
			{
				// Volume rises to full within timeFadeOut (2 s) and stays clamped there until the
				// phase ends timeFadeIn (4 s) after it began.
				audio.volume = (SpaceTime.realtimeSinceStartup - timeStartFade) / timeFadeOut * GameSettings.S.MusicVolume;
				audio.volume = Mathf.Clamp(audio.volume, 0, GameSettings.S.MusicVolume);
				if(SpaceTime.realtimeSinceStartup >= timeEndFade)
				{
					bEnableFade = false;
					audio.volume = GameSettings.S.MusicVolume;
				}
			}
		}
		else
		{
			// When a track ends, or nothing was started yet, a new fade cycle begins.
			if (!audio.isPlaying)
			{
				playMusic();
			}
		}
	}
	
	/// <summary>
	/// Uses the given screen instead of the current one for the next clip choice only.
	/// </summary>
	public void playMusic(GameScreen gameScreen)
	{
		bForceGameScreen = true;
		forceGameScreen = gameScreen;
		playMusic();
	}
	
	/** plays the music to a scene with the right clip */
	public void playMusic ()
	{
		if (PlayerContext.S == null || !PlayerContext.S.IsMusicEnable || NativePlugin.IsMusicPlaying())
			return;
		
		// When the flag is set, this call only clears it, so one call after a forced screen choice
		// starts no fade.
		if(bNextBattleMusicNotRun == false)
		{
			bEnableFade = true;
			bFadeIn = false;
			timeEndFade = SpaceTime.realtimeSinceStartup + timeFadeIn;
			timeStartFade = SpaceTime.realtimeSinceStartup;
		}
		else
		{
			bNextBattleMusicNotRun = false;
		}
	}
	
	private void playMusicWithFade () 
	{
		GameScreen curScreen = PlayerContext.S.CurrentScreen;
		if(bForceGameScreen)
		{
			curScreen = forceGameScreen;
			bForceGameScreen = false;
			bNextBattleMusicNotRun = true;
		}
		
		
		switch (curScreen)
		{
			case GameScreen.Battle:
			case GameScreen.Mining:
				if (changeClip)
				{
					// The cached free-space clip stays loaded so it can be resumed after the
					// battle.
					if (audio.clip != cachedAudioClip)
						Resources.UnloadAsset(audio.clip);
					
					audio.clip = getClip(listPresetBattle, ref prevBattleClipName);
					if (audio.clip != null)
					{
						prevBattleClip = audio.clip;
						audio.Play();
						changeClip = false;
					}
				}
				else
					audio.Play();

				cachedGameScreen = curScreen;
				break;
			case GameScreen.FreeSpace:
			case GameScreen.Station:

				Resources.UnloadAsset(audio.clip);
				// Coming back from battle or mining replays the cached clip from its start and
				// lets the next battle pick a new clip.
				if (cachedGameScreen == GameScreen.Battle || cachedGameScreen == GameScreen.Mining)
				{
					cachedGameScreen = null;
					if (cachedAudioClip != null)
					{
						audio.clip = cachedAudioClip;
						audio.Play();
						changeClip = true;
						break;
					}
				}

				//if ther is galaxy Window or station windows open(alpha version, no maps), use the galaxy music
				if(WindowManager.IsOnTop<GalaxyWindow>() || curScreen == GameScreen.Station)
				{
					audio.clip = getClip(listPresetGalaxy, ref prevGalaxyClipName);
					if (audio.clip != null)
					{
						prevGalaxyClip = audio.clip;
						audio.Play();
					}
				}
				else
				{
					audio.clip = getClip(listPresetFreeSpace, ref prevFreespaceClipName);
					if (audio.clip != null)
					{
						prevFreespaceClip = audio.clip;
						audio.Play();
						changeClip = true;
					}
				}
				if (cachedAudioClip != null)
					Resources.UnloadAsset(cachedAudioClip);
				cachedAudioClip = audio.clip;
				cachedGameScreen = curScreen;
				break;
			default:
				break;
		}
		
		
	}
	
	/** stop music */
	public void stopMusic ()
	{
		audio.Stop();
	}
	
	/** Change the enableMusic status and stops or activate the music
	 * @param enable tells if the audiosource will play or not */
	public void enableMusic (bool enable)
	{
		PlayerContext.S.IsMusicEnable = enable;
		// Enabling starts nothing here; playback resumes through Update, which calls playMusic
		// when nothing is playing.
		if (!enable)
		{
			audio.Stop();
		}
	}

	public bool isMusicPlaying ()
	{
		return audio.isPlaying;
	}
	
	public ShipSoundPreset GetShipPreset(ShipClass shipClass)
	{
		return getShipSoundPreset(shipClass);;
	}
	
	public AudioClip GetExplosionClip(ShipClass shipClass)
	{
		ShipSoundPreset preset = getShipSoundPreset(shipClass);
		if ( preset != null)
			return preset.explosionSound;
		else
			return null;
	}
	
	/// <summary>
	/// Plaies the audio UI .
	/// </summary>
	/// <param name='clip'>
	/// Clip.
	/// </param>
	public void PlayAudioUI(AudioClip clip)
	{
		if(clip == null)
			return;
		AudioSource source = null;
		for(int i = 0 ; i < UISource.Length ; ++i)
		{
			// Takes the first idle source; if both sources are busy, the clip is not played.
			if(UISource[i].isPlaying == false)
			{
				source = UISource[i];
				break;
			}
		}
		if(source != null)
		{
			source.volume = GameSettings.S.UIVolume;
			source.clip = clip;
			source.Play();
		}
		
	}
	
	private ShipSoundPreset getShipSoundPreset(ShipClass shipClass)
	{
		ShipSoundPreset result = null;
		foreach (ShipSoundPreset preset in listShipEffect)
		{
			if (preset.dicTypes.ContainsKey(shipClass))
			{
				result = preset;
				break;
			}
		}
		
		return result;
	}
	
	public ShootSoundPreset GetShootPreset(ItemType type, Races? race)
	{
		ShootSoundPreset result = null;
		foreach (ShootSoundPreset preset in listShootEffect)
		{
			// A null race never matches any preset.
			if (preset.type == type &&
				preset.race == race.GetValueOrDefault() && race != null)
			{
				result = preset;
				break;
			}
		}
		
		return result;
	}
	
	private AudioClip getClip (List<MusicPreset> listPreset, ref string prevClip)
	{
		// First try to get preset for current area
		MusicPreset currentMusicPreset = null;
		// Presets are matched by the current free-space ID as a string. With no match a random
		// preset from the list is used, and an empty list gives a null clip.
		string value = PlayerContext.S.CurrentFreeSpaceID.ToString();
		foreach (MusicPreset musicPreset in listPreset)
		{
			if (musicPreset.dicAreas.ContainsKey(value))
			{
				currentMusicPreset = musicPreset;
				break;
			}
		}

		if (currentMusicPreset == null && listPreset.Count > 0)
		{
			// If assigned music no found (or no param "areas"), select randomly.
			currentMusicPreset = listPreset.Random();
		}
		
		AudioClip clip = null;
		if (currentMusicPreset != null)
		{
			if (isAmbient && currentMusicPreset.listAmbient.Count > 0)
				clip = Resources.Load(currentMusicPreset.listAmbient.Random()) as AudioClip;
			else
			{
				// Passes the name chosen last time for this list and stores the new name back
				// through prevClip.
				prevClip = currentMusicPreset.listMusic.Random(prevClip);
				clip = Resources.Load(prevClip) as AudioClip;
			}
			isAmbient = !isAmbient;
		}
		
		return clip;
	}
}
