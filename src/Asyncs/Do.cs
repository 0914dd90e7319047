/*
 * Wraps an action as an Async step; TryExec runs it and reports completion with true.
 */
using System;

namespace Asyncs
{
	public class Do : Async
	{
		private Action action;

		public Do(Async first, Action action) : base(first)
		{
			this.action = action;
		}

		protected override bool TryExec()
		{
			try
			{
				// Exceptions from the action propagate to the caller instead of returning false.
				this.action();
				return true;
			}
			catch
			{
				throw;
			}
		}
	}
}
