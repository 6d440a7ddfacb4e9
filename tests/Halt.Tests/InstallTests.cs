/*
 * Runs the installer custom action in a temporary install folder. Install, Commit and Uninstall
 * show modal dialogs, so each test first arms AnswerDialog, which fills in and closes the dialog
 * from inside its message loop. The test then checks the registry, the encrypted credentials file
 * and the server account.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Windows.Forms;
using HaltControls;
using Install;
using SWSharedLib;
using Xunit;

namespace Halt.Tests
{
	public class InstallTests
	{
		// Answers the first open dialog of type T from the dialog's own message loop.
		private static void AnswerDialog<T>(Action<T> answer) where T : Form
		{
			// The timer must be started before the call that shows the dialog. It ticks on that
			// dialog's message loop every 200 ms, acts on the first visible match and stops. If no
			// match appears, it keeps polling.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			timer.Tick += (s, e) =>
			{
				foreach (Form open in Application.OpenForms)
				{
					if (open is T && open.Visible)
					{
						timer.Stop();
						answer((T)open);
						return;
					}
				}
			};
			timer.Start();
		}

		[Fact]
		public void InstallSavesTheUserAndRegistersTheEmail()
		{
			using (TestInstallFolder install = new TestInstallFolder())
			{
				CustomAction action = InstallHost.InstallHost.CreateCustomAction(install.Path);
				AnswerDialog<GetUserData>(dialog =>
				{
					dialog.username = "parent";
					dialog.password = "secret";
					dialog.email = "parent@home.example";
					dialog.emailIsValid = true;
					dialog.saveDetailsOnServerCB.Checked = true;
					dialog.status = 1;
					dialog.Close();
				});
				IDictionary savedState = new Hashtable();
				// Install and Commit share one state dictionary, as the installer framework passes
				// it between the phases.
				action.Install(savedState);
				action.Commit(savedState);

				// The registry holds the path with backslashes, so the temp path is normalised
				// before comparing.
				Assert.Equal(install.Path.Replace('/', '\\'), SWShared.getInstallPathFromRegistryForHalt());
				string username, password, email;
				bool blocking, passwordDisabled;
				SWControls.getDataDecrypted(Path.Combine(install.Path, UsernameForm.userAndPasswordFilename), out username, out password, out blocking, out passwordDisabled, out email);
				Assert.Equal("parent", username);
				Assert.Equal("secret", password);
				Assert.Equal("parent@home.example", email);
				Assert.True(blocking);
				Assert.False(passwordDisabled);
				// Ticking the save-on-server box registered the email and password with the
				// server.
				Assert.True(SWPlusCommon.SWPlusServer.ValidateHaltUser("parent@home.example", "secret"));
			}
		}

		[Fact]
		public void UninstallRefusesAWrongPasswordAndRemovesNothing()
		{
			using (TestInstallFolder install = new TestInstallFolder())
			{
				string credentials = Path.Combine(install.Path, UsernameForm.userAndPasswordFilename);
				SWControls.saveDataEncrypted(credentials, "parent", "secret", true, false, "");
				CustomAction action = InstallHost.InstallHost.CreateCustomAction(install.Path);
				AnswerDialog<UsernameForm>(dialog =>
				{
					dialog.Controls.Find("usernameTextBox", false)[0].Text = "parent";
					dialog.Controls.Find("passwordTextBox", false)[0].Text = "wrong";
					dialog.Close();
				});

				// A wrong password makes Uninstall throw and leaves the registry value and the
				// credentials file in place.
				InstallException refused = Assert.Throws<InstallException>(() => action.Uninstall(null));
				Assert.Equal("Wrong username/password!", refused.Message);
				Assert.Equal(install.Path, SWShared.getInstallPathFromRegistryForHalt());
				Assert.True(File.Exists(credentials));
			}
		}
	}
}
