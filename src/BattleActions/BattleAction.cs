using System;

namespace BattleActions
{
    /// <summary>
    /// A <see cref="BattleAction"/> is an undoable, event driven action which updates the entire battle state. 
    /// 
    /// The basic idea is that the player can undo battle actions, and the entire battle state will be updated exactly as it would
    /// be if the undone action never took place.
    /// </summary>
    public abstract class BattleAction
    {
        string name;
        bool isMarkedForDeletion = false;

        /// <param name="name">The name of the battle action, for debugging purposes.</param>
        public BattleAction(string name)
        {
            this.name = name;
        }

        public bool IsMarkedForDeletion
        {
            get
            {
                return isMarkedForDeletion;
            }
            set
            {
                isMarkedForDeletion = value;
                // Every assignment is logged, even one that leaves the flag unchanged, but only
                // while the battle screen is current.
                if (PlayerContext.S.CurrentScreen == GameScreen.Battle)
                {
                    Log.Info(Log.Subsystems.Battle, "Action IsMarkedForDeletion: " + this, false, false);
                }
            }
        }


        /// <summary>
        /// Returns the debug name given to the constructor, so log lines identify the action by it.
        /// </summary>
        public override string ToString()
        {
            return name;
        }
    }
}
