/*
 * Wraps one lazily created webview component and forwards its load and script results to plain
 * callbacks. Instance creates a GameObject kept across scene loads on first use; Start attaches
 * the webview and subscribes the handlers, after which LoadURL, EvaluateJS and SetInvisible can
 * work. A successful load shows the view and reports the page URL to onSuccess, a failed one
 * reports to onFailure, and script results go to onEvaluation.
 */
using UnityEngine;
using System;

public class WebViewObject : MonoBehaviour
{
#region Variables
    private UniWebView _webView;
    private static WebViewObject _instance = null;
    public static WebViewObject Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject obj = new GameObject("WebViewObject");
                GameObject.DontDestroyOnLoad(obj);
                _instance = obj.AddComponent<WebViewObject>();
            }
            return _instance;
        }
    }

    public Action<string, string> onEvaluation;
    public Action<string> onFailure;
    public Action<string> onSuccess;
#endregion

#region Unity methods
    void Start()
    {
        // Handlers are subscribed only when the component is added here, not when one was already
        // on the object.
        _webView = GetComponent<UniWebView>();
        if (_webView == null)
        {
            _webView = gameObject.AddComponent<UniWebView>();
            _webView.OnLoadComplete += OnLoadComplete;
            _webView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;
        }
        // Margins of a twentieth of the screen on each side, e.g. 54 and 96 pixels on a 1080x1920
        // screen.
        int horz = Screen.width / 20;
        int vert = Screen.height / 20;
        _webView.insets = new UniWebViewEdgeInsets(vert, horz, vert, horz);
    }

    public void Init()
    {
    }

    void OnDestroy()
    {
    }

    // Call this function to reset the view and make it invisible
    public void SetInvisible()
    {
        _webView.Hide();
    }

    // Call this function to load the specified URL
    public void LoadURL(string url)
    {
        _webView.url = url;
        _webView.Load();
    }

    public void EvaluateJS(string js)
    {
        _webView.EvaluatingJavaScript(js);
    }

    // Handle the app being paused
    public void OnApplicationPause(bool pause)
    {
        // The null check covers a pause that arrives before Start has created the view.
        if (pause && _webView != null)
        {
            _webView.Hide();
        }
    }
#endregion

#region Event Handlers
    void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
    {
        if (success)
        {
	    	webView.Show();
            if (onSuccess != null)
            {
                onSuccess(webView.currentUrl);
            }
        }
        else
        {
            Log.PrintError("Something wrong in webview loading: " + errorMessage);
            if (onFailure != null)
            {
                onFailure(webView.currentUrl);
            }
        }
    }

    void OnEvalJavaScriptFinished(UniWebView webView, string result)
    {
        if (onEvaluation != null)
        {
            onEvaluation(webView.currentUrl, result);
        }
    }
#endregion
}
