using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Globalization;
using UnityEngine;

public class NativePlugin : MonoBehaviour
{
	public const string TEST_BUNDLE_ID = "com.talritec.vagrantstest";
	
#region iOS functions	
#if UNITY_IPHONE
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetTempDirectory();
	[DllImport ("__Internal")] 
	public static extern void	_iosSaveScreenshotToPhotoAlbum();
	
	[DllImport ("__Internal")] 
	public static extern int	_iosTakeScreenshot(IntPtr frame);	
	
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetLanguage();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetLocale();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetVersion();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetModel();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetBundleID();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetOpenUDID();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetAdvertisingID();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetIdentifierForVendor();
	[DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetCountry();
	
	[DllImport ("__Internal")] 
	public static extern void	_iosSendToReviewApp(IntPtr appid);
	[DllImport ("__Internal")] 
	public static extern void	_iosSendToUpdateApp(IntPtr appid);
    [DllImport ("__Internal")] 
	public static extern IntPtr	_iosGetLog();
	
	[DllImport ("__Internal")] 
	public static extern int	_iosIsMusicPlaying();
	
	[DllImport ("__Internal")] 
	public static extern void	_iosSetBadgeNumber(int n);

	[DllImport ("__Internal")] 
	public static extern void	_iosExcludeFromBackup(IntPtr path);
#else
	public static IntPtr	_iosGetTempDirectory() { return IntPtr.Zero; }
	public static void	_iosSaveScreenshotToPhotoAlbum() { }
	
	public static int	_iosTakeScreenshot(IntPtr frame) { return 0; }
	
	public static IntPtr	_iosGetLanguage() { return IntPtr.Zero; }
	public static IntPtr	_iosGetLocale() { return IntPtr.Zero; }
	public static IntPtr	_iosGetVersion() { return IntPtr.Zero; }
	public static IntPtr	_iosGetModel() { return IntPtr.Zero; }
	public static IntPtr	_iosGetBundleID() { return IntPtr.Zero; }
	public static IntPtr	_iosGetOpenUDID() { return IntPtr.Zero; }
	public static IntPtr	_iosGetAdvertisingID() { return IntPtr.Zero; }
	public static IntPtr	_iosGetIdentifierForVendor() { return IntPtr.Zero; }
	public static IntPtr	_iosGetCountry() { return IntPtr.Zero; }
	
	public static void	_iosSendToReviewApp(IntPtr appid) { }
	public static void	_iosSendToUpdateApp(IntPtr appid) { }
	public static IntPtr	_iosGetLog() { return IntPtr.Zero; }
	
	public static int	_iosIsMusicPlaying() { return 0; }
	
	public static void	_iosSetBadgeNumber(int n) { }

	public static void	_iosExcludeFromBackup(IntPtr path) { }
#endif
#endregion
	
	public static bool IsIOS()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}
	
	public static bool IsAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}
	
	public static bool IsTestBundle()
	{
		return GetBundleID() == TEST_BUNDLE_ID;
	}
	
	public static int GetPlatformID()
	{
		switch(Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
			return 0;
			
		case RuntimePlatform.Android:
			return 1;
			
		case RuntimePlatform.OSXEditor:
		case RuntimePlatform.OSXPlayer:
			return 2;
			
		case RuntimePlatform.WindowsEditor:
		case RuntimePlatform.WindowsPlayer:
			return 3;
			
		default:
			return 9;
		}
	}
	
	public static void SaveScreenshotToPhotoAlbum()
	{
		if(IsIOS())
		{
			_iosSaveScreenshotToPhotoAlbum();			
		}
		else
		{
			AndroidJavaClass cEnvironment = new AndroidJavaClass("android.os.Environment");
			AndroidJavaObject oExtStorageDir = cEnvironment.CallStatic<AndroidJavaObject>("getExternalStoragePublicDirectory", cEnvironment.GetStatic<string>("DIRECTORY_PICTURES"));
			string albumPath = oExtStorageDir.Call<string>("getAbsolutePath") + "/StarbornWanderers";
			Directory.CreateDirectory(albumPath);			
			albumPath += "/shot_" + DateTime.Now.Ticks + ".png";
			
			Log.Print("path: " + albumPath);
			
			File.WriteAllBytes(albumPath, File.ReadAllBytes(GetTempDirectory() + "screenshot.png"));
				
			AndroidJavaObject oFile = new AndroidJavaObject("java.io.File", albumPath);
			AndroidJavaClass cUri = new AndroidJavaClass("android.net.Uri");
			AndroidJavaObject oUri = cUri.CallStatic<AndroidJavaObject>("fromFile", oFile);
			AndroidJavaClass cIntent = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject oIntent = new AndroidJavaObject("android.content.Intent", cIntent.GetStatic<string>("ACTION_MEDIA_SCANNER_SCAN_FILE"));
			oIntent.Call<AndroidJavaObject>("setData", oUri);
			
			AndroidJavaObject oActivity = (new AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity");
			oActivity.Call("sendBroadcast", oIntent);
		}
	}
	
	public static bool IsShotResizedForTwitter = false;
	public static void TakeScreenshot()
	{
		IsShotResizedForTwitter = false;
		
		int width = Screen.width;
		int height = Screen.height;
		
		float wF = width;
		float hF = height;
		
		float scale = wF / 2560f;
		float scr_factor = wF / hF;
		
		Debug.Log("Screen: " + width + "x" + height); 
		
		Texture2D screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
		screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		screenshot.Apply();

		byte[] bytes = screenshot.EncodeToPNG();
		Texture2D.DestroyImmediate(screenshot);
		
		if(IsIOS())
		{
			string frameName = "ScreenFrame_" + 
				Data.EditorParsedData.S.PlayersInfo[PlayerContext.S.PlayerInfoID].ScreenShotName + "_" +
				GetLanguage() + "_" + UIQuality.GetPath(false) + ".png";
			
			File.WriteAllBytes(GetTempDirectory() + "screenshot.png", bytes);
			
			Log.Print("Saved " + bytes.Length + " bytes into " + GetTempDirectory() + "screenshot.png");
			
			bytes = null;
			
			IntPtr frame = Marshal.StringToHGlobalAnsi(frameName);
			
			IsShotResizedForTwitter = (_iosTakeScreenshot(frame) == 0 ? false : true);
			
			Marshal.FreeHGlobal(frame);
		}
		else if(IsAndroid())
		{
			// Frame merge
			
			string phoneTypeName = Data.EditorParsedData.S.PlayersInfo[PlayerContext.S.PlayerInfoID].ScreenShotName;
			string langCode = GetLanguage();
			
			AndroidJavaClass cBitmap = new AndroidJavaClass("android.graphics.Bitmap");
			AndroidJavaClass cConfig = new AndroidJavaClass("android.graphics.Bitmap$Config");
			AndroidJavaObject oConfig = cConfig.CallStatic<AndroidJavaObject>("valueOf", "ARGB_8888");
			
			AndroidJavaObject oFrame = cBitmap.CallStatic<AndroidJavaObject>("createBitmap", width, height, oConfig);
			
			float ztwCoef = ((float)width) / 1024f;
			int ztwWidth = 1024;
			int ztwHeight = System.Convert.ToInt32(((float)height) / ztwCoef);
			
			// Decode shot
			AndroidJavaClass cBitmapFactory = new AndroidJavaClass("android.graphics.BitmapFactory");
			AndroidJavaObject shot = cBitmapFactory.CallStatic<AndroidJavaObject>("decodeByteArray", bytes, 0, bytes.Length);
			Debug.Log("shot decode: " + (shot != null));
			bytes = null;
			
			AndroidJavaObject canvas = new AndroidJavaObject("android.graphics.Canvas", oFrame);
			AndroidJavaObject paint_o = new AndroidJavaObject("android.graphics.Paint");
			AndroidJavaObject paint = new AndroidJavaObject("android.graphics.Paint", 2); // FILTER_BITMAP_FLAG
			AndroidJavaClass cPorterDuff_Mode = new AndroidJavaClass("android.graphics.PorterDuff$Mode");
			AndroidJavaObject oPorterDuff_Mode = cPorterDuff_Mode.CallStatic<AndroidJavaObject>("valueOf", "SRC_ATOP");
			AndroidJavaObject oPorterDuffXfermode = new AndroidJavaObject("android.graphics.PorterDuffXfermode", oPorterDuff_Mode);
			paint_o.Call<AndroidJavaObject>("setXfermode", oPorterDuffXfermode);
			
			AndroidJavaObject rTotal = new AndroidJavaObject("android.graphics.Rect", 0, 0, width, height);
			AndroidJavaObject rInner = new AndroidJavaObject("android.graphics.Rect", System.Convert.ToInt32(309.0 * scale),
				System.Convert.ToInt32(75.0 * scale), System.Convert.ToInt32((2560 - 75) * scale) + 1, System.Convert.ToInt32(((float)height) - (75 + 69 + 69) * scale) + 1);
			AndroidJavaObject rZtw = new AndroidJavaObject("android.graphics.Rect", 0, 0, ztwWidth, ztwHeight);
			
			canvas.Call("drawRGB", 0, 0, 0);
			canvas.Call("drawBitmap", shot, rTotal, rInner, paint);
			shot = null;
			
			AndroidFrame[] androidFrames = new AndroidFrame[]
			{
				new AndroidFrame(){file = "shot_top", x2 = 2560, y2 = 260},
				new AndroidFrame(){file = "shot_logo_" + langCode, y1 = 10390, x2 = 2560, y2 = 10000},
				new AndroidFrame(){file = "shot_left", y1 = 260, x2 = 499, y2 = 10390},
				new AndroidFrame(){file = "shot_right", x1 = 10266, y1 = 260, x2 = 2560, y2 = 10390},
				new AndroidFrame(){file = "shot_" + phoneTypeName, x2 = System.Convert.ToInt32((662f / scr_factor) / 0.75f), y2 = 10000}
			};
			
			foreach(AndroidFrame frame in androidFrames)
			{
				byte[] frameBytes = (Resources.Load("ShotFrames/" + frame.file) as TextAsset).bytes;
				AndroidJavaObject frameBitmap = cBitmapFactory.CallStatic<AndroidJavaObject>("decodeByteArray", frameBytes, 0, frameBytes.Length);
				AndroidJavaObject rFrameBitmap = new AndroidJavaObject("android.graphics.Rect", 0, 0, frameBitmap.Call<int>("getWidth"), frameBitmap.Call<int>("getHeight"));
				
				Debug.Log(frame.file + " frame decode: " + (frameBitmap != null));
				
				frameBytes = null;
								
				int x1 = System.Convert.ToInt32(frame.x1 >= 10000 ? width - (frame.x1 - 10000) * scale : frame.x1 * scale);
				int y1 = System.Convert.ToInt32(frame.y1 >= 10000 ? height - (frame.y1 - 10000) * scale : frame.y1 * scale);
				int x2 = System.Convert.ToInt32(frame.x2 * scale);
				int y2 = System.Convert.ToInt32(frame.y2 >= 10000 ? height - (frame.y2 - 10000) * scale : frame.y2 * scale);
				AndroidJavaObject rFrameDest = new AndroidJavaObject("android.graphics.Rect", x1, y1, x2, y2);
				canvas.Call("drawBitmap", frameBitmap, rFrameBitmap, rFrameDest, paint_o);
				Debug.Log("draw ok");
				frameBitmap.Dispose();
			}

			// save
			AndroidJavaObject baos = new AndroidJavaObject("java.io.ByteArrayOutputStream");
			AndroidJavaClass cBitmap_CompressFormat = new AndroidJavaClass("android.graphics.Bitmap$CompressFormat");
			AndroidJavaObject oPNG = cBitmap_CompressFormat.CallStatic<AndroidJavaObject>("valueOf", "PNG");
			oFrame.Call<bool>("compress", oPNG, 100, baos);
			byte[] data = baos.Call<byte[]>("toByteArray");
			
			Debug.Log("final size " + data.Length);
			baos = null;
						
			File.WriteAllBytes(GetTempDirectory() + "screenshot.png", data);

			// Resized for Twitter
			if(ztwCoef > 1.01f)
			{
				AndroidJavaObject oFrame2 = cBitmap.CallStatic<AndroidJavaObject>("createBitmap", ztwWidth, ztwHeight, oConfig);
				AndroidJavaObject canvas2 = new AndroidJavaObject("android.graphics.Canvas", oFrame2);
				AndroidJavaObject baos2 = new AndroidJavaObject("java.io.ByteArrayOutputStream");
				
				canvas2.Call("drawBitmap", oFrame, rTotal, rZtw, paint);
				oFrame = null;
				Debug.Log("resized to " + ztwWidth + "," + ztwHeight);
				oFrame2.Call<bool>("compress", oPNG, 100, baos2);
				oFrame2 = null;
				byte[] data2 = baos2.Call<byte[]>("toByteArray");
				Debug.Log("final size (tw) " + data2.Length);
				baos2 = null;
				File.WriteAllBytes(GetTempDirectory() + "screenshottw.png", data2);
				
				IsShotResizedForTwitter = true;
			}
			else
				oFrame = null;
			
			data = null;
		}
		
		System.GC.Collect();
	}
	
	struct AndroidFrame
	{
		public string file;
		public int x1;
		public int y1;	// From top
		public int x2;
		public int y2;	// From top
	}
	
#region temp directory
	private static string cachedTempDir = null;
	private static string AndroidGetCacheDir()
	{
		if(Application.platform != RuntimePlatform.Android)
			return string.Empty;
		
		string dir = string.Empty;
		using(AndroidJavaObject activity = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity"))
		{
			AndroidJavaObject cacheDir = activity.Call<AndroidJavaObject>("getCacheDir");
			dir = cacheDir.Call<string>("getAbsolutePath");
		}
		
		return dir;
	}
	
	public static string GetTempDirectory()
	{
		if (!string.IsNullOrEmpty(cachedTempDir))
		{
			return cachedTempDir;
		}

		if (IsAndroid())
		{
			cachedTempDir = AndroidGetCacheDir();
		}
		else if (IsIOS())
		{
			cachedTempDir = Marshal.PtrToStringAnsi(_iosGetTempDirectory());
		}
		else
		{
			cachedTempDir = Application.temporaryCachePath;
		}

		if (!cachedTempDir.EndsWith("/"))
		{
			cachedTempDir += "/";
		}

		Log.Print("Temp dir: " + cachedTempDir);
		return cachedTempDir;
	}
#endregion
	
#region documents directory
	private static string cachedDocDir = null;
	private static string AndroidGetDocumentsDir()
	{
		string dir = string.Empty;
		using(AndroidJavaObject activity = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity"))
		{
			AndroidJavaObject cacheDir = activity.Call<AndroidJavaObject>("getDir", "data", 0);
			dir = cacheDir.Call<string>("getAbsolutePath");
		}
		
		return dir;
	}
	
	public static string GetDocumentsDirectory()
	{
		if (!string.IsNullOrEmpty(cachedDocDir))
		{
			return cachedDocDir;
		}
		
		if (IsAndroid())
		{
			cachedDocDir = AndroidGetDocumentsDir();
		}
		else
		{
			cachedDocDir = Application.persistentDataPath;
		}
		
		if (!cachedDocDir.EndsWith("/"))
		{
			cachedDocDir += "/";
		}

		Log.Print("Doc dir: " + cachedDocDir);
		return cachedDocDir;
	}
#endregion
	
#region language
	private static string cacheLanguage = null;
	private static AndroidJavaObject juLocale = null;
	private static AndroidJavaObject defLocale = null;
	private static string AndroidGetLanguage()
	{
		if(Application.platform != RuntimePlatform.Android)
			return string.Empty;
		
		if(juLocale == null)
		{
			juLocale = new UnityEngine.AndroidJavaClass("java.util.Locale");
			defLocale = juLocale.CallStatic<AndroidJavaObject>("getDefault");
		}
		return defLocale.Call<string>("getLanguage");
	}
	
	private static string AndroidGetCountry()
	{
		if(Application.platform != RuntimePlatform.Android)
			return string.Empty;
		
		if(juLocale == null)
		{
			juLocale = new UnityEngine.AndroidJavaClass("java.util.Locale");
			defLocale = juLocale.CallStatic<AndroidJavaObject>("getDefault");
		}
		return defLocale.Call<string>("getCountry");
	}
	
	public static string GetLanguage()
	{
		if (!IsIOS() && !IsAndroid())
		{
			return "ru";
		}
		
		if (string.IsNullOrEmpty(cacheLanguage))
		{
			if (IsAndroid())
			{
				cacheLanguage = AndroidGetLanguage();
			}
			else if (IsIOS())
			{
				cacheLanguage = Marshal.PtrToStringAnsi(_iosGetLanguage());
			}
			
			if (cacheLanguage != "ru" && cacheLanguage != "en")
			{
				cacheLanguage = "en";
			}
		}
		
		return cacheLanguage;
	}
#endregion
	
#region locale
	private static string cacheLocaleString = null;
	public static string GetLocaleFromLanguage()
	{
		if(string.IsNullOrEmpty(cacheLocaleString))
		{
			if(GetLanguage().Equals("ru"))
				cacheLocaleString = "ru-RU";
			else
				cacheLocaleString = "en-US";
		}
		return cacheLocaleString;
	}
	
	private static CultureInfo cacheCultureInfo = null;
	public static CultureInfo GetLocaleCultureInfo()
	{
		if(cacheCultureInfo == null)
			cacheCultureInfo = new CultureInfo(GetLocaleFromLanguage());
		return cacheCultureInfo;
	}
#endregion
	
#region version
	private static AndroidJavaObject osBuildVer = null;
	public static bool IsRussianLanguage()
	{
		if(GetLanguage() == "ru")
			return true;
		else
			return false;
	}
	
	private static string AndroidGetVersion()
	{
		if(Application.platform != RuntimePlatform.Android)
			return "0";
		
		if(osBuildVer == null)
			osBuildVer = new UnityEngine.AndroidJavaClass("android.os.Build$VERSION");
		return osBuildVer.GetStatic<string>("RELEASE");
	}
	
	public static string GetVersion()
	{
		if (IsAndroid())
		{
			return AndroidGetVersion();
		}
		else if (!IsIOS())
		{
			return string.Empty;
		}
			
		return Marshal.PtrToStringAnsi(_iosGetVersion());
	}
#endregion
	
#region model
	public static string GetModel()
	{
		if (!IsIOS())
			return UnityEngine.SystemInfo.deviceModel;
		
		return Marshal.PtrToStringAnsi(_iosGetModel());
	}
#endregion
	
#region bundle id
	private static string cacheBundleID = null;
	private static string AndroidGetPackageName()
	{
		if(Application.platform != RuntimePlatform.Android)
			return string.Empty;
		
		string packageName = string.Empty;
		using(AndroidJavaObject activity = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity"))
		{
			packageName = activity.Call<string>("getPackageName");
		}
		
		return packageName;
	}
	
	public static string GetBundleID()
	{
		if (!IsIOS() && !IsAndroid())
		{
			return string.Empty;
		}
		
		if (!string.IsNullOrEmpty(cacheBundleID))
		{
			return cacheBundleID;
		}

		if (IsAndroid())
		{
			cacheBundleID = AndroidGetPackageName();
		}
		else if (IsIOS())
		{
			cacheBundleID = Marshal.PtrToStringAnsi(_iosGetBundleID());
		}
		
		return cacheBundleID;
	}
#endregion
	
#region device Id
	public struct SAnyValue
	{
		int iVal;
		double dVal;
		IntPtr sVal;
		int handle;
		int type;
	}
	
	public static string GetOpenUDID()
	{
		if (IsIOS())
		{
			return Marshal.PtrToStringAnsi(_iosGetOpenUDID());
		}
		else if (IsAndroid())
		{
			AndroidJavaObject activity = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity");
			
			AndroidJavaObject cResolver = activity.Call<AndroidJavaObject>("getContentResolver");
			AndroidJavaClass cSecure = new AndroidJavaClass("android.provider.Settings$Secure");
			string anroidID = cSecure.CallStatic<string>("getString", cResolver, cSecure.GetStatic<string>("ANDROID_ID"));
			return WServerThread.getMacAddress() + anroidID;
		}
		
		return UnityEngine.SystemInfo.deviceUniqueIdentifier;
	}
#endregion
	
#region advertising id
	public static string GetAdvertisingID()
	{
		if (IsAndroid())
		{
			string advId = string.Empty;
			try
			{
				AndroidJavaObject oActivity = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaClass cIdClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
				AndroidJavaObject oIdInfo = cIdClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", oActivity);
				if(!oIdInfo.Call<bool>("isLimitAdTrackingEnabled"))
				{
					advId = oIdInfo.Call<string>("getId").ToString();
				}
			}
			catch{}
			return advId;
		}
		else if(IsIOS())
		{
			return Marshal.PtrToStringAnsi(_iosGetAdvertisingID());
		}
		
		return string.Empty;
	}
#endregion
	
#region vendor id
	public static string GetIdentifierForVendor()
	{
		return string.Empty;
	}
#endregion
		
#region country
	public static string GetCountry()
	{
		if (IsAndroid())
		{
			return AndroidGetCountry();	
		}
		else if (!IsIOS())
		{
			return string.Empty;	
		}
		
		return Marshal.PtrToStringAnsi(_iosGetCountry());
	}
#endregion
	
#region review app
	private static void AndroidOpenMarketBundle(string id)
	{
		AndroidJavaObject oActivity = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass cIntent = new AndroidJavaClass("android.content.Intent");
		AndroidJavaClass cUri = new AndroidJavaClass("android.net.Uri");
		AndroidJavaObject oUri = cUri.CallStatic<AndroidJavaObject>("parse", "market://details?id=" + id);
		AndroidJavaObject oIntent = new AndroidJavaObject("android.content.Intent", cIntent.GetStatic<string>("ACTION_VIEW"));
		oIntent.Call<AndroidJavaObject>("setData", oUri);
		oActivity.Call("startActivity", oIntent);
	}
	
	public static void SendToReviewApp(string id)
	{
		if (IsIOS())
		{
			IntPtr appID = Marshal.StringToHGlobalAnsi(id);
			_iosSendToReviewApp(appID);
			Marshal.FreeHGlobal(appID);
		}
		else if(IsAndroid()) AndroidOpenMarketBundle(id);
	}
	
	public static void SendToUpdateApp(string id)
	{
		if (IsIOS())
		{
			IntPtr appID = Marshal.StringToHGlobalAnsi(id);
			_iosSendToUpdateApp(appID);
			Marshal.FreeHGlobal(appID);
		}
		else if(IsAndroid()) AndroidOpenMarketBundle(id);
	}
#endregion
	
#region log
    public static string GetLog()
	{
		return (!IsIOS() ? string.Empty : Marshal.PtrToStringAnsi(_iosGetLog()));
	}
#endregion
	
#region music
	public static bool IsMusicPlaying()
	{
		if (!IsIOS())
			return false;
		
		
		return _iosIsMusicPlaying() == 1;
	}
#endregion
	
#region badges
	public static void SetBadgeNumber(int n)
	{
		if (!IsIOS())
			return;
		
		
		_iosSetBadgeNumber(n);
	}
	
	public static void ExcludeFromBackup(string path)
	{
		if (!IsIOS())
			return;
		
		
		IntPtr dirPath = Marshal.StringToHGlobalAnsi(path);
		
		_iosExcludeFromBackup(dirPath);
		
		Marshal.FreeHGlobal(dirPath);
	}
#endregion
	
#region push notification
	public static void AndroidNotification(int id, string title, string text, long timeOffset, long interval = 0)
	{
		if(!IsAndroid())
			return;
			
		string bundleID = GetBundleID();
		
		AndroidJavaObject cPlayer = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject cResources = cPlayer.Call<AndroidJavaObject>("getResources");
		
		AndroidJavaObject cCalendar = (new AndroidJavaClass("java.util.Calendar")).CallStatic<AndroidJavaObject>("getInstance");
		long currentTime = (new AndroidJavaClass("java.lang.System")).CallStatic<long>("currentTimeMillis");
		
		AndroidJavaObject iAlarmService = new AndroidJavaObject("android.content.Intent", cPlayer, new AndroidJavaClass("com.talritec.starbornwanderersandroid.timealarm.TimeAlarm"));
		iAlarmService.Call<AndroidJavaObject>("putExtra", bundleID + ".smallicon", cResources.Call<int>("getIdentifier", "app_icon", "drawable", bundleID));
		iAlarmService.Call<AndroidJavaObject>("putExtra", bundleID + ".contenttitle", title);
		iAlarmService.Call<AndroidJavaObject>("putExtra", bundleID + ".contenttext", text);
		iAlarmService.Call<AndroidJavaObject>("putExtra", bundleID + ".notificationid", id);		
		
		AndroidJavaClass cPendingIntent = new AndroidJavaClass("android.app.PendingIntent");
		int flagUpdateCurrent = cPendingIntent.GetStatic<int>("FLAG_UPDATE_CURRENT");
		AndroidJavaObject iPendingAlarm = cPendingIntent.CallStatic<AndroidJavaObject>("getBroadcast", cPlayer, id, iAlarmService, flagUpdateCurrent);
		
		AndroidJavaObject oAlarmManager = cPlayer.Call<AndroidJavaObject>("getSystemService", cPlayer.GetStatic<string>("ALARM_SERVICE"));
		
		if(interval == 0)
			oAlarmManager.Call("set", oAlarmManager.GetStatic<int>("RTC_WAKEUP"), currentTime + timeOffset, iPendingAlarm);
		else
			oAlarmManager.Call("setRepeating", oAlarmManager.GetStatic<int>("RTC_WAKEUP"), currentTime + timeOffset, interval, iPendingAlarm);
	}
	
	public static void AndroidClearAllNotifications()
	{
		// removes all shown notifications
		if(!IsAndroid())
			return;
		
		AndroidJavaObject cPlayer = (new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer")).GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject oNotificationManager = cPlayer.Call<AndroidJavaObject>("getSystemService", cPlayer.GetStatic<string>("NOTIFICATION_SERVICE"));
		oNotificationManager.Call("cancelAll");
	}
#endregion
}
