/*
 * Posts tweets, logging in first when needed through a PIN-based OAuth flow shown in a webview.
 * Init resets state, loads saved tokens and wires the webview callbacks; Tweet either posts at
 * once or starts Login. Login reuses saved tokens or runs DoLoginForm, which gets a request token,
 * opens the authorize page and polls until the callbacks supply a PIN or mark failure;
 * DoAcquireAccessToken then trades the PIN for tokens and saves them. The pending message is
 * shared state: whichever step completes login starts DoTweet when it is non-empty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;

public class TwitterPlugin : MonoBehaviour
{
#region Constants
    private const string twitterUrl0 = "https://api.twitter.com/1.1/statuses/update.json";
    private const string twitterUrl1 = "https://api.twitter.com/1.1/statuses/update.json?status=";
    /// <summary>
    /// Endpoint for posts with an image, sent as a multipart form.
    /// </summary>
    private const string twitterUrl2 = "https://api.twitter.com/1.1/statuses/update_with_media.json";
    private const string TWITTER_CONSUMER_KEY = "YOUR_TWITTER_CONSUMER_KEY";
    private const string TWITTER_CONSUMER_SECRET = "YOUR_TWITTER_CONSUMER_SECRET";
    public static readonly string URL_REQUEST_TOKEN = "https://api.twitter.com/oauth/request_token";
    public static readonly string URL_AUTHORIZE = "https://api.twitter.com/oauth/authorize?oauth_token=";
    public static readonly string URL_AUTHORIZE_OK = "https://api.twitter.com/oauth/authorize";
    public static readonly string URL_ACCESS_TOKEN = "https://api.twitter.com/oauth/access_token";
    public static readonly string URL_VERIFY_CREDS = "https://api.twitter.com/1.1/account/verify_credentials.json";

    /// <summary>
    /// JavaScript run on the authorize result page: returns the inner HTML of the element with id
    /// oauth_pin, or an empty string when there is no such element, which onEvaluation treats as
    /// failure.
    /// </summary>
    private string fetchPinEvaluation = "document.getElementById('oauth_pin')?document.getElementById('oauth_pin').innerHTML:''";

    public const int LOGIN_OK = 1;
    public const int LOGIN_FAILED = -1;
    #endregion
    
    /// <summary>
    /// Set in Start to the instance that started last, so other code reaches the plugin through it.
    /// </summary>
    public static TwitterPlugin S;

    // Public variables
    public int LoginState { get; set; }
    /// <summary>
    /// 0 while a post is pending, LOGIN_OK after a successful post, LOGIN_FAILED (-1) after a
    /// request error or a missing image file.
    /// </summary>
    public int PostState { get; set; }
    public string OAuthToken { get; set; }
    public string OAuthSecret { get; set; }
    public string UserID { get; set; }
    public string ScreenName { get; set; }
    public string RequestToken { get; set; }
    public string PIN { get; set; }
    public bool IsAuthInProgress { get; set; }
    public bool EscapePressed { get; set; }

    // Private variables
    private OAuth.Manager oauth;
    /// <summary>
    /// Pending tweet text; when non-empty, the login step that finishes posts it, and DoTweet
    /// clears it afterwards.
    /// </summary>
    private string message;
    /// <summary>
    /// Image path for the pending tweet; null selects a text-only post.
    /// </summary>
    private string imageFile;
    /// <summary>
    /// BlockInput value saved by Login and restored when the login form finishes or fails.
    /// </summary>
    private bool saveInput;

    static RemoteCertificateValidationCallback certificateValidationCallback = null;

    #region Unity Methods
    void Start()
    {
        S = this;
    }

    /// <summary>
    /// On Android, latches EscapePressed when Escape is held; DoLoginForm polls it to cancel, and
    /// Init, Tweet and Login clear it.
    /// </summary>
    void Update()
    {
        if (NativePlugin.IsAndroid())
        {
            if (EscapePressed == false && Input.GetKey(KeyCode.Escape))
            {
                EscapePressed = true;
            }
        }
    }
    #endregion

    #region Twitter functions
    /// <summary>
    /// True only on Android, iPhone and the macOS editor; Init, Tweet and Login return at once on
    /// other platforms.
    /// </summary>
    public bool IsPlatformSupported()
    {
        return (Application.platform == RuntimePlatform.Android || // Android, WebView
            Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXEditor);
    }

    /// <summary>
    /// Must run before Tweet or Login, since it creates the OAuth manager they sign with and hooks
    /// up the webview callbacks that drive the PIN step.
    /// </summary>
    public void Init()
    {
        if (!IsPlatformSupported()) return;

        LoginState = 0;
        PostState = 0;
        UserID = string.Empty;
        ScreenName = string.Empty;
        message = string.Empty;
        imageFile = string.Empty;
        EscapePressed = false;

        // Tokens are loaded before the OAuth manager is built so it starts with any saved token
        // and secret; with no file both stay empty.
        LoadTokens();

        oauth = new OAuth.Manager();
        oauth["consumer_key"] = TWITTER_CONSUMER_KEY;
        oauth["consumer_secret"] = TWITTER_CONSUMER_SECRET;
        oauth["token"] = OAuthToken;
        oauth["token_secret"] = OAuthSecret;

        // Accepts a server certificate only when the TLS check reported no policy errors; this
        // replaces the process-wide callback.
        ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)((e, sender, d, a) => a == SslPolicyErrors.None);

        WebViewObject.Instance.Init();
        // A failed page load hides the webview and sets LOGIN_FAILED, which ends the polling loop
        // in DoLoginForm.
        WebViewObject.Instance.onFailure = delegate (string url)
        {
            Log.Info(Log.Subsystems.SocialStats, "Closing Twitter in onFailure for " + url);

            // Reset
            WebViewObject.Instance.SetInvisible();
            LoginState = LOGIN_FAILED;
        };
        // After the user submits the authorize form the page lands on URL_AUTHORIZE_OK, and only
        // then is the PIN script run.
        WebViewObject.Instance.onSuccess = delegate (string url)
        {
            if (url == URL_AUTHORIZE_OK)
            {
                WebViewObject.Instance.EvaluateJS(fetchPinEvaluation);
            }
        };
        WebViewObject.Instance.onEvaluation = delegate (string url, string result)
        {
            if (url == URL_AUTHORIZE_OK)
            {
                if (result != string.Empty)
                {
                    // Keeps the first run of three or more digits, e.g. "Your PIN: 4815162"
                    // becomes "4815162"; setting PIN lets DoLoginForm leave its loop.
                    string pin = System.Text.RegularExpressions.Regex.Replace(result, @"(?s)[^0-9]*([0-9]{3,}).*", "$1").Trim();
                    WebViewObject.Instance.SetInvisible();
                    PIN = pin;
                }
                else
                {
                    // An empty result means the PIN element was absent, so the login is marked
                    // failed.
                    Log.Info(Log.Subsystems.SocialStats, "Closing Twitter in onEvaluation for " + url);
                    // Reset
                    WebViewObject.Instance.SetInvisible();
                    LoginState = LOGIN_FAILED;
                }
            }
        };
    }

    private void SaveTokens()
    {
        // Writes token, secret, user id and screen name as four newline-separated lines, e.g.
        // "t\ns\n42\nbob", the exact layout LoadTokens splits apart.
        string content = string.Format("{0}\n{1}\n{2}\n{3}", OAuthToken, OAuthSecret, UserID, ScreenName);

        string path = NativePlugin.GetDocumentsDirectory() + "twitter.tokens";
        try
        {
            File.WriteAllText(path, content);
        }
        catch (Exception e)
        {
            // A write failure is only logged; the tokens stay in memory for this session.
            Log.Print("TwitterPlugin: Error saving twitter tokens");
            return;
        }
    }

    private void LoadTokens()
    {
        // Cleared first so a missing or malformed file leaves all four empty, which Login reads as
        // no saved login.
        OAuthToken = string.Empty;
        OAuthSecret = string.Empty;
        UserID = string.Empty;
        ScreenName = string.Empty;
        string path = NativePlugin.GetDocumentsDirectory() + "twitter.tokens";
        try
        {
            string content = File.ReadAllText(path);
            string[] a = content.Split('\n');
            // Anything other than exactly four parts, such as an empty file that splits into one,
            // is treated as corrupted and ignored.
            if (a.Length != 4)
            {
                Log.Print("TwitterPlugin: Twitter tokens corrupted");
            }
            else
            {
                OAuthToken = a[0];
                OAuthSecret = a[1];
                UserID = a[2];
                ScreenName = a[3];
                Log.Print("TwitterPlugin: Loaded tokens for user " + UserID + ", name: " + ScreenName);
            }
        }
        catch (Exception e)
        {
            Log.Print("TwitterPlugin: Twitter tokens not loaded");
        }
    }

    /// <summary>
    /// Stores the message and image path, then posts if logged in or starts Login if the state is
    /// 0; after LOGIN_FAILED nothing happens until Login is called again.
    /// </summary>
    public void Tweet(string _message, string _imageFile = null)
    {
        if (!IsPlatformSupported()) return;

        PostState = 0;
        message = _message;
        imageFile = _imageFile;
        EscapePressed = false;

        if (LoginState == LOGIN_OK)
        {
            StartCoroutine("DoTweet");
        }
        else if (LoginState == 0)
        {
            Login();
        }

    }

    /// <summary>
    /// Signs each request with an OAuth Authorization header for POST and records the outcome in
    /// PostState.
    /// </summary>
    private IEnumerator DoTweet()
    {
        string url = imageFile == null ? twitterUrl1 + OAuth.Manager.UrlEncode(message) : twitterUrl2;
        if (imageFile != null)
        {
            // A missing image file fails the post without sending a request.
            if (!File.Exists(imageFile))
            {
                Log.Print("No file: " + imageFile);
                PostState = -1;
            }
            else
            {
                Log.Print("Image: " + imageFile);

                // Builds a multipart body with the status field and the image as media[], and
                // reuses the form's own headers so its content type is kept.
                WWWForm form = new WWWForm();
                form.AddField("status", message);
                form.AddBinaryData("media[]", File.ReadAllBytes(imageFile), "screenshot.png", "image/png");
                byte[] rawData = form.data;
                Hashtable headers = form.headers;
                headers["Authorization"] = oauth.GenerateAuthzHeader(url, "POST");
                WWW www = new WWW(url, rawData, headers);
                yield return www;
                if (!string.IsNullOrEmpty(www.error))
                {
                    Log.Print(www.error);
                }
                else
                {
                    Log.Print(www.text);
                }
                // LOGIN_OK and LOGIN_FAILED double as the success and failure codes for the post.
                PostState = (string.IsNullOrEmpty(www.error)) ? LOGIN_OK : LOGIN_FAILED;
            }
        }
        else
        {
            WWWForm form = new WWWForm();
            form.AddField("status", message);
            byte[] rawData = form.data;
            Hashtable headers = form.headers;
            headers["Authorization"] = oauth.GenerateAuthzHeader(url, "POST");
            WWW www = new WWW(twitterUrl0, rawData, headers);
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Log.Print(www.error);
            }
            else
            {
                Log.Print(www.text);
            }
            PostState = (string.IsNullOrEmpty(www.error)) ? LOGIN_OK : LOGIN_FAILED;
        }
        // Clearing the message keeps a later login step from posting it again.
        message = string.Empty;
        imageFile = string.Empty;
    }

    /// <summary>
    /// Reuses saved tokens without contacting the server; otherwise blocks UI input, remembering
    /// its old value, and starts the interactive form.
    /// </summary>
    public void Login()
    {
        if (!IsPlatformSupported()) return;

        LoginState = 0;
        PIN = string.Empty;
        RequestToken = string.Empty;
        EscapePressed = false;
        if (OAuthToken != string.Empty && OAuthSecret != string.Empty)
        {
            Log.Print("TwitterPlugin: using existing tokens");
            LoginState = LOGIN_OK;
            // Posts the message queued by Tweet, if any.
            if (message != string.Empty)
            {
                StartCoroutine("DoTweet");
            }
        }
        else
        {
            IsAuthInProgress = true;
            saveInput = UIGlobal.BlockInput;
            UIGlobal.BlockInput = true;
            StartCoroutine("DoLoginForm");
        }
    }

    /// <summary>
    /// Checks the current tokens with a signed GET; on success posts any pending message and sets
    /// LOGIN_OK, otherwise sets LOGIN_FAILED.
    /// </summary>
    private IEnumerator DoVerifyCreds()
    {
        oauth.NewRequest();
        Hashtable headers = new Hashtable();
        headers.Add("Authorization", oauth.GetAuthorizationHeader(URL_VERIFY_CREDS, "GET"));
        WWW www = new WWW(URL_VERIFY_CREDS, null, headers);

        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            Log.Print("TwitterPlugin: Verify creds ok");
            if (message != string.Empty)
            {
                StartCoroutine("DoTweet");
            }
            LoginState = LOGIN_OK;
        }
        else
        {
            LoginState = LOGIN_FAILED;
            Log.Print("TwitterPlugin: Verify creds failed: " + www.error);
        }
    }

    private IEnumerator DoLoginForm()
    {
        // The request-token step runs to completion before polling starts; polling then repeats
        // every half second.
        yield return StartCoroutine("DoAcquireRequestToken");

        while (true)
        {
            // Escape hides the webview and becomes a failure, so the same exit path restores input
            // and clears IsAuthInProgress.
            if (EscapePressed)
            {
                LoginState = LOGIN_FAILED;
                WebViewObject.Instance.SetInvisible();
            }
            // Wait for webview to fetch PIN
            if (LoginState == LOGIN_FAILED)
            {
                UIGlobal.BlockInput = saveInput;
                IsAuthInProgress = false;
                yield break;
            }
            // PIN is set by the onEvaluation callback installed in Init.
            if (PIN != string.Empty)
            {
                break;
            }
            yield return new WaitForSeconds(0.5f);
        }
        // Input is restored before the access-token exchange, while IsAuthInProgress stays true
        // until DoAcquireAccessToken ends.
        UIGlobal.BlockInput = saveInput;

        StartCoroutine("DoAcquireAccessToken");
    }

    /// <summary>
    /// Fetches a request token and opens the authorize page for it; storing the token in the OAuth
    /// manager means the later access-token request is signed with it.
    /// </summary>
    private IEnumerator DoAcquireRequestToken()
    {
        oauth.NewRequest();
        Hashtable headers = new Hashtable();
        headers.Add("Authorization", oauth.GetAuthorizationHeader(URL_REQUEST_TOKEN, "POST"));
        // A one-byte body makes WWW send a POST, matching the method used in the signature.
        WWW www = new WWW(URL_REQUEST_TOKEN, new byte[1], headers);

        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            OAuth.OAuthResponse response = new OAuth.OAuthResponse(www.text);
            // When the response has no oauth_token the state is left at 0, so DoLoginForm keeps
            // polling until Escape or a webview failure.
            if (!string.IsNullOrEmpty(response["oauth_token"]))
            {
                oauth["token"] = response["oauth_token"];
                Log.Print("AcquireRequestToken ok");

                string uri = URL_AUTHORIZE + response["oauth_token"];
                WebViewObject.Instance.LoadURL(uri);
            }
        }
        else
        {
            LoginState = LOGIN_FAILED;
            Log.Print("TwitterPlugin: AcquireRequestToken failed: " + www.error);
        }
    }

    /// <summary>
    /// Trades the PIN for the user's access token and secret, which replace the request token in
    /// the OAuth manager.
    /// </summary>
    private IEnumerator DoAcquireAccessToken()
    {
        oauth.RemoveCallbackAndAddPin(PIN);
        oauth.NewRequest();
        Hashtable headers = new Hashtable();
        headers.Add("Authorization", oauth.GetAuthorizationHeader(URL_ACCESS_TOKEN, "POST"));
        WWW www = new WWW(URL_ACCESS_TOKEN, new byte[1], headers);

        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            OAuth.OAuthResponse response = new OAuth.OAuthResponse(www.text);
            if (!string.IsNullOrEmpty(response["oauth_token"]))
            {
                string token = response["oauth_token"];
                oauth["token"] = token;
                OAuthToken = token;
                token = response["oauth_token_secret"];
                oauth["token_secret"] = token;
                OAuthSecret = token;
                UserID = response["user_id"];
                ScreenName = response["screen_name"];
                Log.Print("TwitterPlugin: Tokens ok, User: " + UserID + ", Name: " + ScreenName);
                // Saved so the next Init loads the tokens and Login can skip the form.
                SaveTokens();
                if (message != string.Empty)
                {
                    StartCoroutine("DoTweet");
                }
                LoginState = LOGIN_OK;
            }
        }
        else
        {
            LoginState = LOGIN_FAILED;
            Log.Print("TwitterPlugin: AcquireAccessToken failed: " + www.error);
        }
        // These run after success and failure alike, so IsAuthInProgress is cleared either way.
        oauth.RemoveVerifier();
        IsAuthInProgress = false;

    }
    #endregion
}
