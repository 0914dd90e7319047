/*
 * Base saved operation: normal execution drops it from the manager's pending list, and after-load
 * execution takes that same path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;


[JsonObject(MemberSerialization.OptIn)]
public class SavedAsyncOp
{
    public SavedAsyncOp()
    {
    }


    public virtual void ExecuteNormally()
    {
        SavedAsyncOpsManager.S.FinishOp(this);
    }


    public virtual void ExecuteAfterLoad()
    {
        ExecuteNormally();
    }
}
