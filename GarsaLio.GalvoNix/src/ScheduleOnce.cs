/*
 * Runs a job once at RunOn plus RunningTimeOfDay. RunOn defaults to the construction date at
 * midnight.
 */
using System;

namespace GarsaLio.GalvoNix
{
	public class ScheduleOnce : ScheduleSettings
	{
		private DateTime runOn = DateTime.Now.Date;
		public DateTime RunOn
		{
			get
			{
				return runOn;
			}
			set
			{
				runOn = value;
			}
		}

		public override ScheduleRepeatMode ScheduleRepeatMode
		{
			get
			{
				return ScheduleRepeatMode.Once;
			}
		}

		public override DateTime NextRunning(DateTime lastRunTime)
		{
			DateTime newRunTime = RunOn.Add(RunningTimeOfDay);

			// Once that moment has passed, the base method returns DateTime.MinValue, meaning no
			// further run.
			if(newRunTime <= System.DateTime.Now)
				newRunTime = base.NextRunning(lastRunTime);

			return newRunTime;
		}
	}
}
