/*
 * Four levels numbered 100 to 103. No member equals 0, which is the default value.
 */
namespace netshared
{
    public enum LogLevel
    {
        DEBUG = 100,
        WARNING = 101,
        INFO = 102,
        ERROR = 103 
    }
}
