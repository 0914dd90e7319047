/*
 * Wraps one instance of a star-map target marker whose child particle systems can be started at a
 * given position or stopped, either letting live particles finish or hiding them at once.
 */
using UnityEngine;

public class TargetPointStarMap
{
    public GameObject effect;
    private static GameObject prefabEffect = Resources.Load("Prefabs/StarSystem/FX_TargetShipSpaceSys") as GameObject;

    public TargetPointStarMap()
    {
        effect = Object.Instantiate(prefabEffect) as GameObject;
        // Created stopped but not hidden: emission stops while the child renderers stay enabled.
        Stop(false);
    }

    public void Stop(bool instant = false)
    {
        Start(false, instant);
    }

    public void Start(Vector3 pos)
    {
        effect.transform.position = pos;
        Start(true);
    }

    /// <summary>
    /// Each direct child is read as a ParticleSystem. An instant stop only disables renderers and
    /// skips Stop, so emission carries on unseen. Starting turns the renderers back on before
    /// playing.
    /// </summary>
    private void Start(bool isStart, bool instant = false)
    {
        if (effect == null)
        {
            Log.PrintError("TargetPointStarMap null bug!");
            return;
        }
        Transform effectTransform = effect.transform;
        for (int i = 0; i < effect.transform.childCount; ++i)
        {
            Transform concreteEffectTransform = effectTransform.GetChild(i);
            ParticleSystem particle = concreteEffectTransform.GetComponent<ParticleSystem>();
            if (isStart)
            {
                particle.renderer.enabled = true;
                particle.Play();
            }
            else
            {
                if (instant)
                {
                    particle.renderer.enabled = false;
                    continue;
                }
                particle.Stop();
            }
        }
    }
}
