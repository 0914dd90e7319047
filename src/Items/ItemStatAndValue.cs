namespace Items
{
	/// <summary>
	/// Tooltip wants to show stats including values. This class describes stat, except that value is added.
	/// </summary>
	public class ItemStatAndValue
	{
		#region Properties
		public ItemStat Stat { get; private set; }
		public object Value { get; private set; }
		#endregion

		/// <summary>
		/// Value is an untyped box, a float or RandomRange as expected by ItemStat.CompareValues.
		/// </summary>
		public ItemStatAndValue(ItemStat stat, object val)
		{
			this.Stat = stat;
			this.Value = val;
		}		
	}
}
