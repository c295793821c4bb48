/*
 * Whether a config is idle, running, or being browsed.
 */
namespace GarsaLio.GalvoNix
{
    public enum SyncConfigState
    {
        None = 0,
        Running = 1,
        Browsing = 2
    };
}
