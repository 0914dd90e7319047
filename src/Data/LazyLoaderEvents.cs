/*
 * Gives typed access to a LazyLoader holding GameEventStaticInfo objects, casting each value it
 * returns or enumerates.
 */
using System.Collections.Generic;
using System.Linq;

namespace Data {
	public class LazyLoaderEvents {
		private LazyLoader loader;

		public LazyLoaderEvents(LazyLoader loader) {
			this.loader = loader;
		}

		public IEnumerable<GameEventStaticInfo> Loaded {
			// Cast throws while enumerating if the loader holds an object of another type.
			get { return loader.Loaded.Cast<GameEventStaticInfo>(); }
		}

		public GameEventStaticInfo this[int i] {
			get {
				return (GameEventStaticInfo)loader[i];
			}
		}
		
		public void Add(int key, GameEventStaticInfo val) {
			loader.Add(key, val);
		}

		public void Remove(int key) {
			loader.Remove(key);
		}
	}
}
