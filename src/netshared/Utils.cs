/*
 * Small shared helpers: squaring for float and int, and a bounded thread join that logs and aborts
 * a thread still running after the timeout.
 */
using System;
using System.Threading;

namespace netshared {
  public static class Utils {
    public static float Pow2(float x) {
      return x * x;
    }

    /// <summary>
    /// Exact only for inputs from -46340 to 46340; 46341 squared passes Int32.MaxValue.
    /// </summary>
    public static Int32 Pow2(int x) {
      return x * x;
    }

    public static void JoinThread(Thread thread, int timeout, ILogger log) {
      if(thread == null) {
        return;
      }
      try {
        // Waits up to timeout milliseconds; any exception along the way goes only to the log,
        // never to the caller.
        thread.Join(timeout);
        if(thread.IsAlive) {
          try {
            log.Error("cannot stop " + thread.Name + ". abort");
            thread.Abort();
          } catch(Exception ex) {
            log.Error(ex);
          }
        }
      } catch(Exception ex) {
        log.Error(ex);
      }
    }
  }
}
