/*
 * Handler signature that carries SyncProgressInfoEventArgs along with the sender.
 */
namespace GarsaLio.GalvoNix
{
    public delegate void ProgressReportedEventHandler(object sender,  SyncProgressInfoEventArgs e);
}
