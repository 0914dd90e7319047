/*
 * Keeps a mining ship orbiting an asteroid at orbitRadius. Outside the outer tolerance band it
 * heads straight outward or inward. Inside the narrower inner band it solves for a heading that
 * keeps pace with the asteroid's motion while circling it. Between the two bands it keeps its
 * current course. Init must run before Move to set the speed and accelerations that base.Move
 * uses.
 */
using UnityEngine;

namespace Navigators
{
    internal class MiningNavigator : CourseNavigator
    {
        private float orbitRadius;
        private float orbitTolerance;
        private float orbitInnerTolerance;
        private MiningAsteroid asteroid;

        public MiningNavigator(MiningAsteroid asteroid, MiningShip ship,
            float orbitRadius, 
            float orbitTolerance,
            float orbitInnerTolerance)
            : base(ship, 0)
        {
            this.orbitRadius = orbitRadius;
            this.orbitTolerance = orbitTolerance;
            this.orbitInnerTolerance = orbitInnerTolerance;
            this.asteroid = asteroid;
            IsActive = true;
        }

        public void Init()
        {
            // BattleSpeedDecreasePercent is a percentage, so 20 gives 0.8 times the sustained
            // speed.
            neededSpeed = nav.SustainedSpeed * (1 - BattleSettings.S.BattleSpeedDecreasePercent * 0.01f);
            linearAcc = nav.LinearAcceleration;
            angularAcc = nav.AngularAcceleration;
        }

        public override void Move(float dt)
        {
            var currentOrbitRadius = (asteroid.Position - nav.Position).magnitude;

            // The current course is the default and is kept in the zone between the inner and
            // outer tolerances.
            neededCourse = nav.Course;

            var innerOrbitRadius = orbitRadius - orbitTolerance;
            var outerOrbitRadius = orbitRadius + orbitTolerance;

            // With orbitRadius 100, orbitTolerance 20 and orbitInnerTolerance 5, it heads out
            // below 80, heads in above 120, solves between 95 and 105, and otherwise holds course.
            if (currentOrbitRadius < innerOrbitRadius)
            {
                neededCourse = (nav.Position - asteroid.Position).normalized;
            }
            else if (currentOrbitRadius > outerOrbitRadius)
            {
                neededCourse = (asteroid.Position - nav.Position).normalized;
            }
            else if (currentOrbitRadius > orbitRadius - orbitInnerTolerance 
                && currentOrbitRadius < orbitRadius + orbitInnerTolerance)
            {
                // Solves U = v + k·r with |U| = s. Relative to the asteroid, the ship then moves
                // only along r, the tangent to the line joining them.
                Vector2 O = asteroid.Position;
                Vector2 v = asteroid.Course * asteroid.SustainedSpeed;
                Vector2 r = (nav.Position - O).GetOrthogonal();
                float s = nav.SustainedSpeed;

                bool swapped = false;

                // Swapping makes r.x the larger component, so the later division by r.x does not
                // divide by a near-zero value.
                if (Mathf.Abs(r.x) < Mathf.Abs(r.y))
                {
                    Useful.Swap(ref v.x, ref v.y);
                    Useful.Swap(ref r.x, ref r.y);
                    swapped = true;
                }
                var common = Mathf.Sqrt(
                    -v.x * v.x * r.x * r.x * r.y * r.y +
                    2 * v.x * v.y * r.x * r.x * r.x * r.y -
                    v.y * v.y * r.x * r.x * r.x * r.x +
                    r.x * r.x * r.x * r.x * s * s +
                    r.x * r.x * r.y * r.y * s * s);
                var mod = 1 / (r.x * r.x + r.y * r.y);
                var second = v.x * r.y * r.y - v.y * r.x * r.y;
                var U = new Vector2();
                U.x = mod * (-common + second);
                var k = (U.x - v.x) / r.x;
                // The other root is taken when k is negative, so the tangential motion always runs
                // along +r.
                if (k < 0)
                {
                    U.x = mod * (common + second);
                    k = (U.x - v.x) / r.x;
                }
                U.y = v.y + k * r.y;
                if (swapped)
                {
                    // Undoes the earlier swap so U is back in x/z order.
                    Useful.Swap(ref U.x, ref U.y);
                }
                neededCourse = U.normalized;
            }

            base.Move(dt);


        }

    }
}
