/*
 * Shows the splash texture full screen on Android and moves on to the "start" scene only once the
 * main expansion (OBB) file is found. With no expansion path, a dialog offers just a button that
 * quits. With a path but no main OBB, a dialog offers a download; its Java click callback sets a
 * static flag, and Update turns that flag into the polling DoFetchOBB coroutine. Cancelling either
 * dialog quits, and other platforms load "start" at once.
 */
using UnityEngine;
using System.Collections;

public sealed class AndroidStart: MonoBehaviour
{
	private string expPath;
	public Texture splash;
	public TextAsset strings_ru;
	public TextAsset strings_en;
	public static AndroidStart S;
	
	void Start()
	{
		S = this;
		
		if(NativePlugin.IsAndroid())
		{
			string lang = NativePlugin.GetLanguage();
			// The chosen asset is read as one entry per line: entries 3 to 5 fill the
			// no-expansion-path dialog and entries 0 to 2 fill the download dialog, so it needs at
			// least six lines. Any language other than "ru" uses the English asset.
			string[] allStrings = (lang == "ru" ? strings_ru : strings_en).text.Split('\n');
			expPath = GooglePlayDownloader.GetExpansionFilePath();
			
			if (expPath == null) 
			{
				AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
				// Android dialogs must be built on the activity's UI thread, so the builder calls
				// are wrapped in runOnUiThread instead of running on Unity's thread.
				activity.Call("runOnUiThread",new AndroidJavaRunnable(()=>{
					AndroidJavaObject dialog =new AndroidJavaObject("android.app.AlertDialog$Builder", activity);
					dialog.Call<AndroidJavaObject>("setTitle",allStrings[3]);
					dialog.Call<AndroidJavaObject>("setMessage",allStrings[4]);
					dialog.Call<AndroidJavaObject>("setPositiveButton",allStrings[5],new NoCardListener());
					dialog.Call<AndroidJavaObject>("setCancelable",true);
					dialog.Call<AndroidJavaObject>("setOnCancelListener",new NegativeListener());
					dialog.Call<AndroidJavaObject>("show");
				}));
			}
			else
			{
				string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
				string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);
				// Only the part of each path after expPath is logged.
				Debug.Log("Main = ..." + (mainPath == null?  " NOT AVAILABLE": mainPath.Substring(expPath.Length)));
				Debug.Log("Patch = ..." + (patchPath == null?  " NOT AVAILABLE" : patchPath.Substring(expPath.Length)));
				if(mainPath != null)
				{
					Application.LoadLevel("start");
				}
				else
				{
					AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
					activity.Call("runOnUiThread",new AndroidJavaRunnable(()=>{
						AndroidJavaObject dialog =new AndroidJavaObject("android.app.AlertDialog$Builder", activity);
						dialog.Call<AndroidJavaObject>("setTitle",allStrings[0]);
						dialog.Call<AndroidJavaObject>("setMessage",allStrings[1]);
						dialog.Call<AndroidJavaObject>("setPositiveButton",allStrings[2],new PositiveListener());
						dialog.Call<AndroidJavaObject>("setCancelable",true);
						dialog.Call<AndroidJavaObject>("setOnCancelListener",new NegativeListener());
						dialog.Call<AndroidJavaObject>("show");
					}));
				}
			}
		}
		else
		{
			Application.LoadLevel("start");
		}
	}
	
	void OnGUI()
	{
		GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), splash, ScaleMode.ScaleToFit);
	}

	void Update()
	{
		// The Java click callback only sets this flag. The coroutine is started here on Unity's
		// main thread, and the flag is reset so the coroutine starts once per click.
		if(PositiveListener.confirmed)
		{
			StartCoroutine("DoFetchOBB");
			PositiveListener.confirmed = false;
		}
	}
	
	IEnumerator DoFetchOBB()
	{
		GooglePlayDownloader.FetchOBB();

		string mainPath = null;
		do
		{
			// Polls every half second and keeps polling for as long as the main OBB path is null.
			yield return new WaitForSeconds(.5f);
			mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
		} while (mainPath == null);

		Application.LoadLevel("start");
		yield return null;
	}
}


class PositiveListener : AndroidJavaProxy 
{
	
	public PositiveListener() : base("android.content.DialogInterface$OnClickListener"){}
	
	public static bool confirmed = false;
	public void onClick(AndroidJavaObject dialog, int which){
		Debug.Log("onClick");
		confirmed = true;
		dialog.Call("dismiss");
	}
};

class NegativeListener : AndroidJavaProxy 
{
	public NegativeListener() : base("android.content.DialogInterface$OnCancelListener"){}
	
	public void onCancel(AndroidJavaObject dialog)
	{
		Application.Quit();
	}
};

class NoCardListener : AndroidJavaProxy 
{
	public NoCardListener() : base("android.content.DialogInterface$OnClickListener"){}
	
	public void onClick(AndroidJavaObject dialog, int which){
		Application.Quit();
	}
};
