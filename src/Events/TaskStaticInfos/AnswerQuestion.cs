/*
 * Holds a two-button question task: two button labels and two optional event IDs, all read from
 * the task's JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    public class AnswerQuestion : TaskStaticInfo
    {
        public int? EventID1 { get; private set; }

        public int? EventID2 { get; private set; }

        public string Button1 { get; private set; }

        [JsonProperty("input.tstring.2")]
        public string Button2 { get; private set; }

        /// <summary>
        /// Button2 is filled through its JsonProperty mapping, while Button1 and both event IDs are
        /// read here after the base step.
        /// </summary>
        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            base.AdditionalDeserialize(ser, obj);
            Button1 = (string)obj["input.tstring.1"];
            EventID1 = obj["window.events.number.1"]["id"].ValueDefaultIfNullOrZero<int?>();
            EventID2 = obj["window.events.number.2"]["id"].ValueDefaultIfNullOrZero<int?>();
        }
    }
}
