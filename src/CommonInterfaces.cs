/*
 * Collects small interfaces shared across the game: galaxy and selectable objects, graph nodes for
 * path search, navigation parameters, Json.NET save and load hooks, structural comparison and
 * tuple contracts, and 3D parametric curves. None of them holds state or logic; each implementer
 * supplies both. IGalaxyObject uses the Unity-style member gameObject, so a component can satisfy
 * it through its built-in property.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public interface IAdditionalDeserializable
{
    /// <summary>
    /// Hands the implementer the raw JObject along with the serializer, so it can read fields
    /// beyond the regular ones.
    /// </summary>
    void AdditionalDeserialize(JsonSerializer serializer, JObject obj);
}

internal interface ICameraTrackObject
{
    float CameraWeight { get; }
}

internal interface IFastSaveLoad
{
    /// <summary>
    /// Works on a streaming Json.NET writer and reader instead of building a token tree.
    /// </summary>
    void FastSave(JsonWriter writer, JsonSerializer ser);
    void FastLoad(JsonReader reader, JsonSerializer ser);
}

public interface IGalaxyObject
{
    bool Selected { get; set; }
    bool IsLocked { get; }
    void OnSelectionCompleted();
    IGalaxyObject Parent { get; }
    string Title { get; }
    Vector3 Position { get; }
    GameObject gameObject { get; }
}

public interface IGraphNode
{
    string PathSearchTag { get; }
    /// <summary>
    /// Distance and previous node are writable, so a search keeps its per-node cost and back-link
    /// on the nodes themselves.
    /// </summary>
    float PathSearchDistance { get; set; }
    IGraphNode PathSearchPreviousNode { get; set; }
    IEnumerable<GraphNodeNeighbour> Neighbours { get; }
    bool IsEnabled { get; }
}

public interface IHasInteraction
{
    InteractionManager.Entry InteractionEntry { get; }
}

internal interface IHasTrait<T>
{
    T Trait { get; }
}

internal interface IHaveContext
{
    CommonContext Context { get; }
}

public interface INavigationParameters
{
    float sustainedSpeed { get; set; }
    float angularAcceleration { get; set; }
    float runDist { get; set; }
    float chaseDist { get; set; }
    float rollSpeed { get; set; }
    float rollMaxAngle { get; set; }
    float linearAcceleration { get; set; }
    float radius { get; set; }
    Vector3 Speed { get; }
    Vector2 Position { get; }
    Quaternion RotationWithoutRoll { get; set; }
    Vector2 Course { get; set; }
    float SpeedMagnitude { get; set; }
    float Roll { get; set; }
    /// <summary>
    /// Target has this same interface type, so one navigating object can read another's position
    /// and speed through it.
    /// </summary>
    INavigationParameters Target { get; }
}

public interface ISelectable
{
    Vector2 GamePosition { get; }
}

public interface IStatsMessageCreator
{
    StatsMessageResponse Create();
}

internal interface IStructuralComparable
{
    int CompareTo(object other, IComparer comparer);
}

internal interface IStructuralEquatable
{
    bool Equals(object other, IEqualityComparer comparer);
    int GetHashCode(IEqualityComparer comparer);
}

internal interface ITuple
{
    string ToString(StringBuilder sb);
    int GetHashCode(IEqualityComparer comparer);
    int Size { get; }
}

internal interface IUpdatable
{
    void Update();
}

public interface ParametricCurve3d
{
    /// <summary>
    /// GetPoint is defined over the range from MinParameter to MaxParameter. Tangents sit in a
    /// separate interface, so a curve can supply points without supplying tangents.
    /// </summary>
    Vector3 GetPoint(float t);
    float MinParameter();
    float MaxParameter();
}

public interface ParametricCurve3dTangent
{
    Vector3 GetTangent(float t);
}
