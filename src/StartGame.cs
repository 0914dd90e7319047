/*
 * Boot scene: limits the frame rate to 30, plays the logo movie fullscreen, then loads the
 * VizIntro scene.
 */
using UnityEngine;

public class StartGame : MonoBehaviour {
    private bool isLoading;

    // Use this for initialization
    private void Awake() {
        Application.targetFrameRate = 30;
    }

    private void Start() {
        Handheld.PlayFullScreenMovie("logo_gi.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
    }

    // Update is called once per frame
    private void Update() {
        // The flag makes the load request happen only on the first Update, not on every frame.
        if(!isLoading) {
            Application.LoadLevel("VizIntro");
            isLoading = true;
        }
    }
}
