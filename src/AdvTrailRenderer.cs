/*
 * Draws trails behind one or more transforms as camera-facing triangle strips, submitted through
 * immediate-mode GL. Each LateUpdate ages stored points and drops expired ones from the front of
 * each emitter's circular buffer. It then adds points spaced VertexDistance2 apart along each
 * emitter's movement and, when visible, rebuilds one shared vertex list that OnRenderObject draws
 * for the main camera only. While off-screen, point updates run on alternate frames using
 * accumulated time. Kill detaches the object and lets a death timer fade the trail before the
 * object is destroyed.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Advanced trail renderer using strip geometry and capable of multiple emitters.
/// The script is based on http://answers.unity3d.com/questions/9173/trailrenderer-not-visible-in-the-distance.html
/// </summary>

[AddComponentMenu("Effects/Advanced TrailRenderer")]
public class AdvTrailRenderer : MonoBehaviour
{
	
	public float VertexDistance = 1f;
	public float VertexDistance2 = 3f;
	public float StartWidth = 3f;
	public float EndWidth = 0.5f;
	public float LifeTime = 1f;
	public float DeathFadeTime = 1f;
	public Material TrailMaterial;
	public bool SelfEmitter = false;
	public List<Transform> Emitters;
	
	/// <summary>
	/// -1 means no fade is running; Kill sets it to DeathFadeTime, LateUpdate counts it down and
	/// destroys the object at zero, and _UpdateGeometry divides it by DeathFadeTime to get the fade
	/// factor.
	/// </summary>
	private float _deathTimer = -1f;
	private BetterList<TrailEmitter> _emitters = new BetterList<TrailEmitter>();
	private BetterList<VertexData> _vertices = new BetterList<VertexData>(8);
	private bool _isVisible = false;
	/// <summary>
	/// Gates _UpdateEmitters in LateUpdate; it stays true while visible and flips every frame while
	/// invisible.
	/// </summary>
	private bool _needUpdatePoints = true;
	private Bounds _bounds = new Bounds(Vector3.zero, Vector3.one);
	/// <summary>
	/// Time accumulated since the last point update; _updatePoint subtracts it from every point's
	/// lifeTime.
	/// </summary>
	private float _lastDt = 0f;
	/// <summary>
	/// Built once in Awake; it reads _lastDt when it is called, so points age by whatever time has
	/// accumulated at that moment.
	/// </summary>
	private Func<Point,Point> _updatePoint;
	
	Type ModulesControllerType;
	Camera mainCamera;
	Transform mainCameraTransform;
    TrailRendererFrustum frustum;


    /// <summary>
    /// Caches Camera.main and fetches it again whenever the cached reference compares equal to
    /// null, for example after the camera is destroyed.
    /// </summary>
    private Camera getMainCamera()
    {	//camera that sees weapon (and this trail)
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
        return mainCamera;
    }

    private Transform getMainCameraTransform()
    {	//transform of camera that sees weapon (and this trail)
        if (mainCameraTransform == null)
        {
            mainCameraTransform = getMainCamera().transform;
        }
        return mainCameraTransform;
    }

    /// <summary>
    /// Uses the TrailRendererFrustum on the main camera, adding one if it has none, so every trail
    /// tests visibility against that one component.
    /// </summary>
    private TrailRendererFrustum getFrustum()
    {
        if (frustum == null)
        {
            frustum = getMainCamera().GetComponent<TrailRendererFrustum>();
            if (frustum == null)
            {
                frustum = getMainCamera().gameObject.AddComponent<TrailRendererFrustum>();
            }
        }
        return frustum;
    }
	
	
	private class TrailEmitter {
		public Transform emitter;
		public CircularBuffer<Point> points;
		public Vector3 currentPoint;
	}
	
	private struct Point {
		public Vector3 worldPos;
		public float lifeTime;
	}
	
	private struct VertexData {
		public Vector3 pos;
		public Vector3 uv;	//x - distance, y - param (across trail)
	}
	
	
	/// <summary>
	/// Copies only tuning values and the material; Emitters, SelfEmitter and runtime state are left
	/// unchanged.
	/// </summary>
	public void copyFrom(AdvTrailRenderer other){
		VertexDistance = other.VertexDistance;
		VertexDistance2 = other.VertexDistance2;
		StartWidth = other.StartWidth;
		EndWidth = other.EndWidth;
		LifeTime = other.LifeTime;
		DeathFadeTime = other.DeathFadeTime;
		TrailMaterial = other.TrailMaterial;
	}
	
    public void Awake()
	{	
		ModulesControllerType = typeof(ModulesController);
		// Point is a struct, so the lambda changes its own copy and returns it.
		_updatePoint = delegate(Point x) { x.lifeTime -= _lastDt; return x; };
		// Starts invisible with a random 0 or 1 choice for _needUpdatePoints, so trails created on
		// the same frame fall on either phase of the alternate-frame update.
		OnBecameInvisible();
	}
	
	public void Start()
	{
		_UpdateEmitters();
	}
	
	public void LateUpdate()
	{
		if(PlayerContext.S.IsPaused) return; 
		
		// A timer above zero means a fade is running; when it reaches zero the object is destroyed
		// and nothing else runs this frame.
		if (_deathTimer > 0f) {
			_deathTimer -= SpaceTime.deltaTime;
			if (_deathTimer <= 0f) {
				_deathTimer = 0f;
				Destroy(gameObject);
				return;
			}
		}
		
		_bounds.center = transform.position;
		// _bounds is a fixed unit box re-centred on this transform, not the trail's extent, so
		// visibility follows the object's position only.
		bool vis = getFrustum().IsVisible(_bounds);
		if (vis != _isVisible) {
			if (vis) OnBecameVisible(); else OnBecameInvisible();
		}
		
		if (!_isVisible) {	//force update half of invisible frames to hide transition for time-based sample-and-hold
			_needUpdatePoints = !_needUpdatePoints;
		}
		// The reset comes after the points have aged, so after a skipped frame _lastDt holds the
		// time of both frames.
		_lastDt += SpaceTime.deltaTime;
		// For example, at 60 fps while invisible, one frame returns here with _lastDt at 0.0167,
		// and the next frame ages the points by 0.033 in a single call.
		if (!_needUpdatePoints) return;
		
		_UpdateEmitters();
		_lastDt = 0f;
		
		// While invisible the old _vertices stay in place, but OnRenderObject does not draw them.
		if (_isVisible) {
			_UpdateGeometry();
		}
	}
	
	/// <summary>
	/// With no fade time the object is destroyed at once; otherwise it is unparented so the trail
	/// stays in world space while LateUpdate runs the timer down.
	/// </summary>
	public void Kill()
	{
		if (DeathFadeTime <= 0f) {
			Destroy(gameObject);
		} else {
			_deathTimer = DeathFadeTime;
			transform.parent = null;
		}
	}
	
	public void OnBecameVisible()
	{
		_isVisible = true;
		_needUpdatePoints = true;
	}
	
	public void OnBecameInvisible()
	{
		_isVisible = false;
		_needUpdatePoints = UnityEngine.Random.Range(0, 2) == 0;
	}
	
	/// <summary>
	/// Discards all points, then creates one emitter per Emitters entry in list order, followed by
	/// this transform if SelfEmitter. Each gets a 64-point buffer, and _UpdateEmitters relies on
	/// that index order.
	/// </summary>
	private void _Rebuild()
	{
		_Clear();
		for (int i = Emitters.Count, e = 0; e < i; ++e)
		{
			_emitters.Add(new TrailEmitter
			{
				emitter = Emitters[e],
				points = new CircularBuffer<Point>(64, true)
			});
		}
		if (SelfEmitter) {
			_emitters.Add(new TrailEmitter {
				emitter = gameObject.transform,
				points = new CircularBuffer<Point>(64, true)
			});
		}
	}
	
	public void _Clear()
	{
		_emitters.Clear();
	}
    
    public void Reset()
    {
		_emitters.Clear();
		_lastDt = 0f;
    }
	
	private void _UpdateEmitters() 
	{
		// && binds tighter than ||, so this clears the emitters when none are configured, or when
		// LifeTime lies outside (0, 16].
		if (((Emitters == null) || (Emitters.Count == 0)) && !SelfEmitter ||
			(LifeTime <= 0f) || (LifeTime > 16f))
		{
			_Clear();
			return;
		}
		
		int emittersCount = Emitters.Count + (SelfEmitter ? 1 : 0);
		// The list is rebuilt when the count changes or when any listed transform differs at the
		// same index; the self emitter at the end is not compared.
		bool cmp = (emittersCount != _emitters.size);
		if (!cmp)
		{
			for (int e = Emitters.Count, i = 0; i < e; ++i)
			{
				if (_emitters.buffer[i].emitter != Emitters[i])
				{
					cmp = true;
					break;
				}
			}
		}
		if (cmp)
		{
			if ((Emitters.Count > 0) || SelfEmitter) {
				_Rebuild();
			} else {
				_Clear();
			}
		}
		
		if (_emitters.size == 0) return;
		
		for (int e = _emitters.size, i = 0; i < e; ++i)
		{
			TrailEmitter emitter = _emitters.buffer[i];
			
			// After ageing, expired points are removed from the oldest end, and removal stops at
			// the first live point because points are appended in time order.
			emitter.points.ModifyEach(_updatePoint);			
			
			while (emitter.points.Count > 0)
			{
				Point p = emitter.points.PeekFirst();
				if (p.lifeTime <= 0f) {
					emitter.points.RemoveFirst();
				} else {
					break;
				}
			}
						
			// An emitter whose transform is gone keeps ageing and dropping its points, but it gets
			// no new ones and its currentPoint freezes.
			if (emitter.emitter == null) continue;
			
			Vector3 currPos = emitter.emitter.position;
			// New points are laid along the line from the last point toward the emitter, every
			// VertexDistance2 units. For example, with spacing 3, a last point at x=0 and the
			// emitter at x=7.5, points go in at 3 and 6, and the remaining 1.5 is covered by
			// currentPoint.
			if (emitter.points.Count > 1)
			{
				Point lastP = emitter.points.PeekLast();
				Vector3 delta = currPos - lastP.worldPos;
				
				float dist = delta.magnitude;
				if (dist >= VertexDistance2)
				{
					delta /= dist;
					float pos = 0f;
					while (dist >= VertexDistance2)
					{
						dist -= VertexDistance2;
						pos += VertexDistance2;
						emitter.points.Put(new Point
						{
							worldPos = lastP.worldPos + delta * pos,
							lifeTime = LifeTime
						});
					}
				}
			}
			else 
			{	//after respawn trail starts right away
				// With fewer than two points, one is added at the current position on every
				// update, regardless of distance.
				emitter.points.Put(new Point
				{
					worldPos = currPos,
					lifeTime = LifeTime
				});
			}
			
			// The live head of the trail, which _UpdateGeometry uses as an extra vertex ahead of
			// the newest stored point.
			emitter.currentPoint = currPos;
		}
	}
	
	private void _UpdateGeometry()
	{
		if ((_emitters.size == 0) || (TrailMaterial == null)) return;
		
		_vertices.Clear();

		Vector3 cameraPos = getMainCameraTransform().position;
		
		// _deathTimer stays at -1 until Kill, so deathFade is 1 until then; during a fade it falls
		// from 1 toward 0.
		bool deathActive = ((_deathTimer >= 0f) && (DeathFadeTime > 0f));
		float deathFade = deathActive ? (_deathTimer / DeathFadeTime) : 1f;
	
		for (int eIdx = _emitters.size, e = 0; e < eIdx; ++e) 
		{
			TrailEmitter emitter = _emitters.buffer[e];
			int pCount = emitter.points.Count;
			if (pCount < 2) continue;
			
			float distToNode = (emitter.points[pCount - 1].worldPos - emitter.currentPoint).magnitude;
			// The length is estimated as the head gap plus pCount spacings. For example,
			// distToNode 1.5, pCount 4 and spacing 3 give 13.5.
			float roundedTrailLenth = (distToNode + pCount * VertexDistance2);
			float distToStart = 0f;
			bool needCoonect = _vertices.size > 0;
			
			Vector3 cameraToFirstPoint = (emitter.currentPoint - cameraPos).normalized;
			
			// Walks from the head (i == pCount) back to the oldest point. With the numbers above,
			// texu is 0, 0.11, 0.33, 0.56 and 0.78, taken before each step's distance is added.
			for (int i = pCount; i >= 0; --i)
			{
				float texu = distToStart / roundedTrailLenth;
				distToStart += (i == pCount) ? distToNode : VertexDistance2;
				// Ramps from 0 to 1 over the first StartWidth/2 units measured from the head, then
				// scales by deathFade; with StartWidth 3, a distance of 0.75 gives 0.5.
				float deathMul = Mathf.Clamp01(distToStart / StartWidth * 2f) * deathFade;
				
				Vector3 p;
				if (i == pCount) {
					p = emitter.currentPoint;
				} else {
					p = emitter.points[i].worldPos;
				}
				
				Vector3 lineDir;
				// The oldest point takes its direction toward the next point; every other point,
				// including the head, takes its direction from the point before it.
				if (i == 0) {
					lineDir = emitter.points[i + 1].worldPos - p;
				} else {
					lineDir = p - emitter.points[i - 1].worldPos;
				}
				lineDir.Normalize();
				
				float cameraToTrailAngle = Vector3.Dot(cameraToFirstPoint, lineDir);
				// Once replaced, cameraToFirstPoint keeps the new vector for the rest of this
				// emitter's vertices.
				if (Mathf.Abs(cameraToTrailAngle) >= 0.999f) {
					//other Z - fix vertical lines (0, *, 0)
					cameraToFirstPoint = (Mathf.Abs(Vector3.Dot(Vector3.forward, lineDir)) >= 0.999f) ?
						Vector3.forward : //(1, 0, 0) bug also
						Vector3.up;	
				}

				
				// The cross product of lineDir and the view vector lies across the segment and
				// across the view ray, so the strip's width faces the camera.
				Vector3 width = new Vector3(
					lineDir.y * cameraToFirstPoint.z - lineDir.z * cameraToFirstPoint.y,
					lineDir.z * cameraToFirstPoint.x - lineDir.x * cameraToFirstPoint.z,
					lineDir.x * cameraToFirstPoint.y - lineDir.y * cameraToFirstPoint.x
				);
			
				width *= Mathf.Lerp(StartWidth, EndWidth, texu) * 0.5f;	
				
				// Each point adds a pair of vertices, one on each side, with uv.y at 0.0001 and
				// 0.9999; uv.z carries deathMul to the material.
				_vertices.Add(new VertexData
				{
					pos = p + width,
					uv = new Vector3(texu, 0.0001f, deathMul)
				});
				_vertices.Add(new VertexData
				{
					pos = p - width,
					uv = new Vector3(texu, 0.9999f, deathMul)
				});
				
				// For the second and later emitters, right after their first pair is added,
				// _ConnectNewStrip joins them to the previous emitter's strip.
				if (needCoonect) {
					needCoonect = false;
					_ConnectNewStrip();
				}
			}
		}		
		
	}
	
	/// <summary>
	/// Rewrites the last four vertices (the previous strip's end pair w2, w1 and the new strip's
	/// first pair v2, v1) as w2, w1, w1, v2, v2, v1. The repeated vertices form zero-area
	/// triangles, so one triangle strip can jump between emitters.
	/// </summary>
	private void _ConnectNewStrip()
	{
		if (_vertices.size < 6) return;
		
		VertexData v2 = _vertices.buffer[_vertices.size - 2];
		VertexData v1 = _vertices.buffer[_vertices.size - 1];
		VertexData w2 = _vertices.buffer[_vertices.size - 4];
		VertexData w1 = _vertices.buffer[_vertices.size - 3];
		
		_vertices.size -= 2;
		
		_vertices.Add(w1);
		_vertices.Add(v2);
		
		_vertices.Add(v2);
		_vertices.Add(v1);		
	}
	
	/// <summary>
	/// Runs once per rendering camera. It draws nothing for cameras other than the main one, in
	/// minimap mode, or during the listed window states.
	/// </summary>
	void OnRenderObject()
	{
        Camera cam = getMainCamera();
		if (!_isVisible || (Camera.current != cam) || 
    		(_vertices.size < 4) || (_emitters.size == 0) || (TrailMaterial == null) ||
	        (FreeSpaceLevel.S != null && FreeSpaceLevel.S.IsInMinimapMode) || 
    	    (
        	    UITransitionManager.IsAnimationInProgress && //window show transition has not finished and
            	(UITransitionManager.CurrentWindowType != ModulesControllerType) && //current window is not module screen and
	            (!WindowManager.IsInStack(ModulesControllerType))  //module screen is not in stack
    	        || WindowManager.HasWindows && !WindowManager.IsOnTop(ModulesControllerType))//module screen it not on top AND there are some windows
    	   ) return;
		
		GL.PushMatrix();
		// Vertices are already in world space, so only the projection matrix is loaded here.
		GL.LoadProjectionMatrix(cam.projectionMatrix);

		TrailMaterial.SetPass(0);
		
		int verticesNumber = _vertices.size - 4;
		GL.Begin(GL.TRIANGLE_STRIP);
		GL.Color(Color.white);
		
		VertexData[] v = _vertices.buffer;
		// Each step sends two pairs, so every pair after the first is repeated; the repeats only
		// add zero-area triangles inside the single GL strip.
		for (int i = 0; i < verticesNumber; i += 2) 
		{
			VertexData v1 = v[i];
			VertexData v2 = v[i + 1];
			VertexData v3 = v[i + 2];
			VertexData v4 = v[i + 3];
			
			GL.TexCoord(v1.uv);
			GL.Vertex(v1.pos);
			GL.TexCoord(v2.uv);
			GL.Vertex(v2.pos);
			GL.TexCoord(v3.uv);
			GL.Vertex(v3.pos);
			GL.TexCoord(v4.uv);
			GL.Vertex(v4.pos);
		}		
		
		GL.End();
		
		GL.PopMatrix();	
	}
	
}
