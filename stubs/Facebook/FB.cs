// Stands in for the Facebook SDK's FB facade (with its InitDelegate and FacebookDelegate), as the
// Daltaria partner login (src/PelraRel/DaltariaFacebookProvider.cs) calls it. There is no Facebook on
// this platform: Init completes, but a login always ends not logged in.
using System;

namespace Facebook
{
    public delegate void InitDelegate();

    public delegate void FacebookDelegate(FBResult result);

    public static class FB
    {
        public static string AppId { get; private set; }

        public static string AccessToken
        {
            get { return string.Empty; }
        }

        public static bool IsLoggedIn
        {
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete, string appId, bool cookie, bool logging, bool status,
            bool xfbml, bool frictionlessRequests, Action<bool> onHideUnity, string authResponse)
        {
            AppId = appId;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void Login(string scope, FacebookDelegate callback)
        {
            if (callback != null)
            {
                callback(new FBResult(string.Empty, "Facebook is not supported on this platform"));
            }
        }
    }
}
