/*
 * Plays the intro movie as a sequence of animated frame prefabs, with subtitles typed out one
 * character at a time and music and ambient sound set per subtitle block, then removes itself.
 * Start either destroys the controller at once, when a save exists and the always-play-intro
 * setting is off, or sets up layout, timing, input and audio and spawns the first frame. Update
 * types the current subtitle and calls spawnNextFrame when the frame's animation stops. The skip
 * button, the end of the frames and the early exit all end in Destroy, so OnDestroy is the single
 * teardown path and always loads the "init" level.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class IntroModeController : MonoBehaviour
{
    public UILabel Label;
    public UIComplexImageButton SkipButton;
    public UISprite TopFrame;
    public UISprite BottomFrame;
    public UISprite LeftFrame;
    public UISprite RightFrame;

    public float symbolTypingDelay = 0.07f;
    public float textBlocksDelay = 1f;

    private StartMovieInfo[] infoBlocks = new StartMovieInfo[0];

    public GameObject[] frame;
    /// <summary>
    /// Starts at -1 so that the first increment in spawnNextFrame lands on index 0.
    /// </summary>
    private int curFrame = -1;
    private GameObject frameObject;

    /// <summary>
    /// Real time at which the next subtitle character is due; -1 means nothing is left to type, and
    /// 0 (the initial value) means type on the next Update.
    /// </summary>
    private float textUpdateTime;
    private int curTextBlockIndex;
    /// <summary>
    /// Name of the last music clip started, so consecutive blocks that use the same track keep it
    /// playing instead of restarting it.
    /// </summary>
    private string prevMusic = string.Empty;
    private AudioSource sourceMusic;
    private AudioSource sourceAmbient;

    // Use this for initialization
    private void Start()
    {

        if (Data.EditorParsedData.S == null) new Data.EditorParsedData(false);

        // With a save present, the intro is skipped. Destroy still runs OnDestroy, and the audio
        // sources are still null at that point, which is why OnDestroy checks them.
        if (SaveManager.ExistSaveFile() && !GameSettings.S.isAlwaysPlayIntro)
        {
            Destroy(gameObject);
            return;
        }

        // Under FixedMinimum scaling, the top and bottom bars each grow by half the height above
        // 1536; for example, an activeHeight of 1736 adds 100 to each bar's Y scale. The side bars
        // take the width above 2048 and the full height.
        if (UIRoot.Root.scalingStyle == UIRoot.Constrain.FixedMinimum)
        {
            UITools.SetScaleY(TopFrame.cachedTransform, TopFrame.cachedTransform.localScale.y + (UIRoot.Root.activeHeight - 1536) * 0.5f);
            UITools.SetScaleY(BottomFrame.cachedTransform, BottomFrame.cachedTransform.localScale.y + (UIRoot.Root.activeHeight - 1536) * 0.5f);
            UITools.SetScaleXY(LeftFrame.cachedTransform, UIRoot.Root.activeWidth - 2048, UIRoot.Root.activeHeight);
            UITools.SetScaleXY(RightFrame.cachedTransform, UIRoot.Root.activeWidth - 2048, UIRoot.Root.activeHeight);
        }

        JToken settings = Data.EditorParsedData.S.Settings;
        symbolTypingDelay = settings["typingDelay"].Value<float>();
        textBlocksDelay = settings["shotDelay"].Value<float>();

        UIGlobal.BlockInput = false;
        UICamera.AddGlobalEventsListener(OnGlobalEvent);

        SkipButton.SetText(Localization.Instance.Get("Global.SkipDialog"));
        // Widens the skip collider by the label width plus 10 and moves its center left by half of
        // that, so the hit area grows leftward only; a label 90 wide adds 100 to the size and
        // shifts the center by -50.
        float skipSpace = UITools.getLabelWidth(SkipButton.Labels[0].label) + 10f;

        Vector3 size = SkipButton.BoxCollision.size;
        Vector3 center = SkipButton.BoxCollision.center;
        size.x += skipSpace;
        center.x -= skipSpace * 0.5f;
        SkipButton.BoxCollision.size = size;
        SkipButton.BoxCollision.center = center;
        SkipButton.onClick = onSkipButtonClick;
        Label.text = string.Empty;


        sourceMusic = UIRoot.list[0].audio;
        sourceAmbient = UIRoot.list[0].transform.FindChild("SoundObjectForUI").audio;
        sourceMusic.volume = GameSettings.S.MusicVolume;
        sourceAmbient.volume = GameSettings.S.MusicVolume;
        sourceMusic.loop = false;
        sourceAmbient.loop = false;

        spawnNextFrame();
        updateSound();
    }

    private void OnDestroy()
    {
        UICamera.RemoveGlobalEventsListener(OnGlobalEvent);

        // Input is blocked again here after Start unblocked it.
        UIGlobal.BlockInput = true;
        if(sourceAmbient != null)
        {
            sourceAmbient.Stop();
        }
        if(sourceMusic != null)
        {
            sourceMusic.Stop();
        }
        Application.LoadLevel("init");
    }

    // Update is called once per frame
    private void Update()
    {
        // The length of the text typed so far is the index of the next character. For "Hi", the
        // first step appends 'H' and schedules the next character after symbolTypingDelay; the
        // second appends 'i' at index 1, which equals Length - 1, so typing stops with -1.
        if (textUpdateTime != -1f)
        {
            if (textUpdateTime == 0f || SpaceTime.realtimeSinceStartup >= textUpdateTime)
            {
                int next = Label.text.Length;
                Label.text += infoBlocks[curTextBlockIndex].Subtitle[next];
                textUpdateTime = next == infoBlocks[curTextBlockIndex].Subtitle.Length - 1 ? -1f : SpaceTime.realtimeSinceStartup + symbolTypingDelay;
            }
        }
        if (!frameObject.animation.animation.isPlaying)
        {
            // A false result means the controller is being destroyed, so Update stops here.
            if (!spawnNextFrame()) return;
        }
    }

    private bool spawnNextFrame()
    {
        if(frameObject != null)
        {
            Destroy(frameObject.gameObject);
            frameObject = null;
        }

        ++curFrame;
        // Past the last frame, the controller destroys itself, which triggers OnDestroy and the
        // level load.
        if (curFrame >= frame.Length)
        {
            if (gameObject != null)
            {
                Destroy(gameObject);
            }
            return false;
        }
        frameObject = Instantiate(frame[curFrame], transform.position, transform.rotation) as GameObject;
        frameObject.transform.parent = transform;
        // Subtitle keys count from 1 while curFrame counts from 0, hence curFrame+1; blocks play
        // in Sort order.
        infoBlocks = Data.EditorParsedData.S.StartMovie.Values.Where(a => a.NumKey == curFrame+1).OrderBy(a => a.Sort).ToArray();
        // Each subtitle is replaced by the label's processedText, so the typed characters match
        // the label's processed form rather than the raw string.
        for (int i = 0; i < infoBlocks.Length; i++ )
        {
            Label.text = infoBlocks[i].Subtitle;
            infoBlocks[i].Subtitle = Label.processedText;
        }
        Label.text = string.Empty;
        // A lone space as the first subtitle means the frame has no text, so typing is turned off.
        // Otherwise typing starts after textBlocksDelay. At least one block must exist for the
        // frame.
        textUpdateTime = infoBlocks[0].Subtitle.Length == 1 && infoBlocks[0].Subtitle == " " ? -1f : SpaceTime.realtimeSinceStartup + textBlocksDelay;
        curTextBlockIndex = 0;
        updateSound();
        return true;
    }

    private void skip()
    {
        if(gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    #region Callbacks

    private void onSkipButtonClick(UIComplexImageButton button)
    {
        skip();
    }

    private void OnGlobalEvent(UICamera.EventType eventType, object data, object param)
    {
        if (data != null || eventType != UICamera.EventType.ON_PRESS) return;

        bool isPressedAtStart = (bool)param;
        if (isPressedAtStart) return;
    }

    #endregion

    private void updateSound()
    {

        if(curTextBlockIndex < infoBlocks.Length)
        {
            string music = infoBlocks[curTextBlockIndex].Music;
            // An empty name stops the music, and a new name loads and plays it.
            if (music == null || music.Length == 0)
            {
                sourceMusic.Stop();
            }
            else if (music != this.prevMusic)
            {
                sourceMusic.clip = Useful.loadResourcesAndCheck<AudioClip>(music);
                sourceMusic.Play();
                this.prevMusic = music;
            }

            string ambient = infoBlocks[curTextBlockIndex].Ambient;
            // Unlike the music, the ambient sound is always stopped and, when named, restarted
            // from the beginning.
            sourceAmbient.Stop();
            if (ambient != null && ambient != string.Empty)
            {
                sourceAmbient.clip = Useful.loadResourcesAndCheck<AudioClip>(ambient);
                sourceAmbient.Play();
            }
        }
    }
}
