/*
 * Static constants and helpers for Halt: schedule grid sizes, site colours, a wrapper over the
 * shared log, control of the Halt and monitor Windows services, a TCP remoting client for the
 * service's control object, and reading and writing of two data files. The credentials file is one
 * BinaryWriter record passed through SWShared.encodeData. The sites-and-categories file holds
 * flag-led category records, then flag-led site records. lockFiles makes both files read-only and
 * hidden, so writers call unlockFiles first and lockFiles after. loadSitesAndCategoriesData
 * rebuilds the linked chains, and checkCategoriesAndSites then applies the pending changes that
 * are due.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceProcess;
using HaltControls.Remoting;
using SWSharedLib;

namespace HaltControls
{
	/// <summary>
	/// Shared constants and helpers of Halt: the log, the schedule grid, site colours, the Halt
	/// service, the remoting link to it and the saved data files.
	/// </summary>
	public class SWControls
	{
		#region Schedule grid
		/// <summary>
		/// The grid has one row per day and one column per hour, 7 by 24 cells.
		/// </summary>
		public const int numberOfDays = 7;
		public const int numberOfHours = 24;
		// The header strip: day names left of startWidth, hours above startHeight.
		public const int startWidth = 80;
		public const int startHeight = 20;
		/// <summary>
		/// Pixel size of one cell; with the header strip, 24 columns end at 80 + 24*18 = 512.
		/// </summary>
		public const int scheduleBoxWidth = 18;
		public const int scheduleBoxHeight = 15;
		/// <summary>
		/// Named values for a cell, so grid code can say accessAllowed rather than true.
		/// </summary>
		public const bool accessAllowed = true;
		public const bool accessNotAllowed = false;
		#endregion

		public static string yes = "Yes";
		public static string no = "No";
		/// <summary>
		/// Day, abbreviated month name, four-digit year and 24-hour time.
		/// </summary>
		public static string dateFormat = "dd/MMM/yyyy HH:mm";
		/// <summary>
		/// One day: days, hours, minutes, seconds.
		/// </summary>
		public static TimeSpan expireTimeForResolvedIPs = new TimeSpan(1, 0, 0, 0);
		public static int GET_TIME_TIMEOUT = 10000;
		public static string haltWebAddress = "http://www.haltsoftware.example/faq.html";

		#region Site colours
		public static Color siteDefaultBackColor = Color.White;
		public static Color siteDefaultForeColor = Color.Black;
		public static Color siteScheduledChangeBackColor = Color.LightSkyBlue;
		public static Color siteScheduledChangeForeColor = Color.Black;
		public static Color siteScheduledDeleteBackColor = Color.LightCoral;
		public static Color siteScheduledDeleteForeColor = Color.White;
		#endregion

		#region Remoting link to the Halt service
		/// <summary>
		/// Must match the port and URI that the service registers, or GetHaltControlInterface
		/// returns a proxy that fails on first use.
		/// </summary>
		public const int HALT_REMOTING_PORT = 8765;
		public const string HALT_REMOTING_URI = "HaltControlInterface";
		/// <summary>
		/// Registered once per process and kept, because registering a second channel with the same
		/// name makes ChannelServices throw.
		/// </summary>
		private static TcpClientChannel clientChannel = null;
		#endregion

		public static void writeToLogFile(string message)
		{
			SWShared.writeToHaltLogFile(message);
		}

		/// <summary>
		/// Monday is row 0 and Sunday row 6.
		/// </summary>
		public static int dayOfWeekToInt(DayOfWeek dayOfWeek)
		{
			// DayOfWeek counts Sunday as 0, so Sunday gives (0+6)%7 = 6, Monday (1+6)%7 = 0 and
			// Saturday (6+6)%7 = 5.
			return ((int)dayOfWeek + 6) % 7;
		}

		/// <summary>
		/// The host name of a typed URL: trimmed, lower case, without scheme and path.
		/// </summary>
		public static string cleanUpUrl(string url)
		{
			// A null url throws here.
			string host = url.Trim().ToLower();
			int scheme = host.IndexOf("://");
			if (scheme != -1)
				host = host.Substring(scheme + 3);
			int path = host.IndexOfAny(new char[] {'/', '\\', '?', '#'});
			if (path != -1)
				host = host.Substring(0, path);
			return host;
		}

		/// <summary>
		/// The site is cleared first, so a site whose cid matches no category ends with null; when
		/// several categories share a cid, the first in chain order wins. Each site scans the whole
		/// category chain.
		/// </summary>
		public static void forEachSiteSetCategoryReference(Site sites, Category categories)
		{
			for (Site site = sites; site != null; site = site.getNextSite())
			{
				site.category = null;
				for (Category category = categories; category != null; category = category.getNextCategory())
				{
					if (category.cid == site.cid)
					{
						site.category = category;
						break;
					}
				}
			}
		}

		#region Halt service
		/// <summary>
		/// Where the service can't be queried (not installed, no service manager) the answer is
		/// Stopped, so that the data can still be saved.
		/// </summary>
		public static ServiceControllerStatus getHaltStatus()
		{
			try
			{
				ServiceController halt = new ServiceController(SWShared.haltServiceName);
				// Building the controller does not touch the service; reading Status is what
				// throws when it isn't installed.
				return halt.Status;
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: getHaltStatus: " + e.Message);
				return ServiceControllerStatus.Stopped;
			}
		}

		public static bool startHalt()
		{
			try
			{
				ServiceController halt = new ServiceController(SWShared.haltServiceName);
				// Start throws when the service is already running, so that case also returns
				// false.
				halt.Start();
				// After 30 seconds WaitForStatus throws, and false is returned even though the
				// service may still come up later.
				halt.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
				return true;
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: startHalt: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// The monitor is stopped first, so that it does not start Halt again.
		/// </summary>
		public static bool stopHaltAndHaltMonitor()
		{
			try
			{
				// Order matters: the monitor must be down before Halt is stopped.
				ServiceController[] services = new ServiceController[] {
					new ServiceController(SWShared.haltMonitorServiceName),
					new ServiceController(SWShared.haltServiceName)};
				foreach (ServiceController service in services)
				{
					// Stop is only called on a service that is not already stopped. The first
					// exception ends the loop, so if the monitor fails to stop, Halt is left as it
					// was.
					if (service.Status != ServiceControllerStatus.Stopped)
					{
						service.Stop();
						service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
					}
				}
				return true;
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: stopHaltAndHaltMonitor: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// The status object that the Halt service publishes over TCP remoting on this machine.
		/// </summary>
		public static HaltControlInterface GetHaltControlInterface()
		{
			try
			{
				if (clientChannel == null)
				{
					clientChannel = new TcpClientChannel("HaltControlClient", null);
					// The false argument asks for no channel security.
					ChannelServices.RegisterChannel(clientChannel, false);
				}
				// GetObject builds a proxy without contacting the service, so a stopped service
				// shows up only at the first call on the returned object; null comes back only
				// when setting up the channel throws.
				return (HaltControlInterface)Activator.GetObject(typeof(HaltControlInterface),
					"tcp://localhost:" + HALT_REMOTING_PORT + "/" + HALT_REMOTING_URI);
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: GetHaltControlInterface: " + e.ToString());
				return null;
			}
		}
		#endregion

		#region Protection of Halt's files
		private static string[] protectedFiles()
		{
			// Paths are read again from the registry on each call.
			string installPath = SWShared.getInstallPathFromRegistryForHalt();
			return new string[] {
				installPath + "\\" + UsernameForm.userAndPasswordFilename,
				installPath + "\\" + SWShared.sitesAndCategoriesDataFile};
		}

		public static void unlockFiles()
		{
			// Normal clears the read-only and hidden flags set by lockFiles.
			setAttributes(FileAttributes.Normal);
		}

		public static void lockFiles()
		{
			setAttributes(FileAttributes.ReadOnly | FileAttributes.Hidden);
		}

		private static void setAttributes(FileAttributes attributes)
		{
			foreach (string filename in protectedFiles())
			{
				// Each file has its own try, so one failure doesn't stop the other file; a missing
				// file is skipped.
				try
				{
					if (File.Exists(filename))
						File.SetAttributes(filename, attributes);
				}
				catch (Exception e)
				{
					writeToLogFile("SWControls: setAttributes: " + e.ToString());
				}
			}
		}
		#endregion

		#region Credentials file
		public static bool saveDataEncrypted(string filename, string username, string password, bool haltWorkingMode, bool passwordDisabled, string email)
		{
			try
			{
				MemoryStream memoryStream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(memoryStream);
				// The record is username, password, two flags and e-mail, with each string
				// length-prefixed. Null is stored as "", so it reads back as "", not null.
				writer.Write(username == null ? "" : username);
				writer.Write(password == null ? "" : password);
				writer.Write(haltWorkingMode);
				writer.Write(passwordDisabled);
				writer.Write(email == null ? "" : email);
				// Closing the writer flushes it; ToArray still works on the closed MemoryStream.
				writer.Close();

				// WriteAllBytes replaces the whole file, or throws when the file is read-only,
				// giving false.
				File.WriteAllBytes(filename, SWShared.encodeData(memoryStream.ToArray(), SWShared.defaultSecretKey));
				return true;
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: saveDataEncrypted: " + e.ToString());
				return false;
			}
		}

		/// <summary>
		/// A missing or unreadable file gives null strings and false.
		/// </summary>
		public static void getDataDecrypted(string filename, out string username, out string password, out bool haltWorkingMode, out bool passwordDisabled, out string email)
		{
			// Out parameters must be set on every path, including the catch, so the defaults come
			// first.
			username = null;
			password = null;
			haltWorkingMode = false;
			passwordDisabled = false;
			email = null;
			try
			{
				byte[] data = SWShared.decodeData(File.ReadAllBytes(filename), SWShared.defaultSecretKey);
				BinaryReader reader = new BinaryReader(new MemoryStream(data));
				string savedUsername = reader.ReadString();
				string savedPassword = reader.ReadString();
				bool savedWorkingMode = reader.ReadBoolean();
				bool savedPasswordDisabled = reader.ReadBoolean();
				string savedEmail = reader.ReadString();
				reader.Close();

				// Outputs are assigned only after every read has succeeded, so a short or corrupt
				// file leaves all of them at the defaults rather than half filled.
				username = savedUsername;
				password = savedPassword;
				haltWorkingMode = savedWorkingMode;
				passwordDisabled = savedPasswordDisabled;
				email = savedEmail;
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: getDataDecrypted: " + e.ToString());
			}
		}
		#endregion

		#region Sites and categories file
		/// <summary>
		/// A bare file name lives in the install folder; a path is used as given.
		/// </summary>
		private static string dataFilePath(string filename)
		{
			// "data.bin" becomes the install folder plus "\data.bin"; any name holding a slash is
			// kept as given.
			if (filename.IndexOfAny(new char[] {'\\', '/'}) == -1)
				return SWShared.getInstallPathFromRegistryForHalt() + "\\" + filename;
			return filename;
		}

		/// <summary>
		/// A flag then the category chain, a flag then the site chain.
		/// </summary>
		public static bool saveSitesAndCategoriesData(Site sites, Category categories, string filename)
		{
			FileStream fileStream = null;
			try
			{
				// FileMode.Create empties an existing file before writing.
				fileStream = new FileStream(dataFilePath(filename), FileMode.Create, FileAccess.Write);
				BinaryWriter writer = new BinaryWriter(fileStream);
				bool ok = true;
				writer.Write(categories != null);
				if (categories != null)
					ok = categories.writeCategory(writer);
				// When the category write reports failure, this flag is still written but the site
				// chain is not, and false is returned.
				writer.Write(sites != null);
				if (ok && sites != null)
					ok = sites.writeSite(writer);
				// Pushes the writer's data into the stream before the finally block closes it.
				writer.Flush();
				return ok;
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: saveSitesAndCategoriesData: " + e.ToString());
				return false;
			}
			finally
			{
				if (fileStream != null)
					fileStream.Close();
			}
		}

		/// <summary>
		/// Reads what saveSitesAndCategoriesData wrote. oldCategories maps cid to the categories in
		/// force, newCategories maps parentCID to the pending replacements.
		/// </summary>
		public static bool loadSitesAndCategoriesData(out Hashtable oldCategories, out Hashtable newCategories, out Site sites, out Category categories, DateTime syncTime, string filename)
		{
			// Set before the try; on a failure partway through, the chains and tables keep what
			// was read so far and false is returned.
			oldCategories = new Hashtable();
			newCategories = new Hashtable();
			sites = null;
			categories = null;
			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(dataFilePath(filename), FileMode.Open, FileAccess.Read);
				BinaryReader reader = new BinaryReader(fileStream);

				Category lastCategory = null;
				bool more = reader.ReadBoolean();
				while (more)
				{
					Category category = readCategory(reader, syncTime, out more);
					// parentCID -1 marks a category in force. Any other value marks a pending
					// replacement, filed under the cid it will replace; a later pending one for
					// the same parent overwrites the table entry, but both stay in the chain.
					if (category.parentCID == -1)
						oldCategories[category.cid] = category;
					else
						newCategories[category.parentCID] = category;
					if (lastCategory == null)
						categories = category;
					else
						lastCategory.setNextCategory(category);
					lastCategory = category;
				}
				// Runs only after the whole chain is linked, each with the same syncTime.
				for (Category category = categories; category != null; category = category.getNextCategory())
					category.refreshSubitems(syncTime);

				Site lastSite = null;
				more = reader.ReadBoolean();
				while (more)
				{
					Site site = readSite(reader, out more);
					if (lastSite == null)
						sites = site;
					else
						lastSite.setNextSite(site);
					lastSite = site;
				}
				return true;
			}
			catch (Exception e)
			{
				writeToLogFile("SWControls: loadSitesAndCategoriesData: " + e.ToString());
				return false;
			}
			finally
			{
				if (fileStream != null)
					fileStream.Close();
			}
		}

		// The fields in Category.writeCategory's order.
		private static Category readCategory(BinaryReader reader, DateTime syncTime, out bool nextCategorySpecified)
		{
			// Fields must be read in exactly the order Category.writeCategory writes them;
			// DateTimes are stored as tick counts.
			long cid = reader.ReadInt64();
			long parentCID = reader.ReadInt64();
			string name = reader.ReadString();
			string description = reader.ReadString();
			string block = reader.ReadString();
			DateTime until = new DateTime(reader.ReadInt64());
			string change = reader.ReadString();
			Schedule schedule = null;
			if (reader.ReadBoolean())
			{
				schedule = new Schedule();
				if (!schedule.loadSchedule(reader))
					throw new IOException("The schedule of category " + cid + " can't be read.");
			}
			bool autoUpdate = reader.ReadBoolean();
			Category category = new Category(name, description, block, until, schedule, change, autoUpdate, cid, null, syncTime, parentCID);
			category.thisRuleIsInUse = reader.ReadBoolean();
			category.setStartDate(new DateTime(reader.ReadInt64()), syncTime);
			// Trailing flag: true when another category record follows.
			nextCategorySpecified = reader.ReadBoolean();
			return category;
		}

		// The fields in Site.writeSite's order.
		private static Site readSite(BinaryReader reader, out bool nextSiteSpecified)
		{
			string url = reader.ReadString();
			long sid = reader.ReadInt64();
			long cid = reader.ReadInt64();
			Site site = new Site(url, cid, sid, null);
			if (reader.ReadBoolean())
			{
				string changeUrl = reader.ReadString();
				long changeCid = reader.ReadInt64();
				long changeSid = reader.ReadInt64();
				site.setChangeToSite(new Site(changeUrl, changeCid, changeSid, null), new DateTime(reader.ReadInt64()));
			}
			// BannedIPs reads its own part from the same reader, so it must consume exactly the
			// bytes written for it, or every later field is misread.
			if (reader.ReadBoolean())
				site.bannedIPs = new BannedIPs(url, reader, site);
			nextSiteSpecified = reader.ReadBoolean();
			return site;
		}

		/// <summary>
		/// Applies what is due at syncTime: a pending category whose start date has come replaces
		/// its parent and takes its cid; a site's pending change is made (cid -1 removes the site).
		/// </summary>
		public static void checkCategoriesAndSites(Site sites, Category categories, out Site newSites, out Category newCategories, DateTime syncTime)
		{
			newCategories = categories;
			for (Category pending = categories; pending != null; pending = pending.getNextCategory())
			{
				// A start date equal to syncTime counts as due.
				if (pending.parentCID == -1 || pending.getStartDate().Ticks > syncTime.Ticks)
					continue;
				Category previous = null;
				// Unlinks the in-force category that the pending one replaces. For A(cid 5,
				// parentCID -1) then B(parentCID 5, due), A is removed, newCategories becomes B,
				// and B takes cid 5. The outer loop still walks the original links and is
				// unaffected, because only the previous node's link changes.
				for (Category parent = newCategories; parent != null; previous = parent, parent = parent.getNextCategory())
				{
					if (parent.cid == pending.parentCID && parent.parentCID == -1)
					{
						if (previous == null)
							newCategories = parent.getNextCategory();
						else
							previous.setNextCategory(parent.getNextCategory());
						break;
					}
				}
				// Runs even when no parent was found; parentCID itself is left as it was.
				pending.cid = pending.parentCID;
				pending.clearStartDate(syncTime);
				pending.refreshSubitems(syncTime);
			}

			newSites = sites;
			Site previousSite = null;
			for (Site site = sites; site != null; site = site.getNextSite())
			{
				// A site with no change, or one not yet due, is kept and becomes the previous
				// node.
				if (site.changeToSite == null || site.changeToSiteDate.Ticks > syncTime.Ticks)
				{
					previousSite = site;
					continue;
				}
				if (site.changeToSite.cid == -1)
				{
					// A removed site does not become previousSite, so for S1 (removed) then S2,
					// newSites becomes S2 and previousSite stays null.
					if (previousSite == null)
						newSites = site.getNextSite();
					else
						previousSite.setNextSite(site.getNextSite());
					continue;
				}
				// Only url and cid are taken from the change; the site keeps its own sid.
				site.url = site.changeToSite.url;
				site.cid = site.changeToSite.cid;
				site.removeChangeToSite();
				previousSite = site;
			}
		}
		#endregion
	}
}
