/*
 * Supplies product data and purchases for the Google Play store and reports results through
 * delegates the caller passes in. When not on Android, or in a test bundle, RequestProductData
 * builds a catalogue from editor data and returns it at once. Otherwise it sends a JSON request
 * with the public key and product ids to a new raw interface, passing itself as callback, and
 * onProductListReceived turns the reply into the same dictionary for the stored delegate.
 * RequestProductData must run before purchase or restoreTransactions, since it creates the raw
 * interface they use.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unibill.Impl;


namespace Unibill.Impl
{
	/**
	 * Google Play implementation for the IBillingService interface.
	 */
	public class GooglePlayBillingService : IBillingService
	{
		/// <summary>
		/// Set by the constructor, so it refers to the most recently created instance.
		/// </summary>
		public static GooglePlayBillingService S;

		public GooglePlayBillingService ()
		{
			S = this;
		}
		private IRawGooglePlayInterface rawInterface;

		public void RequestProductData(string ids, SKProductDelegate del) 
		{
			if (!NativePlugin.IsAndroid() || NativePlugin.IsTestBundle())
			{
				var res = new Dictionary<string, SKProductData>();
				// Duplicate ids keep the first entry, so bank entries win over enabled sale
				// actions with the same id.
				Data.EditorParsedData.S.BankEntries.Values.ToList().ForEach(a=>
				{
					SKProductData s = new SKProductData();
					s.appleID = a.AppleID;
					s.localizedTitle = "Nazvanie (" + a.Row + "," + a.Column + ")";
					s.localizedDesctiption = "Opisanie (" + a.Row + "," + a.Column + ")";
					s.price = a.DefaultPrice.ToString();
					s.localizedPrice = a.DefaultPrice + " rub";
					s.currencyCode = "USD";
					if (!res.ContainsKey(s.appleID))
					res.Add(s.appleID, s);
				});
				Data.EditorParsedData.S.SaleActions.Values.OfType<DirectItemBuyAction>().Where(a=>a.IsEnabled).ToList().ForEach(a=>
					{
						SKProductData s = new SKProductData();
						s.appleID = a.ProductID;
						s.localizedTitle = "";
						s.localizedDesctiption = "";
						s.price = a.DefaultPrice.ToString();
						s.localizedPrice = a.DefaultPrice + " rub";
						s.currencyCode = "USD";
						if (!res.ContainsKey(s.appleID))
							res.Add(s.appleID, s);
					});
				del(res);
				return;
			}
			skDel = del;
			Hashtable requestHash = new Hashtable();
			requestHash.Add("publicKey", GooglePlayDownloader.GetGPKey());
			ArrayList products = new ArrayList();
			// Ids come one per line and empty lines are skipped, so "a\n\nb" yields two products,
			// each marked consumable.
			foreach(var p in ids.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var ph = new Hashtable();
				ph.Add("productId", p);
				ph.Add("consumable", true);
				products.Add(ph);
			}
			requestHash.Add("products", products);
			string request = requestHash.toJson();
			
			// A new raw interface is created on every request, replacing any earlier one.
			rawInterface = new RawGooglePlayInterface();
			rawInterface.initialise(this,request);
		}
		#region implemented abstract members of IBillingService

		public void initialise (IBillingServiceCallback callback)
		{
		}

		public void restoreTransactions ()
		{
			rawInterface.restoreTransactions();
		}

		public void purchase (string item)
		{
			rawInterface.purchase(item);
		}
		#endregion
		private SKProductDelegate skDel;

		private GooglePurchaseDelegate purchaseDel;
		public void purchase (string item, GooglePurchaseDelegate del)
		{
			purchaseDel = del;
			purchase(item);
		}

		#region IBillingServiceCallback 
		public void onBillingNotSupported ()
		{
			UnityEngine.Debug.Log("Billing not supported");
		}
		
		public void onPurchaseSucceeded (string json)
		{

			UnityEngine.Debug.Log("purchase ok: " + json);
			// The reply is decoded in three layers: the outer object's signature field holds JSON
			// whose json field holds the signed purchase data, while the receipt keeps the whole
			// signature string.
			var response = (Hashtable) MiniJSON.jsonDecode(json);
			var premap = (Hashtable) MiniJSON.jsonDecode(response["signature"].ToString());
			var signedData = (Hashtable) MiniJSON.jsonDecode(premap["json"].ToString());
			var purchase = new GooglePlayPurchase();
			purchase.orderID = signedData["orderId"].ToString();
			purchase.productID = signedData["productId"].ToString();
			purchase.packageName = signedData["packageName"].ToString();
			purchase.purchaseState = int.Parse(signedData["purchaseState"].ToString());
			purchase.receipt = response["signature"].ToString();
			purchaseDel(purchase);
		}
		
		public void onPurchaseCancelled (string item)
		{
			UnityEngine.Debug.Log("Purchase cancelled: " + item);
			// Cancelled, refunded and failed purchases all reach the caller as null, so the
			// delegate alone cannot tell them apart.
			purchaseDel(null);
		}
		
		public void onPurchaseRefunded (string item)
		{
			UnityEngine.Debug.Log("Purchase refunded: " + item);
			purchaseDel(null);
		}
		
		public void onPurchaseFailed (string item)
		{
			UnityEngine.Debug.Log("Purchase failed: " + item);
			purchaseDel(null);
		}
		
		public void onTransactionsRestored (string success)
		{
			UnityEngine.Debug.Log("Transactions: " + success);
		}
		
		public void onInvalidPublicKey (string key)
		{
			UnityEngine.Debug.Log("Invalid public key" );
		}
		#endregion
		public void onProductListReceived (string productListString)
		{
			
			UnityEngine.Debug.Log("Product list ok" );
			
			var res = new Dictionary<string, SKProductData>();
			
		    // The list is an object keyed by product id; each value's price becomes
		    // localizedPrice, while price and currencyCode stay empty.
		    var ps = (Hashtable) MiniJSON.jsonDecode(productListString);
			
			foreach(var item in ps.Keys)
			{
				Hashtable ph = (Hashtable) ps[item];
				var mp = new SKProductData();
				mp.appleID = item.ToString();
				mp.currencyCode = string.Empty;
				mp.localizedDesctiption = ph["localizedDescription"].ToString();
				mp.localizedTitle = ph["localizedTitle"].ToString();
				mp.localizedPrice = ph["price"].ToString();
				mp.price = string.Empty;
				res.Add(mp.appleID, mp);
				UnityEngine.Debug.Log(mp.appleID + ": " + mp.localizedPrice);
			}
			
			skDel(res);
		}
	}
	public static class MiniJsonExtensions
	{
		public static string toJson( this Hashtable obj )
		{
			return MiniJSON.jsonEncode( obj );
		}

		public static string toJson( this Dictionary<string,string> obj )
		{
			return MiniJSON.jsonEncode( obj );
		}

		/// <summary>
		/// These parsers return null rather than throwing when the decoded JSON is of the other
		/// kind.
		/// </summary>
		public static ArrayList arrayListFromJson( this string json )
		{
			return MiniJSON.jsonDecode( json ) as ArrayList;
		}
		
		public static Hashtable hashtableFromJson( this string json )
		{
			return MiniJSON.jsonDecode( json ) as Hashtable;
		}
	}
}
