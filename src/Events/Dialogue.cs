/*
 * Holds a parsed dialogue: an ordered list of phrases, each with a speaker id, side, text and
 * rewards, plus an optional answer task.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Events
{
    public class DialoguePhrase
    {
        public int NPCID;
        public DialogueSide Side;
        public string Header;
        public string Text;
        public int Money;
        public int Experience;

        public NPCStaticInfo Character
        {
            get
            {
                // Id 3466 resolves to the current player's info instead of an entry in the NPC
                // table.
                return NPCID != 3466 ? Data.EditorParsedData.S.NPCs[this.NPCID] : Data.EditorParsedData.S.PlayersInfo[PlayerContext.S.PlayerInfoID];
            }
        }
    }
    public class Dialogue
    {
        public List<DialoguePhrase> Phrases;

        public Events.TaskStaticInfos.AnswerQuestionNew AnswerTask;

        public Dialogue()
        {
            Phrases = new List<DialoguePhrase>();
        }
    }
}
