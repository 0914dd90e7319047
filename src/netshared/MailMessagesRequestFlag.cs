/*
 * These bit flags combine. For example, Urgent | Read gives 5.
 */
namespace netshared
{
    using System;

    [Flags]
    public enum MailMessagesRequestFlag
    {
        Urgent = 1,
        Unread = 2,
        Read = 4
    }
}
