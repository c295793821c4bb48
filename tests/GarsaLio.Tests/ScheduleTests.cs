/*
 * Tests schedule rules' next-run times, how the job collection picks its earliest job and how a
 * schedule is stored in the job file. It also covers the service starting a scheduled job and the
 * schedule editor form. Rule tests derive the expected moment from today's date, and NextRunning
 * returns DateTime.MinValue when no run is left. Editor tests run the forms through Dialogs: a
 * modal window driven by scripted steps, and a shown editor whose message boxes are answered and
 * their texts collected.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GarsaLio.GalvoNix;
using GarsaLio.Schedule;
using Xunit;

namespace GarsaLio.Tests
{
    public class ScheduleRuleTests : CleansUp
    {
        /// <summary>
        /// Gives the expected run in the month of month, or in the following month when that moment
        /// has passed. For example, with day 28 at 08:00, on the 29th the answer is next month's
        /// 28th at 08:00.
        /// </summary>
        private static DateTime FirstFuture(Func<DateTime, DateTime> candidateIn, DateTime month)
        {
            DateTime candidate = candidateIn(month);
            return candidate > DateTime.Now ? candidate : candidateIn(month.AddMonths(1));
        }

        [Fact]
        public void OnceRunsAtItsMomentUntilItHasPassed()
        {
            ScheduleOnce once = new ScheduleOnce { RunOn = DateTime.Today.AddDays(1), RunningTimeOfDay = new TimeSpan(10, 0, 0) };
            // These rule tests pass DateTime.MinValue as the last run.
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(10), once.NextRunning(DateTime.MinValue));
            once.RunOn = DateTime.Today.AddDays(-1);
            // A date already gone gives MinValue: a single run that has passed has no next run.
            Assert.Equal(DateTime.MinValue, once.NextRunning(DateTime.MinValue));
        }

        [Fact]
        public void DailyMovesAPassedTimeToTheNextDay()
        {
            ScheduleDaily daily = new ScheduleDaily { DayCount = 2, RunningTimeOfDay = TimeSpan.Zero };
            // Midnight today has passed, so the run moves on by DayCount, 2 days, to midnight the
            // day after tomorrow.
            Assert.Equal(DateTime.Today.AddDays(2), daily.NextRunning(DateTime.MinValue));
        }

        [Fact]
        public void WeeklyRunsOnTheNextCheckedDayWithinItsDates()
        {
            ScheduleWeekly weekly = new ScheduleWeekly { RunningTimeOfDay = new TimeSpan(9, 30, 0) };
            // Flags start at Monday, so indexes 0 and 4 are Monday and Friday.
            weekly.RunningDays = new[] { true, false, false, false, true, false, false };
            // Eight days cover a checked day whose 09:30 today has passed, since its next run is
            // then a week on; on a Friday at 10:00 this gives Monday, three days ahead.
            DateTime expected = Enumerable.Range(0, 8).Select(d => DateTime.Today.AddDays(d).AddHours(9.5))
                .First(t => (t.DayOfWeek == DayOfWeek.Monday || t.DayOfWeek == DayOfWeek.Friday) && t > DateTime.Now);
            Assert.Equal(expected, weekly.NextRunning(DateTime.MinValue));

            // Only the weekday of three days ahead, in a range that ends tomorrow.
            weekly.RunningDays = Enumerable.Range(0, 7).Select(i => i == ((int)DateTime.Today.AddDays(3).DayOfWeek + 6) % 7).ToArray();
            // The only checked day lies three days ahead, beyond an end date of tomorrow. The
            // index (DayOfWeek + 6) % 7 turns Sunday 0 into 6 and Monday 1 into 0, fitting the
            // Monday-first flags.
            weekly.DateStartEndSettings = new DateStartEndSettings { EndDate = DateTime.Today.AddDays(1), IsEndless = false };
            Assert.Equal(DateTime.MinValue, weekly.NextRunning(DateTime.MinValue));

            // No day checked and no end: there is no next run.
            weekly.RunningDays = new bool[7];
            // A fresh DateStartEndSettings replaces the range set above, so the empty flags alone
            // produce MinValue.
            weekly.DateStartEndSettings = new DateStartEndSettings();
            Assert.Equal(DateTime.MinValue, weekly.NextRunning(DateTime.MinValue));
        }

        [Fact]
        public void MonthlyRunsOnItsDayNumberOrItsNthWeekday()
        {
            DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            ScheduleMonthly monthly = new ScheduleMonthly { DayCount = 28, RunningTimeOfDay = new TimeSpan(8, 0, 0) };
            // AddDays(27) from the first of the month is the 28th.
            Assert.Equal(FirstFuture(m => m.AddDays(27).AddHours(8), month), monthly.NextRunning(DateTime.MinValue));

            monthly.IsSpecial = true;
            monthly.DayIndex = WeeklyScheduleDayIndex.Second;
            monthly.DayOfWeek = DayOfWeek.Tuesday;
            // The Tuesdays among the 31 days from the 1st; ElementAt(1) is the second, which falls
            // by the 14th and so inside the month.
            Func<DateTime, DateTime> secondTuesday = m => Enumerable.Range(0, 31).Select(d => m.AddDays(d))
                .Where(d => d.DayOfWeek == DayOfWeek.Tuesday).ElementAt(1).AddHours(8);
            Assert.Equal(FirstFuture(secondTuesday, month), monthly.NextRunning(DateTime.MinValue));

            monthly.DateStartEndSettings = new DateStartEndSettings { StartDate = DateTime.Today.AddDays(1) };
            Assert.Equal(DateTime.MinValue, monthly.NextRunning(DateTime.MinValue));

            // Only this month, whose run day has passed: the run is in this month next year.
            ScheduleMonthly yearly = new ScheduleMonthly { DayCount = 1, RunningTimeOfDay = TimeSpan.Zero };
            // Month flags start at January as index 0, so only the current month's flag is set.
            yearly.RunningMonths = Enumerable.Range(1, 12).Select(m => m == month.Month).ToArray();
            // Midnight on day 1 of this month has already passed, so the next run is the same
            // month a year later.
            Assert.Equal(month.AddYears(1), yearly.NextRunning(DateTime.MinValue));

            // A copy's month flags are its own.
            ScheduleMonthly copy = (ScheduleMonthly)yearly.Clone();
            // Clearing the copy's flag must leave the original's set, so Clone must copy the array
            // instead of sharing it.
            copy.RunningMonths[month.Month - 1] = false;
            Assert.True(yearly.RunningMonths[month.Month - 1]);
        }

        [Fact]
        public void EveryNMinutesStepsOnFromTheLastRun()
        {
            ScheduleMinuteHour every = new ScheduleMinuteHour { MinuteInterval = 30 };
            DateTime lastRun = DateTime.Now.AddMinutes(-70);
            // From a last run 70 minutes ago, steps of 30 give −40, −10 and then +20 minutes, the
            // first future moment, 90 minutes after the last run.
            Assert.Equal(lastRun.AddMinutes(90), every.NextRunning(lastRun));
        }

        [Fact]
        public void NextRunningJobIsTheEarliestJobThatStillRuns()
        {
            ScheduleJobCollection jobs = new ScheduleJobCollection();
            foreach (int days in new[] { 3, -2, 1, 2 })
            {
                // Once rules at 3, −2, 1 and 2 days from today, added out of order; the one two
                // days back has passed and drops out.
                jobs.Add(new ScheduleJob { JobTitle = "in " + days, ScheduleSettings = new ScheduleOnce { RunOn = DateTime.Today.AddDays(days) } });
            }
            Assert.Equal("in 1", jobs.NextRunningJob(DateTime.MinValue).JobTitle);
            // An empty collection has no next job and gives null.
            Assert.Null(new ScheduleJobCollection().NextRunningJob(DateTime.MinValue));
            // A new job copies with its default schedule.
            Assert.IsType<ScheduleDaily>(new ScheduleJob().Clone().ScheduleSettings);
        }

        [Fact]
        public void ScheduleJobsSurviveTheJobsFile()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), TestJobs.NewFolder("dst"));
            ScheduleMonthly monthly = new ScheduleMonthly { IsSpecial = true, DayIndex = WeeklyScheduleDayIndex.Last, DayOfWeek = DayOfWeek.Friday, RunningTimeOfDay = new TimeSpan(22, 15, 0) };
            // Every other month from January is flagged, so the array itself must survive the
            // file, not just a default.
            monthly.RunningMonths = Enumerable.Range(0, 12).Select(i => i % 2 == 0).ToArray();
            monthly.DateStartEndSettings = new DateStartEndSettings { StartDate = new DateTime(2030, 1, 2), EndDate = new DateTime(2031, 3, 4), IsEndless = false };
            config.ScheduleJobs.Add(new ScheduleJob { JobTitle = "Last Friday", ScheduleSettings = monthly, DeleteTaskAtFinish = true, StopTaskAfter = TimeSpan.FromMinutes(45) });
            config.Save(true);

            // Single also asserts that the reloaded job holds exactly the one schedule job.
            ScheduleJob job = SyncConfig.LoadConfigFromFile(config.ConfigFilePath).ScheduleJobs.Single();

            ScheduleMonthly loaded = Assert.IsType<ScheduleMonthly>(job.ScheduleSettings);
            Assert.Equal(new object[] { "Last Friday", true, TimeSpan.FromMinutes(45) }, new object[] { job.JobTitle, job.DeleteTaskAtFinish, job.StopTaskAfter });
            Assert.Equal(new object[] { true, WeeklyScheduleDayIndex.Last, DayOfWeek.Friday, new TimeSpan(22, 15, 0), new DateTime(2030, 1, 2), new DateTime(2031, 3, 4), false },
                new object[] { loaded.IsSpecial, loaded.DayIndex, loaded.DayOfWeek, loaded.RunningTimeOfDay, loaded.DateStartEndSettings.StartDate, loaded.DateStartEndSettings.EndDate, loaded.DateStartEndSettings.IsEndless });
            Assert.Equal(monthly.RunningMonths, loaded.RunningMonths);
        }

        [Fact]
        public void ServiceRunsTheScheduledJobThroughGarsaLioRunner()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), TestJobs.NewFolder("dst"));
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioService);
            SynchronizationFinishedEventArgs finished = null;
            config.SynchronizationFinished += (s, e) => finished = e;
            string directory = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TestJobs.ProgramFolder;
            try
            {
                // The schedule's start handler is called directly, with no sender and no
                // arguments. The service app setting and the program folder as working directory
                // apply only for this call. Both are restored in finally, so later tests get the
                // runner setting and their own directory back.
                config.startedScheduleJob_StartSync(null, null);
            }
            finally
            {
                Environment.CurrentDirectory = directory;
                GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioRunner);
            }

            // The runner itself ran for the job and ended on the refused licence.
            string log = Path.Combine(GarsaLioGlobal.GetGlobalLogDir("GARSALIO_CRON_SERVICE"), "GarsaLioRunner_" + Environment.UserName + ".log");
            // The runner's log names this job's pair key on its starting line, so the runner did
            // run for this job.
            Assert.Matches("Starting at: .* Sync ID: \\[" + config.PairKey + "\\]", File.ReadAllText(log));
            // Exit code 1 is what the runner gives for a refused licence, passed back through
            // SynchronizationFinished.
            Assert.Equal(1, finished.Result.ExitCode);
            // The job's copy file must not be left in its config folder.
            Assert.False(File.Exists(Path.Combine(config.ConfigFolderPath, config.GetConfigCpyFilename())));
        }
    }

    public class ScheduleEditorTests : CleansUp
    {
        [Fact]
        public void WeeklyScheduleIsSavedFromTheMainWindowAndReopens()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), TestJobs.NewFolder("dst"));
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioGuiApp);
            config.SyncConfigName = "Scheduled " + config.PairKey;
            config.Save(true);
            // The job is chosen in the main window by selecting its name in lstJobs before
            // EditSchedule opens the editor.
            frmMain main = new frmMain();
            Dialogs.Find<ListBox>(main, "lstJobs").SelectedItem = config.SyncConfigName;

            // Drive runs EditSchedule modally; the single step returns false until the editor form
            // is open, then sets it up once.
            Dialogs.Drive(main.EditSchedule, () =>
            {
                frmScheduleSettings editor = Dialogs.Open<frmScheduleSettings>();
                if (editor == null) return false;
                // Period index 2 gives the weekly panel, as the WeeklySettings check on the
                // reopened editor below confirms.
                Dialogs.Find<ComboBox>(editor, "cmbPeriod").SelectedIndex = 2;
                Dialogs.Find<DateTimePicker>(editor, "dtpStartTime").Value = DateTime.Today.AddHours(9.5);
                foreach (string day in new[] { "chTuesday", "chWednesday", "chThursday", "chSaturday", "chSunday" })
                {
                    // Unchecking these five days leaves Monday and Friday, which the panel starts
                    // with checked.
                    Dialogs.Find<CheckBox>(editor.CurrentPanel, day).Checked = false;
                }
                // The click is queued with BeginInvoke so it runs from the dialog's message loop
                // after this tick has returned.
                editor.BeginInvoke((Action)(() => Dialogs.Find<Button>(editor, "btnOk").PerformClick()));
                return true;
            });

            SyncConfig saved = SyncConfig.LoadConfigFromFile(config.ConfigFilePath);
            ScheduleJob job = saved.ScheduleJobs.Single();
            Assert.Equal(1, saved.UseSchedule);
            // The title is built from the time, the checked days and the start date in yyyy-MM-dd
            // form.
            Assert.Equal("At 09:30 every Monday, Friday, starting " + DateTime.Today.ToString("yyyy-MM-dd"), job.JobTitle);
            DateTime next = saved.NextRunningTime();
            Assert.Contains(next.DayOfWeek, new[] { DayOfWeek.Monday, DayOfWeek.Friday });
            Assert.Equal(new TimeSpan(9, 30, 0), next.TimeOfDay);
            // Monday and Friday are at most four days apart (Friday to Monday is three), so the
            // next run lies within five days.
            Assert.True(next > DateTime.Now && next < DateTime.Now.AddDays(5));
            using (frmScheduleSettings editor = new frmScheduleSettings(saved))
            {
                // Reopening the saved job must show the weekly panel again with only Monday and
                // Friday checked.
                WeeklySettings weekly = Assert.IsType<WeeklySettings>(editor.CurrentPanel);
                Assert.Equal(new[] { true, false, false, false, true, false, false },
                    new[] { "chMonday", "chTuesday", "chWednesday", "chThursday", "chFriday", "chSaturday", "chSunday" }.Select(n => Dialogs.Find<CheckBox>(weekly, n).Checked));
            }
            main.Dispose();
        }

        [Fact]
        public void InvalidSchedulesShowTheirErrorAndSaveNothingUntilOneIsValid()
        {
            SyncConfig config = TestJobs.SavedJob(TestJobs.NewFolder("src"), TestJobs.NewFolder("dst"));
            GarsaLioGlobal.SetCurrentGarsaLioApp(GarsaLioAppName.GarsaLioGuiApp);
            using (frmScheduleSettings editor = new frmScheduleSettings(config))
            {
                // Shown without being modal, so each click returns at once and the form stays open
                // between checks.
                editor.Show();
                Button ok = Dialogs.Find<Button>(editor, "btnOk");
                foreach (string day in new[] { "chMonday", "chTuesday", "chWednesday", "chThursday", "chFriday", "chSaturday", "chSunday" })
                {
                    Dialogs.Find<CheckBox>(editor.CurrentPanel, day).Checked = false;
                }
                // Each click must raise exactly the listed message box, which AnswerMessageBoxes
                // closes and collects.
                Assert.Equal(new[] { "Check at least one day of the week." }, Dialogs.AnswerMessageBoxes(() => ok.PerformClick()));

                // Period index 3 gives the monthly panel, which holds chlsMonths.
                Dialogs.Find<ComboBox>(editor, "cmbPeriod").SelectedIndex = 3;
                CheckedListBox months = Dialogs.Find<CheckedListBox>(editor.CurrentPanel, "chlsMonths");
                for (int i = 0; i < months.Items.Count; i++)
                {
                    months.SetItemChecked(i, false);
                }
                Assert.Equal(new[] { "Check at least one month." }, Dialogs.AnswerMessageBoxes(() => ok.PerformClick()));

                // January is checked again so the month rule passes and only the range, ending the
                // day before it starts, is wrong.
                months.SetItemChecked(0, true);
                ((ISupportDateStartEnd)editor.CurrentPanel).DateStartEndSettings =
                    new DateStartEndSettings { StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(-1), IsEndless = false };
                Assert.Equal(new[] { "The end date must not be before the start date." }, Dialogs.AnswerMessageBoxes(() => ok.PerformClick()));

                // The panel offers an interval of 1 minute, which the schedule refuses.
                Dialogs.Find<ComboBox>(editor, "cmbPeriod").SelectedIndex = 1;
                // Subscribed after switching to the minute panel, so only the start date change
                // below is counted, and it must count once.
                int changes = 0;
                editor.CurrentPanel.ScheduleDataChanged += delegate { changes++; };
                Dialogs.Find<DateTimePicker>(editor.CurrentPanel, "dtpStartDate").Value = DateTime.Today.AddDays(1);
                Assert.Equal(1, changes);
                ComboBox interval = Dialogs.Find<ComboBox>(editor.CurrentPanel, "cmbMinHour");
                // The items are ComboItem<int>; Single picks the one whose Value is 1.
                interval.SelectedItem = interval.Items.Cast<ComboItem<int>>().Single(i => i.Value == 1);
                Assert.Equal(new[] { "The value must be larger than 1" }, Dialogs.AnswerMessageBoxes(() => ok.PerformClick()));
                // The refused schedule leaves the dialog unanswered and the job file without any
                // schedule job.
                Assert.Equal(DialogResult.None, editor.DialogResult);
                Assert.Empty(SyncConfig.LoadConfigFromFile(config.ConfigFilePath).ScheduleJobs);

                interval.SelectedItem = interval.Items.Cast<ComboItem<int>>().Single(i => i.Value == 5);
                // An interval of 5 passes: no box appears, the dialog answers OK and the schedule
                // is saved.
                Assert.Empty(Dialogs.AnswerMessageBoxes(() => ok.PerformClick()));
                Assert.Equal(DialogResult.OK, editor.DialogResult);
            }
            // Read after the editor is disposed, from the file, so the saved schedule is checked
            // rather than the form's state.
            ScheduleMinuteHour saved = Assert.IsType<ScheduleMinuteHour>(SyncConfig.LoadConfigFromFile(config.ConfigFilePath).ScheduleJobs.Single().ScheduleSettings);
            Assert.Equal(5, saved.MinuteInterval);
        }
    }
}
