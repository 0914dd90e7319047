/*
 * Reads each entry of arr.special.1 into two parallel arrays, so index i holds the same task's
 * name and description.
 */
using Newtonsoft.Json.Linq;

public class SimpleComplexEventStaticInfo : SpecificComplexEventStaticInfo
{
    public SimpleComplexEventStaticInfo(JObject settings)
    {
        var arr = (JArray)settings["arr.special.1"];
        // An empty array yields empty arrays; a missing arr.special.1 fails at arr.Count.
        TaskNames = new string[arr.Count];
        TaskDescriptions = new string[arr.Count];

        for (int i = 0; i < arr.Count; i++)
        {
            TaskNames[i] = arr[i]["input.tstring.1"].Value<string>();
            TaskDescriptions[i] = arr[i]["textarea.tstring.1"].Value<string>();
        }
    }

    public string[] TaskNames { get; private set; }
    public string[] TaskDescriptions { get; private set; }
}
