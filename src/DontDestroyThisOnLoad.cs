using UnityEngine;

public class DontDestroyThisOnLoad : MonoBehaviour {
		
	// Use this for initialization
	private void Awake() {
		// Keeps this component's object alive across scene loads.
		DontDestroyOnLoad(this);
	}
}
