// Stands in for the Facebook plug-in (login, posts, photo, app events) that SocialStats, PvpManager,
// ScreenShotWindow and WServerThread call through FacebookPlugin.S. Facebook is not supported on this
// platform: a login or post ends in failure at once, no photo or profile comes back, and app events
// are not recorded.
using System;
using Facebook;

public class FacebookPlugin
{
    /// <summary>
    /// A login or post not finished yet, which is also the state before the first one.
    /// </summary>
    public const int sLoginProgress = 0;
    public const int sLoginSucceed = 1;
    public const int sLoginError = 2;
    public const int sPostProgress = 0;
    public const int sPostSucceed = 1;
    private const int sPostError = 2;

    public static readonly FacebookPlugin S = new FacebookPlugin();

    public int LoginState { get; private set; }

    public int PostState { get; private set; }

    public bool IsPlatformSupported()
    {
        return false;
    }

    public void Login()
    {
        LoginState = sLoginError;
    }

    public void PostOpenGraphAction(string actionUrl, string objectUrl, string objectName)
    {
        PostState = sPostError;
    }

    public void PostScreenshot(string path)
    {
        PostState = sPostError;
    }

    public void PublishInstall(FacebookDelegate callback)
    {
        callback(new FBResult(string.Empty, "Facebook is not supported on this platform"));
    }

    public void RequestMe()
    {
    }

    public bool IsMeReady()
    {
        return true;
    }

    /// <summary>
    /// The profile JSON; there is none.
    /// </summary>
    public string GetMe()
    {
        return null;
    }

    /// <summary>
    /// Hands back the player's photo; there is none, so the callback gets null.
    /// </summary>
    public void RequestPhoto(Action<byte[]> callback)
    {
        callback(null);
    }

    public void LogEventLevel(int level)
    {
    }

    public void LogEventTutorial()
    {
    }

    public void LogEventPurchase(float price, string currencyCode, string productID, string contentType, int quantity)
    {
    }
}
