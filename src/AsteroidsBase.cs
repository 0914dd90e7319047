/*
 * Fills the space between the horizontal planes y = -ObjectsZ.Min and y = -ObjectsZ.Max that the
 * main camera sees with asteroids, and keeps that space filled as the view changes. Fill measures
 * the largest asteroid, finds the visible trapezoid on each plane and spawns a count proportional
 * to the volume between them times Density. Each Update moves and spins the active asteroids.
 * Every filterInterval seconds it recomputes both trapezoids, parks asteroids that left the volume
 * in a reuse pool and spawns replacements in the strips the new view uncovered. Subclasses create
 * the objects and are told after each placement or move.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class AsteroidsBase : MonoBehaviour
{
	/// <summary>
	/// Scales Density when the volume is turned into a target asteroid count, in both Fill and the
	/// refill pass.
	/// </summary>
	private const float DensityMultiplier = 1E-07f;
	/// <summary>
	/// Normal spins about a random axis from an identity start; FaceCamera starts each asteroid
	/// looking along camera-down and spins about the camera's forward axis; FaceCameraAndTurnToSun
	/// sets the rotation each frame instead of spinning.
	/// </summary>
	public enum MovementModes
	{
		Normal,
		FaceCamera,
		FaceCameraAndTurnToSun,
	}

	/// <summary>
	/// Set only by Fill, so Update does nothing before the first Fill.
	/// </summary>
	private bool isWorking = false;
	/// <summary>
	/// Largest bounds diagonal times Scale.Max; GetVisibleArea widens the view by it so asteroids
	/// whose centre is just off screen still count as inside.
	/// </summary>
	private float maxSize;

	public RandomRange Scale;
	public float ScalePower;
	public RandomRange ObjectsZ;
	public RandomRange Speed;
	public RandomRange RotationSpeed;
	public float GlobalSpeed;
	public float Density;
	public bool IsNoise;
	public Vector3 NoisePeriod;
	public MovementModes MovementMode = MovementModes.Normal;

	/// <summary>
	/// Filter is set as this list's predicate; it sends the asteroids found outside the volume to
	/// inactiveAsteroids, which later spawns draw from.
	/// </summary>
	private SwapList<Asteroid> asteroids;
	private BetterList<Asteroid> inactiveAsteroids;
	/// <summary>
	/// Advances by the common drift every frame, so the noise pattern used by PassesNoise travels
	/// with the asteroids.
	/// </summary>
	private Vector2 noisePosition = Vector2.zero;
	/// <summary>
	/// Random direction with length GlobalSpeed; added to every asteroid's speed and used to shift
	/// the old trapezoids between filter passes.
	/// </summary>
	private Vector2 globalSpeedAdd;
	private Vector2[] filterTrap = new Vector2[4];
	private Vector2[] upperTrapezoid = new Vector2[4];
	private Vector2[] lowerTrapezoid = new Vector2[4];
	private Vector2[] diffPoly = new Vector2[4];
	/// <summary>
	/// Previous trapezoids shifted by the drift since the last pass; set at the start of each
	/// filter pass.
	/// </summary>
	private Vector2[] oldUpperTrapezoid = new Vector2[4];
	private Vector2[] oldLowerTrapezoid = new Vector2[4];
	/// <summary>
	/// Per trapezoid edge, the volume of the newly uncovered strip, turned into running sums for
	/// weighted edge choice.
	/// </summary>
	private List<float> faceDiffVolumes;
	/// <summary>
	/// Maps a depth to 0..1 between the upper and lower trapezoids; ObjectsZ.Max equal to Min makes
	/// it infinite.
	/// </summary>
	private float inverseDepth;
	/// <summary>
	/// Each asteroid spins only on one frame in N; pastTimes lets that frame apply the time of all
	/// N frames so the spin rate is kept. Must be at least 1 for the modulo in Update.
	/// </summary>
	[SerializeField] private int rotationFrameSkip = 1;
	private int rotationThrottlePhase = 0;
	/// <summary>
	/// Starting at float.MinValue makes the first Update run a filter pass.
	/// </summary>
	private float nextFilter = float.MinValue;
	private float filterInterval = 0.2f;
	// For tracking time between actual rotation changes
	private float[] pastTimes;

	/// <summary>
	/// A value type, so each list holds its own copy; the GameObject inside is shared between
	/// copies.
	/// </summary>
	private struct Asteroid
	{
		public GameObject GameObject;
		public Vector2 Speed;
		public Vector3 RotAxis;
		public float RotSpeed;
		public bool IsActive;

		public void SetActive(bool v)
		{
			IsActive = v;
			GameObject.SetActiveRecursively(IsActive);
		}
	}

	protected abstract void Load();
	/// <summary>
	/// Returning null stops the current spawn loop early, leaving fewer asteroids than the target.
	/// </summary>
	protected abstract GameObject CreateAsteroid();
	/// <summary>
	/// Only their renderer bounds are read; Fill destroys each after measuring.
	/// </summary>
	protected abstract IEnumerable<GameObject> CreateAllAsteroidsForMeasure();
	protected abstract void OnAsteroidMoved(GameObject obj);

	/// <summary>
	/// Load runs at once; Fill is queued to run once PlayerContext.S reports it is not paused.
	/// </summary>
	public virtual void Start()
	{
		Load();
		new Async()
			.Wait(() => !PlayerContext.S.IsPaused)
			.Do(() => Fill())
			.Run();
	}

	/// <summary>
	/// May be called again: it first destroys every object, active or pooled, from the previous
	/// fill.
	/// </summary>
	public void Fill()
	{
		if (asteroids != null) {
			foreach (var a in asteroids.Items) DestroyImmediate(a.GameObject);
			foreach (var a in inactiveAsteroids) DestroyImmediate(a.GameObject);
		}
		maxSize = 0;
		foreach (var obj in CreateAllAsteroidsForMeasure()) {
			var bounds = obj.renderer.bounds.size;
			// Bounds diagonal times Scale.Max, e.g. size (3, 4, 0) gives 5, and with Scale.Max 2
			// that is 10.
			float size = Mathf.Sqrt(bounds.x * bounds.x + bounds.y * bounds.y + bounds.z * bounds.z) * Scale.Max;
			if (size > maxSize) maxSize = size;
			Destroy(obj.gameObject);
		}

		isWorking = true;
		globalSpeedAdd = Useful.RandomVector2OnUnitCircle() * GlobalSpeed;
		asteroids = new SwapList<Asteroid>(4);
		asteroids.SetPredicate(Filter);
		inactiveAsteroids = new BetterList<Asteroid>(4);

		// Upper is the shallower plane at y = -Min, lower the deeper one at y = -Max.
		inverseDepth = 1.0f / (ObjectsZ.Max - ObjectsZ.Min);
		GetVisibleArea(-ObjectsZ.Min, upperTrapezoid);
		GetVisibleArea(-ObjectsZ.Max, lowerTrapezoid);

		var upperArea = Useful.ConvexPolygonArea(upperTrapezoid);
		var lowerArea = Useful.ConvexPolygonArea(lowerTrapezoid);

		// Volume of trapezoidal prism = (A1 + A2) / 2 * distance
		float spaceVolume = 0.5f * (upperArea + lowerArea) * (ObjectsZ.Max - ObjectsZ.Min);
		// Areas 100 and 300 with depth 10 give volume 2000; Density 100000 then gives 2000 *
		// 100000 * 1E-07 = 20 asteroids.
		int num = (int)(spaceVolume * Density * DensityMultiplier);
		Vector2[] trap = new Vector2[4];
		for (int i = 0; i < num; ++i) {
			Vector3 position;
			do {
				// Draws a depth through RandomIncreasingP weighted by the area ratio, interpolates
				// the trapezoid at that depth and picks a point inside it; the loop repeats until
				// PassesNoise accepts.
				position.y = -(Useful.RandomIncreasingP(lowerArea / upperArea) * (ObjectsZ.Max - ObjectsZ.Min) + ObjectsZ.Min);
				GetTrapezoidInbetween(upperTrapezoid, lowerTrapezoid, (-position.y - ObjectsZ.Min) * inverseDepth, trap);
				Vector2 pos = Useful.RandomVector2InsideConvexPolygon(trap);
				position.x = pos.x;
				position.z = pos.y;
			} while (!PassesNoise(position));
			var asteroidObj = CreateAsteroid();
			if (asteroidObj == null) break;
			asteroidObj.transform.parent = this.gameObject.transform;
			var asteroid = new Asteroid();
			asteroid.IsActive = true;
			asteroid.GameObject = asteroidObj;
			SpawnAsteroid(ref asteroid, position);
			asteroids.Items.Add(asteroid);
		}
		faceDiffVolumes = new List<float>();
		for (int i = 0; i < 4; ++i) faceDiffVolumes.Add(0);
		pastTimes = new float[rotationFrameSkip];
	}

	/// <summary>
	/// Predicate that returns true to keep an asteroid: it interpolates the trapezoid at the
	/// asteroid's depth and tries a quick box test from corners 0, 1 and 2 before the full polygon
	/// test.
	/// </summary>
	private bool Filter(Asteroid a)
	{
		Vector3 pos = a.GameObject.transform.localPosition;
		Vector2 pos2 = new Vector2(pos.x, pos.z);
		GetTrapezoidInbetween(upperTrapezoid, lowerTrapezoid, (-pos.y - ObjectsZ.Min) * inverseDepth, filterTrap);

		var rect = new Rect(filterTrap[0].x, filterTrap[0].y, filterTrap[1].x - filterTrap[0].x, filterTrap[2].y - filterTrap[0].y);
		if (rect.Contains(pos2)) return true;
		if (Useful.IsPointInsidePolygon(filterTrap, pos2)) return true;

		// Failing both tests hides the asteroid and pools it for reuse.
		inactiveAsteroids.Add(a);
		a.SetActive(false);

		return false;
	}

	public void Update()
	{
		// Pauses the field while any window is open or a UI transition animates.
		if (asteroids == null || !isWorking || WindowManager.HasWindows || UITransitionManager.IsAnimationInProgress) return;
		var sumTime = SpaceTime.deltaTime;
		// Resizes the time window when rotationFrameSkip changes at run time.
		if (pastTimes.Length != rotationFrameSkip) pastTimes = new float[rotationFrameSkip];
		rotationThrottlePhase = (rotationThrottlePhase + 1) % rotationFrameSkip;
		// Shifts the window left and sums it; with N = 3, [a, b, c] becomes [b, c, d] and sumTime
		// is b + c + d, where d is this frame's delta.
		for (int i = 0; i < pastTimes.Length - 1; ++i) {
			pastTimes[i] = pastTimes[i + 1];
			sumTime += pastTimes[i];
		}
		pastTimes[pastTimes.Length - 1] = SpaceTime.deltaTime;

		bool moving = GlobalSpeed > 0 || Speed.Max != 0 || Speed.Min != 0;
		bool rotating = RotationSpeed.Max != 0 || RotationSpeed.Min != 0;
		noisePosition += globalSpeedAdd * SpaceTime.deltaTime;

		Camera camera = Camera.main;
		Vector3 forward = camera.transform.forward;
		// Two unit vectors perpendicular to the camera's forward axis, built against world z; they
		// turn viewport offsets into world directions.
		Vector3 sideVec = Vector3.Cross(forward, new Vector3(0, 0, 1)).normalized;
		Vector3 covSideVec = Vector3.Cross(forward, sideVec).normalized;
		Vector3 sunPos = Vector3.zero;
		if (FreeSpaceLevel.S != null && FreeSpaceLevel.S.Sun != null) sunPos = FreeSpaceLevel.S.Sun.transform.position;
		Vector2 sunScreenPos = camera.WorldToViewportPoint(sunPos);

		// Points each asteroid along its screen-space direction to the sun, with -forward as up.
		if (MovementMode == MovementModes.FaceCameraAndTurnToSun) {
			for (int i = 0; i < asteroids.Items.size; ++i) {
				var asteroid = asteroids.Items[i];
				Transform tr = asteroid.GameObject.transform;
				Vector2 astScreenPos = camera.WorldToViewportPoint(tr.position);
				Vector2 relSunScreenPos = sunScreenPos - astScreenPos;
				tr.localRotation = Quaternion.LookRotation(relSunScreenPos.x * sideVec + relSunScreenPos.y * covSideVec, -forward);
			}
		}

		if (moving || rotating) {
			int len = asteroids.Items.size;
			for (int i = 0; i < len; ++i) {
				Asteroid asteroid = asteroids.Items[i];
				Transform tr = asteroid.GameObject.transform;
				// Moves only in x and z; depth y stays fixed for an asteroid's life.
				if (moving) {
					Vector3 temp = tr.localPosition;
					temp.x += asteroid.Speed.x * SpaceTime.deltaTime;
					temp.z += asteroid.Speed.y * SpaceTime.deltaTime;
					tr.localPosition = temp;
				}
				// Spreads rotation over frames: with rotationFrameSkip 2, even indices turn on
				// phase 0 frames and odd ones on phase 1, each by RotSpeed * sumTime.
				if (MovementMode != MovementModes.FaceCameraAndTurnToSun && rotating && (rotationThrottlePhase == i % rotationFrameSkip)) {
					Quaternion q = tr.localRotation;
					tr.localRotation = Quaternion.AngleAxis(asteroid.RotSpeed * sumTime, asteroid.RotAxis) * q;
				}

				OnAsteroidMoved(asteroid.GameObject);
			}
		}
		if (SpaceTime.realtimeSinceStartup > nextFilter) {
			for (int i = 0; i < 4; ++i) {
				// realtimeSinceStartup - nextFilter + filterInterval is the time since the last
				// pass, so the old trapezoids are moved by the drift the asteroids made meanwhile.
				oldLowerTrapezoid[i] = lowerTrapezoid[i] + globalSpeedAdd * (SpaceTime.realtimeSinceStartup - nextFilter + filterInterval);
				oldUpperTrapezoid[i] = upperTrapezoid[i] + globalSpeedAdd * (SpaceTime.realtimeSinceStartup - nextFilter + filterInterval);
			}

			nextFilter = SpaceTime.realtimeSinceStartup + filterInterval;
			GetVisibleArea(-ObjectsZ.Min, upperTrapezoid);
			GetVisibleArea(-ObjectsZ.Max, lowerTrapezoid);
			// Runs Filter against the freshly computed trapezoids.
			asteroids.Filter();

			var upperArea = Useful.ConvexPolygonArea(upperTrapezoid);
			var lowerArea = Useful.ConvexPolygonArea(lowerTrapezoid);
			float spaceVolume = 0.5f * (upperArea + lowerArea) * (ObjectsZ.Max - ObjectsZ.Min);
			int num = (int)(spaceVolume * Density * DensityMultiplier);

			// Only tops up to the target count; Filter is the only removal.
			int currentCount = asteroids.Items.size;
			if (currentCount < num) {
				num -= currentCount;
				Vector2 center = Vector2.zero;
				for (int i = 0; i < 4; ++i) center += lowerTrapezoid[i];
				center /= 4;
				for (int i = 0; i < 4; ++i) {
					// Edge i of the old lower trapezoid counts as uncovered when the new centre
					// and new corner i lie on opposite sides of it; other edges get zero volume.
					bool shouldCreate = Useful.ToTheRightOf(center, oldLowerTrapezoid[i], Useful.GetRingElement(oldLowerTrapezoid, i + 1) - oldLowerTrapezoid[i])
						!= Useful.ToTheRightOf(lowerTrapezoid[i], oldLowerTrapezoid[i], Useful.GetRingElement(oldLowerTrapezoid, i + 1) - oldLowerTrapezoid[i]);
					if (!shouldCreate) {
						faceDiffVolumes[i] = 0;
						continue;
					}
					// The quad between the new and old edge i, at both depths, gives a prism
					// volume as in Fill.
					diffPoly[0] = lowerTrapezoid[i];
					diffPoly[1] = Useful.GetRingElement(lowerTrapezoid, i + 1);
					diffPoly[2] = Useful.GetRingElement(oldLowerTrapezoid, i + 1);
					diffPoly[3] = oldLowerTrapezoid[i];
					var bottomLayer = Useful.ConvexPolygonArea(diffPoly);
					diffPoly[0] = upperTrapezoid[i];
					diffPoly[1] = Useful.GetRingElement(upperTrapezoid, i + 1);
					diffPoly[2] = Useful.GetRingElement(oldUpperTrapezoid, i + 1);
					diffPoly[3] = oldUpperTrapezoid[i];
					var topLayer = Useful.ConvexPolygonArea(diffPoly);
					faceDiffVolumes[i] = 0.5f * (topLayer + bottomLayer) * (ObjectsZ.Max - ObjectsZ.Min);
				}

				// Running sums, e.g. [0, 5, 0, 3] becomes [0, 5, 5, 8] with total 8.
				float total = 0;
				for (int i = 0; i < 4; ++i) {
					total += faceDiffVolumes[i];
					faceDiffVolumes[i] = total;
				}

				if (total > 0) {
					Vector3 position;
					for (int i = 0; i < num; ++i) {
						do {
							float rnd = Random.value * total;
							// A miss returns the complement of the insertion point, e.g. rnd 2
							// gives edge 1 and rnd 6 gives edge 3; the clamp keeps the index
							// within the four edges.
							int idx = faceDiffVolumes.BinarySearch(rnd);
							if (idx < 0) idx = ~idx;
							if (idx > 3) idx = 3;
							position.y = -(Useful.RandomIncreasingP(lowerArea / upperArea) * (ObjectsZ.Max - ObjectsZ.Min) + ObjectsZ.Min);
							float coef = (-position.y - ObjectsZ.Min) * inverseDepth;

							// All four points are taken at the drawn depth; the new point lies in
							// the parallelogram spanned by old edge idx and the shift from old
							// corner idx to new corner idx.
							var innerLowerPoint = oldUpperTrapezoid[idx] + (oldLowerTrapezoid[idx] - oldUpperTrapezoid[idx]) * coef;
							var outerLowerPoint = Useful.GetRingElement(oldUpperTrapezoid, idx + 1) + (Useful.GetRingElement(oldLowerTrapezoid, idx + 1) - Useful.GetRingElement(oldUpperTrapezoid, idx + 1)) * coef;
							var innerUpperPoint = upperTrapezoid[idx] + (lowerTrapezoid[idx] - upperTrapezoid[idx]) * coef;
							var outerUpperPoint = Useful.GetRingElement(upperTrapezoid, idx + 1) + (Useful.GetRingElement(lowerTrapezoid, idx + 1) - Useful.GetRingElement(upperTrapezoid, idx + 1)) * coef;
							Vector2 pos = innerLowerPoint + Random.value * (outerLowerPoint - innerLowerPoint) + (innerUpperPoint - innerLowerPoint) * Random.value;
							position.x = pos.x;
							position.z = pos.y;
						} while (!PassesNoise(position));

						Asteroid newbie;
						// Reuses the last pooled asteroid before creating a new object.
						if (inactiveAsteroids.size > 0) {
							newbie = inactiveAsteroids[inactiveAsteroids.size - 1];
							inactiveAsteroids.RemoveAt(inactiveAsteroids.size - 1);
							newbie.SetActive(true);
						}
						else {
							var obj = CreateAsteroid();
							if (obj == null) break;
							obj.transform.parent = this.gameObject.transform;
							newbie = new Asteroid();
							newbie.IsActive = true;
							newbie.GameObject = obj;
						}
						SpawnAsteroid(ref newbie, position);
						asteroids.Items.Add(newbie);
					}
				}
			}
		}
	}

	/// <summary>
	/// Accepts a position with probability equal to the cube of the noise mapped to 0..1, e.g. 0.5
	/// gives 0.125 and 0.9 gives 0.729; the point is first shifted by noisePosition and expressed
	/// in camera axes.
	/// </summary>
	private bool PassesNoise(Vector3 pos)
	{
		if (!IsNoise) return true;
		Vector3 p;
		Vector3 tmp = pos;
		tmp.x -= noisePosition.x;
		tmp.z -= noisePosition.y;
		p.x = Vector3.Dot(tmp, Camera.main.transform.right);
		p.y = Vector3.Dot(tmp, Camera.main.transform.up);
		p.z = Vector3.Dot(tmp, Camera.main.transform.forward);

		double v = (SimplexNoise.noise((double)p.x / NoisePeriod.x, (double)p.y / NoisePeriod.y + 1, (double)p.z / NoisePeriod.z) + 1) * 0.5;
		double value = v * v * v;
		return Random.value < value;
	}

	/// <summary>
	/// Casts rays through the viewport corners bottom-left, bottom-right, top-right, top-left, with
	/// origins pushed outward by maxSize, and stores their hits on the plane y = z as (x, z) in
	/// that order, which Filter's box test depends on.
	/// </summary>
	private void GetVisibleArea(float z, Vector2[] result)
	{
		var camera = Camera.main;
		var plane = new Plane(new Vector3(0, 1, 0), new Vector3(0, z, 0));
		var ray1 = camera.ViewportPointToRay(new Vector3(0, 0, 0));
		ray1.origin += (-camera.transform.right - camera.transform.up) * maxSize;
		var ray2 = camera.ViewportPointToRay(new Vector3(1, 0, 0));
		ray2.origin += (camera.transform.right - camera.transform.up) * maxSize;
		var ray3 = camera.ViewportPointToRay(new Vector3(1, 1, 0));
		ray3.origin += (camera.transform.right + camera.transform.up) * maxSize;
		var ray4 = camera.ViewportPointToRay(new Vector3(0, 1, 0));
		ray4.origin += (-camera.transform.right + camera.transform.up) * maxSize;
		var p1 = Useful.RayPlaneIntersection(plane, ray1);
		var p2 = Useful.RayPlaneIntersection(plane, ray2);
		var p3 = Useful.RayPlaneIntersection(plane, ray3);
		var p4 = Useful.RayPlaneIntersection(plane, ray4);
		result[0] = new Vector2(p1.x, p1.z);
		result[1] = new Vector2(p2.x, p2.z);
		result[2] = new Vector2(p3.x, p3.z);
		result[3] = new Vector2(p4.x, p4.z);
	}

	/// <summary>
	/// Linear blend of corners: ratio 0 gives min, 1 gives max, 0.25 a quarter of the way.
	/// </summary>
	private void GetTrapezoidInbetween(Vector2[] min, Vector2[] max, float ratio, Vector2[] result)
	{
		for (int i = 0; i < 4; ++i) {
			result[i] = min[i] + (max[i] - min[i]) * ratio;
		}
	}

	private void SpawnAsteroid(ref Asteroid ast, Vector3 position)
	{
		var camDown = -Camera.main.transform.up;
		// Own random velocity plus the common drift, so the whole field also travels together.
		ast.Speed = Useful.RandomVector2OnUnitCircle() * Speed.Value + globalSpeedAdd;
		// Outside Normal mode the axis is the camera's forward or backward axis, so the spin stays
		// in the screen plane.
		ast.RotAxis = MovementMode == MovementModes.Normal ? Random.onUnitSphere : (Random.value < 0.5f ? Camera.main.transform.forward : -Camera.main.transform.forward);
		ast.RotSpeed = RotationSpeed.Value;
		// ScalePower above 1 favours small sizes, e.g. power 2 and a draw of 0.5 give a quarter of
		// the way from Scale.Min to Scale.Max.
		var scale = Mathf.Pow(Random.value, ScalePower) * (Scale.Max - Scale.Min) + Scale.Min;
		var rotationToCamera = MovementMode == MovementModes.Normal ? Quaternion.identity : Quaternion.LookRotation(camDown);
		ast.GameObject.transform.position = position;
		ast.GameObject.transform.rotation = rotationToCamera;
		ast.GameObject.transform.localScale = new Vector3(scale, scale, scale);

		OnAsteroidMoved(ast.GameObject);
	}
}
