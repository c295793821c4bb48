namespace GarsaLio.GalvoNix
{
    public enum AANextAction : int
    {
        NextActionNone = 0,           /* no further operation execute NextCommand */
        NextActionSuspend = 1,        /* go into suspend after sync job has finished */
        NextActionHibernate = 2,      /* go into hibernate after sync job has finished */
        /// <summary>
        /// With this value another sync job runs after this one instead of the machine suspending
        /// or hibernating.
        /// </summary>
        NextActionRunSync = 3,        /* run next sync job after this job has finished */
    }
}
