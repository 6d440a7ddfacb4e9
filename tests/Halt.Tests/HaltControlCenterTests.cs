using System;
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
					Assert.Equal(1L, (long)Field<ComboBox>(form, "chooseCategoryComboBox").SelectedValue);
				}
			}
		}

		[Fact]
		public void TheStatusDialogFollowsTheServiceAndClosesWhenItWorks()
		{
			HaltRemotingSingleton service = new HaltRemotingSingleton();
			TcpServerChannel channel = new TcpServerChannel("HaltServiceTest", SWControls.HALT_REMOTING_PORT);
			ChannelServices.RegisterChannel(channel, false);
			RemotingServices.Marshal(service, SWControls.HALT_REMOTING_URI);
			try
			{
				service.SetHaltStatus(HaltStatus.ResolvingSites);
				service.SetNumberOfSitesToBeResolved(3);

				using (HaltStatusForm form = new HaltStatusForm())
				{
					Control label = form.Controls.Find("haltStatusLabel", false)[0];
					Assert.Contains("resolving sites", label.Text);
					Assert.EndsWith("3", label.Text);

					new Thread(() => { Thread.Sleep(1500); service.SetHaltStatus(HaltStatus.Working); }).Start();
					bool timedOut = false;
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
			}
			finally
			{
				RemotingServices.Disconnect(service);
				ChannelServices.UnregisterChannel(channel);
			}
		}
	}
}
