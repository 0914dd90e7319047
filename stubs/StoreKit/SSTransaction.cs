// Stands in for the store plug-in's SSTransaction: the record of one purchase or gift that
// SocialStats keeps (and saves), BankUtility credits and WServerThread confirms to the game server.
public class SSTransaction
{
    public string transactionID;
    public string productID;
    public string receipt;
    public string time;
    public string price;
    public string defaultPrice;
    public string currencyCode;
    public int objectID;

    /// <summary>
    /// 0 a purchase, 1 a gift not yet given, 2 a gift given.
    /// </summary>
    public int gift;

    public int credits;
    public int credits_x;
    public int diamonds;
    public int diamonds_x;

    /// <summary>
    /// How far the server confirmation got: 2 once the server took the purchase, 3 once it was
    /// confirmed.
    /// </summary>
    public int sentToServer;

    public bool d2d;

    /// <summary>
    /// Sends the transaction to the game server for confirmation.
    /// </summary>
    public void Confirm()
    {
        WServerThread.S.SendTransaction(this);
    }
}
