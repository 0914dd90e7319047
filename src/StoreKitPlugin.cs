/*
 * Runs an in-app purchase flow through static methods. On an iOS player that is not a test bundle,
 * these methods call the _SK methods. Otherwise they simulate the store from editor data. In
 * simulated mode the static lastBuy string stands for the single pending transaction: Buy sets it,
 * the count and process methods report on it, GetLastBuy returns it and FinishBuy clears it.
 * Strings passed to the _SK methods are copied into unmanaged ANSI memory and freed right after
 * each call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;

/// <summary>
/// Holds one product's store listing, with every value, price included, kept as a string.
/// </summary>
public class SKProductData
{
	public string localizedTitle;
	public string localizedDesctiption;
	public string price;
	public string localizedPrice;
	public string appleID;
	public string currencyCode;
}

public class StoreKitPlugin : UnityEngine.MonoBehaviour
{
    public const int BUY_RESULT_NOT_READY = 0;
    public const int BUY_RESULT_OK = 1;
    public const int BUY_RESULT_CHEAT = 2;
    public const int BUY_RESULT_FAILED = 3;
    public const int BUY_RESULT_SERVER_ERROR = 4;

		/// <summary>
		/// Holds the simulated pending purchase id, where empty means nothing is pending. Only Buy
		/// sets it and only FinishBuy empties it.
		/// </summary>
		static string lastBuy = string.Empty;

		/// <summary>
		/// Simulated mode has no store to take the money, so a simulated Buy stays unpaid and leaves
		/// nothing pending unless this is set (only a test sets it).
		/// </summary>
		public static bool SimulatedPurchasePaid;
		
		/// <summary>
		/// Each _SK method below only returns a fixed value or does nothing, and the public
		/// wrappers call them only on a non-test iOS player.
		/// </summary>
		public static void _SKStart ()
		{
		}

		public static int _SKCanMakePayments ()
		{
			return 1; 	
		}
		
		public static int _SKIsProductDataReady ()
		{
			return 1; 	
		}

		public static IntPtr _SKGetProductData ()
		{
			return IntPtr.Zero; 
		}
		
		public static void _SKRequestProductData (IntPtr ids)
		{
		}
		
		public static void _SKBuy (IntPtr id)
		{
		}
		
		public static int _SKProcessPendingTransactions (IntPtr except)
		{
			return 1; 
		}
		
		public static int _SKGetPendingTransactionCount ()
		{
			return 0;
		}
		
		public static void _SKFinishBuy ()
		{
		}
		
		public static IntPtr _SKGetLastBuy ()
		{
			return IntPtr.Zero;
		}


			
	public static bool IsIOS()
	{
		return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer;
	}

		public static bool IsTestBundle()
		{
			return NativePlugin.IsTestBundle();
		}

			
			
	public static void Start ()
		{
            if (!IsIOS() || IsTestBundle())
            {
                return;
            }
           
        _SKStart();
		}

		public static bool CanMakePayments ()
		{
            if (!IsIOS() || IsTestBundle())
            {
                return true;
            }

			return _SKCanMakePayments() != 0;
		}
		
		public static bool IsProductDataReady ()
		{
            if (!IsIOS() || IsTestBundle())
            {
                return true;
            }

			return _SKIsProductDataReady() != 0;
		}

		public static void RequestProductData (string ids)
		{
            if (!IsIOS() || IsTestBundle())
            {
                return;
            }
            // The buffer is freed as soon as the call returns, so the pointer is valid only for
            // the duration of _SKRequestProductData.
            IntPtr idsPtr = Marshal.StringToHGlobalAnsi(ids);
        _SKRequestProductData(idsPtr);
			Marshal.FreeHGlobal(idsPtr);
		}
		
		public static Dictionary<string, SKProductData> GetProductData()
		{
			Dictionary<string, SKProductData> res = new Dictionary<string, SKProductData>();

			string s = string.Empty;

            // Builds the simulated catalogue from bank entries first and then from enabled
            // DirectItemBuyAction entries. Because of the ContainsKey checks, a bank entry wins
            // over a sale action that has the same id.
            if (!IsIOS() || IsTestBundle())
            {
                Data.EditorParsedData.S.BankEntries.Values.ToList().ForEach(a =>
                {

                    var psd = new SKProductData();
                    psd.appleID = a.AppleID;
                    // Title and description are built from Row and Column, so Row 2 and Column 3
                    // give a "(2,3)" suffix.
                    psd.localizedTitle = "Nazvanie (" + a.Row + "," + a.Column + ")";
                    psd.localizedDesctiption = "Opisanie (" + a.Row + "," + a.Column + ")";
                    psd.price = a.DefaultPrice.ToString();
                    // A DefaultPrice of 99 gives price "99" and localizedPrice "99 rub".
                    psd.localizedPrice = a.DefaultPrice + " rub";
                    psd.currencyCode = "USD";
                    if (!res.ContainsKey(psd.appleID))
                        res.Add(psd.appleID, psd);
                });

                Data.EditorParsedData.S.SaleActions.Values.OfType<DirectItemBuyAction>().Where(a => a.IsEnabled).ToList()
                    .ForEach(a =>
                    {

                        var psd = new SKProductData();
                        psd.appleID = a.ProductID;
                        psd.localizedTitle = "";
                        psd.localizedDesctiption = "";
                        psd.price = a.DefaultPrice.ToString();
                        psd.localizedPrice = a.DefaultPrice + " rub";
                        psd.currencyCode = "USD";
                        if (!res.ContainsKey(psd.appleID))
                            res.Add(psd.appleID, psd);
                    });

                return res;
               

            }
             s = Marshal.PtrToStringAnsi( _SKGetProductData());
            // Records are separated by newlines, with empty ones dropped. Each record has
            // tab-separated fields in the order title, description, price, localized price, id and
            // currency.
            string[]  items = s.Split (new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string item in items) {
				// A record with fewer than six fields, or with an id already added, throws, and
				// the empty catch skips it, so the first record for an id is kept.
				try {
					var psd = new SKProductData ();
					string[] fields = item.Split (new char[]{'\t'});
					psd.localizedTitle = fields [0];
					psd.localizedDesctiption = fields [1];
					psd.price = fields [2];
					psd.localizedPrice = fields [3];
					psd.appleID = fields [4];
					psd.currencyCode = fields [5];
					res.Add (psd.appleID, psd);
				} catch (Exception) {
				}
			}
			return res;
		}
		
		public static void Buy (string id)
		{
            if (!IsIOS() || IsTestBundle())
            {
                if (SimulatedPurchasePaid)
                    lastBuy = id;
                return;
            }
			IntPtr idPtr = Marshal.StringToHGlobalAnsi(id);
			_SKBuy(idPtr);
			Marshal.FreeHGlobal(idPtr);
		}
		
		public static int GetPendingTransactionCount()
		{
            if (!IsIOS() || IsTestBundle())
            {
                // Reports 1 while a simulated buy is pending and 0 otherwise.
                return lastBuy.Length == 0 ? 0 : 1;
            }


			return _SKGetPendingTransactionCount();
		}

		public static int ProcessPendingTransactions (string except)
		{
            if (!IsIOS() || IsTestBundle())
            {
                // Returns 1 if a purchase is pending and -1 if not. The except argument is ignored
                // here.
                return lastBuy.Length > 0 ? 1 : -1;
            }
            IntPtr exceptPtr = Marshal.StringToHGlobalAnsi(except);
			int result = _SKProcessPendingTransactions(exceptPtr);
			Marshal.FreeHGlobal(exceptPtr);
			return result;
		}
		
		public static void FinishBuy ()
		{
            if (!IsIOS() || IsTestBundle())
            {
                // Clearing lastBuy here is the only way a simulated pending state ends.
                lastBuy = string.Empty;
                return;
            }
			_SKFinishBuy();
		}
		
		public static string GetLastBuy ()
		{
            if (!IsIOS() || IsTestBundle())
            {
                // Returns the id, the current UTC ticks and "fake", separated by newlines. With no
                // pending buy, the first line is empty.
                var now = DateTime.UtcNow.Ticks;
                return lastBuy + "\n" + now + "\nfake";
            }
            return Marshal.PtrToStringAnsi(_SKGetLastBuy());
		}

}
