/*
 * Outcome of a sync run: none, aborted, completed, or failed.
 */
namespace GarsaLio.GalvoNix
{
    public enum SyncRunResult
    {
        None = 0,
        Aborted = 1,
        Completed = 2,
        Failed = 3,
    }
}
