/*
 * Navigators that steer a NavigationBase by setting a wanted course and speed each frame and
 * letting the shared base step apply them. OrbitObjectNavigator keeps the ship on a ring around
 * another navigation object. RandomPointNavigator wanders between random points inside a
 * rectangle. StopAtPointNavigator drives to a set point and halts there. Each subclass fills these
 * fields in Move before calling base.Move, which reads them in the same frame.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Navigators
{
    /// <summary>
    /// Base of the navigators that steer by course: a subclass sets neededCourse, neededSpeed,
    /// linearAcc and angularAcc, and base.Move turns nav.Course toward neededCourse and brings
    /// nav.SpeedMagnitude to neededSpeed, then moves the ship along its course.
    /// angularAcc is a lateral acceleration (v²/r), so at speed v the course turns at most
    /// angularAcc / v radians per second; at rest the ship turns in place.
    /// </summary>
    public abstract class CourseNavigator : INavigator
    {
        protected NavigationBase nav;
        protected Vector2 neededCourse;
        protected float neededSpeed;
        protected float linearAcc;
        protected float angularAcc;

        private bool isActive;
        private float roll = 0.5f;

        protected CourseNavigator(NavigationBase nav, int priority)
        {
            this.nav = nav;
            Priority = priority;
        }

        public virtual bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public int Priority { get; set; }

        /// <summary>
        /// Roll this navigator steers toward: 0.5 is level, 1 a full bank to the right, 0 to the left.
        /// </summary>
        public float Roll { get { return roll; } }

        public virtual void Move(float dt)
        {
            // Saved before moving, so after the step LastStepPosition holds the previous frame's
            // position.
            nav.LastStepPosition = nav.Position;

            // MoveTowards never overshoots: at speed 8, target 10, linearAcc 5 and dt 0.2, the
            // speed becomes 9.
            nav.SpeedMagnitude = Mathf.MoveTowards(nav.SpeedMagnitude, neededSpeed, linearAcc * dt);

            float turn = 0;
            // A zero wanted course means no steering this frame: the course is kept and roll
            // returns to level.
            if (neededCourse.sqrMagnitude > 0)
            {
                Vector2 target = neededCourse.normalized;
                // With no course yet, the ship snaps straight to the target direction with no turn
                // limit.
                if (nav.Course.sqrMagnitude == 0)
                {
                    nav.Course = target;
                }
                else
                {
                    Vector2 course = nav.Course.normalized;
                    // Signed angle from the course to the target, positive counterclockwise.
                    float angle = Mathf.Atan2(course.x * target.y - course.y * target.x, Vector2.Dot(course, target));
                    // For example, angularAcc 4, speed 2 and dt 0.1 allow 0.2 rad this frame, so a
                    // target 0.5 rad away takes three frames. At zero speed the limit equals the
                    // whole angle, so the clamp lets the full turn through.
                    float maxTurn = nav.SpeedMagnitude > 0 ? angularAcc / nav.SpeedMagnitude * dt : Mathf.Abs(angle);
                    turn = Mathf.Clamp(angle, -maxTurn, maxTurn);
                    float cos = Mathf.Cos(turn);
                    float sin = Mathf.Sin(turn);
                    // Rotates the unit course counterclockwise by turn radians with the standard
                    // 2D rotation.
                    nav.Course = new Vector2(course.x * cos - course.y * sin, course.x * sin + course.y * cos);
                    // A turn at the full rate banks fully; clockwise (seen from above) banks right.
                    // Turning in place at rest does not bank.
                    roll = maxTurn > 0 && nav.SpeedMagnitude > 0 ? 0.5f - 0.5f * turn / maxTurn : 0.5f;
                }
            }
            // Covers both a frame without a wanted course and a course already exactly on target.
            if (turn == 0)
            {
                roll = 0.5f;
            }
            // The bank eases toward the wanted roll at RollSpeed, so it never jumps between
            // frames.
            nav.Roll = Mathf.MoveTowards(nav.Roll, roll, nav.RollSpeed * dt);

            // Position moves with the speed already updated this frame.
            nav.Position += nav.Course * (nav.SpeedMagnitude * dt);

            if (nav.Course.sqrMagnitude > 0)
            {
                // Course x and y map to world x and z. Roll 0.5 adds no tilt; roll 1 tilts by
                // minus RollMaxAngle and roll 0 by plus RollMaxAngle about the forward axis.
                nav.RotationWithoutRoll = Quaternion.LookRotation(new Vector3(nav.Course.x, 0, nav.Course.y));
                nav.Transform.rotation = nav.RotationWithoutRoll *
                    Quaternion.AngleAxis((0.5f - nav.Roll) * 2 * nav.RollMaxAngle, Vector3.forward);
            }
        }
    }

    /// <summary>
    /// Смотрит на цель и едет круговое.
    /// </summary>
    class OrbitObjectNavigator : CourseNavigator
    {
        /// <summary>
        /// Ships outside radius ± orbitTolerance head straight toward or away from the target.
        /// Inside radius ± orbitInnerTolerance the tangent solver runs. Between the two bands the
        /// current course is kept.
        /// </summary>
        float orbitRadius;
        float orbitTolerance;
        float orbitInnerTolerance;
        NavigationBase target;
        public OrbitObjectNavigator(NavigationBase nav, int priority, NavigationBase target, float orbitRadius,
            float orbitTolerance, float orbitInnerTolerance)
            : base(nav, priority)
        {
            this.orbitRadius = orbitRadius;
            this.orbitTolerance = orbitTolerance;
            this.orbitInnerTolerance = orbitInnerTolerance;
            this.target = target;
            IsActive = true;

        }

        /// <summary>
        /// Must run before Move, since Move reads neededSpeed and angularAcc from here. Outside
        /// free space the speed is cut: a BattleSpeedDecreasePercent of 20 gives 80% of
        /// SustainedSpeed.
        /// </summary>
        public void Init(bool isInFreeSpace = false)
        {
            neededSpeed = nav.SustainedSpeed * (isInFreeSpace ? 1f : (1f - BattleSettings.S.BattleSpeedDecreasePercent * 0.01f));
            linearAcc = nav.LinearAcceleration;
            angularAcc = nav.AngularAcceleration;
 
            
        }

        public override void Move(float dt)
        {
            
            float curDist = (target.Position - nav.Position).magnitude;

            neededCourse = nav.Course;              // Если вдруг чего не найдет
         
            // Above the wanted speed the ship decelerates ten times faster, shedding excess speed
            // quickly.
            if (nav.SpeedMagnitude > neededSpeed) {
                linearAcc = nav.LinearAcceleration * 10;
            } else {
                linearAcc = nav.LinearAcceleration;
            }
            

            // With radius 50, tolerance 10 and inner tolerance 5, a ship at 35 flees, at 65
            // approaches, between 45 and 55 runs the solver, and otherwise keeps its course.
            if (curDist < orbitRadius - orbitTolerance)
            {
                // Разворачивается и жмет полный вперед
                neededCourse = (nav.Position - target.Position).normalized;
            }
            else if (curDist > orbitRadius + orbitTolerance)
            {
                // Разворачивается к цели и жмет полный вперед, если не смотрит в сторону к цели
                neededCourse = (target.Position - nav.Position).normalized;
            }
            else if ((curDist > orbitRadius - orbitInnerTolerance) && (curDist < orbitRadius + orbitInnerTolerance))
            {
               
                // Корабль входит в промежуточную зону
                // Нужно исправить траекторию, что бы вернутся в зону идеального круга

                Vector2 fVelocity = target.Position;
                // The target's speed projected onto the game plane; s below.
                Vector2 sVelocity = this.target.Speed.ToGamePlane();
                Vector2 D = (nav.Position - fVelocity).GetOrthogonal();

                // Максимальная скорость
                float v = nav.SustainedSpeed; 

                // На случай избегания ошибки деления на 0 меняем оси местами
                bool isModeReversed = false;
                if (Mathf.Abs(D.x) < Mathf.Abs(D.y)) {

                    Useful.Swap(ref sVelocity.x, ref sVelocity.y);
                    Useful.Swap(ref D.x, ref D.y);
                    isModeReversed = true;

                }

              
                // Solves for a velocity s + k·D whose length is v, the sustained speed, which
                // makes the ship's velocity relative to the target lie along D. This is the
                // square-root part of the quadratic in the x component.
                float sqrtDiscriminant = Mathf.Sqrt(
                    - sVelocity.x*sVelocity.x * D.x*D.x * D.y*D.y
                    + 2*sVelocity.x*sVelocity.y * D.x*D.x*D.x*D.y
                    - sVelocity.y*sVelocity.y * D.x*D.x*D.x*D.x
                    + D.x*D.x*D.x*D.x * v * v + D.x*D.x*D.y*D.y * v * v
                    );

                float invDSquared = 1 / (D.x*D.x + D.y*D.y);

                float linearTerm = sVelocity.x * D.y*D.y - sVelocity.y * D.x*D.y;

                Vector2 neededVel = new Vector2();
                

                neededVel.x = invDSquared*(-sqrtDiscriminant + linearTerm);
                // needResk is k, the multiple of D. A negative k means moving against D, so the
                // other root is used instead.
                float needResk = (neededVel.x - sVelocity.x) / D.x;

                if (needResk < 0)
                {  // если углы получаются тупые, то мы берем второй вариант

                    neededVel.x = invDSquared * (sqrtDiscriminant + linearTerm);

                    needResk = (neededVel.x - sVelocity.x) / D.x;
                }


                // y is recovered from the same k, so neededVel = s + k·D in the working axes
                // before they are swapped back.
                neededVel.y = sVelocity.y + needResk * D.y;
                if(isModeReversed)
                    Useful.Swap(ref neededVel.x, ref neededVel.y);


                // Only the direction is used; base.Move still brings the speed to neededSpeed.
                neededCourse = neededVel.normalized;

            }

            base.Move(dt);


        }
    }

    class RandomPointNavigator : CourseNavigator
    {
        const int NumAttempts = 100;
        Rect areaRect;
        float minDist;
        float maxDist;
        float speed;
        float pointPrecision;
        Vector2 targetPoint;
        float turnRadius;

        public RandomPointNavigator(NavigationBase nav, int priority, float speed, Rect areaRect, float minDist, float maxDist, float pointPrecision)
            : base (nav, priority)
        {
            this.speed = speed;
            this.areaRect = areaRect;
            this.minDist = minDist;
            this.maxDist = maxDist;
            this.pointPrecision = pointPrecision;
            IsActive = true;

            // Speed and accelerations are fixed at construction; only the course changes per
            // frame.
            neededSpeed = speed;
            angularAcc = nav.AngularAcceleration;
            linearAcc = nav.LinearAcceleration;
            ChooseAnotherPoint();
        }

        public override void Move (float dt)
        {
            // Squared distances avoid a square root; with pointPrecision 2, the point counts as
            // reached within 2 units.
            if ((nav.Position - targetPoint).sqrMagnitude < pointPrecision * pointPrecision) {
                ChooseAnotherPoint();
            }
            neededCourse = (targetPoint - nav.Position).normalized;
            base.Move (dt);
        }

        void ChooseAnotherPoint()
        {
            // One distance is drawn per call and reused for every attempt, so only the direction
            // varies between attempts.
            float dist = Random.Range(minDist, maxDist);
            int i = 0;
            for (; i < NumAttempts; i++) {
                targetPoint = nav.Position + Useful.RandomVector2OnUnitCircle() * dist;
                if (areaRect.Contains(targetPoint)) {
                    break;
                }
            }

            // After 100 misses, for example when the ship is far outside the rectangle, any point
            // inside the rectangle is taken instead.
            if (i == NumAttempts) {
                Log.PrintWarning("Couldn't find a point");
                targetPoint = Useful.RandomVector2InsideRectangle(areaRect);
            }
        }
    }

    class StopAtPointNavigator : CourseNavigator
    {
        const float CoursePrecision = 0.1f;

        float distPrecision;
        float minSpeedToTurn;

        Vector2 stopPoint;
        /// <summary>
        /// Starts true, so the navigator holds still at zero speed until StopPoint is first set.
        /// </summary>
        bool isReachedDestination = true;

        public StopAtPointNavigator (NavigationBase nav, int priority, float distPrecision, float minSpeedToTurn) : base(nav, priority)
        {
            this.distPrecision = distPrecision;
            this.minSpeedToTurn = minSpeedToTurn;
        }

        /// <summary>
        /// The getter always returns true whatever is assigned, so this navigator always reports
        /// itself active.
        /// </summary>
        public override bool IsActive {
            get {
                return true;
            }
        }

        public Vector2 StopPoint {
            get {
                return stopPoint;
            }
            // Assigning any point, even the current one, restarts the approach.
            set {
                stopPoint = value;
                isReachedDestination = false;
            }
        }

        public override void Move (float dt)
        {
            Vector2 targetVector = StopPoint - nav.Position;
            float dist = targetVector.magnitude;
            // The flag latches once inside distPrecision and is cleared only by setting StopPoint,
            // so drifting back out does not resume steering.
            if (dist < distPrecision) {
                isReachedDestination = true;
            }

            if (isReachedDestination) {
                // Keeps the course and aims for zero speed; base.Move then slows the ship under
                // linearAcc.
                neededCourse = nav.Course;
                neededSpeed = 0;
            } else {
                neededCourse = targetVector / dist;

                //If angle is too sharp, drop speed
                if (Mathf.Abs(neededCourse.y * nav.Course.x - neededCourse.x * nav.Course.y) > CoursePrecision
                    || Vector2.Dot(neededCourse, nav.Course) < 0) {
                    //Don't drop speed if it's small
                    if (nav.SpeedMagnitude < minSpeedToTurn) {
                        // With a unit course, the cross term is the sine of the angle to the
                        // wanted direction. Beyond 0.1 (about 5.7 degrees), or when the point is
                        // more than 90 degrees off, a ship below minSpeedToTurn first goes
                        // straight ahead at sustained speed.
                        neededCourse = nav.Course;
                        neededSpeed = nav.SustainedSpeed;
                        goto end;
                    }
                }

                // A positive value means the point is ahead of the ship; a negative one means it
                // is behind.
                float mainDist = Vector2.Dot(nav.Course, targetVector); //>0 - straight, <0 - backwards
                if (mainDist < 0) {
                    // For a point behind, the ship crawls at turning speed while base.Move swings
                    // the course around.
                    neededSpeed = minSpeedToTurn;
                    goto end;
                }

                float sideDist = Mathf.Abs(Vector2.Dot(nav.Course.GetOrthogonal(), targetVector));

                // This is the radius of the circle tangent to the course that passes through the
                // point. For example, 4 ahead and 2 aside give (16 + 4) / 4 = 5. With sideDist 0
                // the radius is infinite, so a point dead ahead always passes the next test.
                float turnRadius = (mainDist * mainDist + sideDist * sideDist) / (2 * sideDist);

                // v² divided by angularAcc is the tightest radius at the current speed. For
                // example, speed 6 and angularAcc 9 give 4, which is below 5, so the ship keeps
                // its speed.
                float breakingRadius = nav.SpeedMagnitude * nav.SpeedMagnitude / nav.AngularAcceleration;

                if (breakingRadius < turnRadius) {
                    // Brakes to 0 once the remaining distance drops below v²/linearAcc, which is
                    // twice v²/(2a), so braking starts early. For example, speed 4 and
                    // acceleration 2 give 8.
                    neededSpeed = (dist - nav.SpeedMagnitude * nav.SpeedMagnitude / nav.LinearAcceleration) < 0 ? 0 : nav.SustainedSpeed;
                } else {
                    neededSpeed = minSpeedToTurn;
                }
            }

            end:

            linearAcc = nav.LinearAcceleration;
            // Accelerations are reloaded every frame, so changes to nav's values apply
            // immediately.
            angularAcc = nav.AngularAcceleration;

            base.Move(dt);
        }
    }
}
