/*
 * Base for the repeat modes, holding the time of day shared by all of them and a shallow clone
 * that subclasses deepen.
 */
using System;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace GarsaLio.GalvoNix
{
	public abstract class ScheduleSettings : ICloneable
	{
		/// <summary>
		/// Defaults to the construction hour and minute, with seconds dropped.
		/// </summary>
		private TimeSpan runningTime = 
			new TimeSpan(DateTime.Now.Hour,DateTime.Now.Minute,0);

		public abstract ScheduleRepeatMode ScheduleRepeatMode 
		{ 
			get;
		} 

		/// <summary>
		/// Left out of XML, where EncodedRunningTime carries the value as text.
		/// </summary>
		[XmlIgnore]
		public TimeSpan RunningTimeOfDay 
		{
			get
			{
				return runningTime;
			}
			set
			{
				runningTime = value;
			}
		}

		/// <summary>
		/// DateTime.MinValue here means no run. Subclasses return it when nothing is left to
		/// schedule.
		/// </summary>
		public virtual DateTime NextRunning(DateTime lastRunTime)
		{
			return DateTime.MinValue;
		}
 
		public string EncodedRunningTime 
		{ 
			get
			{
				return RunningTimeOfDay.ToString();
			}
			set
			{
				TimeSpan val;
				// Text that won't parse is ignored and the current time of day stays.
				if(TimeSpan.TryParse(value,out val))
					RunningTimeOfDay = val;
			}
		}

		public virtual ScheduleSettings Clone()
		{
			// MemberwiseClone shares reference fields, so subclasses replace theirs in their own
			// overrides.
			ScheduleSettings obj = (ScheduleSettings)this.MemberwiseClone();
			
			return obj;
		}

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
	}
}
