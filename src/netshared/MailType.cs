/*
 * Four mail kinds numbered 0 to 3. Mail is the default value.
 */
namespace netshared
{
    public enum MailType
    {
        Mail = 0,
        Push = 1,
        EventMessageBody = 2,
        Prize = 3
    }
}
