/*
 * Draws every asteroid as a textured quad in one mesh on this object rather than through its own
 * renderer. CreateAsteroid makes an empty GameObject paired with a random atlas sprite, the base
 * class positions it, and LateUpdate rebuilds the mesh from those transforms. A new object forces
 * a full rebuild of vertices, UVs and triangles, while a move only refreshes vertices. Awake adds
 * the renderer that Load later gives the atlas material.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[AddComponentMenu("Game/Scene/Asteroids (2D)")]
class AsteroidsPlain : AsteroidsBase
{
    private struct Sprite
    {
        public GameObject obj;
        public UIAtlas.Sprite data;
    }

    public GameObject TextureAtlas;
    public int allocBlockSize = 10;

    // Asteroids that exist
    private List<Sprite> _sprites = new List<Sprite>(4);
    /// <summary>
    /// Set by every move; LateUpdate clears it after refreshing vertices.
    /// </summary>
    private bool vertsChanged = true;
    
    // Cached
    private List<UIAtlas.Sprite> _spriteData;

    // Render data
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    private Mesh mesh;

    // Mesh buffers
    private Vector3[] vertices;
    private int[] triIndices;
    private Vector2[] UVs;

    /// <summary>
    /// Set by CreateAsteroid; forces a full mesh rebuild next LateUpdate.
    /// </summary>
    private bool vertCountChanged = false;

    public AsteroidsPlain()
        :base()
    {
    }

    private void Awake()
    {
        gameObject.AddComponent("MeshFilter");
        gameObject.AddComponent("MeshRenderer");

        meshFilter = (MeshFilter)this.GetComponent(typeof(MeshFilter));
        meshRenderer = (MeshRenderer)this.GetComponent(typeof(MeshRenderer));
        mesh = meshFilter.mesh;

        // Vertices are built from world positions, so this object stays at the origin with no
        // rotation for mesh space to match world space.
        this.transform.position = Vector3.zero;
        this.transform.rotation = Quaternion.identity;
    }

    protected override void Load()
    {
        if (TextureAtlas != null) {
            UIAtlas atlas = TextureAtlas.GetComponent<UIAtlas>();
            if (atlas != null) {
                _spriteData = atlas.spriteList;
                meshRenderer.renderer.material = atlas.spriteMaterial;
            }
        }
    }

    protected override GameObject CreateAsteroid()
    {
        // No sprite data means null, which ends the base spawn loop.
        if (_spriteData == null || _spriteData.Count == 0) return null;
        vertCountChanged = true;
        var obj = new GameObject();
        _sprites.Add(new Sprite() { obj = obj, data = Useful.Random(_spriteData) });
        return obj;
    }

    protected override void OnAsteroidMoved(GameObject obj)
    {
        vertsChanged = true;
    }

    public void LateUpdate()
    {
        if (vertCountChanged) {
            // Cleared before assigning so the new vertices never meet triangles from the old,
            // different-sized mesh.
            mesh.Clear();
            vertCountChanged = vertsChanged = false;
            Build(true, true, true);
            mesh.vertices = vertices;
            mesh.uv = UVs;
            mesh.triangles = triIndices;
            mesh.RecalculateBounds();
        }
        else if (vertsChanged) {
            // Count, UVs and triangles are unchanged, so only positions are resent.
            Build(true, false, false);
            mesh.vertices = vertices;
            vertsChanged = false;
        }
    }

    /// <summary>
    /// Four unshared vertices per quad: position ± right ± forward, each scaled by localScale;
    /// unscaled rotation at the origin with scale 2 gives (-2,0,2), (2,0,2), (2,0,-2), (-2,0,-2),
    /// and triangles (0,1,2) and (0,2,3).
    /// </summary>
    private void Build(bool vert, bool uv, bool tris)
    {
        // With no sprites the requested buffers become null.
        if (_sprites.Count == 0) {
            if (vert) vertices = null;
            if (uv) UVs = null;
            if (tris) triIndices = null;
            return;
        }

        int cnt = _sprites.Count;
        if (vert) vertices = new Vector3[cnt * 4];
        if (uv) UVs = new Vector2[cnt * 4];
        if (tris) triIndices = new int[cnt * 6];

        for (int i = 0; i < cnt; ++i) {
            var sp = _sprites[i];
            // Make them independent to sharing vertices,
            // because we need to have different uv's for some of them.
            if (vert) {
                var pos = sp.obj.transform.position;
                var right = sp.obj.transform.right;
                var forw = sp.obj.transform.forward;
                right.Scale(sp.obj.transform.localScale);
                forw.Scale(sp.obj.transform.localScale);
                vertices[i * 4] = pos - right + forw;
                vertices[i * 4 + 1] = pos + right + forw;
                vertices[i * 4 + 2] = pos + right - forw;
                vertices[i * 4 + 3] = pos - right - forw;
            }
            if (uv) {
                UVs[i * 4] = new Vector2(sp.data.inner.xMin, sp.data.inner.yMin);
                UVs[i * 4 + 1] = new Vector2(sp.data.inner.xMax, sp.data.inner.yMin);
                UVs[i * 4 + 2] = new Vector2(sp.data.inner.xMax, sp.data.inner.yMax);
                UVs[i * 4 + 3] = new Vector2(sp.data.inner.xMin, sp.data.inner.yMax);
            }
            if (tris) {
                triIndices[i * 6] = i * 4;
                triIndices[i * 6 + 1] = i * 4 + 1;
                triIndices[i * 6 + 2] = i * 4 + 2;
                triIndices[i * 6 + 3] = i * 4;
                triIndices[i * 6 + 4] = i * 4 + 2;
                triIndices[i * 6 + 5] = i * 4 + 3;
            }
        }
    }

    /// <summary>
    /// Nothing to measure, so the base class's maxSize stays 0.
    /// </summary>
    protected override IEnumerable<GameObject> CreateAllAsteroidsForMeasure()
    {
        return new GameObject[0];
    }
}
