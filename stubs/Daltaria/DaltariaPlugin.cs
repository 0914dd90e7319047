// Stands in for the Daltaria partner plug-in (its offer popup, player level and support id) that
// PlayerContext and SocialStats call. The popup does not exist on this platform: Show opens nothing,
// so no event is ever raised, and the other calls are not recorded.
using System;

public static class DaltariaPlugin
{
    public delegate void RunnableDelegate();

    public class Event
    {
        public enum Type
        {
            PopupClosed
        }

        public Type type;
    }

    public static event Action<Event> DaltariaEvent;

    /// <summary>
    /// Runs the work at once: there is no Java thread to hand it over from.
    /// </summary>
    public static void RunOnMainThread(RunnableDelegate runnable)
    {
        runnable();
    }

    public static void Show(int page)
    {
    }

    public static void SetPlayerLevel(int level)
    {
    }

    public static void SetSupportID(string id)
    {
    }

    public static void SetAllowMessages(bool allow)
    {
    }

    public static void Pause()
    {
    }

    public static void Resume()
    {
    }
}
