/*
 * Mirrors the Windows token elevation types, which are numbered 1 to 3.
 */
namespace GarsaLio.GalvoNix
{
    public enum TOKEN_ELEVATION_TYPE
    {
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }
}
