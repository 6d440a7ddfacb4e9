/*
 * Drives the Halt main window and the status dialog. For the window tests, data is first saved
 * into a temporary install folder. The form is then built so it loads that data, and the Field and
 * Call reflection helpers reach its private fields and methods. The status-dialog tests instead
 * publish a HaltRemotingSingleton on the Halt remoting port through WithService, so the dialog's
 * queries land on an object the test controls.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using System.Windows.Forms;
using Halt;
using HaltControls;
using HaltControls.Remoting;
using SWSharedLib;
using Xunit;

namespace Halt.Tests
{
	public class HaltControlCenterTests
	{
		/// <summary>
		/// Reads a private instance field by name. GetField returns null for an unknown name, so a
		/// renamed field surfaces here as a NullReferenceException.
		/// </summary>
		private static T Field<T>(object form, string name)
		{
			return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		[Fact]
		public void TheMainWindowStartsWithTheSavedData()
		{
			using (new TestInstallFolder())
			{
				DateTime now = DateTime.Now;
				Category games = new Category("Games", "Game sites", Category.Always_Block, now.AddYears(1), null, Schedule.OneDay, false, 1, null, now, -1);
				Site play = new Site("play.example", 1, 1, null);
				Site gone = new Site("gone.example", 1, 2, null);
				// A change to an empty site with cid and sid -1, dated yesterday, is a delete that
				// is already due.
				gone.setChangeToSite(new Site("", -1, -1, null), now.AddDays(-1));
				play.setNextSite(gone);
				SWControls.saveSitesAndCategoriesData(play, games, SWShared.sitesAndCategoriesDataFile);

				using (HaltControl form = new HaltControl())
				{
					ListView categories = Field<ListView>(form, "categoryListView");
					ListView sites = Field<ListView>(form, "sitesListView");
					Assert.Equal(new string[] { "Games" }, new string[] { categories.Items[0].Text });
					Assert.Single(categories.Items);
					// The delete that fell due while the program was closed is applied at start.
					Assert.Single(sites.Items);
					Assert.Equal("play.example", sites.Items[0].Text);
					Assert.Equal("Games", sites.Items[0].SubItems[1].Text);

					Assert.Equal(3, Field<ComboBox>(form, "categoryBlockComboBox").Items.Count);
					Assert.Equal(6, Field<ComboBox>(form, "categoryChangeComboBox").Items.Count);
					Assert.Equal(SWControls.no, Field<ComboBox>(form, "categoryAutoUpdateComboBox").Text);
					// SelectedValue is boxed, so it is unboxed as long before comparing with the
					// Games cid.
					Assert.Equal(1L, (long)Field<ComboBox>(form, "chooseCategoryComboBox").SelectedValue);
				}
			}
		}

		private static object Call(object form, string name, params object[] args)
		{
			// Invoke wraps anything the private method throws in a TargetInvocationException.
			return form.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		private static Category TopCategory(string name, long cid, DateTime until, bool autoUpdate, DateTime now)
		{
			return new Category(name, name + " sites", Category.Always_Block, until, null, Schedule.OneDay, autoUpdate, cid, null, now, -1);
		}

		[Fact]
		public void ADelayedChangeGetsAnIdAboveEveryCategory()
		{
			using (new TestInstallFolder())
			{
				DateTime now = DateTime.Now;
				Category games = TopCategory("Games", 1, now.AddYears(1), false, now);
				// A delayed change to Games with parent cid 1 and its own cid 3, starting
				// tomorrow. The chain now holds cids 1, 3 and 4.
				Category pending = new Category("Games", "Games sites", Category.Never_Block, now.AddYears(1), null, Schedule.OneDay, false, 3, null, now, 1);
				pending.setStartDate(now.AddDays(1), now);
				games.setNextCategory(pending);
				pending.setNextCategory(TopCategory("News", 4, now.AddYears(1), false, now));
				SWControls.saveSitesAndCategoriesData(new Site("play.example", 1, 1, null), games, SWShared.sitesAndCategoriesDataFile);

				using (HaltControl form = new HaltControl())
				{
					long cid = (long)Call(form, "addNewCategory", now.AddDays(1), 1L, now, "Games", "Games sites", Category.Schedule_Block, Schedule.OneDay, SWControls.no, now.AddYears(1), new Schedule(), false);
					// The highest cid anywhere in the chain is 4, pending changes included, so the
					// new change gets 5.
					Assert.Equal(5L, cid);
					// The new change is linked right after the Games head, ahead of the older
					// pending change.
					Assert.Equal(5L, form.categories.getNextCategory().cid);
				}
			}
		}

		[Fact]
		public void DownloadedRulesKeepTheirAutoUpdateAndARefusedCategoryBringsNoSites()
		{
			using (TestInstallFolder install = new TestInstallFolder())
			{
				DateTime now = DateTime.Now;
				Category news = TopCategory("News", 1, now.AddYears(1), true, now);
				// Expired ended yesterday, so the merge refuses it.
				news.setNextCategory(TopCategory("Expired", 2, now.AddDays(-1), false, now));
				Site newsSite = new Site("news.example", 1, 1, null);
				newsSite.setNextSite(new Site("expired.example", 2, 2, null));
				// The downloaded file is written to the install's Data folder with the same save
				// routine as user data.
				string downloaded = Path.Combine(install.Path, "Data", "rules.hlt");
				SWControls.saveSitesAndCategoriesData(newsSite, news, downloaded);

				using (HaltControl form = new HaltControl())
				{
					Call(form, "mergeDataFileFromSWServerWithUserData", downloaded);
					Category categories = form.categories;
					Site sites = Field<Site>(form, "sites");
					Assert.Equal("News", categories.name);
					Assert.True(categories.autoUpdate);
					Assert.Null(categories.getNextCategory());
					Assert.Equal("news.example", sites.url);
					// The kept site points at the cid the merged category ends up with.
					// expired.example belonged to the refused category, so it is gone.
					Assert.Equal(categories.cid, sites.cid);
					Assert.Null(sites.getNextSite());
				}
			}
		}

		// Publishes the service's status object on the Halt remoting port while the action runs.
		private static void WithService(HaltRemotingSingleton service, Action action)
		{
			// Only one channel can hold the port, which is why the finally block unregisters it
			// before the next test runs.
			TcpServerChannel channel = new TcpServerChannel("HaltServiceTest", SWControls.HALT_REMOTING_PORT);
			ChannelServices.RegisterChannel(channel, false);
			// Publishes this very instance, so the values the test sets on it are what the dialog
			// reads.
			RemotingServices.Marshal(service, SWControls.HALT_REMOTING_URI);
			try
			{
				action();
			}
			finally
			{
				RemotingServices.Disconnect(service);
				ChannelServices.UnregisterChannel(channel);
			}
		}

		private class UnreachableService : HaltRemotingSingleton
		{
			public override HaltStatus GetHaltStatus()
			{
				// Every status query fails as a refused connection, as with a service that cannot
				// be reached.
				throw new SocketException((int)SocketError.ConnectionRefused);
			}
		}

		[Fact]
		public void TheStatusDialogIsMadeWhenTheServiceCantBeReached()
		{
			WithService(new UnreachableService(), () =>
			{
				using (HaltStatusForm form = new HaltStatusForm())
				{
					// Even when the first status query fails, the dialog is still built and exit
					// stays false.
					Assert.False(form.exit);
				}
			});
		}

		[Fact]
		public void TheStatusDialogFollowsTheServiceAndClosesWhenItWorks()
		{
			HaltRemotingSingleton service = new HaltRemotingSingleton();
			WithService(service, () =>
			{
				service.SetHaltStatus(HaltStatus.ResolvingSites);
				service.SetNumberOfSitesToBeResolved(3);

				using (HaltStatusForm form = new HaltStatusForm())
				{
					// Searches only the form's direct children for the label.
					Control label = form.Controls.Find("haltStatusLabel", false)[0];
					Assert.Contains("resolving sites", label.Text);
					Assert.EndsWith("3", label.Text);

					// After 1.5 s a background thread switches the service to Working. The dialog
					// is expected to notice this and close itself, which ends ShowDialog.
					new Thread(() => { Thread.Sleep(1500); service.SetHaltStatus(HaltStatus.Working); }).Start();
					bool timedOut = false;
					// A Windows Forms timer ticks on the dialog's own message loop. After 15 s it
					// closes the dialog and sets timedOut, so a dialog that never closes fails the
					// test instead of hanging it.
					System.Windows.Forms.Timer safety = new System.Windows.Forms.Timer();
					safety.Interval = 15000;
					safety.Tick += (s, e) => { timedOut = true; safety.Stop(); form.Close(); };
					safety.Start();
					form.ShowDialog();
					safety.Stop();

					Assert.False(timedOut);
					Assert.False(form.exit);
					Assert.Equal("Halt is working.", label.Text);
				}
			});
		}
	}
}
