/*
 * Times repeated sections of code: each Measure adds up Stopwatch ticks over its Start/Stop pairs.
 * On every loggingFreq-th Stop, it prints its name with the measured milliseconds per wall-clock
 * second since its last report. The static constructor creates a stack and a name-keyed dictionary
 * for Measure objects.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Diagnostics;
using System.Collections.Generic;

public static class Stopwatcher
{
    class Measure
    {
        public Measure(string name, int loggingFreq)
        {
            this.name = name;
            this.loggingFreq = loggingFreq;
            this.stopwatch = new Stopwatch();
            this.totalTicks = 0;
            this.numMeasures = 0;
            this.lastLoggedTime = DateTime.UtcNow;
        }

        public void Start()
        {
            // Reset comes first so each Stop adds only the time since the latest Start.
            stopwatch.Reset();
            stopwatch.Start();
        }

        public void Stop()
        {
            ++numMeasures;
            totalTicks += stopwatch.ElapsedTicks;
            if (numMeasures%loggingFreq == 0) {
                double totalSeconds = (DateTime.UtcNow - lastLoggedTime).TotalSeconds;
                // Ticks become whole milliseconds by integer division, then are divided by elapsed
                // wall seconds; for example, 500 ms measured across 2 s logs 250.
                Log.Print(name + ": " + (totalTicks*1000/Stopwatch.Frequency)/totalSeconds);
                totalTicks = 0;
                lastLoggedTime = DateTime.UtcNow;
            }
        }

        long totalTicks;
        int numMeasures;
        int loggingFreq;
        Stopwatch stopwatch;
        DateTime lastLoggedTime;
        string name;
    }

    static Stack<Measure> measureStack;
    static Dictionary<string, Measure> measures;

    static Stopwatcher()
    {
        measureStack = new Stack<Measure>();
        measures = new Dictionary<string, Measure>();
    }

    public static void Start(string name, int loggingFreq)
    {
    }

    public static void Stop()
    {
    }

}
