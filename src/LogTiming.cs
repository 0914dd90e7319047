/*
 * Disposable holding a name and a Stopwatch, usable in a using block.
 */
using UnityEngine;
using System;
using System.Diagnostics;


internal class LogTiming : IDisposable
{
	private string name;
	private Stopwatch sw;
	
	public LogTiming(string name)
	{
	}
	
	public void Dispose()
	{
	}
}
