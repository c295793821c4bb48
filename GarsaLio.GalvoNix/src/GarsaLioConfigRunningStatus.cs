/*
 * Run state of a config: not running, running, or scheduled.
 */
namespace GarsaLio.GalvoNix
{
    public enum GarsaLioConfigRunningStatus : int
    {
        AAStatusNotRunning = 0,
        AAStatusRunning = 1,    
        AAStatusRunningScheduled = 2,
    }
}
