/*
 * Writes timestamped lines to profile.txt in the directory from Useful.GetSavePath on a background
 * thread. Log stamps a message, queues it under a mutex and signals an event. Run wakes on that
 * event, drains the queue, and writes and flushes each line. Dispose stops the loop, wakes the
 * thread, waits up to a second for it and then closes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Analysis {
	public class ProfileLog : IDisposable
	{
	    public ProfileLog(string fileName)
	    {
	        var path = Useful.GetSavePath();
	        var filePath = Path.Combine(path, "profile.txt");
	        _out = File.CreateText(filePath);
	
	        _thread = new Thread(Run);
	        _thread.IsBackground = true;
	        _thread.Start();
	    }

        public void Log(string msg) {
            if (_stop) {
                return;
            }
		    // The millisecond is appended on its own after the culture-formatted DateTime text.
		    msg = DateTime.Now + "." + DateTime.Now.Millisecond + ": " + msg;
		    _lock.WaitOne();
		    try {
			    _messages.Enqueue(msg);
			    _event.Set();
		    } finally {
			    _lock.ReleaseMutex();
		    }
		}

	    private void Run()
	    {
	        while (!_stop)
	        {
	            _event.WaitOne();
	            while (true)
	            {
	                string msg = null;
	                _lock.WaitOne();
	                try
	                {
	                    if (_messages.Count > 0)
	                    {
	                        msg = _messages.Dequeue();
	                    }
	                    else
	                    {
	                        // The reset happens while the mutex is still held. Log also holds the
	                        // mutex to enqueue and Set, so it cannot slip a message in between the
	                        // empty check and the Reset, and no wakeup is lost.
	                        _event.Reset();
	                        break;
	                    }
	                }
	                finally
	                {
	                    _lock.ReleaseMutex();
	                }

	                // The mutex is already released here, so Log callers never wait on file
	                // writes.
	                LogImpl(msg);
					// Once a stop is seen, any lines still in the queue are dropped.
					if (_stop) {
						break;
					}
	            }
	        }
	    }

	    private void LogImpl(string msg)
	    {
	        _out.WriteLine(msg);
	        _out.Flush();
	    }

	    public void Dispose()
	    {
	        _stop = true;
	        _event.Set();
	        _thread.Join(1000);
	        _out.Dispose();
	    }

	    public void Close()
	    {
	        Dispose();
	    }

	    private Queue<string> _messages = new Queue<string>();
	    private Mutex _lock = new Mutex();
	    private ManualResetEvent _event = new ManualResetEvent(false);
	    private TextWriter _out;
	    private Thread _thread;
	    private volatile bool _stop;
	}
}
