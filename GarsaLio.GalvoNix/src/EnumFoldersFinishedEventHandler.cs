/*
 * Handler signature that receives the sender and EnumFoldersFinishedEventArgs.
 */
namespace GarsaLio.GalvoNix
{
    public delegate void EnumFoldersFinishedEventHandler(object sender, EnumFoldersFinishedEventArgs e);
}
