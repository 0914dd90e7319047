using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Items
{
	/// <summary>
	/// Describes single stat of the consumable or an equipment, for example armor or damage.
	/// </summary>
	public class ItemStat
	{
		//--Properties--
		#region Properties

		/// <summary>
		/// Code of the stat (for example 'damage').
		/// </summary>
		public string Code { get; private set; }

		/// <summary>
		/// Stat group - primary, secondary or systems.
		/// </summary>
		public Group StatGroup { get; private set; }

		/// <summary>
		/// How to compare values of this stat.
		/// </summary>
		public ComparisonType StatComparisonType { get; private set; }

		/// <summary>
		/// Minimal value. Can be 0 or negative.
		/// </summary>
		public float Min { get; private set; }

		/// <summary>
		/// Maximum value. If value is unlimited - the value is float.MaxValue.
		/// </summary>
		public float Max { get; private set; }
		
		/// <summary>
		/// Used to calculate ship awesomness.
		/// </summary>
		public float AwesomenessMod { get; private set; }

		/// <summary>
		/// Should this stat participate in the awesomness calculation.
		/// </summary>
		public bool AwesomenessConsider { get; private set; }

		/// <summary>
		/// Tooltip name of the stat.
		/// </summary>
		public string TooltipName { get; private set; }

		/// <summary>
		/// Tooltip format. {0} - first value. {1} - bonus, etc.
		/// </summary>
		public string TooltipFormat { get; private set; }

		/// <summary>
		/// Stat description.
		/// </summary>
		public string Description{ get; private set; }

		/// <summary>
		/// Is this stat comparable. If no - we do not see "better" "not better" values for this stat.
		/// </summary>
		public bool IsComparable { get; private set; }

		#endregion
		//--Methods--
		#region Methods

		/// <summary>
		/// Compares values of that stat with the value of the given stat.
		/// Result: 1 - new value is better or no old value. 0 - values are the same. -1 - old value is better.
		/// </summary>
		public int CompareValues(object v1, object v2)
		{
			// Both arguments must be the same kind: a RandomRange pair compares by average,
			// anything else is unboxed as float, so a boxed int or double here throws
			// InvalidCastException.
			float val1, val2;
			if (v1 is RandomRange)
			{
				val1 = ((RandomRange)v1).Average;
				val2 = ((RandomRange)v2).Average;
			}
			else
			{
				val1 = (float)v1;
				val2 = (float)v2;
			}
			if (StatComparisonType == ComparisonType.LessBetter)
			{
				// Negating flips the sign, so for LessBetter stats a smaller new value yields 1;
				// e.g. 3 vs 5 gives -(-1) = 1.
				return -val1.CompareTo(val2);
			}
			else
			{
				return val1.CompareTo(val2);
			}
		}

		//-----Nested classes------
		/// <summary>
		/// Used to form the tooltip correctly.
		/// </summary>
		public class TooltipComparer : IComparer<ItemStat>
		{
			ItemTypeInfo typeInfo;

			// These codes always sort after everything else; among themselves they follow
			// TooltipStatsOrder like the rest.
			static readonly string[] LastCodes = { "itemDurability", "lifeTime", "shieldIgnore", "energyCapacity" };

			public TooltipComparer(ItemTypeInfo typeInfo)
			{
				this.typeInfo = typeInfo;
			}

			public int Compare(ItemStat x, ItemStat y)
			{
				bool xLast = System.Array.IndexOf(LastCodes, x.Code) >= 0;
				bool yLast = System.Array.IndexOf(LastCodes, y.Code) >= 0;
				if (xLast != yLast)
				{
					return xLast ? 1 : -1;
				}
				else
				{
					// Codes missing from TooltipStatsOrder get index -1 and sort first;
					// TooltipStatsOrder must be non-null here or this throws.
					return typeInfo.TooltipStatsOrder.IndexOf(x.Code).CompareTo(typeInfo.TooltipStatsOrder.IndexOf(y.Code));
				}
			}

		} //tooltip sortest

		//----Constructor---------
		public ItemStat(string code)
		{
			Code = code;
		}

		public ItemStat(JToken t)
		{
			//--Various properties--
			TooltipName = t["locName"].ValueDefaultIfNull<string>();		
			TooltipFormat = t["locString"].ValueDefaultIfNull<string>();
			Description = t["description"].ValueDefaultIfNull<string>();
			IsComparable = t["compare"].ValueDefaultIfNull<bool>();
			// "code" is the only required key; a missing one makes this throw, while other absent
			// keys fall back to defaults.
			Code = t["code"].Value <string>();
			string group = t["group"].ValueDefaultIfNull<string>();
			// An unknown or missing group leaves StatGroup at its default, Primary.
			switch(group)
			{
				case "base":
					StatGroup = Group.Primary;
					break;
				case "bonus":
					StatGroup = Group.Secondary;
					break;
				case "systems":
					StatGroup = Group.System;
					break;
			}
			//--Min-Max--
			Min = 0;
			if (t["min"] != null)
			{
				Min = t["min"].Value<float>();
			}
			// No "max" key means the stat is unbounded.
			Max = float.MaxValue;
			if (t["max"] != null)
			{
				Max = t["max"].Value<float>();
			}

			//--Awesomeness--
			AwesomenessConsider = t["calculate"].ValueDefaultIfNull<bool>();
			AwesomenessMod = t["statMod"].ValueDefaultIfNull<float>();

			StatComparisonType = ComparisonType.MoreBetter;
			// Only an explicit true for "revers" makes lower values better; false or absent keeps
			// MoreBetter.
			if (t["revers"] != null)
			{
				if (t["revers"].Value<bool>() == true)
				{
					StatComparisonType = ComparisonType.LessBetter;
				}
			}
		}
		#endregion

		//--ENUM's--
		public enum Group
		{
			/// <summary>
			/// Main stats.
			/// </summary>
			Primary,
			/// <summary>
			/// For example resource collecting bonus.
			/// </summary>
			Secondary,
			/// <summary>
			/// If stat does not apply to ship, but describes behaviour of a system,
			/// for example stat describing what system must do with a consumable.
			/// </summary>
			System
		}

		public enum ComparisonType
		{
			MoreBetter,
			LessBetter
		}
	}
}
