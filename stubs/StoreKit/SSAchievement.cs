// Stands in for the store plug-in's SSAchievement: one achievement's progress as SocialStats keeps
// (and saves) it, and how much of it Game Center has already been told.
using System;

public class SSAchievement
{
    public string ID;
    public int Max;
    public int Progress;
    public int ReportedProgress;

    /// <summary>
    /// The progress sent by the report under way; it counts as reported once that report succeeds.
    /// </summary>
    private int reportingProgress;

    public SSAchievement(string id, int max)
    {
        ID = id;
        Max = max;
    }

    public void AddProgress(int value)
    {
        Progress = Math.Min(Max, Progress + value);
    }

    public bool NeedReport()
    {
        return Progress != ReportedProgress;
    }

    public void TryReportProgress()
    {
        reportingProgress = Progress;
    }

    /// <summary>
    /// Percent complete, as the report sends it.
    /// </summary>
    public int GetProgress()
    {
        return Progress * 100 / Max;
    }

    public void Reported()
    {
        ReportedProgress = reportingProgress;
    }
}
