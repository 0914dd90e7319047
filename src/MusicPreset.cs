using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

public partial class MusicPreset  {
    public MusicSpace musicLocation;

    public List<string> listMusic = new List<string>();
    public List<string> listAmbient = new List<string>();

    public List<string> listAreas = new List<string>();
    public Dictionary<string, bool> dicAreas = new Dictionary<string, bool>();

    /// <summary>
    /// Everything is filled from editor data when the object is built.
    /// </summary>
    public MusicPreset(JToken t) {
        LoadFromEditorData(t);
    }

    /// <summary>
    /// "location" names a MusicSpace member; "music", "ambient" and "areas" are lists, and a
    /// missing ambient or area list leaves that list empty.
    /// </summary>
    void LoadFromEditorData(JToken t) {
        musicLocation = Useful.EnumParse<MusicSpace>(t["location"].Value<string>());
        addClip(listMusic, (JArray)t["music"]);
        if (t["ambient"] is JArray) addClip(listAmbient, (JArray)t["ambient"]);
        if (t["areas"] is JArray) addAreas((JArray)t["areas"]);
    }

    void addClip(List<string> list, JArray arr)
    {
        foreach (JToken a in arr)
        {
            list.Add(a.Value<string>());
        }
    }

    /// <summary>
    /// Every area name maps to true, so the dictionary works as a set. A repeated name in the array
    /// throws, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    void addAreas(JArray arr)
    {
        foreach (JToken a in arr)
        {
            dicAreas.Add(a.Value<string>(), true);
        }
    }
}
