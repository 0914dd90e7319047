/*
 * Times nested named code sections using a static stack of start timestamps, and sends one line
 * per finished section to a ProfileLog created on first use. BeginProf and EndProf must pair in
 * last-in-first-out order with the same class and function names, and EndProf throws when the
 * popped entry does not match. The time between the end of one outermost section and the start of
 * the next is logged under the name UnityEngine. The Start, Update, Awake and OnDestroy helpers
 * and the ProfSection struct are shorthand for the same pair.
 */
using System;
using System.Collections.Generic;

namespace Analysis {
	class Profiling
	{
	    private static Stack<ProfEntry> _profStack = new Stack<ProfEntry>();

	    private static ProfileLog _profLog;

	    private static ProfileLog ProfLog
	    {
	        get
	        {
	            if (_profLog == null)
	                _profLog = new ProfileLog("profile.txt");
	            return _profLog;
	        }
	    }
	    
	    /// <summary>
	    /// Stopwatch timestamp of the moment the stack last became empty. It stays zero until the
	    /// first outermost section ends, which suppresses the gap line before that section.
	    /// </summary>
	    private static long _profLastEmptyStackTimeStamp;
	    /// <summary>
	    /// Running sum, in Stopwatch ticks, of outermost section times plus the gaps between them.
	    /// </summary>
	    private static long _profAllTime;
	    /// <summary>
	    /// Sequence number prefixed to every log line as line_N.
	    /// </summary>
	    private static long _lineId;

	    internal static string PrintProfStack()
	    {
	        string s = string.Empty;
	        // A Stack enumerates from the most recently pushed entry down to the outermost one.
	        foreach (var entry in _profStack)
	        {
	            s += entry.name + Environment.NewLine;
	        }
	        return s;
	    }

	    public static void BeginProf(string className, string funcName)
	    {
	        long beginTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
	        if (_profStack.Count == 0 && _profLastEmptyStackTimeStamp != 0)
	        {
	            long emptyWaitTime = System.Diagnostics.Stopwatch.GetTimestamp() - _profLastEmptyStackTimeStamp;
	            _profAllTime += emptyWaitTime;

	            var waitLogLine = String.Format("line_{0} {1} {2:0.0000000} 0", _lineId++, "UnityEngine", (double)emptyWaitTime / System.Diagnostics.Stopwatch.Frequency);
	            ProfLog.Log(waitLogLine);
	        }

	        var entry = new ProfEntry();
	        entry.name = className + "." + funcName;
	        entry.sampleTimestamp = beginTimestamp;
	        _profStack.Push(entry);
	    }

	    public static void EndProf(string className, string funcName)
	    {
	        // Pop throws if no section is open.
	        var entry = _profStack.Pop();
	        if (@entry.name != className + "." + funcName)
	        {
	            Log.Error("something wrong in profiling " + className + "." + funcName + ", " + PrintProfStack());
	            throw new Exception("something wrong in profiling " + className + "." + funcName + ", " + PrintProfStack());
	        }
	        long endTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
	        long elapsedTicks = endTimestamp - @entry.sampleTimestamp;
			float elapsedSeconds = (float)((double)elapsedTicks / System.Diagnostics.Stopwatch.Frequency);
	        // Outermost sections report their time in the first column and nested ones in the
	        // second. For example, with a Frequency of 10,000,000 and 25,000 elapsed ticks, an
	        // outermost section logs 0.0025000, 0.0000000.
	        float inclusive = (_profStack.Count == 0 ? elapsedSeconds : 0);
	        float exclusive = (_profStack.Count == 0 ? 0 : elapsedSeconds);
			var logLine = String.Format("line_{0} {1} {2:0.0000000}, {3:0.0000000}", _lineId++, @entry.name, inclusive, exclusive);
			ProfLog.Log(logLine);
            if (_profStack.Count == 0) {
				_profAllTime += elapsedTicks;
				_profLastEmptyStackTimeStamp = endTimestamp;
			}
	    }

		internal static void BeginProfStart(string name)
	    {
	        BeginProf(name, "Start");
	    }

	    internal static void EndProfStart(string name)
	    {
	        EndProf(name, "Start");
	    }

		internal static void BeginProfUpdate(string name)
	    {
	        BeginProf(name, "Update");
	    }


	    internal static void EndProfUpdate(string name)
	    {
	        EndProf(name, "Update");
	    }

		internal static void BeginProfAwake(string name)
	    {
	        BeginProf(name, "Awake");
	    }

	    internal static void EndProfAwake(string name)
	    {
	        EndProf(name, "Awake");
	    }

	    internal static void BeginProfDestroy(string name)
	    {
	        BeginProf(name, "OnDestroy");
	    }

	    internal static void EndProfDestroy(string name)
	    {
	        EndProf(name, "OnDestroy");
	    }

	    /// <summary>
	    /// Lets a section be timed with a using block. Profile calls BeginProf, and disposing the
	    /// returned value calls EndProf with the same names.
	    /// </summary>
	    public struct ProfSection : IDisposable
	    {
	        public string ClassName;
	        public string FuncName;

	        public ProfSection(string className, string funcName)
	        {
	            ClassName = className;
	            FuncName = funcName;
	        }

	        public static ProfSection Profile(string className, string funcName)
	        {
	            Analysis.Profiling.BeginProf(className, funcName);
	            return new ProfSection(className, funcName);
	        }

	        public void Dispose()
	        {
	            Analysis.Profiling.EndProf(ClassName, FuncName);
	        }
	    }

	    public struct ProfEntry
	    {
	        public string name;
			public long sampleTimestamp;
	    }
    }
}
