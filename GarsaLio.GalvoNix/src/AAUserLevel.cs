/*
 * User experience level: none, simple, or advanced.
 */
namespace GarsaLio.GalvoNix
{
    public enum AAUserLevel
    {
        None = 0,
        Simple = 1,
        Advanced = 2
    }
}
