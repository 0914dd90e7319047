using UnityEngine;

/// <summary>
/// The engine component that carries a MonoBehaviorShimInterface (a plain object behaving like a
/// MonoBehaviour) and forwards the engine's lifecycle calls to it. Setting ShimValue links the
/// two both ways and runs the value's Awake, since the engine's Awake has passed by then.
/// </summary>
public class MonoBehaviorShim : MonoBehaviour
{
    private MonoBehaviorShimInterface shimValue;
    private bool isStarted;

    public MonoBehaviorShimInterface ShimValue
    {
        get { return shimValue; }
        set
        {
            shimValue = value;
            // (object): the shim's own == counts a value with no component yet as null.
            if ((object)value != null)
            {
                value.ShimMonoBehavior = this;
                value.Awake();
            }
        }
    }

    void Start()
    {
        if (shimValue != null)
        {
            isStarted = true;
            shimValue.Start();
        }
    }

    void Update()
    {
        if (shimValue != null)
        {
            // A value set after the engine's Start gets its Start before its first Update.
            if (!isStarted)
            {
                isStarted = true;
                shimValue.Start();
            }
            shimValue.Update();
        }
    }

    void LateUpdate()
    {
        if (shimValue != null && isStarted)
        {
            shimValue.LateUpdate();
        }
    }

    void OnDestroy()
    {
        if (shimValue != null)
        {
            shimValue.OnDestroy();
        }
    }
}
