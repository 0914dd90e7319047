/*
 * Gives typed access to a LazyLoader holding ContractGenerationInfo objects, casting every value
 * read or enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Data {
	public class LazyLoaderGeneratedEvents {
		private LazyLoader loader;

		public LazyLoaderGeneratedEvents(LazyLoader loader) {
			this.loader = loader;
		}
		
		public IEnumerable<ContractGenerationInfo> Loaded {
			get { return loader.Loaded.Cast<ContractGenerationInfo>(); }
		}

		public ContractGenerationInfo this[int i] {
			get {
				return (ContractGenerationInfo)loader[i];
			}
		}
		public void Add(int key, ContractGenerationInfo val) {
			// Goes straight into the loader's cache, so it throws on a key that is already loaded.
			loader.Add(key, val);
		}

		public void Remove(int key) {
			loader.Remove(key);
		}
	}
}
