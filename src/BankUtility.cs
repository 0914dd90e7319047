/*
 * Delivers bank purchases, helpdesk gifts and box bonuses to the player, and fetches store product
 * data. GivePurchaseToPlayer finds the bank entry by product ID, fills the transaction's price
 * fields, applies a currency multiplier and credits the player. Products with no bank entry go to
 * enabled direct item sale actions instead. LoadInfoFromServer attaches the product data to bank
 * entries, or keeps it in a separate dictionary for direct sales. Init hooks UI transitions:
 * opening the currency or in-app window requests gifts and loads product data until one load
 * succeeds.
 */
using UnityEngine;
using System.Collections;
using Data;
using System.Collections.Generic;
using System;
using Rewards;
using System.Linq;

public static class BankUtility
{
    /// <summary>
    /// Set only after a non-empty product list arrives; once set, transitions stop requesting
    /// product data.
    /// </summary>
    public static volatile bool WasDataReceived;


    public static Queue<SSTransaction> BankPurchases = new Queue<SSTransaction>();
    
    /// <summary>
    /// Store data for product IDs that have no bank entry, keyed by product ID and read by
    /// DirectBuy.
    /// </summary>
    public static Dictionary<string, SKProductData> NonBankEntryProductData = new Dictionary<string, SKProductData>();
    
    /// <summary>
    /// Returns null both for direct sale purchases and for unknown product IDs. It expects
    /// LoadInfoFromServer to have set ServerInfo on the matched entry.
    /// </summary>
    public static BankEntryInfo GivePurchaseToPlayer(SSTransaction t)
    {
        //find bank entry
        var entry = EditorParsedData.S.BankEntries.Values.FirstOrDefault(a => a.AppleID == t.productID);
        if(entry == null)
        {
            var directAction = EditorParsedData.S.SaleActions.Values.OfType<DirectItemBuyAction>().Where(a => a.IsEnabled).FirstOrDefault(a => a.ProductID == t.productID);
            if(directAction != null)
            {
                DirectBuy(t, directAction);
            }
            else
            {
                Log.Print("Invalid product id: " + t.productID);
            }
            return null;
        }
        
        t.defaultPrice = entry.DefaultPrice.ToString();
        t.price = entry.ServerInfo.price;
        t.currencyCode = entry.ServerInfo.currencyCode;
        t.objectID = entry.ID;
        
        // Both the base amount and the multiplied amount are stored. A multiplier action recorded
        // in SocialStats takes precedence over the current sale multiplier. For example, Value 100
        // at 1.5 stores 100 and 150 and credits 150. The int cast truncates, so 3 at 1.5 gives 4.
        if(entry.IsCrystals)
        {
            t.credits = t.credits_x = 0;
            t.diamonds = entry.Value;
            float currencyMultiplier;
            if(entry.IsActionMultiplierDiscarded)
            {
                currencyMultiplier = 1;
            }
            else
            {
                // The recorded action must still exist among the sale actions, and it is cast to
                // BankSaleAction.
                if(SocialStats.S.LastCurrencyMultiplierActionID.HasValue && EditorParsedData.S.SaleActions.ContainsKey(SocialStats.S.LastCurrencyMultiplierActionID.Value))
                {
                    currencyMultiplier = ((BankSaleAction)EditorParsedData.S.SaleActions[SocialStats.S.LastCurrencyMultiplierActionID.Value]).Multiplier;
                }
                else
                {
                    currencyMultiplier = SaleActionsManager.S.GetCurrencyMultiplier(Currency.Reals);
                }
            }
            t.diamonds_x = (int)(entry.Value * currencyMultiplier);
        }
        else
        {
            t.diamonds = t.diamonds_x = 0;
            t.credits = entry.Value;
            float currencyMultiplier;
            if(entry.IsActionMultiplierDiscarded)
            {
                currencyMultiplier = 1;
            }
            else
            {
                if(SocialStats.S.LastCurrencyMultiplierActionID.HasValue && EditorParsedData.S.SaleActions.ContainsKey(SocialStats.S.LastCurrencyMultiplierActionID.Value))
                {
                    currencyMultiplier = ((BankSaleAction)EditorParsedData.S.SaleActions[SocialStats.S.LastCurrencyMultiplierActionID.Value]).Multiplier;
                }
                else
                {
                    currencyMultiplier = SaleActionsManager.S.GetCurrencyMultiplier(Currency.Credits);
                }
            }
            t.credits_x = (int)(entry.Value * currencyMultiplier);
        }

        if(entry.IsCrystals)
        {   
            PlayerContext.S.RealMoney += t.diamonds_x;
        }
        else
        {
            PlayerContext.S.GameMoney += t.credits_x;
        }
        
        // Clearing the recorded action makes its multiplier apply to this one purchase.
        SocialStats.S.LastCurrencyMultiplierActionID = null;
        
        PlayerContext.S.SaveToDisk();
        
        return entry;
    }
    
    private static void DirectBuy(SSTransaction t, DirectItemBuyAction action)
    {
        // Uses the dictionary indexer, so the product list must have been loaded with this product
        // ID.
        var info = NonBankEntryProductData[action.ProductID];

        t.defaultPrice = action.DefaultPrice.ToString();
        t.price = info.price;
        t.currencyCode = info.currencyCode;
        t.objectID = action.ID;
        t.credits = t.credits_x = 0;

        var reward = action.Reward;
        // A direct purchase is recorded as crystals only, with the base and multiplied amounts
        // both equal to the reward's crystal count.
        t.diamonds = t.diamonds_x = reward.GetCrystals();
        
        reward.Claim(action, isTextAnimated: false, ignoreMaxCount: true);
        
        SaleActionsManager.S.CompleteActionOrComplexEvent(action.ID);

        PlayerContext.S.SaveToDisk();
    }
    
    public static void GiveBoxBonusToPlayer(BankEntryInfo entry)
    {
        // Any failure, including a null or non-box bonus, is logged and not rethrown.
        try
        {
            var box = entry.Bonus as BankEntryInfo.BoxBonus;
            var multipleRewards = new MultipleRewards(new List<Reward>(box.FixedReward.Select(ida => new ItemReward(ida.ID, ida.Amount)))){Source = "bank_bonus"};
            multipleRewards.Claim(entry, isTextAnimated: false, ignoreMaxCount: true);
        
            SocialStats.S.LastBoxBonusActionID = null;

            PlayerContext.S.SaveToDisk();
        }
        catch(Exception ex)
        {
            Log.Error(Log.Subsystems.General, "Couldn't deliver box bonus: " + ex, false, false);
        }
    }
    
    public static void GiveGiftToPlayer(SSTransaction t)
    {
        Log.Print("Receiving gift from helpdesk/daltaria: " + t.diamonds + " diamonds, " + t.credits + " credits.");
        
        PlayerContext.S.RealMoney += t.diamonds;
        PlayerContext.S.GameMoney += t.credits;

        // Marks the transaction as a delivered gift. The balance is saved before the transaction
        // is confirmed.
        t.gift = 2;

        PlayerContext.S.SaveToDisk();
        t.Confirm();
    }
    
    public static void LoadInfoFromServer(Action<bool> callback)
    {
        SocialStats.S.GetProductList(dict =>
        {
            // A null or empty list counts as failure and leaves the earlier product data and
            // WasDataReceived untouched.
            if(dict == null || dict.Count == 0)
            {
                if(callback != null)
                {
                    callback(false);
                }
                return;
            }
            
            WasDataReceived = true;
            // Rebuilt on each successful load; bank entries are matched by their AppleID, which is
            // the rewritten ID on Android.
            NonBankEntryProductData.Clear();
            
            foreach(var kvp in dict)
            {
                var entry = EditorParsedData.S.BankEntries.Values.FirstOrDefault(a => a.AppleID == kvp.Key);
                if(entry != null)
                {
                    entry.ServerInfo = kvp.Value;
                }
                else
                {
                    NonBankEntryProductData.Add(kvp.Key, kvp.Value);
                }
            }
            if(callback != null)
            {
                callback(true);
            }
        });
    }
    
    public static void Init()
    {
        UITransitionManager.StartedTransition += OnTransition;
    }
    
    private static void OnTransition(Type type, bool isOpen)
    {
        // Gifts are requested every time the currency window opens, whatever the product data
        // check below decides.
        if(type == typeof(CurrencyController) && isOpen)
        {
            SocialStats.S.GetHelpDeskGifts();
        }

        // Product data is loaded only when the currency or in-app window opens, and only until a
        // load has succeeded.
        if((type != typeof(CurrencyController) && type != typeof(InAppWindow)) || !isOpen || WasDataReceived)
        {
            return;
        }
        LoadInfoFromServer(isSuccess =>
        {
            if(isSuccess)
            {
                // Refreshes whichever window is open, checking the currency window first.
                if((bool)CurrencyController.Instance)
                {
                    CurrencyController.Instance.UpdateInfo();
                }
                else if((bool)InAppWindow.Instance)
                {
                    InAppWindow.Instance.UpdateActionButton();
                }
            }
        });
    }

}
