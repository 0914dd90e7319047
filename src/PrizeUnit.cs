/*
 * Event arguments carrying a single prize code string.
 */
using System;

public class PrizeUnit : EventArgs {
    private string _prizeCode;

    public string PrizeCode {
        get {
            return _prizeCode;
        }
        set {
            _prizeCode = value;
        }
    }
}
