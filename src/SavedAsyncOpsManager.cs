/*
 * Keeps the shared list of pending saved operations in S; LaunchOp adds to it and FinishOp removes
 * from it. After deserialization it waits until loading ends, then runs ExecuteAfterLoad on each
 * op.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


[JsonObject(MemberSerialization.OptIn)]
public class SavedAsyncOpsManager
{
    public SavedAsyncOpsManager()
    {
        S = this;
        Ops = new List<SavedAsyncOp>();
    }

    [JsonProperty]
    public List<SavedAsyncOp> Ops { get; private set; }

    public static SavedAsyncOpsManager S { get; private set; }


    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
        new Async().Wait(() => !PlayerContext.S.IsLoading).Do(() =>
            {
                // The loop runs over a copy because each op removes itself from Ops through
                // FinishOp while the loop runs.
                foreach (var op in Ops.ToArray())
                {
                    op.ExecuteAfterLoad();
                }
            }).Run();
    }


    public void FinishOp(SavedAsyncOp op)
    {
        Ops.Remove(op);
    }


    public void LaunchOp(SavedAsyncOp op)
    {
        Ops.Add(op);
    }
}
