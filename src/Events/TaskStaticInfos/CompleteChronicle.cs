/*
 * Holds the last quest ID passed to its constructor and never offers a show button.
 */
namespace Events.TaskStaticInfos
{
    public class CompleteChronicle : TaskStaticInfo
    {
        public CompleteChronicle(int lastQuestId)
        {
            LastQuestID = lastQuestId;
        }

        public int LastQuestID { get; private set; }


        public override bool HasShowButton(TaskProgress progress)
        {
            return false;
        }
    }
}
