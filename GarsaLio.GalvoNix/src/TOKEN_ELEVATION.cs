/*
 * Managed layout of Windows TOKEN_ELEVATION; a nonzero value means the token is elevated.
 */
namespace GarsaLio.GalvoNix
{
    public struct TOKEN_ELEVATION
    {
        public uint TokenIsElevated;
    }
}
