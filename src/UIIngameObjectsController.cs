/*
 * Static helpers that copy a Ship's hit points or energy into one of several progress-bar types,
 * with one overload for each bar type.
 */
using UnityEngine;

/// <summary>
/// Provides functions to get ingame object instances to add information onto.
/// </summary>
public static class UIIngameObjectsController
{
	public static void UpdateAllPositions()
	{
	}

	/// <summary>
	/// Every overload returns without doing anything when the bar is null. When the ship is null it
	/// sets min, max and value to zero, so the bar reads empty.
	/// </summary>
	public static void UpdateShipInfo(Ship target, UISlicedProgressBar Health)
	{
		if (Health == null)
		{
			return;
		}

		if (target != null)
		{
			Health.MinValue = 0;
			Health.MaxValue = target.MaxHP;
			Health.Value = target.HP;
		}
		else
		{
			Health.MinValue = 0;
			Health.MaxValue = 0;
			Health.Value = 0;
		}
	}

	public static void UpdateShipInfo(Ship target, UICustomProgressBar Health)
	{
		if (Health == null)
		{
			return;
		}

		if (target != null)
		{
			Health.MinValue = 0;
			Health.MaxValue = target.MaxHP;
			Health.Value = target.HP;
		}
		else
		{
			Health.MinValue = 0;
			Health.MaxValue = 0;
			Health.Value = 0;
		}
	}

	public static void UpdateShipInfo(Ship target, UICellularProgressBar Health)
	{
		if (Health == null)
		{
			return;
		}

		if (target != null)
		{
			Health.MinValue = 0;
			Health.MaxValue = target.MaxHP;
			Health.Value = target.HP;
		}
		else
		{
			Health.MinValue = 0;
			Health.MaxValue = 0;
			Health.Value = 0;
		}
	}

	public static void UpdateShipEnergy(Ship target, UISlicedProgressBar Energy)
	{
		if (Energy == null)
		{
			return;
		}

		if (target != null)
		{
			Energy.MinValue = 0;
			Energy.MaxValue = target.Context.MaxEnergy;
			// Only the current energy is floored, so 37.8 out of a maximum of 50 displays as 37
			// against a maximum of 50.
			Energy.Value = Mathf.Floor(target.Context.Energy);
		}
		else
		{
			Energy.MinValue = 0;
			Energy.MaxValue = 0;
			Energy.Value = 0;
		}
	}

	public static void UpdateShipEnergy(Ship target, UICustomProgressBar Energy)
	{
		if (Energy == null)
		{
			return;
		}

		if (target != null)
		{
			Energy.MinValue = 0;
			Energy.MaxValue = target.Context.MaxEnergy;
			Energy.Value = Mathf.Floor(target.Context.Energy);
		}
		else
		{
			Energy.MinValue = 0;
			Energy.MaxValue = 0;
			Energy.Value = 0;
		}
	}
}
