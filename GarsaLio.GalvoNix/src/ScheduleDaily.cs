/*
 * Works out the next run of a job that repeats every DayCount days at RunningTimeOfDay, truncated
 * to hour and minute. NextRunning ignores lastRunTime and the start/end settings and reckons only
 * from the current clock. Clone gives the copy its own date settings object.
 */
using System;

namespace GarsaLio.GalvoNix
{
	public class ScheduleDaily : ScheduleSettings
	{
		private int dayCount = 1;
		private DateStartEndSettings dateStartEndSettings = 
			new DateStartEndSettings();

		public int DayCount
		{
			get
			{
				return dayCount;
			}
			set
			{
				// Zero or a negative value is rejected, so at least one day always separates runs.
				if(value <= 0)
					throw new ArgumentException(
						"The value must be larger than 0");
				dayCount = value;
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
				return ScheduleRepeatMode.Daily;
			}
		}

		public override ScheduleSettings Clone()
		{
			ScheduleDaily obj = (ScheduleDaily)base.Clone();
			obj.DateStartEndSettings = DateStartEndSettings.Clone();
			return obj;
		}

		/// <summary>
		/// Example with 09:00 and DayCount 2. At 08:59:30 the first pick is today 09:00, which
		/// falls before now + 2 minutes, so it moves to two days later. At 10:00 the pick is
		/// already today 09:00 + 2 days.
		/// </summary>
		public override DateTime NextRunning(DateTime lastRunTime)
		{
			DateTime now = DateTime.Now;
			DateTime result = DateTime.MinValue;
			TimeSpan configured = RunningTimeOfDay;
			TimeSpan current = now.TimeOfDay;
			if(current.TotalMinutes > configured.TotalMinutes)
			{
				result = new DateTime(
					now.Year,now.Month,now.Day,
					RunningTimeOfDay.Hours,
					RunningTimeOfDay.Minutes,
					0).AddDays(DayCount);
			}
			else
			{
				result = new DateTime(
					now.Year,now.Month,now.Day,
					RunningTimeOfDay.Hours,
					RunningTimeOfDay.Minutes,
					0);
			}
			// A time within the next two minutes is treated as missed and pushed another DayCount
			// days ahead.
			const int TWO_MINUTE = 2;
			now = now.AddMinutes(TWO_MINUTE);
			if(result<now)
				result = result.AddDays(DayCount);
			return result;
		}
	}
}
