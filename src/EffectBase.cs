using UnityEngine;

/// <summary>
/// Base of the visual effects spawned for shots, hits and abilities: it lives until timeDestroy
/// (game time), plays clip once at its place on its first update (with presetSound's 3D settings), and with
/// updatePositionFromTarget keeps the offset from target it had then. Subclasses extend tick,
/// which returns false once the effect is gone.
/// </summary>
public class EffectBase : MonoBehaviour
{
    public Transform target;
    public float timeDestroy;
    public bool updatePositionFromTarget;
    public AudioClip clip;
    /// <summary>
    /// 3D sound settings for clip; none plays it with the defaults.
    /// </summary>
    public BaseSoundPreset presetSound;
    public VisualShip targetVisualShip;
    /// <summary>
    /// Where the effect meets its target (a shield surface or the target itself).
    /// </summary>
    public Vector3 hitPoint;
    /// <summary>
    /// The hit point relative to the target's shield ellipsoid, for the shield's hit flash.
    /// </summary>
    public Vector3 intersRelative;

    private static GameObject sound3dTemplate;

    private bool isStarted;
    private Vector3 offsetFromTarget;

    /// <summary>
    /// Template of a positional sound source: instances are parented where the sound is, given a
    /// clip and played.
    /// </summary>
    public static GameObject prefabSound3d
    {
        get
        {
            if (sound3dTemplate == null)
            {
                sound3dTemplate = new GameObject("Sound3d");
                AudioSource source = sound3dTemplate.AddComponent<AudioSource>();
                source.playOnAwake = false;
                source.loop = false;
                DontDestroyOnLoad(sound3dTemplate);
            }
            return sound3dTemplate;
        }
    }

    void Update()
    {
        tick();
    }

    protected virtual bool tick()
    {
        if (SpaceTime.time > timeDestroy)
        {
            Destroy(gameObject);
            return false;
        }

        if (!isStarted)
        {
            isStarted = true;
            if (target != null)
            {
                offsetFromTarget = transform.position - target.position;
            }
            if (clip != null)
            {
                Useful.AddSoundAndPlayAutoDestroy(transform, clip, presetSound);
            }
        }

        if (updatePositionFromTarget && target != null)
        {
            transform.position = target.position + offsetFromTarget;
        }
        return true;
    }
}
