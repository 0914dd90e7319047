/*
 * Moves its object along a Catmull-Rom curve from its starting transform to EndPos, sampled by
 * distance travelled, so LinearSpeed is in distance per second. Start captures the start pose and
 * builds the curve. Update rebuilds the curve when UpdateSpline is set, then calls Move. Move
 * advances the distance, eases speed between its limits and brakes near the end when
 * StoppingDistance is set. It then places and orients the object, and it runs FinishAction and
 * removes the component once the object has stopped, passed the end or outlived TimeToLive.
 * CameraWeight grows with the square of progress, and the two small classes expose it or its
 * complement for camera tracking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SplineMover : MonoBehaviour
{
    //USED IN PARSING PREFABS. DO NOT RENAME OR REMOVE
    public int TimeToLive = 20;
    public float LinearSpeed = -1;
    public Vector3 StartVector;
    public Vector3 StartUp;
    public Vector3 EndVector;
    public Vector3 EndPos;
    public Vector3 EndUp;
    public float Curvature = 0.5f;
    public float StoppingDistance;
    public float MaxCameraWeight;
    public Action FinishAction;
    //USED IN PARSING PREFABS. DO NOT RENAME OR REMOVE

    Vector3 _startForward;
    Vector3 _startPos;
    float _curLinearDist;
    bool _stopping;
    float _startTime;
    ParamCurveApproximation.Tracer _tracer = new ParamCurveApproximation().GetTracer();
    public bool UpdateSpline;
    float _displace = 10f;
    float _approxStep = 0.01f;
    public float LinearAccel;
    public float MaxLinearSpeed;
    public float MinLinearSpeed;

    public float CurLinearDist {
        get { return _curLinearDist; }
    }

    void Start()
    {
        _startTime = SpaceTime.time;
        _startForward = transform.forward;
        // The direction of travel is the object's right axis: StartVector comes from
        // transform.right, and Move sets the rotation so that transform.right follows the curve
        // tangent.
        StartVector = transform.right;
        StartUp = transform.up;
        _startPos = transform.position;
        InitSpline();
    }

    void InitSpline()
    {
        StartVector = StartVector.normalized;
        StartUp = StartUp.normalized;
        EndVector = EndVector.normalized;
        EndUp = EndUp.normalized;
        
        UnityEngine.Vector3 endPos = EndPos;
        UnityEngine.Vector3 startPos = _startPos;
        
        float startOffset, endOffset;
        UnityEngine.Vector3 startPrevPos, endNextPos;
        
        // The phantom points lie Curvature times the start-to-end distance away. With distance 100
        // and Curvature 0.5 they are 50 units out: one back from EndPos along StartVector, the
        // other from the start along EndVector.
        startOffset = (endPos - _startPos).magnitude * Curvature;
        endOffset = (EndPos - startPos).magnitude * Curvature;
        startPrevPos = endPos - StartVector * startOffset;
        endNextPos = startPos + EndVector.normalized * endOffset;
        // Keys 0 to 3 are the control points; only the span from parameter 1 to 2, start to
        // EndPos, is approximated below in steps of _approxStep.
        Dictionary< float,Vector3 > nodes = new Dictionary< float,Vector3 >{
            {0, startPrevPos},
            {1, _startPos},
            {2, EndPos},
            {3, endNextPos}
        };

        CatmullRom3d extrapolated3dCurve = new CatmullRom3d();
        extrapolated3dCurve.Initialize(nodes);
        _tracer.Approximation.Approximate(extrapolated3dCurve, 1f, 2f, _approxStep);
        // A rebuild restarts travel at the curve's beginning, which is still _startPos from Start.
        _curLinearDist = 0.0f;
                                      
        UpdateSpline = false;
    }

    void Update()
    {
        if (UpdateSpline) {
            InitSpline();
        }

        Move(SpaceTime.deltaTime);
    }

    public void Move (float dt)
    {
        //Stopping
        if (!_stopping && StoppingDistance > 0) {
            if(_tracer.Approximation.Length - _curLinearDist < StoppingDistance) {
                _stopping = true;
                // From v² = u² + 2as, this deceleration reaches MinLinearSpeed exactly at the end.
                // For example, speed 10, minimum 0 and 25 left give -(100 - 0) / 50 = -2.
                LinearAccel = -(LinearSpeed * LinearSpeed - MinLinearSpeed * MinLinearSpeed) / (2 * (_tracer.Approximation.Length - _curLinearDist));
            }
        }
        
        //Linear motion
        _curLinearDist += dt * LinearSpeed;

        // Distance has already advanced with last frame's speed. The clamp needs MaxLinearSpeed
        // and MinLinearSpeed both set, or the speed is pinned to their defaults.
        LinearSpeed = Math.Max(MinLinearSpeed, Math.Min(MaxLinearSpeed, LinearSpeed + dt * LinearAccel));

        Vector3 pos;
        Vector3 forward;
        _tracer.GetNextSample(_curLinearDist, out pos, out forward);
        transform.position = pos;

        //Rotation
        Vector3 up = Vector3.Slerp(StartUp, EndUp, _curLinearDist / _tracer.Approximation.Length).normalized;
        Vector3 right = Vector3.Cross(forward, up).normalized;
        
        // Up twists from StartUp to EndUp with progress and is then made perpendicular to the
        // tangent again, keeping the frame orthogonal.
        up = Vector3.Cross(right, forward).normalized;

        transform.rotation = Quaternion.LookRotation(right, up);
        
        // Movement ends when braking has reached zero speed, when the path is used up, or when
        // TimeToLive seconds have passed since Start. Destroy(this) removes only this component.
        if (_stopping && LinearSpeed == 0 || (_curLinearDist >= _tracer.Approximation.Length || SpaceTime.time - _startTime >= TimeToLive)) {
            if (FinishAction != null) {
                FinishAction();
            }
            Destroy(this);
        }
    }

    void DrawGizmo()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(_startPos, _startPos - StartVector * 20);
        Gizmos.DrawLine(EndPos, EndPos + EndVector * 20);

        _tracer.Approximation.DrawGizmo(Color.red);
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(EndPos, 3);
    }

    public float CameraWeight
    {
        get
        {
            // For example, halfway along with MaxCameraWeight 4 gives 0.25 × 4 = 1; the weight is
            // zero before any movement.
            float weight = 0;
            if (_curLinearDist > 0) {
                float x = _curLinearDist / _tracer.Approximation.Length;
                float xx = x * x;
                weight = xx * MaxCameraWeight;
            }
            return weight;
        }
    }
}

public class SplineMoverCameraWeight : MonoBehaviorShimInterface, ICameraTrackObject
{
    public SplineMover Mover;

    public float CameraWeight
    {
        get
        {
            return Mover.CameraWeight;
        }
    }
}

public class SplineMoverInverseCameraWeight : MonoBehaviorShimInterface, ICameraTrackObject
{
    public SplineMover Mover;

    public float CameraWeight
    {
        get
        {
            // Falls from MaxCameraWeight to 0 as the mover advances, so this and
            // SplineMoverCameraWeight always sum to MaxCameraWeight.
            return Mover.MaxCameraWeight - Mover.CameraWeight;
        }
    }
}
