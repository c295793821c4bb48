/*
 * Repeats a job every MinuteInterval minutes, at least 2, counted from the last run or from now on
 * the first run. Clone gives the copy its own date settings.
 */
using System;

namespace GarsaLio.GalvoNix
{
	public class ScheduleMinuteHour : ScheduleSettings
	{
		private int minuteInterval;
		private DateStartEndSettings dateStartEndSettings = new DateStartEndSettings();
		
		public int MinuteInterval
		{
			get
			{
				// A new object holds 0, so the first read stores and returns a default of 120
				// minutes.
				if(minuteInterval < 1)
					minuteInterval = 120;

				return minuteInterval;
			}
			set
			{
				// Values of 1 or less are rejected, so the smallest accepted interval is 2
				// minutes.
				if(value <= 1)
					throw new ArgumentException("The value must be larger than 1");
				minuteInterval = value;
			}
		}

		public DateStartEndSettings DateStartEndSettings
		{
			get
			{
				return dateStartEndSettings;
			}
			set
			{
				if(value == null)
				{
					throw new NullReferenceException();
				}
				dateStartEndSettings = value;
			}
		}

		public override ScheduleRepeatMode ScheduleRepeatMode
		{
			get
			{
				return ScheduleRepeatMode.MinuteHour;
			}
		}

		public override ScheduleSettings Clone()
		{
			ScheduleMinuteHour obj = (ScheduleMinuteHour)base.Clone();
			obj.DateStartEndSettings = DateStartEndSettings.Clone();
			return obj;
		}

		public override DateTime NextRunning(DateTime lastRunTime)
		{
			DateTime startTime = DateTime.MinValue;
			DateTime now = DateTime.Now;
			if(lastRunTime==DateTime.MinValue)
			{
				startTime = now.AddMinutes(MinuteInterval);
			}
			else
			{
				startTime = lastRunTime.AddMinutes(MinuteInterval);
				// Compare below 1 means at or before now, so steps repeat until the time is in the
				// future. With 120 minutes, a last run at 08:00 and now 13:15, this gives 10:00,
				// then 12:00, then 14:00.
				while(System.DateTime.Compare(startTime,
					now) < 1)
					startTime = startTime.AddMinutes(
						MinuteInterval);
			}
			return startTime;
		}
	}
}
