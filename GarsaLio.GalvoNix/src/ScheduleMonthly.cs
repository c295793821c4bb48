namespace GarsaLio.GalvoNix
{
    using System;

    /// <summary>
    /// Monthly schedule settings
    /// </summary>
    public class ScheduleMonthly : ScheduleSettings
    {
        private int dayCount = 1;
        private DayOfWeek dayOfWeek = DayOfWeek.Monday;
        
        /// <summary>
        /// Member field for <see cref="IsSpecial"/>
        /// </summary>
        private bool isSpecial = false;
        
        /// <summary>
        /// Member field for <see cref="DayIndex"/>
        /// </summary>
        private WeeklyScheduleDayIndex dayIndex = WeeklyScheduleDayIndex.First;

        /// <summary>
        /// Member field for <see cref="RunningMonths"/>
        /// </summary>
        private bool[] runningMonths = new bool[] { true, true, true, true, true, true, true, true, true, true, true, true };

        /// <summary>
        /// Member field for <see cref="DateStartEndSettings"/>
        /// </summary>
        private DateStartEndSettings dateStartEndSettings = new DateStartEndSettings();
       

        #region Public properties

        /// <summary>
        /// False if job is scheduled for spesific day number in month (e.g. 21th day in month)
        /// True if job is scheduled for specific weekday in month (eg. every first monday in month)
        /// </summary>
        public bool IsSpecial
        {
            get { return isSpecial; }
            set { isSpecial = value; }
        }

        /// <summary>
        /// Day number in month
        /// </summary>
        public int DayCount
        {
            get { return dayCount; }
            set 
            {
                if (value <= 0)
                    throw new ArgumentException("This property must be larger than 0");

                dayCount = value; 
            }
        }

        /// <summary>
        /// Weekday if the job is scheduled for weekday
        /// </summary>
        public DayOfWeek DayOfWeek
        {
            get { return dayOfWeek; }
            set { dayOfWeek = value; }
        }

        /// <summary>
        /// If the job is scheduled for weekday in schedule - what week in month to choose
        /// </summary>
        public WeeklyScheduleDayIndex DayIndex
        {
            get { return dayIndex; }
            set { dayIndex = value; }
        }

        /// <summary>
        ///  List of running months
        ///  Each value true if the job is running in specific month
        ///  The array must have length = 12
        /// </summary>
        /// <exception cref="System.NullReferenceException">thrown when <paramref name="value"/> is null</exception>
        /// <exception cref="System.IndexOutOfRangeException">thrown when <paramref name="value"/> is not 12 elements length</exception>
        public bool[] RunningMonths
        {
            get { return runningMonths; }
            set 
            {
                if (value == null)
                    throw new NullReferenceException();

                // One flag per calendar month. RunningDayInMonth indexes this array by month - 1.
                if (value.Length != 12)
                    throw new IndexOutOfRangeException("The length of passed array must be 12");

                runningMonths = value; 
            }
        }

        /// <summary>
        /// Start and end dates of the schedule
        /// </summary>
        public DateStartEndSettings DateStartEndSettings
        {
            get { return dateStartEndSettings; }
            set 
            {
                if (value == null)
                    throw new NullReferenceException();

                dateStartEndSettings = value;
            }
        }

        /// <summary>
        /// Gets schedule repeat mode
        /// </summary>
        public override ScheduleRepeatMode ScheduleRepeatMode
        {
            get { return ScheduleRepeatMode.Monthly; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Clones this object
        /// </summary>
        /// <returns>cloned object</returns>
        public override ScheduleSettings Clone()
        {
            // The base clone is shallow, so the date range and the month flags are copied
            // separately: the clone gets its own array of month flags.
            ScheduleMonthly newObject = (ScheduleMonthly)base.Clone();
            newObject.DateStartEndSettings = DateStartEndSettings.Clone();
            newObject.RunningMonths = (bool[])RunningMonths.Clone();
            return newObject;
        }

        /// <summary>
        /// Gets next date and time for job running
        /// </summary>
        /// <param name="lastRunTime">last job running time</param>
        /// <returns>next job running time</returns>
        public override DateTime NextRunning(DateTime lastRunTime)
        {
            DateTime result = DateTime.MinValue;

            // проверяем не закончилось ли время окончательного выполнения
            if (DateTime.Today > DateStartEndSettings.EndDate && !DateStartEndSettings.IsEndless)
                return DateTime.MinValue;

            // проверям не пришло ли время выполнения
            if (DateTime.Today < DateStartEndSettings.StartDate)
                return DateTime.MinValue;

            
            DateTime testingData = DateTime.Today;
            // Walks month by month, at most 13 months, from today, so this month of next year is
            // reached too. The step moves to the 1st of the next month: on 14 March,
            // 31 - 14 + 1 = 18 days gives 1 April. The end date is only checked when the schedule
            // is not endless.
            for (int i = 0; (i < 13) && (result == DateTime.MinValue) && (testingData <= DateStartEndSettings.EndDate || DateStartEndSettings.IsEndless); testingData = testingData.AddDays(DateTime.DaysInMonth(testingData.Year, testingData.Month) - testingData.Day + 1), i++)
            {
                DateTime runningDay = RunningDayInMonth(testingData.Year, testingData.Month);

                // A run day strictly after the first tested date is in the future whatever the
                // time of day. Later months always start on the 1st, so this holds from the second
                // pass on.
                if (runningDay != DateTime.MinValue && runningDay > testingData)
                {
                    result = runningDay;
                    result = result.Add(RunningTimeOfDay);
                    break;
                }
                else if (runningDay.Add(RunningTimeOfDay) >= DateTime.Now)
                {
                    result = runningDay;
                    result = result.Add(RunningTimeOfDay);
                    break;
                }
            }

            // No monthly run date was found in the window, so the base class result is used.
            if (result == DateTime.MinValue)
                result = base.NextRunning(lastRunTime);

            return result;
        }
        #endregion // end of public methods

        #region private auxilary methods

        /// <summary>
        /// Gets day in month that the job must be running in passed month
        /// </summary>
        /// <param name="year">running year</param>
        /// <param name="month">month to definining running day</param>
        /// <returns>day in month where the job must be running. Will returns DateTime.MinValue that month must be skipped</returns>
        private DateTime RunningDayInMonth(int year, int month)
        {
            DateTime runningDay = DateTime.MinValue;
            // Months are numbered 1-12 and the array is 0-based.
            if (RunningMonths[month - 1]) // если в данном месяце надоработать
            {
                if (IsSpecial)
                {
                    DateTime firstDayInMonth = new DateTime(year, month, 1); // первый день данного месяца
                    int monthFirstDayPosition = (int)firstDayInMonth.DayOfWeek;  // позиция в неделе
                    int requestedDayPosition = (int)DayOfWeek; // день заказанный для выполнения

                    // The DayOfWeek values run from Sunday = 0 to Saturday = 6. This step finds
                    // the first matching weekday of the month. Example: the month starts on a
                    // Friday (5) and Monday (1) is asked for, so 7 - 5 + 1 = 3 days gives the 4th.
                    if (requestedDayPosition > monthFirstDayPosition)
                    {
                        // день для надо расчитать как разность между требуемым и первым днем месяца
                        runningDay = firstDayInMonth.AddDays(requestedDayPosition - monthFirstDayPosition);
                    }
                    else if (requestedDayPosition < monthFirstDayPosition)
                    {
                        runningDay = firstDayInMonth.AddDays(7 - monthFirstDayPosition + requestedDayPosition);
                    }
                    else
                    {
                        runningDay = firstDayInMonth;
                    }

                    // задан последний день, т.е. конец месяца
                    if (DayIndex == WeeklyScheduleDayIndex.Last)
                    {
                        // Steps forward a week at a time until the date leaves the month, then
                        // steps back one week. The result is the last matching weekday.
                        while (runningDay.Month == month)
                        {
                            runningDay = runningDay.AddDays(7);
                        }
                        runningDay = runningDay.AddDays(-7);

                    }
                    else // запущен день на определенной неделе
                    {
                        // The index is multiplied by 7 days. The First index must therefore be 0
                        // for the first occurrence.
                        runningDay = runningDay.AddDays((((int)DayIndex) * 7));
                        // A fifth weekday may not exist in the month. In that case the month
                        // returns MinValue and is skipped.
                        if (runningDay.Year != year || runningDay.Month != month) // вышла на другую неделю, т.е. такой недели нет
                            runningDay = DateTime.MinValue;
                    }
                }
                else if (DateTime.DaysInMonth(year, month) >= DayCount)
                {
                    runningDay = new DateTime(year, month, DayCount);
                }
            }

            return runningDay;
        }        
        #endregion
    }
}
