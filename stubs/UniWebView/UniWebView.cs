// Stands in for the UniWebView plug-in's web view component, which WebViewObject (used by the Twitter
// login) drives. There is no web view on this platform: a load ends at once in failure, nothing is
// shown, and no script runs.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);

    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);

    public event LoadCompleteDelegate OnLoadComplete;

    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;

    public string url;

    public UniWebViewEdgeInsets insets;

    /// <summary>
    /// The page last asked for.
    /// </summary>
    public string currentUrl
    {
        get { return url; }
    }

    public void Load()
    {
        if (OnLoadComplete != null)
        {
            OnLoadComplete(this, false, "web view is not supported on this platform");
        }
    }

    public void Show()
    {
    }

    public void Hide()
    {
    }

    public void EvaluatingJavaScript(string javaScript)
    {
    }
}
