/*
 * Identifies the GUI app, runner, or service by fixed integer values.
 */
namespace GarsaLio.GalvoNix
{
    public enum GarsaLioAppName : int
    {
        GarsaLioGuiApp = 1,
        GarsaLioRunner = 2,
        GarsaLioService = 3,
    }
}
