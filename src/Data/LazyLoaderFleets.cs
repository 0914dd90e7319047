/*
 * Gives typed access to a LazyLoader holding FleetStaticInfo objects, casting each value read or
 * enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Data {
	public class LazyLoaderFleets {
		private LazyLoader loader;

		public LazyLoaderFleets(LazyLoader loader) {
			this.loader = loader;
		}

		public IEnumerable<FleetStaticInfo> Loaded {
			get { return loader.Loaded.Cast<FleetStaticInfo>(); }
		}

		public FleetStaticInfo this[int i] {
			get {
				// A missing key comes back as null from the loader, which this cast keeps as null.
				return (FleetStaticInfo)loader[i];
			}
		}
		public void Add(int key, FleetStaticInfo val) {
			loader.Add(key, val);
		}

		public void Remove(int key) {
			loader.Remove(key);
		}
	}
}
