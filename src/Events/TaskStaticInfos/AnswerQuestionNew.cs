/*
 * Holds a question task with exactly two answers, each read from JSON keys that share a numeric
 * suffix.
 */
using Actions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class AnswerQuestionNew : TaskStaticInfo
    {
        public Answer[] Answers { get; private set; }

        public override void AdditionalDeserialize(JsonSerializer serializer, JObject obj)
        {
            base.AdditionalDeserialize(serializer, obj);

            Answers = new Answer[2];

            // Runs for i = 1 and 2: i = 1 reads "input.tstring.1", "window.events.number.1",
            // "arr.action.1" and "arr.special.1" into Answers[0].
            for (int i = 1; i < Answers.Length + 1; i++)
            {
                Answer answer = new Answer();
                answer.AnswerText = (string) obj["input.tstring." + i];
                answer.EventID = obj["window.events.number." + i]["id"].ValueDefaultIfNullOrZero<int?>();
                // Actions and Dialogue are deserialized from their nested tokens through the same
                // serializer, so its converters apply.
                answer.Actions = serializer.Deserialize<Action[]>(obj["arr.action." + i].CreateReader());
                answer.Dialogue = serializer.Deserialize<Dialogue>(obj["arr.special." + i].CreateReader());

                Answers[i - 1] = answer;
            }
        }

        public class Answer
        {
            public string AnswerText;

            public int? EventID;

            public Action[] Actions;

            public Dialogue Dialogue;
        }
    }
}
