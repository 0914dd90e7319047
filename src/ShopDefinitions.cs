/*
 * Defines currencies, the free-gold source enums, and callback delegates for purchases, product
 * data and photo bytes.
 */
using System.Collections.Generic;

public enum Currency
{
    Credits,
    Reals,
    RUB,
    USD,
    EUR
}

/// <summary>
/// The three free-gold enums start at 1, so their default value 0 matches no named member.
/// </summary>
public enum FreeGoldAdvertizer
{
    TapJoy = 1,
    SponsorPay = 2
}

public enum FreeGoldOfferType
{
    Video = 1,
    Offerwall = 2
}

public enum FreeGoldPlace
{
    Background = 1,
    BankWindow = 2,
    BankProposal = 3,
    DailyBonus = 4
}

public delegate void RealBuysDelegate(List<SSTransaction> transactions);

public delegate void SKProductDelegate(Dictionary<string, SKProductData> data);

public delegate void FBPhotoDelegate(byte[] data);
