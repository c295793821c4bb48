namespace GarsaLio.GalvoNix
{
    /// <summary>
    /// Handler signature that receives SynchronizationFinishedEventArgs.
    /// </summary>
    public delegate void SynchronizationFinishedEventHandler(object sender, SynchronizationFinishedEventArgs e);
}
