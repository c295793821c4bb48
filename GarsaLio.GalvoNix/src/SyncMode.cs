/*
 * Sync modes numbered as powers of two, from 1 to 32.
 */
namespace GarsaLio.GalvoNix
{
    public enum SyncMode
    {
        Automatic = 1,
        SourceDBOnly = 2,
        SourceTargetOnly = 4,
        SourceDBAndSourceTarget = 8,
        Mirror = 16,
        Encrypted = 32
    }
}
