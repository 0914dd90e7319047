/*
 * Passes at random with a configured percentage chance; for example 25 becomes 0.25, so about one
 * evaluation in four passes.
 */
using System;

namespace Conditions
{
	using Newtonsoft.Json.Linq;
	using UnityEngine;

	class ProbabilityCondition : Condition
	{
		private float probability;

		public ProbabilityCondition(JToken t)
		{
			probability = (float)t["input.number.1"] * 0.01f;
		}

		public override bool Evaluate(object context)
		{
			return UnityEngine.Random.value < probability;
		}
	}
}
