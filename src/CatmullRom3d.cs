/*
 * Interpolates a 3D curve through positions keyed by time and measures arc length along it.
 * Interior keys use Catmull-Rom segments and both ends use quadratic segments. Initialize copies
 * keys and positions once and caches segment lengths. Evaluate, Velocity and Acceleration find the
 * segment holding t, map t to a local u in 0..1 and evaluate the segment polynomial or its
 * u-derivatives. ArcLength adds integrated partial segments to the cached lengths, and
 * FindParameterByDistance inverts it with a bracketed Newton search.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CatmullRom3d : ParametricCurve3d, ParametricCurve3dTangent
{
	/// <summary>
	/// Five-point Gauss-Legendre nodes on [-1,1] and their weights, used by SegmentArcLength.
	/// </summary>
	private static float[] _xs = new float[]{0f, 0.5384693f, -0.5384693f, 0.90617985f, -0.90617985f};
    private static float[] _cs = new float[]{0.5688889f, 0.47862867f, 0.47862867f, 0.23692688f, 0.23692688f};

	private Vector3[] _positions;
	private float[] _times;
	/// <summary>
	/// _lengths[i] caches the arc length of segment i for i from 1 to count-2; index 0 stays 0 and
	/// is never read.
	/// </summary>
	private float[] _lengths;
	private float _totalLength;

	private int _count;

	public bool Initialize(Dictionary<float, Vector3> points)
	{
		// A curve can be initialized only once; later calls return false.
		if (_count != 0)
		{
			return false;
		}

		if (points == null)
		{
			return false;
		}

		var cnt = points.Count;

		if (cnt < 4)
		{
			return false;
		}

		// Keys and values enumerate in matching order; the segment search assumes that order is
		// ascending in time.
		_positions = points.Values.ToArray();
		_times = points.Keys.ToArray();
		_count = cnt;

		_lengths = new float[cnt - 1];

		_totalLength = 0;
		// The first segment is left out, so TotalLength covers times[1] to the last key.
		for (int i = 1; i < cnt-1; ++i)
		{
			_lengths[i] = SegmentArcLength(i, 0, 1);
			_totalLength += _lengths[i];
		}
		return true;
	}

	public float TotalLength { get { return _totalLength; } }

	//ParametricCurve3d implementation
	public Vector3 Evaluate(float t)
	{
		if (_count < 2)
			return Vector3.zero;

		if (t <= _times[0])
			return _positions[0];
		else if (t >= _times[_count-1])
			return _positions[_count-1];

		// Picks the first segment whose end time is at least t, so a t exactly on a key belongs to
		// the earlier segment.
		var i = 0;
		for (; i < _count-1; ++i)
		{
			if (t <= _times[i+1])
				break;
		}

		//Current segment parametric equation is p(u) = p_i + 0.5 * u * ( (p_{i+1} - p_{i-1}) + u * (2 * p_{i-1} - 5 * p_i + 4 * p_{i+1} - p_{i+2} + u * ( 3 * (p_i - p_{i+1}) + p_{i+2} - p_{i-1} ) ) )

		var t1 = _times[i];
		var t2 = _times[i+1];
		var u = (t-t1) / (t2-t1);

		// The first segment is the quadratic through p0, p1 and p2: at u = 1 it gives p0 +
		// 0.5*(2p1 - 2p0) = p1.
		if (i == 0)
		{
			var c = _positions[0] - 2f * _positions[1] + _positions[2];
			var b = 4f * _positions[1] - 3f * _positions[0] - _positions[2];
			return _positions[0] + 0.5f * u * (b + u * c);
		}
		else if (i >= _count-2)
		{
			i = _count-2;
			var c = _positions[i-1] - 2f * _positions[i] + _positions[i+1];
			var b = _positions[i+1] - _positions[i-1];
			return _positions[i] + 0.5f * u * (b + u * c);
		}
		else
		{
			var d = 3f * _positions[i] - _positions[i-1] - 3f * _positions[i+1] + _positions[i+2];
			var c = 2f * _positions[i-1] - 5f * _positions[i] + 4f * _positions[i+1] - _positions[i+2];
			var b = _positions[i+1] - _positions[i-1];
			return _positions[i] + 0.5f * u * (b + u * (c + u*d));
		}
	}


	//ParametricCurve3dTangent implementation
	public Vector3 Velocity(float t)
	{
		// Returns the derivative with respect to the local u, not divided by the segment's time
		// span; a t outside the keys is clamped instead of returning an end point.
		if (_count < 2)
			return Vector3.zero;

		if (t <= _times[0])
			t = _times[0];
		else if (t > _times[_count-1])
			t = _times[_count-1];

		var i = 0;
		for (; i < _count-1; ++i)
		{
			if (t <= _times[i+1])
				break;
		}

		var t1 = _times[i];
		var t2 = _times[i+1];
		var u = (t-t1) / (t2-t1);

		if (i == 0)
		{
			var c = _positions[0] - 2f * _positions[1] + _positions[2];
			var b = 4f * _positions[1] - 3f * _positions[0] - _positions[2];
			return 0.5f * b + u * c;
		}
		else if (i >= _count-2)
		{
			i = _count-2;
			var c = _positions[i-1] - 2f * _positions[i] + _positions[i+1];
			var b = _positions[i+1] - _positions[i-1];
			return 0.5f * b + u * c;
		}
		else
		{
			var d = 3f * _positions[i] - _positions[i-1] - 3f * _positions[i+1] + _positions[i+2];
			var c = 2f * _positions[i-1] - 5f * _positions[i] + 4f * _positions[i+1] - _positions[i+2];
			var b = _positions[i+1] - _positions[i-1];
			return 0.5f * b + u * (c + 1.5f * u * d);
		}
	}

	public Vector3 Acceleration(float t)
	{
		if (_count < 2)
			return Vector3.zero;

		if (t <= _times[0])
			t = _times[0];
		else if (t > _times[_count-1])
			t = _times[_count-1];

		var i = 0;
		for (; i < _count-1; ++i)
		{
			if (t <= _times[i+1])
				break;
		}

		var t1 = _times[i];
		var t2 = _times[i+1];
		var u = (t-t1) / (t2-t1);

		if (i == 0)
		{
			var c = _positions[0] - 2f * _positions[1] + _positions[2];
			return c;
		}
		else if (i >= _count-2)
		{
			i = _count-2;
			var c = _positions[i-1] - 2f * _positions[i] + _positions[i+1];
			return c;
		}
		else
		{
			var d = 3f * _positions[i] - _positions[i-1] - 3f * _positions[i+1] + _positions[i+2];
			var c = 2f * _positions[i-1] - 5f * _positions[i] + 4f * _positions[i+1] - _positions[i+2];
			return c + 3f * u * d;
		}
	}

	//Accurate t is parameter of point which ARC LENGTH is s from t1
	private float FindParameterByDistance(float t1, float s)
	{
		float t_min = t1;
		float t_max = _times[_count-1];

		if (s >= ArcLength(t1, t_max))
		{
			return t_max;
		}
		else if (s <= 0)
		{
			return t_min;
		}

		// Starts from a t proportional to s, scaled by the total time span over the total length.
		float t = t1 + s * (_times[_count-1] - _times[0]) / _totalLength;

    	for (int i = 0; i < 32; i++)
    	{
	    	float f = ArcLength(t1, t) - s;
			
			if (Math.Abs(f) < 1e-3f)
			{
	    		return t;
			}
			
	    	if (f < 0)
	    	{
				t_min = t;
			}
			else
			{
				t_max = t;
			}
	    	  
			float vel = Velocity(t).magnitude;
	    	// Bisects when the Newton step t - f/vel would land outside or on the edge of the
	    	// bracket [t_min, t_max]; otherwise it takes that step.
	    	if (((t - t_min) * vel - f) * ((t - t_max) * vel - f) > -1e-3f)
	    	{
					t = 0.5f * (t_min + t_max);
			}
			else
			{
	    		t = t - f / vel;
			}
    	}

    	// Reached only when 32 iterations all stay above the 1e-3 length tolerance.
    	return float.MaxValue;
	}

	//Arc length of curve from t1 to t2
	private float ArcLength(float t1, float t2)
	{
		if (t2 <= t1)
			return 0;

		if (t1 < _times[0])
		{
			t1 = _times[0];
		}

		if (t2 > _times[_count-1])
		{
			t2 = _times[_count-1];
		}

		//Find t1 segment index
		var i1 = 0;
		for (; i1 < _count-1; ++i1)
		{
			if (t1 <= _times[i1+1])
				break;
		}

		float u1 = (t1 - _times[i1]) / (_times[i1+1] - _times[i1]);

		//Find t2 segment index
		var i2 = 0;
		for (; i2 < _count-1; ++i2)
		{
			if (t2 <= _times[i2+1])
				break;
		}

		float u2 = (t2 - _times[i2]) / (_times[i2+1] - _times[i2]);

		// Example: t1 at u = 0.5 in segment 1 and t2 at u = 0.25 in segment 3 give segment 1
		// integrated from 0.5 to 1, plus _lengths[2], plus segment 3 integrated from 0 to 0.25.
		if (i1 == i2)
		{
			return SegmentArcLength(i1, u1, u2);
		}
		else
		{
			float length = SegmentArcLength(i1, u1, 1);
			for (int i = i1+1; i < i2; ++i)
			{
				length += _lengths[i];
			}
			length += SegmentArcLength(i2, 0, u2);
			return length;
		}
	}

	private float SegmentArcLength(int i, float u1, float u2)
	{
		if (u2 <= u1)
			return 0;

		if (u1 < 0)
			u1 = 0;

		if (u2 > 1)
			u2 = 1;

		float length = 0;

		Vector3 c, b;
		Vector3 d = Vector3.zero;

		if (i == 0)
		{
			c = _positions[0] - 2f * _positions[1] + _positions[2];
			b = 4f * _positions[1] - 3f * _positions[0] - _positions[2];
		}
		else if (i >= _count-2)
		{
			i = _count-2;
			c = _positions[i-1] - 2f * _positions[i] + _positions[i+1];
			b = _positions[i+1] - _positions[i-1];
		}
		else
		{
			c = 2f * _positions[i-1] - 5f * _positions[i] + 4f * _positions[i+1] - _positions[i+2];
			b = _positions[i+1] - _positions[i-1];
			d = 3f * _positions[i] - _positions[i-1] - 3f * _positions[i+1] + _positions[i+2];
		}

		for (int j = 0; j < 5; ++j)
		{
			//substitute xs[i] in [-1,1] range by relevant u in [u1,u2] range
			var u = 0.5f*((u2 - u1)*_xs[j]+u2+u1);

			Vector3 velocity;

			if (i == 0 || i >= _count-2)
			{
				velocity = 0.5f * b + u * c;
			}
			else
			{
				velocity = 0.5f * b + u * (c + 1.5f * u * d);
			}

			length += _cs[j] * velocity.magnitude;
		}

		// Scales by half the interval width; over 0..1 the weights sum to 2 and times 0.5 give
		// exactly the length for constant speed.
		length *= 0.5f * (u2 - u1);

		return length;
	}


	public Vector3 GetPoint(float t)
	{
		return Evaluate(t);
	}
	
	public float MinParameter()
	{
		// Needs Initialize to have run, since _times is only set there; returns the second key.
		if (_times.Length < 4)
			return 0;
		return _times[1];
	}
	
	public float MaxParameter()
	{
		if (_times.Length < 4)
			return 0;
		return _times[_times.Length - 2];
	}
	
	public Vector3 GetTangent(float t)
	{
		return Velocity(t);
	}
}
