/*
 * Lets long-running work report an integer progress value and poll for cancellation.
 */
namespace ObdeDex
{
    public interface IBackgroundWorker
    {
        void ReportProgress(int a);
        bool isCancelled();
    }
}
