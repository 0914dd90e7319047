using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Polyline approximation of a parametric curve, sampled at even parameter steps, with the arc
/// length up to each sample; a Tracer walks it by distance travelled.
/// </summary>
public class ParamCurveApproximation
{
    private readonly List<Vector3> points = new List<Vector3>();
    /// <summary>
    /// Arc length from the first sample to each sample.
    /// </summary>
    private readonly List<float> distances = new List<float>();

    public float Length { get; private set; }

    public int Count { get { return points.Count; } }

    /// <summary>
    /// Samples the curve from parameter from to parameter to (both included) every step.
    /// </summary>
    public void Approximate(ParametricCurve3d curve, float from, float to, float step)
    {
        points.Clear();
        distances.Clear();
        Length = 0;

        int steps = Mathf.Max(1, Mathf.CeilToInt((to - from) / step));
        for (int i = 0; i <= steps; i++)
        {
            float t = i == steps ? to : from + i * step;
            Vector3 p = curve.GetPoint(t);
            if (points.Count > 0)
            {
                Length += (p - points[points.Count - 1]).magnitude;
            }
            points.Add(p);
            distances.Add(Length);
        }
    }

    public Tracer GetTracer()
    {
        return new Tracer(this);
    }

    public void DrawGizmo(Color color)
    {
        Gizmos.color = color;
        for (int i = 1; i < points.Count; i++)
        {
            Gizmos.DrawLine(points[i - 1], points[i]);
        }
    }

    /// <summary>
    /// Reads positions along the approximation by arc length. It remembers the segment of the last
    /// sample, so walking forward (the usual case) costs little; going back also works.
    /// </summary>
    public class Tracer
    {
        private int segment;

        public Tracer(ParamCurveApproximation approximation)
        {
            Approximation = approximation;
        }

        public ParamCurveApproximation Approximation { get; private set; }

        /// <summary>
        /// Position at arc length dist (clamped to the curve) and the unit direction of the curve
        /// there.
        /// </summary>
        public void GetNextSample(float dist, out Vector3 pos, out Vector3 forward)
        {
            List<Vector3> points = Approximation.points;
            List<float> distances = Approximation.distances;
            if (points.Count == 0)
            {
                pos = Vector3.zero;
                forward = Vector3.forward;
                return;
            }
            if (points.Count == 1)
            {
                pos = points[0];
                forward = Vector3.forward;
                return;
            }

            dist = Mathf.Clamp(dist, 0, Approximation.Length);
            segment = Mathf.Clamp(segment, 0, points.Count - 2);
            while (segment < points.Count - 2 && distances[segment + 1] < dist)
            {
                segment++;
            }
            while (segment > 0 && distances[segment] > dist)
            {
                segment--;
            }

            Vector3 a = points[segment];
            Vector3 b = points[segment + 1];
            float segmentLength = distances[segment + 1] - distances[segment];
            float k = segmentLength > 0 ? (dist - distances[segment]) / segmentLength : 0;
            pos = Vector3.Lerp(a, b, k);
            forward = segmentLength > 0 ? (b - a) / segmentLength : Vector3.forward;
        }
    }
}
