/*
 * Transfer protocol choice, with explicit values that are not contiguous.
 */
namespace GarsaLio.GalvoNix
{
    public enum Protocol
    {
        None = 0,
        FTP = 2,
        SFTP = 8
    };
}
