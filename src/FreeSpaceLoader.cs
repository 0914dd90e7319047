/*
 * Frees memory, then on the first frame starts loading the base space scene and adds the next
 * scene named by the player context.
 */
using UnityEngine;
using System;


public class FreeSpaceLoader : MonoBehaviour {

	private bool isLoading = false;
	
	void Start () {
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
	
	void Update () {
		if (!isLoading) {
			isLoading = true;
			
			// The flag keeps both loads from being started again on later frames.
			Application.LoadLevelAsync("fsp_base");
			Application.LoadLevelAdditiveAsync(PlayerContext.S.NextSceneName);
		}
	}
}
