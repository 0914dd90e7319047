/*
 * Attribute that tags a property as a stat with a code string, a default value (0 unless given)
 * and a calculated flag; it applies at most once per property and is inherited by overrides.
 */
using System;

namespace Items
{
	[ AttributeUsage( AttributeTargets.Property, Inherited = true, AllowMultiple = false ) ]
	internal sealed class StatAttribute : Attribute
	{
		private readonly string	code;
		private readonly bool	isCalc;
		private readonly float	defaultValue;

		public StatAttribute(string code, float defaultValue = 0, bool isCalculated = false )
		{
			this.code = code;
			this.isCalc = isCalculated;
            this.defaultValue = defaultValue;
        }

		public string Code
		{
			get { return code; }
		}

		public bool IsCalculated
		{
			get { return isCalc; }
		}

		public float DefaultValue
		{
			get { return defaultValue; }
		}
	}
}
