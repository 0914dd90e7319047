namespace Conditions
{
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Compares how often one container template was opened against Amount.
	/// </summary>
	class OpenedContainersCondition : NumberConditionInt
	{
		private int _templateId;

		public OpenedContainersCondition(JToken t)
		{
			_templateId = t["window.containers.number.1"]["id"].Value<int>();
			Amount = t["input.number.1"].Value<int>();
		}

		protected override int GetValue(object context)
		{
			return PlayerContext.S.Stats.GetContainerOpenCount(_templateId);
		}
	}
}
