/*
 * Breaks a ship into flying pieces. Start turns each direct child, plus instances of
 * AdditionalPieces, into a deactivated Piece with a horizontal outward direction, a random spin
 * axis, speeds and a lifetime. Play starts a delay during which the ship model rolls. When the
 * delay ends, the pieces switch on and the visual ship hides. Pieces then move fast and slow down
 * to their base speeds over ExplodeTime. With a random lifetime range, each piece hides once its
 * lifetime passes. The whole object is destroyed TotalLifeTime seconds after Play.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Scene/ExplodedShip")]
public class ExplodedShip : MonoBehaviour
{
    public GameObject ExplosionFx;
    public float ExplosionDelay = 1.0f;
    public float ExplosionLifeTime;
    public float TotalLifeTime = 5.0f;
    /// <summary>
    /// A value of -1 means TotalLifeTime is used; the same sentinel applies to MoveSpeedMax and
    /// RotateSpeedMax.
    /// </summary>
    public float TotalLifeTimeMin = -1.0f;
    public float ExplodeSpeedK = 5.0f; // speed multiplycator fot ExplodeTime interval
	public float ExplodeTime = 1.0f; // max speed interval
    public float MoveSpeed = 2.0f;
	public float MoveSpeedMax = -1.0f;
    public float RotateSpeed = 30.0f;
	public float RotateSpeedMax = -1.0f;
	
	private float startTime;
    private bool useRandomLife = false;
	
    public List<GameObject> AdditionalPieces;

    /// <summary>
    /// -1 means Play has not been called, and Update returns at once.
    /// </summary>
    private float _delayTimer = -1.0f;
	private float _acceleratedTimer = -1.0f;
    private float _explosionTimer = -1.0f;
    private float _currentSpeed;
    private float _rotateSpeed;
    private GameObject _explosion;
    private VisualShip _visualShip;

    struct Piece
    {
        public GameObject obj;
        public Vector3 moveAxis;
        public Vector3 rotateAxis;
        public float moveSpeed;
        public float rotateSpeed;
        public float lifeTime;
    }

    private List<Piece> _pieces = new List<Piece>();
    private float _rollSpeed;
    private Vector3 _velocity = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        if (MoveSpeedMax == -1.0f) {
            MoveSpeedMax = MoveSpeed;
        }
		if (RotateSpeedMax == -1.0f) {
			RotateSpeedMax = RotateSpeed;
		}
		// A per-piece lifetime is used only when TotalLifeTimeMin is set. Otherwise every piece
		// shares TotalLifeTime and none is hidden individually.
		if (TotalLifeTimeMin == -1.0f) {
            TotalLifeTimeMin = TotalLifeTime;
        }
        else {
            useRandomLife = true;
        }
		

        Vector3 parentPos = this.transform.position;
        int childCount = this.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            GameObject child = this.transform.GetChild(i).gameObject;

            // make FX ignorant about game time scale
            if (EnvironmentParams.S != null) {
                EnvironmentParams.S.ApplyTo(child, true);
            }
            child.SetActiveRecursively(false);
            // Pieces fly horizontally away from the parent's centre. A child at the centre gets a
            // zero axis from normalized, so it spins without moving.
            Vector3 dir = child.transform.position - parentPos;
            _pieces.Add(
                new Piece
                {
                    obj = child,
                    moveAxis = new Vector3(dir.x, 0, dir.z).normalized,
                    rotateAxis = Useful.RandomVector3OnUnitSphere(),
                    moveSpeed = UnityEngine.Random.Range(MoveSpeed, MoveSpeedMax),
                    rotateSpeed = UnityEngine.Random.Range(RotateSpeed, RotateSpeedMax),
                    lifeTime = UnityEngine.Random.Range(TotalLifeTimeMin, TotalLifeTime)
                }
            );
        }

        if (AdditionalPieces != null)
        {
            childCount = AdditionalPieces.Count;
            for (int i = 0; i < childCount; i++)
            {
                GameObject additional = AdditionalPieces[i];
                if (additional == null)
                {
                    continue;
                }
                GameObject instanceOfAdditional = Instantiate(additional) as GameObject;
                if (instanceOfAdditional == null)
                {
                    continue;
                }
                if (EnvironmentParams.S != null)
                {
                    EnvironmentParams.S.ApplyTo(instanceOfAdditional, true);
                }
                instanceOfAdditional.SetActiveRecursively(false);
                instanceOfAdditional.transform.parent = this.transform;
                instanceOfAdditional.transform.localPosition = Vector3.zero;
                instanceOfAdditional.transform.localRotation = Quaternion.identity;
                instanceOfAdditional.transform.localScale = Vector3.one;
                // An additional instance with a renderer becomes a single piece. Otherwise each of
                // its direct children becomes a piece with a random horizontal direction.
                MeshRenderer renderer = instanceOfAdditional.GetComponent<MeshRenderer>();
                if (renderer != null)
                {
                    Vector3 randomVector3 = Useful.RandomVector3OnUnitSphere();
                    _pieces.Add(
                        new Piece
                        {
                            obj = instanceOfAdditional,
                            moveAxis = new Vector3(randomVector3.x, 0, randomVector3.z).normalized,
                            rotateAxis = Useful.RandomVector3OnUnitSphere(),
                            moveSpeed = UnityEngine.Random.Range(MoveSpeed, MoveSpeedMax),
                            rotateSpeed = UnityEngine.Random.Range(RotateSpeed, RotateSpeedMax),
                                lifeTime = UnityEngine.Random.Range(TotalLifeTimeMin, TotalLifeTime)
                        }
                    );
                }
                else
                {
                    int childCount2 = instanceOfAdditional.transform.childCount;
                    for (int j = 0; j < childCount2; j++)
                    {
                        Vector3 randomVector3 = Useful.RandomVector3OnUnitSphere();
                        _pieces.Add(
                            new Piece
                            {
                                obj = instanceOfAdditional.transform.GetChild(j).gameObject,
                                moveAxis = new Vector3(randomVector3.x, 0, randomVector3.z).normalized,
                                rotateAxis = Useful.RandomVector3OnUnitSphere(),
                            moveSpeed = UnityEngine.Random.Range(MoveSpeed, MoveSpeedMax),
                            rotateSpeed = UnityEngine.Random.Range(RotateSpeed, RotateSpeedMax),
                                lifeTime = UnityEngine.Random.Range(TotalLifeTimeMin, TotalLifeTime)
                            }
                        );
                    }
                }
            }
        }
    }

    public void Play(VisualShip visualShip, float rollSpeed, Vector3 velocity, AudioClip sound = null)
    {
        // At least 0.01, so the delay branch in Update runs and switches the pieces on. A delay of
        // exactly 0 would skip that branch.
        _delayTimer = System.Math.Max(0.01f, ExplosionDelay);
        _visualShip = visualShip;
        _rollSpeed = rollSpeed;
        _velocity = velocity;
		
		startTime = SpaceTime.time;
		
        if (ExplosionFx != null)
        {
            _explosion = Instantiate(ExplosionFx) as GameObject;
            _explosion.transform.position = this.transform.position;
            // Update destroys the explosion instance only when this value is positive.
            _explosionTimer = ExplosionLifeTime;
            if (
                sound != null &&
                visualShip.PresetSound != null
            )
            {
                _explosion.AddComponent<AudioSource>();
                _explosion.audio.loop = false;
                _explosion.audio.clip = sound;
                _explosion.audio.volume = GameSettings.S.EffectsVolume;
                Useful.Apply3DSound(_explosion.audio, visualShip.PresetSound);
                _explosion.audio.Play();
            }
        }
		
		// This timer starts at Play and includes the delay. With the defaults, pieces are visible
		// for 5 - 1 = 4 seconds.
		new Async().WaitGameTime(TotalLifeTime).Do(()=> { 
            if (this != null && gameObject != null) {
			    DestroyObject(gameObject);
            }
		}).Run();
    }

    void OnDestroy()
    {
        if (_visualShip != null && _visualShip.Model != null)
        {
            // Undoes the roll that the delay phase applied to the ship model.
            _visualShip.Model.transform.localRotation = Quaternion.identity;
        }
    }

    // Update is called once per frame
    public void Update()
    {
        if (_delayTimer == -1.0f)
            return;

        float deltaTime = SpaceTime.deltaTime;

        // Explosion
        if (_explosionTimer > 0)
        {
            _explosionTimer -= deltaTime;
            if (_explosionTimer <= 0.0f && _explosion != null && _explosion)
            {
                Destroy(_explosion);
            }
        }

        // Delay
        if (_delayTimer > 0.0f)
        {
            _delayTimer -= deltaTime;
            if (_delayTimer <= 0.0f)
            {   
                // Clamped to zero so this activation branch runs only once.
                _delayTimer = 0.0f;
                if (_visualShip != null && _visualShip.IsExploding)
                {
                    _visualShip.IsVisible = false;
                    _visualShip.Model.transform.localRotation = Quaternion.identity;
                }
                this.gameObject.SetActiveRecursively(true);

                // A positive ExplodeTime enters the burst phase; otherwise pieces start at their
                // base speeds.
                if (ExplodeTime > 0.0f) {
                   _acceleratedTimer = ExplodeTime;
                } else {
                    _currentSpeed = MoveSpeed;
                    _rotateSpeed = RotateSpeed;
                    _acceleratedTimer = -1.0f;
                }
            }
            else
            {
                if (_visualShip != null)
                {
                    Transform tr = _visualShip.Model.transform;
                    // Rolls around its own right axis at _rollSpeed degrees per second. It writes
                    // the same rotation to the model so the two stay in step.
                    Quaternion q = Quaternion.AngleAxis(_rollSpeed * deltaTime, this.transform.right) * this.transform.localRotation;
                    this.transform.localRotation = q;
                    tr.localRotation = q;
                }
                return;
            }
        }

        // starting exp
        bool isAccelerated = false;
        float iter = 0;
        if (_acceleratedTimer > 0)
        {
            _acceleratedTimer -= deltaTime;
            if (_acceleratedTimer <= 0.0f)
            {
                _acceleratedTimer = -1.0f;
                _currentSpeed = MoveSpeed;
                _rotateSpeed = RotateSpeed;
            }
            else {
                isAccelerated = true;
                // iter falls from near 1 to 0 over ExplodeTime. For example, with ExplodeSpeedK 5
                // and a piece speed of 2, iter 1 gives 10, 0.5 gives 6 and 0 gives 2.
                iter = _acceleratedTimer/ExplodeTime;
            }
        }
		
		// Measured from Play, so piece lifetimes include the delay.
		var currentTime = SpaceTime.time - startTime;
		
		
        // Move/rotate pieces
        foreach (Piece currentPiece in _pieces)
        { 
            // if piece is renderer visible then move it and rotate it, else nothes to do with it
            if (currentPiece.obj.renderer.enabled) {
                 Vector3 pos = currentPiece.obj.transform.position;
                 if (isAccelerated) {
                    _currentSpeed = Mathf.SmoothStep (currentPiece.moveSpeed, ExplodeSpeedK * currentPiece.moveSpeed, iter);
                    _rotateSpeed = Mathf.SmoothStep (currentPiece.rotateSpeed, ExplodeSpeedK * currentPiece.rotateSpeed, iter);
                } else {
                    _currentSpeed = currentPiece.moveSpeed;
                    _rotateSpeed = currentPiece.rotateSpeed;
                }
                 pos = pos + currentPiece.moveAxis * _currentSpeed * deltaTime;
                 currentPiece.obj.transform.position = pos;
                 Quaternion q = currentPiece.obj.transform.localRotation;
                 // The spin is applied in local space around the piece's own random axis.
                 currentPiece.obj.transform.localRotation = Quaternion.AngleAxis(_rotateSpeed * deltaTime, currentPiece.rotateAxis) * q;
                 if (useRandomLife && currentTime >= currentPiece.lifeTime)
                    currentPiece.obj.renderer.enabled = false;
            }

        }
    }
}
