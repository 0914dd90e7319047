namespace SponsorPay
{
    /// <summary>
    /// Error passed to an ErrorHandler; it carries the message of the failed request.
    /// </summary>
    public class RequestError
    {
        public string Message;
    }
}
