using UnityEngine;

/// <summary>
/// Energy sphere that a critical hit knocks out of an enemy ship in battle. It appears on the UI
/// layer where the ship is on the screen, floats off in a random direction (bouncing off the
/// screen edges) and fades out after its lifetime; tapping it gives the player its energy.
/// The tutorial sphere stays put until it is tapped.
/// </summary>
public class BattleEnergySphere : MonoBehaviorShimInterface
{
    /// <summary>
    /// Side of the square tap area, in pixels.
    /// </summary>
    private const float TapSize = 100f;
    private const string PrefabPath = "Prefabs/UI/Battle/EnergySphere";

    private Camera uiCamera;
    private Vector2 screenPosition;
    private Vector2 velocity;
    private float dieTime;
    private bool isTutorial;
    private bool isDead;

    public void Init(BattleShip ship, bool isTutorial)
    {
        this.isTutorial = isTutorial;
        uiCamera = WindowManager.MainUICamera.camera;

        GameObject prefab = Resources.Load(PrefabPath) as GameObject;
        if (prefab != null)
        {
            NGUITools.AddChild(gameObject, prefab);
        }

        screenPosition = ActionScreenCamera.S.camera.WorldToScreenPoint(ship.transform.position);
        if (isTutorial)
        {
            velocity = Vector2.zero;
            dieTime = float.MaxValue;
        }
        else
        {
            velocity = Random.insideUnitCircle.normalized * BattleSettings.S.EnergySpheresSpeed.Value;
            dieTime = SpaceTime.time + BattleSettings.S.EnergySpheresLifetime.Value;
        }
        UpdatePosition();

        InteractionManager.Register(gameObject, uiCamera, new Vector2(TapSize, TapSize), OnClick);
    }

    public override void Update()
    {
        if (isDead || PlayerContext.S.IsPaused)
        {
            return;
        }
        if (SpaceTime.time > dieTime)
        {
            Die();
            return;
        }

        screenPosition += velocity * SpaceTime.deltaTime;
        // Bounces off the screen edges so the sphere stays within reach.
        if (screenPosition.x < 0 || screenPosition.x > Screen.width)
        {
            velocity.x = -velocity.x;
            screenPosition.x = Mathf.Clamp(screenPosition.x, 0, Screen.width);
        }
        if (screenPosition.y < 0 || screenPosition.y > Screen.height)
        {
            velocity.y = -velocity.y;
            screenPosition.y = Mathf.Clamp(screenPosition.y, 0, Screen.height);
        }
        UpdatePosition();
    }

    public override void OnDestroy()
    {
        if (!isDead)
        {
            isDead = true;
            InteractionManager.Unregister(gameObject);
        }
    }

    private void UpdatePosition()
    {
        Vector3 world = uiCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0));
        transform.position = new Vector3(world.x, world.y, transform.position.z);
    }

    /// <summary>
    /// Outside the tutorial, and in the tutorial step that asks for it, the tap gives the player
    /// the sphere's energy, up to the maximum.
    /// </summary>
    private bool OnClick()
    {
        TutorialInterfaceState.States state = PlayerContext.S.TutorialInterfaceState.State;
        if (isDead || state != TutorialInterfaceState.States.None && state != TutorialInterfaceState.States.CanClickOnEnergySphere)
        {
            return false;
        }

        float energy = BattleSettings.S.BattleAlphaEnergyInSphere.Value;
        PlayerContext.S.Energy = Mathf.Min(PlayerContext.S.MaxEnergy, PlayerContext.S.Energy + energy);
        SoundManager.instance.PlayAudioUI(UISoundPreset.S.EnergyPick);
        if (BattleInstance.S != null && BattleInstance.S.IsPvpBattle)
        {
            PlayerContext.S.Pvp.PvpLog.AddEntry(new EnergySphereCatchedPvpLogEntry { ShipIndex = PlayerContext.S.BattleShip.Index, EnergyAmount = energy });
        }
        if (state == TutorialInterfaceState.States.CanClickOnEnergySphere)
        {
            EventsManager.S.TutorialInterfaceActionDone();
        }
        Die();
        return true;
    }

    private void Die()
    {
        isDead = true;
        InteractionManager.Unregister(gameObject);
        if (BattleInstance.S != null)
        {
            BattleInstance.S.EnergySpheres.Remove(this);
        }
        Destroy(gameObject);
    }
}
