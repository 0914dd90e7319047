/*
 * Wraps Unity's Resources calls in profiling sections and passes recorder lifecycle calls through
 * to Analysis.Recorder. Each Resources2 method gets a SectionDesc from AnalysisConf.Section, which
 * starts a profile entry named by the type name and a label. It then calls the matching Resources
 * method. The entry ends when the using block disposes the struct, whether the block returns
 * normally or throws.
 */
using System;
using UnityEngine;
using UnityObject = UnityEngine.Object;
using UnityTouch = UnityEngine.Touch;

public class AnalysisConf {
    /// <summary>
    /// The recording flag and seed go to the recorder unchanged.
    /// </summary>
    public static void Init(bool recording, int seed) {
        Analysis.Recorder.Init(recording, seed);
    }

    /// <summary>
    /// Profiling starts here, so the caller must dispose the result to end it. Example:
    /// Section(typeof(Resources), "Load1_ui/menu") begins the entry ("Resources", "Load1_ui/menu").
    /// </summary>
    public static SectionDesc Section(Type t, string funcName) {
        string className = t.Name;
        Analysis.Profiling.BeginProf(className, funcName);
        return new SectionDesc(className, funcName);
    }
    
    /// <summary>
    /// Dispose ends the entry with the same names stored at construction, so each end pairs with
    /// its begin.
    /// </summary>
    public struct SectionDesc : IDisposable {
        public string ClassName;
        public string FuncName;
        public SectionDesc(string className, string funcName) {
            this.ClassName = className;
            this.FuncName = funcName;
        }
        public void Dispose() {
            Analysis.Profiling.EndProf(this.ClassName, this.FuncName);
        }
    }
    
    internal static void NextFrame() {
        Analysis.Recorder.NextFrame();
    }
    
    internal static void Shutdown() {
        Analysis.Recorder.Shutdown();
    }
}

public class EngineSubst {
    public static UnityTouch CreateTouch(float positionDelta_x, float positionDelta_y, float timeDelta, TouchPhase phase,
                                   float position_x, float position_y, int tapCount)
    {
        return default(UnityTouch);
    }
}

public sealed class Resources2 {
    public static UnityObject[] FindObjectsOfTypeAll(Type type) {
        // This label has no path, so every call shares one section name.
        using (var _ = AnalysisConf.Section(typeof(Resources), "FindObjectsOfTypeAll")) {
            UnityObject[] retval = Resources.FindObjectsOfTypeAll(type);
            return retval;
        }
    }

    public static UnityObject GetBuiltinResource(Type type, string path) {
        using (var _ = AnalysisConf.Section(typeof(Resources), "GetBuiltinResource_"+path)) {
            UnityObject retval = Resources.GetBuiltinResource(type, path);
            return retval;
        }
    }

    public static UnityObject Load(string path) {
        // The suffixes "1" and "2" keep the two Load overloads apart, and the appended path gives
        // each distinct path its own section.
        using (var _ = AnalysisConf.Section(typeof(Resources), "Load1_"+path)) {
            UnityObject retval = Resources.Load(path);
            return retval;
        }
    }

    public static UnityObject Load(string path, Type type) {
        using (var _ = AnalysisConf.Section(typeof(Resources), "Load2_"+path)) {
            UnityObject retval = Resources.Load(path, type);
            return retval;
        }
    }

    public static UnityObject[] LoadAll(string path) {
        using (var _ = AnalysisConf.Section(typeof(Resources), "LoadAll1_"+path)) {
            UnityObject[] retval = Resources.LoadAll(path);
            return retval;
        }
    }

    public static UnityObject[] LoadAll(string path, Type type) {
        using (var _ = AnalysisConf.Section(typeof(Resources), "LoadAll2_"+path)) {
            UnityObject[] retval = Resources.LoadAll(path, type);
            return retval;
        }
    }

    public static UnityObject LoadAssetAtPath(string assetPath, Type type) {
        using (var _ = AnalysisConf.Section(typeof(Resources), "LoadAssetAtPath_"+assetPath)) {
            UnityObject retval = Resources.LoadAssetAtPath(assetPath, type);
            return retval;
        }
    }

    public static void UnloadAsset(UnityObject assetToUnload) {
        // Every unload is profiled under one fixed label, whatever asset is passed.
        using (var _ = AnalysisConf.Section(typeof(Resources), "UnloadAsset")) {
            Resources.UnloadAsset(assetToUnload);
        }
    }

    public static AsyncOperation UnloadUnusedAssets() {
        using (var _ = AnalysisConf.Section(typeof(Resources), "UnloadUnusedAssets")) {
            AsyncOperation retval = Resources.UnloadUnusedAssets();
            return retval;
        }
    }
}
