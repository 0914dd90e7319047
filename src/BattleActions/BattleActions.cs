/*
 * Battle actions that run a delegate and then flag themselves for deletion. A manual action runs
 * on an explicit Exec call, a timer action runs through Update polling, and a token action carries
 * only a name.
 */
namespace BattleActions
{
    public class ManualAction : BattleAction
    {
        public System.Action Action;
        
        public ManualAction(string name, System.Action action) : base(name)
        {
            this.Action = action;
        }
        
        public void Exec()
        {
            this.Action();
            this.IsMarkedForDeletion = true;
        }
    }

    public class TimerAction : UpdatableAction
    {
        public TimerAction(string name, System.Action action, int N, float delay, float interval) : base(name)
        {
            this.action = action;
            this.N = N;
            this.completedN = 0;
            this.interval = interval;
            // The first run waits delay seconds of SpaceTime, and each later run waits interval
            // seconds after the previous one.
            this.nextAct = SpaceTime.time + delay;
        }

        public override void Update()
        {
            if(SpaceTime.time < this.nextAct)
            {
                return;
            }
            this.action();
            this.nextAct = SpaceTime.time + this.interval;

            // Deletion follows the Nth run, so N of 3 runs three times. An N of zero or less is
            // never matched, so the timer keeps repeating.
            if((++this.completedN) == this.N)
            {
                this.IsMarkedForDeletion = true;
            }
        }

        private System.Action action;
        private int N;
        private int completedN;
        private float interval;
        private float nextAct;
    }

    public class TokenAction : BattleAction
    {
        public TokenAction(string name) : base(name)
        {
        }
    }

    public abstract class UpdatableAction : BattleAction
    {
        public UpdatableAction(string name) : base(name)
        {
        }
        
        public abstract void Update();
    }
}
