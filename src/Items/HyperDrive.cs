using System.Linq;
using UnityEngine;

namespace Items {
	/// <summary>
	/// HyperDrive device gives the ability to jump from one solar system into another.
	/// </summary>
	public class HyperDrive : Item {
		/// <summary>
		/// Hyperdrive level, read from the hyperLevel stat.
		/// </summary>
		[Stat("hyperLevel")] public int HyperLevel { get; private set; }
	}
}
