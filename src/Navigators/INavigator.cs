/*
 * Contract for a navigator that has an active flag, a priority, a roll value and a Move step
 * taking a float dt.
 */
using UnityEngine;

namespace Navigators
{
	public interface INavigator
	{
		bool IsActive { get; }
		int Priority { get; }
		void Move(float dt);
		float Roll { get; }
	}
}
