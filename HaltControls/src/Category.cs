/*
 * A ListViewItem that holds one blocking rule: its name, description, block mode, expiry, optional
 * weekly schedule and an optional chained next category. The constructor and update store the
 * values and then rebuild the visible columns against a given sync time. writeCategory serializes
 * the fields in a fixed order and recurses into the chained category. refreshAllowState derives
 * allow from the expiry, the block mode and the current schedule hour, then walks the chain.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Xml.Serialization;

namespace HaltControls
{
	/// <summary>
	/// Summary description for Category.
	/// </summary>
	public class Category: ListViewItem
	{
		/// <summary>
		/// The block modes are matched with Equals in display, validation and refreshAllowState.
		/// Any other value is treated like Never: it shows green and gives allow = true.
		/// </summary>
		public static String Always_Block = "Always";
		public static String Never_Block  = "Never";
		public static String Schedule_Block = "Schedule";

		public long cid = 0;
		/// <summary>
		/// A value of -1 means no parent. refreshSubitems gives any other value a light yellow row,
		/// and clearStartDate resets it to -1.
		/// </summary>
		public long parentCID = -1;
		public String name = "";
		public String description = "";
		public String block = Category.Always_Block;
		public DateTime until = DateTime.Now.AddYears(100);
		public Schedule schedule = null;
		public String change = Schedule.Never;
		public bool scheduleExists = false;
		public bool autoUpdate = false;
		public bool thisRuleIsInUse = true;
		/// <summary>
		/// TimeSpan normalizes (365, 24, 60, 100) to 366 days 1 h 1 min 40 s, so a new rule starts
		/// in the past and counts as in use.
		/// </summary>
		private DateTime startDate = DateTime.Now.Subtract(new System.TimeSpan(365, 24, 60, 100));

		// extended category can use property from other category (using advanced filtering)
		public bool allow = false;
		public bool nextCategorySpecified = false;
		/// <summary>
		/// Kept in step with nextCategorySpecified, which writeCategory relies on to decide whether
		/// a chained record follows.
		/// </summary>
		private Category nextCategory = null;

		/// <summary>
		/// The schedule and chain flags come from whether those arguments are null. The constructor
		/// ends by filling the list columns.
		/// </summary>
		public Category(String name, String description, String block, 
			DateTime until, Schedule schedule, String change,
			bool autoUpdate, long cid, Category category, DateTime syncTime, long parentCID)
		{
			this.name = name;
			this.description = description;
			this.block = block;

			this.until = until;
			if (schedule != null)
				scheduleExists = true;
			this.schedule = schedule;
			this.change = change;
			this.autoUpdate = autoUpdate;
			this.cid = cid;
			this.parentCID = parentCID;

			if (category != null)
				nextCategorySpecified = true;
			this.nextCategory = category;

			this.refreshSubitems(syncTime);
		}

		public Category()
		{

		}



		/// <summary>
		/// Simply it changes the value of all (except parentCID).
		/// </summary>
		/// <param name="name"></param>
		/// <param name="description"></param>
		/// <param name="block"></param>
		/// <param name="until"></param>
		/// <param name="schedule"></param>
		/// <param name="change"></param>
		/// <param name="autoUpdate"></param>
		/// <param name="cid"></param>
		/// <param name="syncTime"></param>
		public void update(String name, String description, String block, 
			DateTime until, Schedule schedule, String change,
			bool autoUpdate, long cid, DateTime syncTime)
		{
			this.name = name;
			this.description = description;
			this.block = block;

			// The expiry only moves later: if the new date is earlier than the stored one, the
			// stored one is kept.
			if (this.until.Ticks < until.Ticks)
					this.until = until;

			// scheduleExists follows the new schedule, so a null schedule clears it.
			scheduleExists = schedule != null;
			this.schedule = schedule;
			this.change = change;
			this.autoUpdate = autoUpdate;
			this.cid = cid;		

			this.refreshSubitems(syncTime);
		}






		/// <summary>
		/// Writes whole category to the opened 'file' stream-binary, Unicode encoding.
		/// </summary>
		/// <param name="file"></param>
		public bool writeCategory(BinaryWriter file)
		{
			// The order of these writes is the record layout, so any reader must consume them in
			// the same order. On an exception the error is logged and false is returned.
			try
			{
				file.Write(cid);
				file.Write(parentCID);
				file.Write(name);
				file.Write(description);
				file.Write(block);
				file.Write(until.Ticks);
				file.Write(change);
				file.Write(scheduleExists);
				if (scheduleExists && schedule != null)
					if (schedule.writeSchedule(file) == false)
						return false;			
				file.Write(autoUpdate);
				file.Write(thisRuleIsInUse);
				file.Write(startDate.Ticks);
				file.Write(nextCategorySpecified);
				// The chained category is written right after this one, recursively, so a chain is
				// stored as consecutive records and the last record's result is returned.
				if (nextCategorySpecified)
					return nextCategory.writeCategory(file);
			
				return true;
			}
			catch (Exception e)
			{
				SWControls.writeToLogFile(e.ToString());
				return false;
			}
		}


		/// <summary>
		/// Columns, in order: name, description, block, until, change, schedule marker, auto
		/// update. Turning off UseItemStyleForSubItems lets each cell keep its own colours. Text is
		/// grey once until is before syncTime. The block cell is pink for Always, yellow for
		/// Schedule and green otherwise.
		/// </summary>
		public void refreshSubitems(DateTime syncTime)
		{
			this.SubItems.Clear();

			this.UseItemStyleForSubItems = false;
			Color color = Color.Black;
			Color bgColor = Color.White;
			Font newFont = Control.DefaultFont;
			if (until.Ticks < syncTime.Ticks)
				color = Color.Gray;
			this.Text = name;
			if (parentCID != -1)
				bgColor = Color.LightYellow;
			this.BackColor = bgColor;
			this.SubItems.Add(description, color, bgColor, newFont);
			if (block.Equals(Category.Always_Block))
				this.SubItems.Add(block, color, Color.LightPink, newFont);
			else if (block.Equals(Category.Schedule_Block))
				this.SubItems.Add(block, color, Color.LightYellow, newFont);
			else
				this.SubItems.Add(block, color, Color.LightGreen, newFont);

			this.SubItems.Add(until.ToString(SWControls.dateFormat), color, bgColor, newFont);
			this.SubItems.Add(change, color, bgColor, newFont);
			if (scheduleExists)
				this.SubItems.Add("Sch", color, bgColor, newFont);
			else
				this.SubItems.Add("-", color, bgColor, newFont);
			if (autoUpdate)
				this.SubItems.Add(SWControls.yes, color, bgColor, newFont);
			else
				this.SubItems.Add(SWControls.no, color, bgColor, newFont);
		}


		public void setNextCategory(Category next)
		{
			if (next != null)
			{
				nextCategory = next;
				nextCategorySpecified = true;
			} else
			{
				nextCategory = null;
				nextCategorySpecified = false;
			}
		}
		public Category getNextCategory()
		{
			return nextCategory;
		}

		/// <summary>
		/// Checks run in order and stop at the first failure, so only that one message is shown,
		/// and only when displayErrorMessage is true. A null string argument makes Equals throw;
		/// the exception is then shown and false is returned.
		/// </summary>
		public static bool isThisValidCategoryData(String name, String description, String block,
			String change, String autoUpdate, DateTime until, Schedule schedule, DateTime syncTime, bool displayErrorMessage)
		{
			try
			{
				String errorMessage = "";
				bool isSuccess = true;
				if (name.Equals(""))
				{
					errorMessage = "Invalid category 'Name'.";
					isSuccess = false;
				} else if (description.Equals(""))
				{
					errorMessage = "Invalid category 'Description'.";
					isSuccess = false;
				} else if (block.Equals(""))
				{
					errorMessage = "Invalid category 'Block' value.";
					isSuccess = false;
				} else if (change.Equals(""))
				{
					errorMessage = "Invalid category 'Change' value.";
					isSuccess = false;
				} else if (autoUpdate.Equals(""))
				{
					errorMessage = "Invalid category 'Auto Update' value. Please choose Yes/No value from combo box.";
					isSuccess = false;
				} else if (syncTime.Ticks > until.Ticks) // date blocks in past?
				{
					errorMessage = "Invalid category 'Until' date and time. You have chosen date and time in past. Now: " +
						syncTime.ToString() + " and your: " + until.ToString();
					isSuccess = false;
				} else if (block.Equals(Category.Schedule_Block)
					&& schedule == null)
				{
					errorMessage = "You have chosen for 'Block' type 'Schedule' but you haven't made schedule. Please click on 'Sch' button and make schedule for this category.";
					isSuccess = false;
				}

				if (!isSuccess && displayErrorMessage)
					MessageBox.Show(errorMessage);
				return isSuccess;
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
				return false;
			}
		}

		public void setStartDate(DateTime startDate, DateTime syncTime)
		{
			// A start in the future takes the rule out of use. refreshAllowState puts it back in
			// use once syncTime passes startDate.
			if (startDate.Ticks > syncTime.Ticks)
				this.thisRuleIsInUse = false;
			else this.thisRuleIsInUse = true;

			this.startDate = startDate;
		}
		public DateTime getStartDate()
		{
			return startDate;
		}
		public void clearStartDate(DateTime syncTime)
		{
			// Sets the start 366 days 1 h 1 min 41 s before syncTime so the rule is in use, and
			// detaches it from any parent.
			startDate = syncTime.Subtract(new System.TimeSpan(365, 24, 60, 100, 1000));
			thisRuleIsInUse = true;
			parentCID = -1;
		}

		/// <param name="checkOtherCategories">
		/// If false, only 'this->allow' will be refreshed.
		/// If true, then secondary categories will be also refreshed.
		/// </param>
		public void refreshAllowState(bool checkOtherCategories, DateTime syncTime)
		{
			// Precedence: an expired rule allows, then Always blocks, then Schedule reads
			// week[day, hour], blocking if there is no schedule, and any other mode allows. For
			// example, at 14:30 on some day the result is week[index of that day, 14].
			if (until.Ticks < syncTime.Ticks)
				allow = true;
			else if (block.Equals(Category.Always_Block))
				allow = false;
			else if (block.Equals(Category.Schedule_Block))
				if (scheduleExists)
				{
					int hour = Math.Min(Math.Max(syncTime.Hour, 0), 23);
					allow = schedule.week[SWControls.dayOfWeekToInt(syncTime.DayOfWeek), hour];
				}
				else
					allow = false;
			else
				allow = true;

			// This only ever turns the flag on. Only setStartDate turns it off.
			if (startDate.Ticks < syncTime.Ticks)
				this.thisRuleIsInUse = true;

			if (checkOtherCategories
				&& nextCategory != null)
			{
				// Passing true makes the whole chain refresh against the same syncTime.
				nextCategory.refreshAllowState(true, syncTime);
			}
		}
	}
}
