namespace GarsaLio.GalvoNix
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// List with schedule job definitions
    /// </summary>
    public class ScheduleJobCollection : List<ScheduleJob>
    {
        /// <summary>
        /// Gets next scheduled job that must be run
        /// </summary>
        /// <param name="lastRunTime">last job running time</param>
        /// <returns>next scheduled job that must be run. Will returns null if there are no schedule outheres</returns>
        public ScheduleJob NextRunningJob(DateTime lastRunTime)
        {
            // The job whose next run time comes first; jobs with no further run are passed over.
            DateTime relevancyTime = DateTime.MinValue;
            ScheduleJob result = null;
            foreach (ScheduleJob job in this)
            {
                DateTime running = DateTime.MinValue;
                try
                {
                    running = job.ScheduleSettings.NextRunning(lastRunTime);
                }
                catch (Exception e)
                {
                    // A failing job is logged and treated as having no next run. One bad schedule
                    // does not stop the scan.
                    Console.WriteLine("ScheduleJob NextRunningJob exception: " + e.Message);                                        
                }
                if (running != DateTime.MinValue && (result == null || running < relevancyTime))
                {
                    relevancyTime = running;
                    result = job;
                }
            }
            return result;
        }
    }
}
