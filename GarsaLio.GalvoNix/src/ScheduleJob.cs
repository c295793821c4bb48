/*
 * Holds one scheduled job: title, next run time, repeat settings, delete-at-finish flag and a
 * stop-after span. It carries its own XML format built by reflection over its public properties.
 * WriteXml writes strings as they are, bools with ToString, DateTimes in the sortable "s" format,
 * and the settings through an XmlSerializer for their concrete type, so that element is named
 * after the subclass. ReadXml maps element names back to properties and resolves any "Schedule…"
 * element other than ScheduleJob to a settings class in this namespace. Clone also copies the
 * settings so the two jobs don't share them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml;

namespace GarsaLio.GalvoNix
{
	public class ScheduleJob : ICloneable,IXmlSerializable
	{
		private string jobTitle;
		private bool isCustomTitle;
		private DateTime nextRunTime;
		private ScheduleSettings scheduleSettings;
		private bool deleteTaskAtFinish = false;
		private TimeSpan stopTaskAfter;

		public string JobTitle
		{
			get
			{
				return jobTitle;
			}
			set
			{
				jobTitle = value;
			}
		}

		public bool IsCustomTitle
		{
			get
			{
				return isCustomTitle;
			}
			set
			{
				isCustomTitle = value;
			}
		}

		public DateTime NextRunTime
		{
			get
			{
				return nextRunTime;
			}
			set
			{
				nextRunTime = value;
			}
		}

		public ScheduleSettings ScheduleSettings
		{
			get
			{
				// An unset job gets a ScheduleDaily: every test compares the name of Daily, so
				// only the Daily test matches.
				if(scheduleSettings == null)
				{
					if(Enum.GetName(typeof(ScheduleRepeatMode),ScheduleRepeatMode.Daily).Equals(ScheduleRepeatMode.Once.ToString()))
						scheduleSettings = new ScheduleOnce();
					if(Enum.GetName(typeof(ScheduleRepeatMode),ScheduleRepeatMode.Daily).Equals(ScheduleRepeatMode.MinuteHour.ToString()))
						scheduleSettings = new ScheduleMinuteHour();
					if(Enum.GetName(typeof(ScheduleRepeatMode),ScheduleRepeatMode.Daily).Equals(ScheduleRepeatMode.Daily.ToString()))
						scheduleSettings = new ScheduleDaily();
					if(Enum.GetName(typeof(ScheduleRepeatMode),ScheduleRepeatMode.Daily).Equals(ScheduleRepeatMode.Weekly.ToString()))
						scheduleSettings = new ScheduleWeekly();
					if(Enum.GetName(typeof(ScheduleRepeatMode),ScheduleRepeatMode.Daily).Equals(ScheduleRepeatMode.Monthly.ToString()))
						scheduleSettings = new ScheduleMonthly();
				}
				return scheduleSettings;
			}
			set
			{
				// Rejected with NullReferenceException, so after an assignment the getter never
				// hands back null.
				if(value == null)
				{
					throw new NullReferenceException("The property cannot be null");
				}
				scheduleSettings = value;
			}
		}

		public bool DeleteTaskAtFinish
		{
			get
			{
				return deleteTaskAtFinish;
			}
			set
			{
				deleteTaskAtFinish = value;
			}
		}

		/// <summary>
		/// TimeSpan has no case in WriteXml, so this is excluded and travels as
		/// StopTaskAfterEncoded instead.
		/// </summary>
		[XmlIgnore]
		public TimeSpan StopTaskAfter 
		{
			get
			{
				return stopTaskAfter;
			}
			set
			{
				stopTaskAfter = value;
			}
		}

		/// <summary>
		/// A span of 1 h 30 min is written as "01:30:00" and parsed back. Text that won't parse is
		/// ignored and the previous value stays.
		/// </summary>
		public string StopTaskAfterEncoded
		{
			get
			{
				return StopTaskAfter.ToString();
			}
			set
			{
				TimeSpan val;
				if(TimeSpan.TryParse(value,out val))
					StopTaskAfter = val;
			}
		}

		public ScheduleJob Clone()
		{
			ScheduleJob obj = (ScheduleJob)this.MemberwiseClone();
			// Goes through the getter, so cloning an unset job also gives the original a lazily
			// created ScheduleDaily.
			obj.scheduleSettings = ScheduleSettings.Clone();
			
			return obj;
		}
		#region ICloneable Members

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// Maps property names to their PropertyInfo so that element names can be looked up
			// directly.
			Dictionary<string,PropertyInfo> propertiesValues = 
				new Dictionary<string,PropertyInfo>();
			PropertyInfo[] properties = this.GetType().GetProperties(
				BindingFlags.Instance|BindingFlags.Public);
			foreach(PropertyInfo prInfo in properties)
			{
				propertiesValues.Add(prInfo.Name,prInfo);
			}
			// Reads content only when positioned on a ScheduleJob element. Otherwise it just
			// advances the outer reader one node.
			if(reader.Name == this.GetType().Name)
			{
				//Get value of xmlnodes
				XmlReader subtree = reader.ReadSubtree();
				while(subtree.Read())
				if(subtree.NodeType == XmlNodeType.Element)
				{
					// Each element is handled on its own. A missing property name, an unknown
					// settings type or a parse failure throws into the empty catch, so that
					// element is skipped and the property keeps its value.
					try
					{
						string currentNode = subtree.Name;
						Type ssType = null;
						if(currentNode.StartsWith("Schedule")
							&& currentNode != typeof(ScheduleJob).Name)
						{
							// The element name, such as ScheduleWeekly, is taken as the type name.
							// Passing true makes an unknown name throw, and the catch swallows it.
							ssType = Type.GetType(
								this.GetType().Namespace + "." + currentNode,true);
							currentNode = "ScheduleSettings";
						}
						PropertyInfo prInfo = propertiesValues[currentNode];
						
						if(prInfo.PropertyType == typeof(ScheduleSettings))
						{
							XmlReader subtreeSettings = subtree.ReadSubtree();
							XmlSerializer serializer = new XmlSerializer(ssType);
							ScheduleSettings = (ScheduleSettings)serializer.Deserialize(
								subtreeSettings);
						}
						else
						{
							// Moves onto the element's text node so that Value holds its content.
							subtree.Read();
							if(prInfo.PropertyType == typeof(string))
								prInfo.SetValue(this,subtree.Value,null);
							else if(prInfo.PropertyType == typeof(DateTime))
								prInfo.SetValue(this,DateTime.Parse(subtree.Value),
									null);
							else if(prInfo.PropertyType == typeof(bool))
								prInfo.SetValue(this,Boolean.Parse(subtree.Value),
									null);
							else
								throw new NotImplementedException();
						}
					}
					catch(Exception)
					{}
				}
			}
			// Steps the caller's reader on past the node it is left on.
			reader.Read();
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			PropertyInfo[] properties = this.GetType().GetProperties(
				BindingFlags.Instance|BindingFlags.Public
				|BindingFlags.FlattenHierarchy);
			foreach(PropertyInfo prInfo in properties)
			{
				// Every public property without XmlIgnore is string, bool, DateTime or
				// ScheduleSettings. A property of any other type added without XmlIgnore makes
				// this throw.
				if(prInfo.GetCustomAttributes(
					typeof(XmlIgnoreAttribute),true).Length == 0)
				{
                    if (prInfo.PropertyType == typeof(ScheduleSettings))
                    {
                        XmlSerializer serializer = new XmlSerializer(
                            this.ScheduleSettings.GetType());
                        serializer.Serialize(writer, this.ScheduleSettings);
                    }
                    else if (prInfo.PropertyType == typeof(DateTime))
                    {
                        writer.WriteElementString(prInfo.Name, ((DateTime)prInfo.GetValue(this, 
                            null)).ToString("s"));
                    }
                    else if (prInfo.PropertyType == typeof(string))
                        writer.WriteElementString(prInfo.Name, (string)prInfo.GetValue(this,
                            null));
                    else if (prInfo.PropertyType == typeof(bool))
                        writer.WriteElementString(prInfo.Name,
                            prInfo.GetValue(this, null).ToString());
					else 
						throw new NotImplementedException();
				}
			}
		}
		#endregion
	}
}
