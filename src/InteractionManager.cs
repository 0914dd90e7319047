using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tap targets in the 3D views: each registered object has a click area on the screen, centred
/// on where its camera shows it. Gestures hands every tap here first; the nearest active area
/// under the tap gets the click, and a click handler that returns true consumes the tap.
/// FrameManager and the target frames read an entry's area (ObjectRect) and visibility.
/// </summary>
public static class InteractionManager
{
    public class Entry
    {
        private readonly Camera camera;
        private readonly Func<Rect> areaProvider;
        private readonly Func<bool> onClick;

        internal Entry(GameObject gameObject, Camera camera, Func<Rect> areaProvider, Func<bool> onClick)
        {
            GameObject = gameObject;
            this.camera = camera;
            this.areaProvider = areaProvider;
            this.onClick = onClick;
            IsActive = true;
        }

        public GameObject GameObject { get; private set; }

        /// <summary>
        /// An inactive entry takes no clicks and shows no frame.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Whether the object was in front of its camera and inside its view at the last update.
        /// </summary>
        public bool IsInCamera { get; private set; }

        /// <summary>
        /// Click area in the viewport coordinates of the camera (0..1 on both axes).
        /// </summary>
        public Rect ObjectRect { get; private set; }

        /// <summary>
        /// Screen position of the object's centre at the last update.
        /// </summary>
        internal Vector2 ScreenPosition { get; private set; }

        public void UpdateObjectRect()
        {
            if (GameObject == null || camera == null)
            {
                IsInCamera = false;
                return;
            }
            Vector3 viewport = camera.WorldToViewportPoint(GameObject.transform.position);
            Rect area = areaProvider != null ? areaProvider() : BoundsArea();
            float width = camera.pixelWidth;
            float height = camera.pixelHeight;
            ScreenPosition = new Vector2(viewport.x * width, viewport.y * height);
            ObjectRect = new Rect(viewport.x + area.xMin / width, viewport.y + area.yMin / height,
                area.width / width, area.height / height);
            // An orthographic (UI) camera shows objects lying in its own plane too.
            IsInCamera = (camera.orthographic || viewport.z > 0) && viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1;
        }

        /// <summary>
        /// Area of an object registered without a size: its renderers' bounds as the camera
        /// shows them, in pixels around its centre.
        /// </summary>
        private Rect BoundsArea()
        {
            Renderer[] renderers = GameObject.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return new Rect(0, 0, 0, 0);
            }
            Bounds bounds = renderers[0].bounds;
            for (int i = 1; i < renderers.Length; i++)
            {
                bounds.Encapsulate(renderers[i].bounds);
            }
            Vector3 centre = camera.WorldToScreenPoint(GameObject.transform.position);
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? bounds.min.x : bounds.max.x,
                    (i & 2) == 0 ? bounds.min.y : bounds.max.y,
                    (i & 4) == 0 ? bounds.min.z : bounds.max.z);
                Vector3 p = camera.WorldToScreenPoint(corner) - centre;
                xMin = Mathf.Min(xMin, p.x);
                yMin = Mathf.Min(yMin, p.y);
                xMax = Mathf.Max(xMax, p.x);
                yMax = Mathf.Max(yMax, p.y);
            }
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        internal bool CanBeClickedAt(Vector2 screenPoint)
        {
            if (!IsActive || GameObject == null || !GameObject.activeInHierarchy || camera == null || !camera.enabled)
            {
                return false;
            }
            UpdateObjectRect();
            if (!IsInCamera)
            {
                return false;
            }
            Vector2 viewport = new Vector2(screenPoint.x / camera.pixelWidth, screenPoint.y / camera.pixelHeight);
            return ObjectRect.Contains(viewport);
        }

        internal bool Click()
        {
            return onClick != null && onClick();
        }
    }

    private static readonly List<Entry> entries = new List<Entry>();

    /// <summary>
    /// Registers the object with a click area given by areaProvider: a rectangle in pixels
    /// around the object's screen position. A second registration of the object replaces the first.
    /// </summary>
    public static Entry Register(GameObject gameObject, Camera camera, Func<Rect> areaProvider, Func<bool> onClick)
    {
        Unregister(gameObject);
        Entry entry = new Entry(gameObject, camera, areaProvider, onClick);
        entries.Add(entry);
        entry.UpdateObjectRect();
        return entry;
    }

    /// <summary>
    /// Registers the object with a fixed click area of size pixels; a zero size means the area its
    /// renderers cover on the screen.
    /// </summary>
    public static Entry Register(GameObject gameObject, Camera camera, Vector2 size, Func<bool> onClick)
    {
        Func<Rect> areaProvider = null;
        if (size != Vector2.zero)
        {
            Rect area = new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
            areaProvider = () => area;
        }
        return Register(gameObject, camera, areaProvider, onClick);
    }

    public static void Unregister(GameObject gameObject)
    {
        entries.RemoveAll(a => a.GameObject == gameObject || (object)a.GameObject == (object)gameObject);
    }

    /// <summary>
    /// Called after the game camera renders: refreshes every entry's area and visibility, and
    /// drops the entries whose object has been destroyed.
    /// </summary>
    public static void OnPostRender()
    {
        entries.RemoveAll(a => a.GameObject == null);
        for (int i = 0; i < entries.Count; i++)
        {
            entries[i].UpdateObjectRect();
        }
    }

    /// <summary>
    /// Gives a tap at screenPoint to the nearest entry whose area holds it. Returns whether the
    /// entry's handler took the tap.
    /// </summary>
    public static bool HandleTap(Vector2 screenPoint)
    {
        Entry nearest = null;
        float nearestDist = float.MaxValue;
        for (int i = 0; i < entries.Count; i++)
        {
            Entry entry = entries[i];
            if (entry.CanBeClickedAt(screenPoint))
            {
                float dist = (entry.ScreenPosition - screenPoint).sqrMagnitude;
                if (dist < nearestDist)
                {
                    nearest = entry;
                    nearestDist = dist;
                }
            }
        }
        return nearest != null && nearest.Click();
    }
}
