namespace GarsaLio.GalvoNix
{
    public enum AALoggingLevel
    {
        None = 0,
        Default = 1,                /* startup shutdown, config change */
        Verbose = 2,                /* everything */
        /// <summary>
        /// The gap after 2 keeps these event-only levels apart from the general levels.
        /// </summary>
        SyncEventsOnly = 11,        /* no errors, no status - errors and status are also logged in default mode */
        SyncEventsAndCommands = 12  /* no errors, no status */
    }
}
