/*
 * Forwards analytics calls from Unity to a native SDK, on iOS through DllImport functions and on
 * Android through static calls on a Java class. Each public method branches on IsIOS and
 * IsAndroid, and on any other platform it does nothing. On iOS, strings are copied to unmanaged
 * ANSI memory with StringToHGlobalAnsi and freed in reverse order once the native call returns. On
 * Android, Start stores the Java class in D2DAndroid and queues init on the UI thread; every
 * Android branch that makes a call first checks D2DAndroid for null, so calls made before Start
 * are dropped.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class Dev2DevPlugin
{
	/// <summary>
	/// Assigned at once in Start, while init runs later on the UI thread, so a non-null value only
	/// shows that Start was called.
	/// </summary>
	private static AndroidJavaClass D2DAndroid;
	
	
	/// <summary>
	/// Native signatures; int and float values pass unchanged, and strings go as pointers that are
	/// valid only during the call.
	/// </summary>
	[DllImport ("__Internal")]
	public static extern void _D2DStart(System.IntPtr key, System.IntPtr secret);
	
	[DllImport ("__Internal")]
	public static extern void _D2DSuspend(int ev);
	
	[DllImport ("__Internal")]
	public static extern void _D2DResume(int ev);
	
	[DllImport ("__Internal")]
	public static extern void _D2DTrackEvent(System.IntPtr ev);
	
	[DllImport ("__Internal")]
	public static extern void _D2DTrackPurchase(System.IntPtr name, System.IntPtr product, int amount, float price, System.IntPtr type, System.IntPtr currencyName);
	
	[DllImport ("__Internal")]
	public static extern void _D2DLevelUp(int ev);

    [DllImport ("__Internal")]
    public static extern void _D2DTutorialCompleted();
    
    [DllImport ("__Internal")]
    public static extern void _D2DInstall();
    
    [DllImport ("__Internal")]
    public static extern void _D2DRealPayment(System.IntPtr tid, float price, System.IntPtr currency, System.IntPtr product);

     [DllImport ("__Internal")]
    public static extern void _D2DPremiumCurrency(System.IntPtr name, float amount, System.IntPtr reason);
    
     [DllImport ("__Internal")]
    public static extern void _D2DSocialNetworkConnect(System.IntPtr network);
    
     [DllImport ("__Internal")]
    public static extern void _D2DSocialNetworkPost(System.IntPtr network, System.IntPtr reason);
	
  /**
   * Check plateform for iOS usage
   * @return true if the environment is iOS
   */
  public static bool IsIOS()
  {
    return Application.platform == RuntimePlatform.IPhonePlayer;
  }
	

  /**
   * Check plateform for Android usage
   * @return true if the environment is Android
   */
  public static bool IsAndroid()
  {
    return Application.platform == RuntimePlatform.Android;
  }
	
	/**
	 * Запускает сбор и отправку информации о пользователе
	 * @param key - ключ приложения, настраивается на сайте
	 * @param secret - уникальный идентификатор приложения, настраивается на сайте
	 */
	public static void Start(string key, string secret)
	{
		if(IsIOS())
		{
			// Both strings are freed right after _D2DStart returns, secret first and key last.
			System.IntPtr key_str = Marshal.StringToHGlobalAnsi (key);
			System.IntPtr secret_str = Marshal.StringToHGlobalAnsi (secret);
			
			_D2DStart(key_str, secret_str);
			
			Marshal.FreeHGlobal (secret_str);
			Marshal.FreeHGlobal (key_str);
		}
		else if(IsAndroid())
		{
			// The activity is a local captured by the lambda below, so init receives the same
			// activity that ran the runnable.
			AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			
			D2DAndroid = new AndroidJavaClass ("com.devtodev.core.DevToDev");
			// init is queued on the UI thread, so it may still be pending when later calls on
			// D2DAndroid arrive.
			activity.Call ("runOnUiThread", new AndroidJavaRunnable (() => {
				D2DAndroid.CallStatic ("init", activity, key, secret);
			}));
		}
	}

	/**
	 * Вызывается при выходе из игры. Данный метод закрывает сессию. Использование не обязательно, если не использовать - сессии будут закрываться по таймауту.
	 * @param ev - тип события:
	 * 1 - игра приостановлена (например звонок)
	 * 2 - игра закрыта
	 * 3 - приложение вылетело
	 */
	public static void Suspend(int ev)
	{
		if(IsIOS())
		{
			_D2DSuspend(ev);
		}
		else if(IsAndroid())
		{
			if(D2DAndroid != null)
			{
				AndroidJavaObject eev = null;
				// Maps the int code to a static field of the Java end-session type: 1 gives
				// Suspended, 2 Closed, 3 Terminated, and any other value, such as 0 or 7, falls
				// back to Suspended.
				switch (ev) {
				case 1:
					eev = new AndroidJavaClass ("com.devtodev.core.data.consts.EndSessionEvent").GetStatic<AndroidJavaObject> ("Suspended");
					break;
				case 2:
					eev = new AndroidJavaClass ("com.devtodev.core.data.consts.EndSessionEvent").GetStatic<AndroidJavaObject> ("Closed");
					break;
				case 3:
					eev = new AndroidJavaClass ("com.devtodev.core.data.consts.EndSessionEvent").GetStatic<AndroidJavaObject> ("Terminated");
					break;
				default:
					eev = new AndroidJavaClass ("com.devtodev.core.data.consts.EndSessionEvent").GetStatic<AndroidJavaObject> ("Suspended");
					break;
				}
				// Ends the session with the chosen field object as its reason.
				D2DAndroid.CallStatic("endSession",eev);
			}
		}
	}
	
	/**
	 * Вызывается при запуске или возобновлении игры. Открывает сессию.
	 * @param ev - тип события:
	 * 1 - игра запущена
	 * 2 - возобновление
	 */
	public static void Resume(int ev)
	{
		if(IsIOS())
		{
			_D2DResume(ev);
		}
		else if(IsAndroid())
		{
			if(D2DAndroid != null)
			{
				AndroidJavaObject evv = null;
				// 1 gives New, while 2 and every other value give Resumed; for example, Resume(5)
				// starts a Resumed session.
				switch (ev) {
				case 1:
					evv = new AndroidJavaClass ("com.devtodev.core.data.consts.StartSessionEvent").GetStatic<AndroidJavaObject> ("New");
					break;
				case 2:
					evv = new AndroidJavaClass ("com.devtodev.core.data.consts.StartSessionEvent").GetStatic<AndroidJavaObject> ("Resumed");
					break;
				default:
					evv = new AndroidJavaClass ("com.devtodev.core.data.consts.StartSessionEvent").GetStatic<AndroidJavaObject> ("Resumed");
					break;
				}
				// Opens the session with the chosen start-session field object.
				D2DAndroid.CallStatic("startSession",evv);
			}
		}
	}

	/**
	 * Используется для отслеживания уровней аудитории.
	 * @param ev - уровень аудитории
	 */
	public static void LevelUp(int ev)
	{
		if(IsIOS())
		{
			_D2DLevelUp(ev);
		}
		else if(IsAndroid())
		{
			if(D2DAndroid != null)
			{
				// The level number is passed to levelUp as an int, unchanged.
				D2DAndroid.CallStatic("levelUp",ev);
			}
		}
	}

	public static void Install()
	{
	}

	/**
	 * Метод используется для отслеживания прохождения пользователем обучения в игре.
	 */
	public static void TutorialCompleted()
	{
		if(IsIOS())
		{
			_D2DTutorialCompleted();
		}
		else if(IsAndroid())
		{
			if(D2DAndroid != null)
			{
				// The Android call needs the Completed field of the Java tutorial-state type,
				// while the native call takes no argument.
				AndroidJavaObject apr = new AndroidJavaClass ("com.devtodev.core.data.consts.TutorialState").GetStatic<AndroidJavaObject> ("Completed");
				D2DAndroid.CallStatic("tutorialCompleted",apr);
			}
		}
	}

	/**
	 * Этот метод используется для отправки произвольного ивента.
	 */
	public static void TrackEvent(string key)
	{
		if(IsIOS())
		{
			// One string is allocated, passed to the native call and freed at once.
			System.IntPtr key_str = Marshal.StringToHGlobalAnsi (key);
			
			_D2DTrackEvent(key_str);
			
			Marshal.FreeHGlobal (key_str);
		}
		else if(IsAndroid())
		{
			if(D2DAndroid != null)
			{
				D2DAndroid.CallStatic("customEvent",key);
			}
		}
	}

	/**
	 * Отслеживание покупок юзера.
	 * @param name - имя покупки
	 * @param product - идентификатор покупки
	 * @param amount - количество
	 * @param price - цена
	 * @param type - тип товара
	 * @param currencyName - имя валюты
	 */
	public static void TrackPurchase(string name, string product, int amount, float price, string type, string currencyName)
	{
		if(IsIOS())
		{
			// Four strings are allocated and then freed in reverse order after the call; amount
			// and price pass as plain values.
			System.IntPtr name_str = Marshal.StringToHGlobalAnsi (name);
			System.IntPtr product_str = Marshal.StringToHGlobalAnsi (product);
			System.IntPtr type_str = Marshal.StringToHGlobalAnsi (type);
			System.IntPtr currencyName_str = Marshal.StringToHGlobalAnsi (currencyName);
			
			_D2DTrackPurchase(name_str, product_str, amount, price, type_str, currencyName_str);
			
			Marshal.FreeHGlobal (currencyName_str);
			Marshal.FreeHGlobal (type_str);
			Marshal.FreeHGlobal (product_str);
			Marshal.FreeHGlobal (name_str);
		}
		else if(IsAndroid())
		{
			if(D2DAndroid != null)
			{
				// inGamePurchase receives type, name, amount, price and currencyName, in that
				// order.
				D2DAndroid.CallStatic("inGamePurchase",type,name,amount,price,currencyName);
			}
		}
	}

    /**
     * Используется для отправки встроенных покупок.
     * @param tid - идентификатор транзацкии
     * @param price - цена покупки
     * @param currency - валюта
     * @param product - продукт
     */
    public static void RealPayment(string tid, float price, string currency, string product)
    {
        if(IsIOS())
        {
            // The transaction id, product and currency are marshaled, and the native call receives
            // currency before product.
            System.IntPtr tid_str = Marshal.StringToHGlobalAnsi (tid);
            System.IntPtr product_str = Marshal.StringToHGlobalAnsi (product);
            System.IntPtr currency_str = Marshal.StringToHGlobalAnsi (currency);
            
            _D2DRealPayment(tid_str, price, currency_str, product_str);
            
            Marshal.FreeHGlobal (currency_str);
            Marshal.FreeHGlobal (product_str);
            Marshal.FreeHGlobal (tid_str);
        }
        else if(IsAndroid())
        {
            if(D2DAndroid != null) {
                // realPayment receives tid, price, product and currency, so product comes before
                // currency here.
                D2DAndroid.CallStatic("realPayment",tid,price,product,currency);
            }
        }
    }
    
    public static void PremiumCurrency(string name, float amount, string reason)
    {
        if(IsIOS())
        {
            // The reason string is freed first and the name last, right after the native call.
            System.IntPtr name_str = Marshal.StringToHGlobalAnsi (name);
            System.IntPtr reason_str = Marshal.StringToHGlobalAnsi (reason);

            _D2DPremiumCurrency(name_str, amount, reason_str);
            Marshal.FreeHGlobal (reason_str);
            Marshal.FreeHGlobal (name_str);
        } 
        else if(IsAndroid())
        {
        }
    }
    
    public static void SocialNetworkConnect(string network)
    {
        if(IsIOS())
        {
            // The network name is marshaled and freed around a single native call.
            System.IntPtr network_str = Marshal.StringToHGlobalAnsi (network);

            _D2DSocialNetworkConnect(network_str);
            Marshal.FreeHGlobal (network_str);
        } 
        else if(IsAndroid())
        {
            if (D2DAndroid != null) {
                // The network object comes from the static Custom factory applied to the given
                // name rather than from a fixed constant.
                AndroidJavaObject sn = new AndroidJavaClass( "com.devtodev.core.data.consts.SocialNetwork" ).CallStatic<AndroidJavaObject>( "Custom", network );
                D2DAndroid.CallStatic("socialNetworkConnect",sn);
            }   
        }
    }
    
    public static void SocialNetworkPost(string network, string reason)
    {
        if(IsIOS())
        {
            System.IntPtr network_str = Marshal.StringToHGlobalAnsi (network);
            System.IntPtr reason_str = Marshal.StringToHGlobalAnsi (reason);

            _D2DSocialNetworkPost(network_str, reason_str);
            Marshal.FreeHGlobal (reason_str);
            Marshal.FreeHGlobal (network_str);
        } 
        else if(IsAndroid())
        {
            if (D2DAndroid != null) {
                AndroidJavaObject sn = new AndroidJavaClass( "com.devtodev.core.data.consts.SocialNetwork" ).CallStatic<AndroidJavaObject>( "Custom", network );
                // socialNetworkPost receives the wrapped network object together with the reason
                // as a plain Java string.
                D2DAndroid.CallStatic("socialNetworkPost", sn, reason);
            }  
        }
    }
}
