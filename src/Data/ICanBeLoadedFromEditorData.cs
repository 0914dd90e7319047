/*
 * Declares a contract for objects that expose a template ID and load themselves from a Json.NET
 * token.
 */
using Newtonsoft.Json.Linq;

namespace Data
{
    public interface ICanBeLoadedFromEditorData
    {
        int TemplateID { get; }
        void LoadFromEditorData(JToken t);
    }
}
