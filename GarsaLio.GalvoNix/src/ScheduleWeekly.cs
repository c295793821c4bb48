using System;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Threading;

namespace GarsaLio.GalvoNix
{
	public class ScheduleWeekly : ScheduleSettings
	{
		private int weekCount = 1;

		/// <summary>
		/// One flag per day, indexed from 0; the length must stay 7.
		/// </summary>
		private bool[] runningDays = new bool[] {true,true,true,true,true,true,
													true};
		private DateStartEndSettings dateStartEndSettings = new DateStartEndSettings();

		public int WeekCount
		{
			get
			{
				return weekCount;
			}
			// The setter ignores the value, so WeekCount is always 1 and only the weekly branch
			// below runs.
			set
			{
			}
		}

		public bool[] RunningDays
		{
			get
			{
				return runningDays;
			}
			set
			{
				if(value == null)
				{
					throw new NullReferenceException();
				}
				if(value.Length != 7)
					throw new IndexOutOfRangeException(
						"The length of passed array must be equal with 7");
				runningDays = value;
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
				return ScheduleRepeatMode.Weekly;
			}
		}

		public override ScheduleSettings Clone()
		{
			ScheduleWeekly obj = (ScheduleWeekly)base.Clone();
			obj.DateStartEndSettings = DateStartEndSettings.Clone();			
			obj.RunningDays = (bool[])RunningDays.Clone();
			return obj;
		}

		public override DateTime NextRunning(DateTime lastRunTime)
		{
			DateTime nextRunning = DateTime.MinValue;
			//check to see if job has expired
			if(DateTime.Today > DateStartEndSettings.EndDate && 
				!DateStartEndSettings.IsEndless)
			{
				nextRunning = base.NextRunning (lastRunTime);
			}
			else
			{
				// Week starts follow the current thread culture's FirstDayOfWeek, so results
				// depend on culture.
				DateTime firstDayOfStartWeek = GetDateOfFirstDayOfWeek(DateStartEndSettings.StartDate);
				DateTime firstDayOfWeek = GetDateOfFirstDayOfWeek(
					System.DateTime.Today);
				DateTime startDateOfWeekPeriodCount;
				int currentDayInWeek = (int)Thread.CurrentThread.CurrentCulture.
					DateTimeFormat.FirstDayOfWeek;
				int dateStart = 0;
				int defaultCulture = 0;

				if(WeekCount != 1)//week interval is greater than 1
				{
					currentDayInWeek--;
					if(currentDayInWeek < 0)
						currentDayInWeek = 7 + currentDayInWeek;//convert to value between 0-6
					if(firstDayOfWeek >= firstDayOfStartWeek )
					{
						dateStart = firstDayOfWeek.Subtract(
							firstDayOfStartWeek).Days / 7;
					}
					// Snaps to the start of the current WeekCount-week period counted from the
					// start week.
					if(dateStart % WeekCount != 0)										
						startDateOfWeekPeriodCount = firstDayOfStartWeek.
							AddDays((dateStart/WeekCount)*WeekCount
							* 7);
					else
						startDateOfWeekPeriodCount = firstDayOfStartWeek.
							AddDays(dateStart * 7);
				}
				else
				{						
					// RunningDays counts Monday as 0, so the scan starts today in the week that
					// begins on Monday: Wednesday is 2 and Sunday 6.
					currentDayInWeek = ((int)DateTime.Now.DayOfWeek + 6) % 7;
					startDateOfWeekPeriodCount = DateTime.Today.AddDays(-currentDayInWeek);
				}
                    

				if(WeekCount != 1 && Thread.CurrentThread.CurrentCulture.DateTimeFormat.
					FirstDayOfWeek != DayOfWeek.Monday)
				{
					// For cultures not starting on Monday the day index is shifted; with Sunday
					// first, the value is 1 and the index is reduced by 1.
					defaultCulture = 1-(int)Thread.CurrentThread.
						CurrentCulture.DateTimeFormat.FirstDayOfWeek;
					currentDayInWeek -= defaultCulture;                       
				}
				// Scans the days in order, jumping WeekCount weeks after each Sunday; the loop ends
				// on a match, once past a bounded end date, or at once when no day is checked.
				while(nextRunning == DateTime.MinValue && Array.IndexOf(RunningDays, true) >= 0)
				{                        
					for(int i =0;i<RunningDays.Length && 
						nextRunning == DateTime.MinValue;i++)
					{
						DateTime dateNow = startDateOfWeekPeriodCount.
							AddDays(currentDayInWeek + (defaultCulture));							
						DateTime now = dateNow.Add(RunningTimeOfDay);							
						// A day qualifies only if it is enabled, strictly in the future and not
						// before the start date.
						if(RunningDays[currentDayInWeek] && now > 
                            DateTime.Now && now >= DateStartEndSettings.StartDate)
						{
							if(DateStartEndSettings.IsEndless || 
								DateStartEndSettings.EndDate >= now )
							nextRunning = now;
						}
						currentDayInWeek++;
						// Past Sunday the scan goes on in the next period, so days are tried in
						// date order.
						if(currentDayInWeek > 6)
						{
							currentDayInWeek = 0;
							startDateOfWeekPeriodCount = startDateOfWeekPeriodCount.
								AddDays(7 * WeekCount);
						}
					}
					if(DateStartEndSettings.EndDate < startDateOfWeekPeriodCount
						&& !DateStartEndSettings.IsEndless)
						break;
				}

				// A run later than the end date plus the time of day is discarded as MinValue.
				if(nextRunning > DateStartEndSettings.EndDate.
					Add(RunningTimeOfDay) 
					&& !DateStartEndSettings.IsEndless)
					nextRunning = base.NextRunning(lastRunTime);
			}
			return nextRunning;
		}

		/// <summary>
		/// Returns midnight of the culture's first day of the week on or before the date; a
		/// positive gap steps back a week, for example a Monday start with a Wednesday date gives
		/// -2 days.
		/// </summary>
		private DateTime GetDateOfFirstDayOfWeek(DateTime date)
		{
			// First, determine foreign calendar FirstDayOfWeek
			int serverFirstDayOfWeek = (int)Thread.CurrentThread.CurrentCulture.
				DateTimeFormat.FirstDayOfWeek;

			// Second, determine foreign calendar day for this computer date
			int serverDay = (int)date.DayOfWeek;

			// Third difference between them
			int startDays = serverFirstDayOfWeek - serverDay;
			if(startDays > 0)
				startDays -= 7;


			// Calculate new start day
			DateTime beginDate = date.AddDays(startDays);
			return beginDate.Subtract(beginDate.TimeOfDay);
		}
	}
}
