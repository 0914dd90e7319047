/*
 * Java proxy that lets Android code run a Facebook login through the Facebook Unity SDK. The Java
 * side calls authorize with an activity, a permission list and a callback, and the permissions
 * become a comma-separated string. On the main thread the SDK is then initialised with an app id
 * read from a Java constant. Login runs next, and the callback gets onSuccess or onError.
 * Afterwards the SDK is initialised again with the app id it had before.
 */
using Facebook;
using UnityEngine;

namespace PelraRel
{
	public class DaltariaFacebookProvider : AndroidJavaProxy
	{
		private AndroidJavaObject mCallback;

		private string mPermissions = string.Empty;

		private string mPreviousAppId = string.Empty;

		public DaltariaFacebookProvider() : base("com.talritec.fzmobile.facebook.FacebookProvider")
		{
		}

		public void authorize(AndroidJavaObject activity, AndroidJavaObject permissions, AndroidJavaObject callback)
		{
			this.mCallback = callback;
			// Joins the list by putting a comma before each item and then stripping the first one:
			// [email, user_friends] becomes email,user_friends; an empty list leaves an empty
			// string.
			int num = permissions.Call<int>("size", new object[0]);
			this.mPermissions = string.Empty;
			if (num > 0)
			{
				for (int i = 0; i < num; i++)
				{
					this.mPermissions = this.mPermissions + "," + permissions.Call<string>("get", new object[]
					{
						i
					});
				}
				this.mPermissions = this.mPermissions.Substring(1);
			}
			DaltariaPlugin.RunOnMainThread(new DaltariaPlugin.RunnableDelegate(this.OnAuthorize));
		}

		public void onActivityResult(AndroidJavaObject activity, int requestCode, int resultCode, AndroidJavaObject data)
		{
		}

		public string getAccessToken()
		{
			return FB.AccessToken;
		}

		private void AuthCallback(FBResult result)
		{
			if (FB.IsLoggedIn)
			{
				Debug.Log("Daltaria was logged in Facebook.");
				if (this.mCallback != null)
				{
					this.mCallback.Call("onSuccess", new object[0]);
				}
			}
			else
			{
				Debug.Log("User cancelled daltaria facebook authorisation");
				if (this.mCallback != null)
				{
					this.mCallback.Call("onError", new object[0]);
				}
			}
			if (this.mCallback != null)
			{
				this.mCallback.Dispose();
				this.mCallback = null;
			}
			// Skipped when no app id was set before OnAuthorize ran.
			if (this.mPreviousAppId != null && this.mPreviousAppId != string.Empty)
			{
				Debug.Log("Daltaria set previous AppId " + this.mPreviousAppId);
				FB.Init(null, this.mPreviousAppId, true, true, true, false, true, null, null);
			}
		}

		private void FBInitCallback()
		{
			FB.Login(this.mPermissions, new FacebookDelegate(this.AuthCallback));
		}

		private void OnAuthorize()
		{
			this.mPreviousAppId = FB.AppId;
			FB.Init(new InitDelegate(this.FBInitCallback), new AndroidJavaClass("com.talritec.fzmobile.Constants").GetStatic<string>("FACEBOOK_APP_ID"), true, true, true, false, true, null, null);
		}
	}
}
