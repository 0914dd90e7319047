// The program's start. Unity is the host of this code; here a console program plays the player's part:
// it registers a builder for each scene that the code loads and for each prefab that the code loads on a job's
// path, loads "start" (or the scene named by the second argument) and runs the frame loop for the number of
// frames given by the first, at the frame step in wall time, as a player would. Further arguments are the
// player's taps: "FRAME:tap:X,Y" taps the screen at a point, "FRAME:tap:NAME" taps the object of that name where the
// main camera shows it, "FRAME:click:NAME" taps the UI object of that name; FRAME may also be "N-M" (the first frame
// from N on where the object is there, for a tap on the screen, where it is sought from M on) or "+K", "+K-M" (counted from the step before); "FRAME:wait:NAME" only waits;
// "NAME#N" is the N-th of that name.
// Each builder creates the scene's or prefab's GameObjects with the project's own MonoBehaviours (Tables.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static partial class Program
{
    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        var resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        if (Directory.Exists(resources))
            EngineHost.ResourcesPath = resources;
        Register();
        var server = StartGameServer();
        var steps = new List<string[]>();
        for (int i = 2; i < args.Length; i++)
            steps.Add(args[i].Split(new[] { ':' }, 3));
        Application.LoadLevel(args.Length > 1 ? args[1] : "start");
        var clock = Stopwatch.StartNew();
        int next = 0, last = 0;
        for (int frame = 1; frame <= frames; frame++)
        {
            // The steps run in their order, each when due: "N" at frame N, "N-M" at the first frame from N on where its
            // object is there (at M at the latest), "+K" and "+K-M" the same counted from the step before.
            while (next < steps.Count && Due(steps[next], frame, last))
            {
                // A fault in a tap's handler is logged and the frames go on, as the host does with input.
                try { Step(steps[next][1], steps[next][2]); }
                catch (Exception e) { Debug.LogException(e); }
                next++;
                last = frame;
            }
            EngineHost.RunFrames(1);
            var ahead = TimeSpan.FromSeconds(frame / 30.0) - clock.Elapsed;
            if (ahead > TimeSpan.Zero)
                Thread.Sleep(ahead);
        }
        Debug.Log("ran " + Time.frameCount + " frames; level: " + Application.loadedLevelName);
        EngineHost.Quit();
        server.Dispose();
        return 0;
    }

    static bool Due(string[] step, int frame, int last)
    {
        var at = step[0].StartsWith("+") ? last : 0;
        var range = step[0].TrimStart('+').Split('-');
        if (frame < at + int.Parse(range[0]) || range.Length == 1)
            return frame >= at + int.Parse(range[0]);
        var atPoint = step[1] == "tap" && step[2].Contains(",");
        var go = step[1] == "tap" && !atPoint ? GameObject.Find(step[2]) : null;
        var there = atPoint ? Clear(ScreenPoint(step[2])) : step[1] == "tap" ? OnScreen(go) : Find(step[2]) != null;
        var late = frame - at - int.Parse(range[1]);
        // Empty space not found by M is not tapped (the tap would select what lies there): the player taps beside it
        // (see Beside), and where there is no such point, not at all.
        if (atPoint && !there && late >= 0)
        {
            Debug.Log("player: finds no empty space at " + step[2]);
            step[2] = Beside(ScreenPoint(step[2]));
            if (step[2] == null)
                step[1] = "finds no empty space beside it";
        }
        if (there || late < 0 || go == null)
            return there || late >= 0;
        // An object that the camera has not shown by M is sought, as a player follows its arrow: each second the ship
        // is steered by a tap in its direction, a quarter of the screen from the middle (clear of the object), until the
        // camera shows it. A tap there that an object keeps (it would select the object) is made beside it (see Beside).
        if (late % 30 == 0)
        {
            var point = FromMiddle(go);
            var toward = new Vector2(point.x, point.y) * Mathf.Sign(point.z);
            toward *= 0.25f / Mathf.Max(Mathf.Abs(toward.x), Mathf.Abs(toward.y), 0.25f);
            var seek = new Vector2((toward.x + 0.5f) * Screen.width, (toward.y + 0.5f) * Screen.height);
            Debug.Log("player: seeks " + step[2]);
            if (!Clear(seek))
            {
                var beside = Beside(seek);
                if (beside == null)
                    return false;
                seek = ScreenPoint(beside);
            }
            EngineHost.Tap(seek);
        }
        return false;
    }

    // An object to tap is there when the main camera shows it on the screen: its model is shown (a fleet that waits out
    // of the area to come in is hidden), a tenth of the screen from its edges (a moving one is still there when tapped).
    static bool OnScreen(GameObject go)
    {
        if (go == null)
            return false;
        var point = FromMiddle(go);
        return point.z > 0 && Mathf.Abs(point.x) < 0.4f && Mathf.Abs(point.y) < 0.4f
            && go.GetComponentsInChildren<Renderer>().Any(a => a.enabled);
    }

    // A point to tap is there when it is empty space: the main camera shows no object of the area within a tenth of
    // the screen of it (a tap there would select the object; a hidden one, as a fleet that waits for its event, is not shown).
    static bool Clear(Vector2 at)
    {
        return FreeSpaceLevel.S == null || FreeSpaceLevel.S.AllFreeSpaceObjects.Where(a => a.IsVisible).Select(a => FromMiddle(a.gameObject)).All(a => a.z <= 0
            || Mathf.Abs(a.x + 0.5f - at.x / Screen.width) > 0.1f || Mathf.Abs(a.y + 0.5f - at.y / Screen.height) > 0.1f);
    }

    // Beside a point that an object keeps: the nearest point of the screen (a fiftieth of it apart, a fifth of it away
    // at most) that is empty space and shows a spot within the level's borders, where a tap flies the ship as in
    // FreeSpacePlayer.Tap; null where there is none.
    static string Beside(Vector2 at)
    {
        var points = from x in Enumerable.Range(-10, 21) from y in Enumerable.Range(-10, 21) orderby x * x + y * y
                     select at + new Vector2(x * Screen.width / 50f, y * Screen.height / 50f);
        var plane = new Plane(new Vector3(0, 1, 0), new Vector3(0, FreeSpacePlayer.PositionY, 0));
        return points.Where(a => Clear(a) && FreeSpaceLevel.S.Borderline.Contains(Useful.RayPlaneIntersection(plane, ActionScreenCamera.S.camera.ScreenPointToRay(a)).ToGamePlane()))
            .Select(a => a.x.ToString(CultureInfo.InvariantCulture) + "," + a.y.ToString(CultureInfo.InvariantCulture)).FirstOrDefault();
    }

    // A point of the screen given as "X,Y" in pixels.
    static Vector2 ScreenPoint(string xy)
    {
        var at = xy.Split(',');
        return new Vector2(float.Parse(at[0], CultureInfo.InvariantCulture), float.Parse(at[1], CultureInfo.InvariantCulture));
    }

    // Where the main camera shows an object, as fractions of the screen from its middle (z: its depth).
    static Vector3 FromMiddle(GameObject go)
    {
        var point = Camera.main.WorldToScreenPoint(go.transform.position);
        return new Vector3(point.x / Screen.width - 0.5f, point.y / Screen.height - 0.5f, point.z);
    }

    // A UI object by its path; "PATH#N" is the N-th (from 0) of its parent's children of that name (the buttons a window
    // adds from one prefab). A bare name is the first object of that name on the screen: a preloaded window that is
    // hidden keeps its parts far beside it, out of a player's reach.
    static GameObject Find(string path)
    {
        var i = path.LastIndexOf('#');
        var name = i < 0 ? path : path.Substring(0, i);
        var first = name.Contains("/") ? GameObject.Find(name) : UnityEngine.Object.FindObjectsOfType<Transform>()
            .Select(a => a.gameObject).FirstOrDefault(a => a.name == name && a.activeInHierarchy && OnUIScreen(a));
        if (i < 0 || first == null)
            return first;
        return first.transform.parent.Cast<Transform>().Where(a => a.name == first.name).Select(a => a.gameObject).ElementAtOrDefault(int.Parse(path.Substring(i + 1)));
    }

    // Within a screen's width of the middle of its UI.
    static bool OnUIScreen(GameObject go)
    {
        var root = go.GetComponentInParent<UIRoot>();
        return root == null || Mathf.Abs(root.transform.InverseTransformPoint(go.transform.position).x) < root.activeWidth;
    }

    static void Step(string verb, string arg)
    {
        Debug.Log("player: " + verb + " " + arg);
        if (verb == "tap" && arg.Contains(","))
            EngineHost.Tap(ScreenPoint(arg));
        else if (verb == "tap")
        {
            // An object in the game's view: tapped where the main camera shows it, as a player sees it.
            var go = GameObject.Find(arg);
            if (go == null)
                Debug.Log("player: no " + arg + " to tap");
            else
                EngineHost.Tap(Camera.main.WorldToScreenPoint(go.transform.position));
        }
        else if (verb == "click")
        {
            var go = Find(arg);
            if (go == null)
                Debug.Log("player: no " + arg + " to tap");
            else
                UICamera.Click(go);
        }
        else if (verb == "editor")
            Editor(arg);
    }

    // The Unity editor's window of the free-space editor: "level N" picks the level (its grids lie under the project
    // folder's Assets/Resources, the editor's current folder), "area NAME" adds an area and selects it, "brush N" sizes the brush, "point N" sets the level point N at the next click, "save" saves
    // when the level has no save error.
    static void Editor(string arg)
    {
        var words = arg.Split(' ');
        if (words[0] == "level")
        {
            var project = Path.Combine(Path.GetTempPath(), "unity-standin", "project");
            Directory.CreateDirectory(Path.Combine(project, "Assets/Resources/Data/LevelGrids"));
            Directory.SetCurrentDirectory(project);
            FreeSpaceEditorsManager.S.SelectedLevelIndex = int.Parse(words[1]);
        }
        else if (words[0] == "area")
        {
            FreeSpaceEditor.S.AddArea(words[1]);
            FreeSpaceEditor.S.SelectedAreaIndex = FreeSpaceEditor.S.Areas.Keys.OrderBy(a => a).ToList().IndexOf(words[1]);
        }
        else if (words[0] == "brush")
            FreeSpaceEditor.S.BrushSize = int.Parse(words[1]);
        else if (words[0] == "point")
        {
            FreeSpaceEditor.S.SelectedLevelPointIndex = int.Parse(words[1]);
            FreeSpaceEditor.S.IsSettingPoint = true;
        }
        else if (words[0] == "save")
        {
            var error = FreeSpaceEditor.S.SaveError();
            if (error == null)
                FreeSpaceEditorsManager.S.Save();
            Debug.Log("editor: " + (error ?? "saved level " + FreeSpaceEditorsManager.S.Levels[FreeSpaceEditorsManager.S.SelectedLevelIndex].ID));
        }
    }

    // Registers every scene and prefab table of Tables.cs and its sibling files: each static string[][] field whose name
    // ends in "Scenes" is a list of scenes (name first, then one line an object; the lines of one scene name in several
    // tables make one scene), each string[] ending in "Prefabs" a list of prefabs (one line each, the root's name being
    // the prefab's path), each string[] ending in "ExecutionOrder" the script execution order ("Type: order" a line).
    public static void Register()
    {
        var scenes = new Dictionary<string, List<string>>();
        foreach (var field in typeof(Program).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
        {
            if (field.Name.EndsWith("Scenes") && field.FieldType == typeof(string[][]))
                foreach (var scene in (string[][])field.GetValue(null))
                {
                    List<string> lines;
                    if (!scenes.TryGetValue(scene[0], out lines))
                    {
                        scenes[scene[0]] = lines = new List<string>();
                        EngineHost.RegisterScene(scene[0], () => BuildScene(scene[0], lines));
                    }
                    lines.AddRange(scene.Skip(1));
                }
            if (field.Name.EndsWith("ExecutionOrder") && field.FieldType == typeof(string[]))
                foreach (var line in (string[])field.GetValue(null))
                    EngineHost.SetExecutionOrder(line.Split(':')[0].Trim(), int.Parse(line.Split(':')[1]));
            if (field.Name.EndsWith("Prefabs") && field.FieldType == typeof(string[]))
                foreach (var line in (string[])field.GetValue(null))
                {
                    var text = line;
                    EngineHost.RegisterPrefab(line.Substring(0, line.IndexOf(':')).Trim(), () => Build(text, true));
                }
        }
    }

    static void BuildScene(string name, List<string> lines)
    {
        Debug.Log("level " + name);
        // An object named in several lines (of several tables) is one object.
        var roots = new Dictionary<string, GameObject>();
        foreach (var line in lines)
        {
            GameObject root;
            roots.TryGetValue(line.Split(':')[0].Trim(), out root);
            root = Build(line, false, root);
            roots[root.name] = root;
        }
        // As in a loaded scene, every object is there before the first Awake.
        foreach (var root in roots.Values)
            root.SetActive(true);
    }

    // One line: "root: Component, Component; child: Component, member=value; child/grandchild: Component" (added to the
    // given root, when the scene has one of that name already). A child whose name is a field of a root component or of
    // its parent's (a Component or GameObject, or an array or List of them) is set into that field; a component marked
    // with '*' is filled (see Fill); one marked with '+' gets an entry in its empty lists (Entries);
    // "member=value" is a designer's value (see Set).
    static GameObject Build(string line, bool prefab, GameObject root = null)
    {
        var filled = new List<Component>();
        var listed = new Dictionary<Component, string>();
        var first = true;
        var values = new List<KeyValuePair<Component, string>>();
        foreach (var part in line.Split(';'))
        {
            var nameAndTypes = part.Split(':');
            var path = nameAndTypes[0].Trim();
            GameObject go;
            if (first)
            {
                go = root = root ?? (prefab ? EngineHost.NewPrefab(Path.GetFileName(path)) : new GameObject(path));
                if (!prefab)
                    go.SetActive(false);
                first = false;
            }
            else
            {
                var parent = path.Contains("/") ? root.transform.Find(path.Substring(0, path.LastIndexOf('/'))) : root.transform;
                go = new GameObject(Path.GetFileName(path));
                go.transform.parent = parent;
            }
            Component last = null;
            foreach (var entry in nameAndTypes.Length > 1 ? nameAndTypes[1].Split(',') : new string[0])
            {
                var typeName = entry.Split('+')[0].Trim().TrimEnd('*');
                if (typeName.Length == 0)
                    continue;
                if (typeName.Contains("="))
                {
                    values.Add(new KeyValuePair<Component, string>(last, typeName));
                    continue;
                }
                var type = Type.GetType(typeName + ", Assembly-CSharp") ?? Type.GetType("UnityEngine." + typeName + ", UnityEngine") ?? Type.GetType(typeName + ", UnityEngine");
                if (type == null)
                {
                    Debug.Log(path + ": " + typeName + " is not in the build");
                    continue;
                }
                var component = last = go.GetComponent(type) ?? go.AddComponent(type);
                if (entry.Split('+')[0].Trim().EndsWith("*"))
                    filled.Add(component);
                if (entry.Contains("+"))
                    listed[component] = entry.Substring(entry.IndexOf('+') + 1).Trim();
            }
            if (go != root)
                Wire(root, go);
            if (go != root && go.transform.parent != root.transform)
                Wire(go.transform.parent.gameObject, go);
        }
        foreach (var value in values)
            Set(root, value.Key, value.Value);
        foreach (var component in filled)
            Fill(component);
        foreach (var component in listed)
            Entries(component.Key, component.Key.gameObject, component.Value.Length > 0 ? component.Value : "1", true);
        return root;
    }

    // A value that only a designer would have set, "member=value" after the component it belongs to: a number, a
    // word, an enum's name, a vector "x y z" (or "x y z w"), a clip by its length, an asset made from its name, or another object of
    // the line by its path ("." for the root) for a reference.
    static void Set(GameObject root, Component component, string assignment)
    {
        var name = assignment.Substring(0, assignment.IndexOf('=')).Trim();
        var text = assignment.Substring(assignment.IndexOf('=') + 1).Trim();
        var field = component.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        var property = component.GetType().GetProperty(name);
        var type = field != null ? field.FieldType : property.PropertyType;
        var n = type == typeof(Vector3) || type == typeof(Vector4) ? text.Split(' ').Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray() : null;
        var named = type.GetConstructor(new[] { typeof(string) });
        object value = n != null ? (type == typeof(Vector4) ? (object)new Vector4(n[0], n[1], n[2], n[3]) : new Vector3(n[0], n[1], n[2]))
            : type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) ? Part(text == "." ? root : root.transform.Find(text).gameObject, type)
            : type == typeof(AnimationClip) ? new AnimationClip { length = float.Parse(text, CultureInfo.InvariantCulture) }
            : type.IsEnum ? Enum.Parse(type, text)
            : named != null && type != typeof(string) ? named.Invoke(new object[] { text })
            : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        if (field != null)
            field.SetValue(component, value);
        else
            property.SetValue(component, value);
    }

    static IEnumerable<FieldInfo> ReferenceFields(Type type)
    {
        for (var t = type; t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), true))
                    yield return f;
    }

    static Type ElementType(Type t)
    {
        if (t.IsArray)
            return t.GetElementType();
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            return t.GetGenericArguments()[0];
        return t;
    }

    static object Part(GameObject go, Type type)
    {
        return type == typeof(GameObject) ? go : typeof(Component).IsAssignableFrom(type) ? (object)go.GetComponent(type) : null;
    }

    static void Wire(GameObject root, GameObject child)
    {
        foreach (var component in root.GetComponents<MonoBehaviour>())
            foreach (var f in ReferenceFields(component.GetType()))
            {
                if (!string.Equals(f.Name, child.name, StringComparison.OrdinalIgnoreCase))
                    continue;
                var value = Part(child, ElementType(f.FieldType));
                if (value == null)
                    continue;
                if (f.FieldType.IsArray)
                {
                    var old = (Array)f.GetValue(component) ?? Array.CreateInstance(f.FieldType.GetElementType(), 0);
                    var grown = Array.CreateInstance(f.FieldType.GetElementType(), old.Length + 1);
                    old.CopyTo(grown, 0);
                    grown.SetValue(value, old.Length);
                    f.SetValue(component, grown);
                }
                else if (f.FieldType != ElementType(f.FieldType))
                {
                    var list = (IList)f.GetValue(component) ?? (IList)Activator.CreateInstance(f.FieldType);
                    list.Add(value);
                    f.SetValue(component, list);
                }
                else
                    f.SetValue(component, value);
            }
    }

    // A component marked with '+' gets a default entry in each of its empty lists of a plain serializable class (a
    // button's phase; '+NxP': P of them, one by default), and each entry N in each of its own (one by default: the
    // phase's labels and its layers' sprite names, the blank sprite's; for a list of assets, blank assets); an entry's
    // Component fields get blank children of the component's object.
    static void Entries(object target, GameObject go, string count, bool top)
    {
        var fields = top ? ReferenceFields(target.GetType()) : target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (var f in fields)
        {
            var type = ElementType(f.FieldType);
            if (!top && f.FieldType == type && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && f.GetValue(target) == null)
            {
                var child = new GameObject(f.Name);
                child.transform.parent = go.transform;
                f.SetValue(target, child.AddComponent(type));
            }
            // An entry's array of plain values (a label's colours, one a state) holds at least N of them.
            if (!top && f.FieldType.IsArray && type.IsValueType && ((Array)f.GetValue(target)).Length < int.Parse(count.Split('x')[0]))
            {
                var grown = Array.CreateInstance(type, int.Parse(count.Split('x')[0]));
                ((Array)f.GetValue(target)).CopyTo(grown, 0);
                f.SetValue(target, grown);
            }
            bool asset = typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject);
            if (type == f.FieldType || !type.IsClass || type == typeof(string) && top || typeof(UnityEngine.Object).IsAssignableFrom(type) && !asset)
                continue;
            var list = (IList)f.GetValue(target);
            if (list != null && list.Count > 0)
                continue;
            var counts = count.Split('x');
            int n = int.Parse(top ? (counts.Length > 1 ? counts[1] : "1") : counts[0]);
            list = f.FieldType.IsArray ? Array.CreateInstance(type, n) : list ?? (IList)Activator.CreateInstance(f.FieldType);
            for (int i = 0; i < n; i++)
            {
                var entry = type == typeof(string) ? UIComplexImageButton.DummySpriteName : asset ? Resources.Load(f.Name + i, type) : Activator.CreateInstance(type);
                if (!asset && type != typeof(string))
                    Entries(entry, go, count, false);
                if (f.FieldType.IsArray)
                    list[i] = entry;
                else
                    list.Add(entry);
            }
            f.SetValue(target, list);
        }
    }

    // The filler: each unset reference field of the component gets a blank child object of its type (a material a blank
    // material), and an unset or
    // empty list of plain serializable entries one blank entry; the blank children's own fields are filled the same way, a few
    // levels deep.
    static void Fill(Component component, int depth = 3)
    {
        foreach (var f in ReferenceFields(component.GetType()))
        {
            var type = f.FieldType;
            // An unset clip of a component with an Animation is one of the Animation's clips, of the engine's default length.
            if (type == typeof(AnimationClip) && f.GetValue(component) == null && component.GetComponent<Animation>() != null)
            {
                f.SetValue(component, new AnimationClip { name = f.Name });
                component.GetComponent<Animation>().AddClip((AnimationClip)f.GetValue(component), f.Name);
            }
            var value = Blank(component.transform, f.Name, f.FieldType, f.GetValue(component), depth);
            if (value != null)
                f.SetValue(component, value);
        }
    }

    static object Blank(Transform parent, string name, Type type, object current, int depth)
    {
        if (type == typeof(Material))
            return current as Material != null ? null : new Material((Shader)null);
        if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Transform)))
        {
            if (current as UnityEngine.Object != null)
                return null;
            var go = new GameObject(name);
            go.transform.parent = parent;
            if (type == typeof(GameObject))
                return go;
            var component = go.AddComponent(type);
            if (depth > 0)
                Fill(component, depth - 1);
            return component;
        }
        var entry = ElementType(type);
        if (entry == type || (current != null && ((IList)current).Count > 0) || depth == 0 || entry == typeof(string) || !entry.IsClass || !entry.IsDefined(typeof(SerializableAttribute), false) || entry.GetConstructor(Type.EmptyTypes) == null)
            return null;
        var item = Activator.CreateInstance(entry);
        foreach (var f in entry.GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            var value = Blank(parent, f.Name, f.FieldType, f.GetValue(item), depth - 1);
            if (value != null)
                f.SetValue(item, value);
        }
        var list = type.IsArray ? (IList)Array.CreateInstance(entry, 1) : (IList)current ?? (IList)Activator.CreateInstance(type);
        if (type.IsArray)
            list[0] = item;
        else
            list.Add(item);
        return list;
    }
}
