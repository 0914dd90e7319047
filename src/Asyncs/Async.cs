/*
 * Builds chains of steps and advances them by repeated Update calls. Each builder call links a new
 * step after the node it is called on and returns that step, and every step's first field starts
 * at the chain's head. The updated object uses its own first as a cursor. It runs TryExec on the
 * step that first points to and moves on while steps complete, so several finished steps can pass
 * in one call.
 */
using System;
using UnityEngine;
using Asyncs;

public class Async : IDisposable
{
	/// <summary>
	/// Set by Update once a WaitOne step has owned its semaphore; from then on Dispose only warns.
	/// </summary>
	bool hasOwnedSemaphores = false;
	/// <summary>
	/// Head of the chain at build time; on the updated object, Update moves it forward to the step
	/// now waiting.
	/// </summary>
	Async first;
	Async next;
	string name = null;

	public Async()
	{
		first = this;
	}

	public Async(string name)
		: this()
	{
		this.name = name;
	}

	protected Async(Async first)
	{
		this.first = first;
	}

	public bool IsDisposed { get; private set; }
	public bool IsRunning { get; private set; }
	public string Name { get { return first.name; } }

	void CheckRun()
	{
		if (IsRunning)
			throw new Exception("Can't modify async after it was run");
	}

	public Async Do(Action action)
	{
		CheckRun();
		next = new Do(first, action);
		return next;
	}

	public Async Wait(float delay)
	{
		CheckRun();
		next = new WaitTime(first, delay);
		return next;
	}

	public Async WaitGameTime(float delay)
	{
		CheckRun();
		next = new WaitGameTime(first, delay);
		return next;
	}

	public Async WaitFrames(int num)
	{
		CheckRun();
		next = new WaitFrames(first, num);
		return next;
	}

	public Async Wait(Func<bool> condition)
	{
		CheckRun();
		next = new WaitCondition(first, condition);
		return next;
	}

	public Async WaitOne(AsyncSemaphore semaphore, Func<bool> condition = null)
	{
		CheckRun();
		next = new WaitOne(first, semaphore, condition);
		return next;
	}

	public Async Repeat(Func<Async> async, int n)
	{
		CheckRun();
		next = new RepeatN(first, n, async);
		return next;
	}

	/// <summary>
	/// Repeats without end, until the chain is disposed.
	/// </summary>
	public Async Repeat(Func<Async> async)
	{
		return Repeat(async, () => true);
	}

	public Async Repeat(Func<Async> async, Func<bool> @while)
	{
		CheckRun();
		next = new RepeatCondition(first, @while, async);
		return next;
	}

	protected virtual bool TryExec()
	{
		return true;
	}

	/// <summary>
	/// Returns true while a step is still pending, and false when disposed or after the last step
	/// completes, which also marks the object disposed. Example: for new Async().WaitFrames(1), the
	/// first call passes the head and the wait fails once; the second call completes the wait and
	/// returns false.
	/// </summary>
	public bool Update()
	{
		if (IsDisposed)
			return false;

		while(first.TryExec())
		{
			if (first is WaitOne)
				hasOwnedSemaphores = true;

			if (first.next != null)
			{
				first = first.next;
			}
			else
			{
				IsDisposed = true;
				return false;
			}
		}
		return true;
	}
	
	public void SetName(string name)
	{
		first.name = name;
	}

	public Async Run()
	{
		IsRunning = true;
		PlayerContext.S.Asyncs.Items.Add(this);
		return this;
	}
	
	/// <summary>
	/// Steps the chain once at the call and registers it only if a step is still pending, so a
	/// chain that completes at once is never added.
	/// </summary>
	public Async RunImmediate()
	{
		IsRunning = true;
		if (Update())
			PlayerContext.S.Asyncs.Items.Add(this);
		
		return this;
	}

	public void Dispose()
	{
		if (hasOwnedSemaphores)
		{
			Log.PrintWarning("You can't cancel async operation that owned semaphores");
			return;
		}

		IsDisposed = true;
	}
}

/// <summary>
/// A WaitOne step proceeds only while Count is nonzero and takes one with Own; Own and Release only
/// warn when Count leaves the 0..1 range.
/// </summary>
public class AsyncSemaphore
{
	public string Name;
	public int Count;

	public AsyncSemaphore(string name, int initialCount)
	{
		Count = initialCount;
		Name = name;
	}
	
	public void Own()
	{
		Count--;
		if ( Count < 0)
		{
			Log.PrintWarning("Semaphore below 0 - shoudn't be!");
		}
		Log.Info(Log.Subsystems.Interface, "Semaphore owned: " + Name + ", count: " + Count);
	}
	
	public void Release()
	{
		Count++;
		if (Count > 1)
		{
			Log.PrintWarning("Semaphore exceeded 1 - shoudn't be!");
		}
		
		Log.Info(Log.Subsystems.Interface, "Semaphore released: " + Name + ", count: " + Count);
	}
}

namespace Asyncs
{
	/// <summary>
	/// The first inner chain is built in the constructor. When a chain finishes or is disposed, the
	/// condition decides whether to build another, which first runs on the next Update because
	/// TryExec returns false after building it.
	/// </summary>
	public class RepeatCondition : Async
	{
		Func<Async> factory;
		Func<bool> condition;
		Async current;

		public RepeatCondition(Async first, Func<bool> condition, Func<Async> async)
			: base(first)
		{
			this.condition = condition;
			factory = async;
			current = async();
		}

		protected override bool TryExec()
		{
			if (!current.Update())
			{
				if (condition())
					current = factory();
				else
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Example: n = 3 runs three chains, the first built in the constructor; an n of 1 or less
	/// still runs one.
	/// </summary>
	public class RepeatN: Async
	{
		Func<Async> factory;
		Async current;
		int n;

		public RepeatN(Async first, int n, Func<Async> async)
			: base(first)
		{
			this.n = n;
			factory = async;
			current = async();
		}

		protected override bool TryExec()
		{
			if (!current.Update())
			{
				n--;
				if (n > 0)
					current = factory();
				else
					return true;
			}

			return false;
		}
	}


	class WaitCondition : Async
	{
		Func<bool> condition;
		public WaitCondition(Async first, Func<bool> condition) : base(first) 
		{
			this.condition = condition;
		}

		protected override bool TryExec()
		{
			return condition();
		}
	}

	class WaitFrames : Async
	{
		int left;
		int delay;

		public WaitFrames(Async first, int delay) : base(first) { left = this.delay = delay; }

		/// <summary>
		/// Succeeds on the call after delay failed ones: with 2 it fails twice and succeeds on the
		/// third.
		/// </summary>
		protected override bool TryExec()
		{
			return left-- == 0;
		}
	}

	class WaitGameTime : Async
	{
		float ?releaseTime = null;
		float delay;

		public WaitGameTime(Async first, float delay) : base(first) { this.delay = delay; }

		/// <summary>
		/// The release time is fixed when this step first runs, not when it is built, and uses
		/// SpaceTime.time, so paused time does not count.
		/// </summary>
		protected override bool TryExec()
		{
			if (releaseTime == null)
			{
				releaseTime = SpaceTime.time + delay;
			}

			return releaseTime != null && SpaceTime.time >= releaseTime.Value;
		}
	}

	class WaitOne : Async
	{
		Func<bool> condition;
		AsyncSemaphore semaphore;
		public WaitOne(Async first, AsyncSemaphore semaphore, Func<bool> condition) : base(first)
		{
			this.semaphore = semaphore;
			this.condition = condition;
		}

		/// <summary>
		/// Waits while the count is zero or the optional condition is false, then owns one count,
		/// which this step never releases.
		/// </summary>
		protected override bool TryExec()
		{
			if ((semaphore.Count == 0)
				|| (condition != null && !condition()))
				return false;

			semaphore.Own();
			return true;
		}
	}

	class WaitTime : Async
	{
		DateTime? releaseTime = null;
		float delay;

		public WaitTime(Async first, float delay) : base(first) { this.delay = delay; }
		
		/// <summary>
		/// Counts wall-clock UTC seconds from the first call, so pauses and time scale do not
		/// affect it.
		/// </summary>
		protected override bool TryExec()
		{
			if (releaseTime == null)
			{
				releaseTime = DateTime.UtcNow.AddSeconds(delay);
			}

			return releaseTime != null && DateTime.UtcNow >= releaseTime.Value;
		}
	}
}
