/*
 * A common contract for background workers that a caller can stop.
 */
namespace Calredex.Common.Threads
{
    public interface IThread
    {
        void Stop();
    }
}
