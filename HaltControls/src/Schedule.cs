/*
 * Holds a weekly access grid of days by hours and reads or writes it as a flat run of booleans.
 * loadSchedule and writeSchedule walk the grid in the same day-major order, numberOfDays times
 * numberOfHours values. A stream written by writeSchedule is therefore read back cell for cell.
 */
using System;
using System.IO;

namespace HaltControls
{
	/// <summary>
	/// Summary description for Schedule.
	/// </summary>
	public class Schedule
	{
		public bool [,]week=null;

		public static string Immediate="Immediate";
		public static string OneDay="One Day";
		public static string SevenDays="Seven Days";
		public static string OneMonth="One Month";
		public static string OneYear="One Year";
		public static string Never="Never";
		public Schedule()
		{
			// Every cell starts as SWControls.accessNotAllowed, so a new schedule holds that value
			// until cells are set or loaded.
			week=new bool[SWControls.numberOfDays,SWControls.numberOfHours];
			for(int day_of_week=0;day_of_week<SWControls.numberOfDays;day_of_week++)
			{
				for(int hour_of_day=0;hour_of_day<SWControls.numberOfHours;hour_of_day++)
					week[day_of_week,hour_of_day]=SWControls.accessNotAllowed;
			}
		}

		/// <summary>
		/// Maps one of the period names above to a time after syncTime. Any other string, Never
		/// included, gives syncTime plus 100 years. AddMonths clamps the day, so the 31st plus One
		/// Month lands on the last day of a 30-day month.
		/// </summary>
		public static DateTime getChangeTime(string change,DateTime syncTime)
		{
			if(change.Equals(Schedule.Immediate))
				return syncTime;
			if(change.Equals(Schedule.OneDay))
				return syncTime.AddDays(1);
			if(change.Equals(Schedule.SevenDays))
				return syncTime.AddDays(7);
			if(change.Equals(Schedule.OneMonth))
				return syncTime.AddMonths(1);
			if(change.Equals(Schedule.OneYear))
				return syncTime.AddYears(1);
			return syncTime.AddYears(100);
		}

		public bool loadSchedule(BinaryReader file)
		{
			try
			{
				// If the stream runs short, ReadBoolean throws, the error is logged and false is
				// returned; cells already read keep their new values.
				for(int day_of_week=0;day_of_week<SWControls.numberOfDays;day_of_week++)
				{
					for(int hour_of_day=0;hour_of_day<SWControls.numberOfHours;hour_of_day++)
						week[day_of_week,hour_of_day]=file.ReadBoolean();
				}
				return true;
			}
			catch(Exception excp)
			{
				SWControls.writeToLogFile(excp.ToString());
				return false;
			}
		}

		public bool writeSchedule(BinaryWriter file)
		{
			try
			{
				for(int day_of_week=0;day_of_week<SWControls.numberOfDays;day_of_week++)
				{
					for(int hour_of_day=0;hour_of_day<SWControls.numberOfHours;hour_of_day++)
						file.Write(week[day_of_week,hour_of_day]);
				}
				return true;
			}
			catch(Exception excp)
			{
				SWControls.writeToLogFile(excp.ToString());
				return false;
			}
		}

		public Schedule GetCopy()
		{
			try
			{
				if(this.week!=null)
				{
					Schedule copy=new Schedule();
					// Clone yields a separate array of bools, so edits to the copy leave this
					// schedule untouched. A null week makes the method return null.
					copy.week=(bool [,] )this.week.Clone();
					return copy;
				}
				
			}
			catch(Exception excp)
			{
				SWControls.writeToLogFile("Schedule:GetCopy: "+excp.ToString());
			}
			return null;
		}
	}
}
