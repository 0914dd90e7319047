/*
 * A logging sink with four severity methods, each of which takes any object as its message.
 */
namespace netshared
{
    public interface ILogger
    {
        void Error(object msg);
        void Info(object msg);
        void Debug(object msg);
        void Warn(object msg);
    }
}
