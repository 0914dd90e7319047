/*
 * Scripts an opening cinematic. InitialClip fixes the random seed and waits for the free-space
 * level. It then places the player and sets its course, and waits for the Z key before calling
 * EndNotFirstCutscenes. That method brings the pirate fleet in near the player. Once the fleet's
 * entry behaviour signals its end, the fleet switches to attacking the player.
 */
using System;
using System.Linq;
using UnityEngine;

public class ECinema
{
    private const int ID_FLEETS_PIRATES_CINEMA_1 = 4720;

    public static ECinema S { get; private set; }
    
    public bool IsActive { get; private set; }

    public ECinema()
    {
        S = this;
    }
    
    public void InitialClip()
    {
        IsActive = true;
        // A fixed seed makes Unity's random sequence repeat on every run of the clip.
        UnityEngine.Random.seed = 0;

        new Async()
            .Wait(() => FreeSpaceLevel.S != null)
            .Do(() =>
            {
                CinematicsController.Activate(false);
                var player = PlayerContext.S.FreeSpacePlayer;
                player.Position = new Vector2(-2000, 0);
                player.Navigator.TargetCourse = new Vector2(1, 0);
            })
            .Wait(() => CustomInput.GetKeyDown(KeyCode.Z))
            .Do(EndNotFirstCutscenes)
            .Run();
    }

    private static void EndNotFirstCutscenes()
    {
        var playerPosition = PlayerContext.S.FreeSpacePlayer.Position;
        // Of the fleets with this template, the first is moved and given behaviours, and the
        // second is only switched to manual control.
        var pirates = FreeSpaceLevel.S.Fleets.Where(a => a.TemplateID == ID_FLEETS_PIRATES_CINEMA_1).ToArray();
        pirates[0].PositionY = 20;
        foreach (FreeSpaceWingman wman in pirates[0].Wingmans)
            wman.PositionY = 20;
        pirates[0].IsBehaviorsManuallyControlled = pirates[1].IsBehaviorsManuallyControlled = true;
        // The entry point is 75 units left of the player and 40 above, as measured when Z was
        // pressed.
        pirates[0].ForceSetBehavior(
            new FleetBehaviors.EnterAreaHJBehaviorStaticInfo(
                new Vector2(playerPosition.x - 75, playerPosition.y + 40),
                new Vector2(1, 0),
                1,
                1.0f
            ));
        
        new Async()
            .Wait(() => pirates[0].Behavior.ShouldEnd)
            .Do(() =>
            {
                pirates[0].Behavior.End();
                pirates[0].ForceSetBehavior(new FleetBehaviors.Cinematics.AttackPlayerInFreeSpaceBehaviorStaticInfo());
            })
            .Run();
    }
}
