/*
 * Implements ILogger by prefixing each message with "Pvp>>>" and its level, then writing it
 * through Log.Info with the same flags; SyncLog receives the same text but has an empty body.
 */
using netshared;

namespace Pvp {
	public class PvpLogger : ILogger {
		public void Error(object msg) {
			// A null msg throws NullReferenceException from ToString.
			string msgStr = "Pvp>>> ERROR: "+msg.ToString();
			Log.Info(msgStr, false, true);
			SyncLog(msgStr);
		}

		public void Info(object msg) {
			string msgStr = "Pvp>>> INFO: "+msg.ToString();
			Log.Info(msgStr, false, true);
			SyncLog(msgStr);
		}

		public void Debug(object msg) {
			string msgStr = "Pvp>>> DEBUG: "+msg.ToString();
			Log.Info(msgStr, false, true);
			SyncLog(msgStr);
		}

		public void Warn(object msg) {
			string msgStr = "Pvp>>> WARN: "+msg.ToString();
			Log.Info(msgStr, false, true);
			SyncLog(msgStr);
		}

		public void SyncLog(string s){}
	}
}
