/*
 * Exercises the SWControls data routines and the Category and Schedule rules against a fixed
 * clock. Categories and sites are singly linked lists, which Chain builds here. Most tests pass
 * such lists to save, load or checkCategoriesAndSites and then walk the result with
 * getNextCategory and getNextSite. File-based tests run inside a TestInstallFolder, because the
 * data and credential files end up in the registered install folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using HaltControls;
using SWSharedLib;
using Xunit;

namespace Halt.Tests
{
	public class HaltControlsTests
	{
		/// <summary>
		/// A fixed moment used as now for every due date, so results do not depend on when the
		/// tests run.
		/// </summary>
		private static readonly DateTime syncTime = new DateTime(2026, 6, 10, 12, 0, 0);

		/// <summary>
		/// Builds a category named after its cid that expires a year after syncTime. A parentCID of
		/// -1 marks a current category; any other value makes it a pending change to that cid.
		/// </summary>
		private static Category NewCategory(long cid, long parentCID, string block, Schedule schedule, string change)
		{
			return new Category("name" + cid, "description" + cid, block, syncTime.AddYears(1), schedule, change,
				false, cid, null, syncTime, parentCID);
		}

		private static Category Chain(params Category[] categories)
		{
			// Links each element to the next in the given order and returns the first. An empty
			// array fails on the index.
			for (int i = 0; i + 1 < categories.Length; i++)
				categories[i].setNextCategory(categories[i + 1]);
			return categories[0];
		}

		private static Site Chain(params Site[] sites)
		{
			for (int i = 0; i + 1 < sites.Length; i++)
				sites[i].setNextSite(sites[i + 1]);
			return sites[0];
		}

		[Fact]
		public void SavedSitesAndCategoriesLoadAsTheyWere()
		{
			using (TestInstallFolder install = new TestInstallFolder())
			{
				Schedule schedule = new Schedule();
				// One allowed cell gives the schedule something to compare after the round trip.
				schedule.week[2, 9] = SWControls.accessAllowed;
				Category scheduled = NewCategory(1, -1, Category.Schedule_Block, schedule, Schedule.SevenDays);
				// A pending change to cid 1 with a different block and change setting.
				Category pending = NewCategory(2, 1, Category.Always_Block, new Schedule(), Schedule.Immediate);
				// An update without a schedule drops the one the category had, also in the file.
				pending.update("name2", "description2", Category.Always_Block, syncTime.AddYears(1), null, Schedule.Immediate, false, 2, syncTime);
				// Starts a week after syncTime, so after loading it is not yet in use.
				pending.setStartDate(syncTime.AddDays(7), syncTime);

				Site changing = new Site("changing.example", 1, 1, null);
				changing.setChangeToSite(new Site("changed.example", 1, 1, null), syncTime.AddDays(7));
				Site banned = new Site("localhost", 1, 2, null);
				banned.bannedIPs = new BannedIPs("localhost", null, null, banned);
				// Both addresses of the banned site must come back in the same order.
				banned.bannedIPs.setIP(new IPAddress[] { IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.2") });

				// The relative file name lands in the registered install folder, as the next
				// assert checks.
				Assert.True(SWControls.saveSitesAndCategoriesData(Chain(changing, banned), Chain(scheduled, pending), SWShared.sitesAndCategoriesDataFile));
				Assert.True(File.Exists(Path.Combine(install.Path, SWShared.sitesAndCategoriesDataFile)));

				Hashtable oldCategories, newCategories;
				Site sites;
				Category categories;
				// Loaded as of syncTime. oldCategories maps a cid to its current category, and
				// newCategories maps the same parent cid to its pending change. The keys are boxed
				// longs, so they are looked up with 1L, not 1.
				Assert.True(SWControls.loadSitesAndCategoriesData(out oldCategories, out newCategories, out sites, out categories, syncTime, SWShared.sitesAndCategoriesDataFile));

				Assert.Equal("name1", categories.name);
				Assert.Equal(Category.Schedule_Block, categories.block);
				Assert.Equal(Schedule.SevenDays, categories.change);
				Assert.Equal(syncTime.AddYears(1), categories.until);
				Assert.True(categories.scheduleExists);
				Assert.Equal(schedule.week, categories.schedule.week);
				Category loadedPending = categories.getNextCategory();
				Assert.Equal(1, loadedPending.parentCID);
				Assert.False(loadedPending.scheduleExists);
				Assert.Equal(syncTime.AddDays(7), loadedPending.getStartDate());
				Assert.False(loadedPending.thisRuleIsInUse);
				Assert.Null(loadedPending.getNextCategory());
				Assert.Same(categories, oldCategories[1L]);
				Assert.Same(loadedPending, newCategories[1L]);

				Assert.Equal("changing.example", sites.url);
				Assert.Equal("changed.example", sites.changeToSite.url);
				Assert.Equal(syncTime.AddDays(7), sites.changeToSiteDate);
				// A site saved without banned IPs loads with none.
				Assert.Null(sites.bannedIPs);
				Site loadedBanned = sites.getNextSite();
				Assert.Equal(2, loadedBanned.sid);
				Assert.Equal(new IPAddress[] { IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.2") }, loadedBanned.bannedIPs.getIP());
				Assert.Null(loadedBanned.getNextSite());
			}
		}

		[Fact]
		public void LoadingAMissingFileFailsWithEmptyData()
		{
			using (TestInstallFolder install = new TestInstallFolder())
			{
				Hashtable oldCategories, newCategories;
				Site sites;
				Category categories;
				// A file that does not exist makes load return false and leaves both lists null.
				Assert.False(SWControls.loadSitesAndCategoriesData(out oldCategories, out newCategories, out sites, out categories, syncTime, "missing.hlt"));
				Assert.Null(sites);
				Assert.Null(categories);
			}
		}

		[Fact]
		public void CheckCategoriesAndSitesAppliesOnlyWhatIsDue()
		{
			Category first = NewCategory(1, -1, Category.Always_Block, null, Schedule.OneDay);
			Category second = NewCategory(2, -1, Category.Always_Block, null, Schedule.OneDay);
			// due replaces cid 1 from an hour before syncTime; notDue would replace cid 2 an hour
			// after it.
			Category due = NewCategory(3, 1, Category.Never_Block, null, Schedule.OneDay);
			due.setStartDate(syncTime.AddHours(-1), syncTime);
			Category notDue = NewCategory(4, 2, Category.Never_Block, null, Schedule.OneDay);
			notDue.setStartDate(syncTime.AddHours(1), syncTime);

			Site changed = new Site("old.example", 1, 1, null);
			changed.setChangeToSite(new Site("new.example", 2, 1, null), syncTime.AddMinutes(-1));
			Site deleted = new Site("deleted.example", 1, 2, null);
			deleted.setChangeToSite(new Site("", -1, -1, null), syncTime.AddMinutes(-1));
			Site waiting = new Site("waiting.example", 2, 3, null);
			waiting.setChangeToSite(new Site("", -1, -1, null), syncTime.AddMinutes(1));

			Site sites;
			Category categories;
			// Traced: due takes first's place, so first is dropped and second becomes the head.
			// due inherits cid 1 and parent -1 and goes into use. notDue waits with its own cid 4
			// and parent 2.
			SWControls.checkCategoriesAndSites(Chain(changed, deleted, waiting), Chain(first, second, due, notDue), out sites, out categories, syncTime);

			Assert.Same(second, categories);
			Assert.Same(due, second.getNextCategory());
			Assert.Same(notDue, due.getNextCategory());
			Assert.Equal(1, due.cid);
			Assert.Equal(-1, due.parentCID);
			Assert.True(due.thisRuleIsInUse);
			Assert.Equal(4, notDue.cid);
			Assert.Equal(2, notDue.parentCID);

			// changed takes over its changeToSite's url and cid. deleted goes because its delete
			// is due. waiting keeps its pending change, which is due one minute after syncTime.
			Assert.Same(changed, sites);
			Assert.Equal("new.example", changed.url);
			Assert.Equal(2, changed.cid);
			Assert.Null(changed.changeToSite);
			Assert.Same(waiting, changed.getNextSite());
			Assert.NotNull(waiting.changeToSite);
		}

		[Fact]
		public void CredentialsRoundTripAndTellWhetherHaltIsProtected()
		{
			using (TestInstallFolder install = new TestInstallFolder())
			{
				// The credentials file lives directly in the install folder.
				string filename = install.Path + "\\" + UsernameForm.userAndPasswordFilename;
				string username, password, email;
				bool mode, disabled;

				// Without a credentials file, Halt is unprotected and decryption leaves the
				// outputs null.
				Assert.False(UsernameForm.HaltIsProtectedByPassword());
				SWControls.getDataDecrypted(filename, out username, out password, out mode, out disabled, out email);
				Assert.Null(username);
				Assert.Null(password);

				// A null email is read back as an empty string.
				Assert.True(SWControls.saveDataEncrypted(filename, "parent", "secret", true, false, null));
				SWControls.getDataDecrypted(filename, out username, out password, out mode, out disabled, out email);
				Assert.Equal("parent", username);
				Assert.Equal("secret", password);
				Assert.True(mode);
				Assert.False(disabled);
				Assert.Equal("", email);
				Assert.True(UsernameForm.HaltIsProtectedByPassword());

				// Blank credentials with the disabled flag set count as unprotected again.
				SWControls.saveDataEncrypted(filename, "", "", true, true, "a@b.example");
				Assert.False(UsernameForm.HaltIsProtectedByPassword());
			}
		}

		[Theory]
		[InlineData("  WWW.Example.COM ", "www.example.com")]
		[InlineData("http://www.example.com/path/page.html", "www.example.com")]
		[InlineData("https://news.example.org?x=1", "news.example.org")]
		public void CleanUpUrlKeepsTheHostName(string url, string host)
		{
			// Only the lowercased host is kept; surrounding spaces, scheme, path and query are
			// dropped.
			Assert.Equal(host, SWControls.cleanUpUrl(url));
		}

		[Fact]
		public void InvalidCategoryDataIsRefused()
		{
			DateTime later = syncTime.AddDays(1);
			// The first call is valid. Each refused call changes a single argument from it: an
			// empty name, an empty change setting, an expiry before syncTime, or Schedule_Block
			// without a schedule.
			Assert.True(Category.isThisValidCategoryData("n", "d", Category.Always_Block, Schedule.OneDay, SWControls.no, later, null, syncTime, false));
			Assert.False(Category.isThisValidCategoryData("", "d", Category.Always_Block, Schedule.OneDay, SWControls.no, later, null, syncTime, false));
			Assert.False(Category.isThisValidCategoryData("n", "d", Category.Always_Block, "", SWControls.no, later, null, syncTime, false));
			Assert.False(Category.isThisValidCategoryData("n", "d", Category.Always_Block, Schedule.OneDay, SWControls.no, syncTime.AddDays(-1), null, syncTime, false));
			Assert.False(Category.isThisValidCategoryData("n", "d", Category.Schedule_Block, Schedule.OneDay, SWControls.no, later, null, syncTime, false));
			Assert.True(Category.isThisValidCategoryData("n", "d", Category.Schedule_Block, Schedule.OneDay, SWControls.no, later, new Schedule(), syncTime, false));
		}

		[Fact]
		public void ChangeTimeFollowsTheChangeSetting()
		{
			DateTime january = new DateTime(2026, 1, 1, 8, 0, 0);
			Assert.Equal(january, Schedule.getChangeTime(Schedule.Immediate, january));
			Assert.Equal(january.AddDays(7), Schedule.getChangeTime(Schedule.SevenDays, january));
			// OneMonth moves by calendar month, from 1 January to 1 February, not by a fixed
			// number of days.
			Assert.Equal(new DateTime(2026, 2, 1, 8, 0, 0), Schedule.getChangeTime(Schedule.OneMonth, january));
			// Never lands a hundred years later.
			Assert.Equal(january.AddYears(100), Schedule.getChangeTime(Schedule.Never, january));
		}

		[Fact]
		public void AllowStateFollowsBlockScheduleAndExpiry()
		{
			// 10 June 2026 is a Wednesday: row 2 of the schedule grid.
			Schedule schedule = new Schedule();
			// Column 12 matches the 12:00 hour of syncTime, so on Wednesdays only that hour is
			// allowed.
			schedule.week[2, 12] = SWControls.accessAllowed;
			Category scheduled = NewCategory(1, -1, Category.Schedule_Block, schedule, Schedule.OneDay);
			Category always = NewCategory(2, -1, Category.Always_Block, null, Schedule.OneDay);
			Category never = NewCategory(3, -1, Category.Never_Block, null, Schedule.OneDay);
			Chain(scheduled, always, never);

			// Called on the head, the refresh updates every category in the chain. At 12:00 the
			// scheduled one is allowed, Always_Block denies and Never_Block allows.
			scheduled.refreshAllowState(true, syncTime);
			Assert.True(scheduled.allow);
			Assert.False(always.allow);
			Assert.True(never.allow);

			// At 13:00 the grid cell is unset, so the scheduled category is blocked.
			scheduled.refreshAllowState(false, syncTime.AddHours(1));
			Assert.False(scheduled.allow);

			// Two years on, past its one-year expiry, an Always_Block category no longer blocks.
			always.refreshAllowState(false, syncTime.AddYears(2));
			Assert.True(always.allow);
		}
	}
}
