/*
 * Turns cinematics mode on or off, but only once no windows are open and no UI transition is
 * animating. The switch therefore waits for the interface to settle. Enabling activates the
 * controller only when none exists yet, so a repeated enable never starts a second one. Disabling
 * calls deactivate with no such check.
 */
using System;

namespace Actions
{
    public class CinematicsModeAction : Action
    {
        private bool isEnabled;

        public CinematicsModeAction(bool isEnabled)
        {
            this.isEnabled = isEnabled;
        }

        public override void Execute(GameEvent source)
        {
            if (isEnabled)
            {
                new Async().Wait(() => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress)
                           .Do(() =>
                               {
                                   if (CinematicsController.Instance == null)
                                   {
                                       CinematicsController.Activate(false);
                                   }
                               })
                           .Run();
            }
            else
            {
                new Async().Wait(() => !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress)
                           .Do(() =>
                               {
                                   CinematicsController.Deactivate(false);
                               })
                           .Run();
            }
        }
    }
}
