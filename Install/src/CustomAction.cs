namespace Install
{
	using System;
	using System.Collections;
	using System.ComponentModel;
	using System.Configuration.Install;
	using Microsoft.Win32;
	using System.IO;
	using System.Windows.Forms;
	using HaltControls;
    using SWSharedLib;

	[RunInstaller(true)]
	public class CustomAction : Installer
	{
		
		public CustomAction()
		{}
		
		public override void Install(System.Collections.IDictionary mySavedState)
		{
			// Get the path to the installer assembly
			string path = Context.Parameters["assemblypath"];
            // Strips the file name from the assembly path, e.g. "C:\Prog\Halt\Setup.dll" gives
            // "C:\Prog\Halt"; data files are stored in this folder.
            string dirPath = path.Substring(0, path.LastIndexOf("\\"));

            // path for Halt in registry
			RegistryKey softwareKey = null;
			RegistryKey vendorKey = null;
			RegistryKey haltKey = null;

			try
			{
				//Code to add to registry here
                softwareKey = Registry.LocalMachine.OpenSubKey("Software", true);
                vendorKey = softwareKey.CreateSubKey("Qualetia");
				haltKey = vendorKey.CreateSubKey("Halt");
                // Other Halt components read the install folder from this value.
                haltKey.SetValue(SWShared.registryInstallPathName, dirPath);
                haltKey.Close();
                vendorKey.Close();
                softwareKey.Close();
			}
			catch( Exception e )
			{
				// Force rollback!
				throw new InstallException("Error while trying to add data to registry. Halt will not be properly " +
                    "installed.\nException: " + e );
			}

            GetUserData userData = new GetUserData();
            try
            {
                // keep showing form until a result comes back
                while ((userData.status == 0) ||
                    (userData.status == 2))
                {
                    userData.ShowDialog();
                }
                // must be completed with either username and password or complete without
                // username and password
                if (userData.status == 1)
                {
                    // request non-blocking stuff (start thread) and get progressbar
                    if (userData.saveDetailsOnServerCB.Checked)
                        if (userData.emailIsValid)
                        {
                            // get bar: start thread (non-blocking), update and show progress bar (blocking: can't do 
                            // anything on the Halt Installer until this is done) 
                            WebRequestProgressBar progressBar = new WebRequestProgressBar(WebRequestType.RegisterUser,
                                userData.email, userData.username, userData.password);
                            // The request runs on its own thread and the progress dialog must be
                            // shown after starting it; ShowDialog blocks until the task reports
                            // back.
                            progressBar.PerformTask(); // doesn't block
                            progressBar.ShowDialog(); // blocks
                            // A failed or skipped online registration leaves the email empty, so
                            // the saved file never holds an email that the server did not accept.
                            if (!progressBar.success)
                                userData.email = "";
                        }
                        else
                            userData.email = "";
                    else
                        userData.email = "";
                }

                
            }
            catch (Exception e)
            {
                // Errors from the dialog or web request are only logged; status still decides
                // below whether installation continues.
                SWControls.writeToLogFile("CustomActionInstall: Install: " + e.ToString());
            }
            if (userData.status == 1)
            {
                try
                {
                    // for all that is not the custom action itself
                    base.Install(mySavedState);

                    if (userData.username == null)
                        MessageBox.Show("username = null");
                    if (userData.password == null)
                        MessageBox.Show("password = null");

                    SWControls.saveDataEncrypted(dirPath + "\\" + UsernameForm.userAndPasswordFilename,
                        userData.username, userData.password, true,
                        userData.doNotUsePasswordRB.Checked, userData.email);
                    
                    SWControls.startHalt();
                }
                catch (Exception e)
                {
                    // A failure here is shown but not rethrown, so the install still counts as
                    // succeeded.
                    MessageBox.Show("Error: " + e);
                }
            }
            else if (userData.status == 3)
            {
                // Status 3 means the user refused both options. base.Install has not run, so only
                // the install folder written above is taken back, and throwing makes the installer
                // abort instead of finishing without credentials.
                haltKey = Registry.LocalMachine.OpenSubKey("Software\\Qualetia\\Halt", true);
                haltKey.DeleteValue(SWShared.registryInstallPathName);
                haltKey.Close();
                throw new System.Configuration.Install.InstallException("" +
                    "In order to use Halt you must specify username and password " +
                    "or choose not to use username and password. Installation will not continue.\n");
            }
			
		}
		
		public override void Uninstall(IDictionary mySavedState)
		{
			// Base uninstall runs before the password check, so on a wrong password the base
			// uninstall steps have already run when Rollback is called below.
			base.Uninstall(mySavedState);
			
            // Get the path to where Halt is installed, based on the path to
            // the executable
			string path = Context.Parameters["assemblypath"];
            string dirPath = path.Substring(0, path.LastIndexOf("\\"));

            bool uninstall = true;

            // show "username/password" form to check for valid username and password
            if (UsernameForm.HaltIsProtectedByPassword())
            {
                UsernameForm form = new UsernameForm(dirPath);
                form.ShowDialog(); // blocks
                // The tool is stopped and data removed only when the entered credentials match the
                // saved ones.
                uninstall = form.isValid();
            }

            if (uninstall)
            {
                // Stopping first keeps running processes from holding the files deleted below.
                SWControls.stopHaltAndHaltMonitor();

                RegistryKey softwareKey = null;
                RegistryKey vendorKey = null;
                RegistryKey haltKey = null;

                softwareKey = Registry.LocalMachine.OpenSubKey("Software", true);
                vendorKey = softwareKey.OpenSubKey("Qualetia", true);
                haltKey = vendorKey.OpenSubKey("Halt", true);
                haltKey.DeleteValue(SWShared.registryInstallPathName);
                haltKey.Close();
                // remove key entry for Halt
                vendorKey.DeleteSubKeyTree("Halt");

                // The vendor key is removed only when no other product subkeys remain under it.
                if (vendorKey.SubKeyCount == 0)
                {
                    vendorKey.Close();	// should close before deleting it
                    softwareKey.DeleteSubKeyTree("Qualetia");
                }
                else
                {
                    vendorKey.Close();
                }
                softwareKey.Close();
                // Saved data is kept unless the user confirms, so a reinstall can reuse it.
                DialogResult result = MessageBox.Show("Delete saved data files (sites and categories, " +
                    "log and other files)?", "Confirm delete", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    if (File.Exists(dirPath + "\\" + UsernameForm.userAndPasswordFilename))
                        File.Delete(dirPath + "\\" + UsernameForm.userAndPasswordFilename);
                    if (File.Exists(dirPath + "\\" + SWShared.logFilename))
                        File.Delete(dirPath + "\\" + SWShared.logFilename);
                    if (File.Exists(dirPath + "\\" + SWShared.sitesAndCategoriesDataFile))
                        File.Delete(dirPath + "\\" + SWShared.sitesAndCategoriesDataFile);
                    if (File.Exists(dirPath + "\\" + SWShared.dataFilenameOnServer))
                        File.Delete(dirPath + "\\" + SWShared.dataFilenameOnServer);
                    // Deletes the data folder recursively, including any files in it not listed
                    // above.
                    if (Directory.Exists(dirPath + "\\Data"))
                        Directory.Delete(dirPath + "\\Data", true);
                }
            }
            else
            {
                Rollback(mySavedState);
                throw new System.Configuration.Install.InstallException("Wrong username/password!");
            }
		}
	}
}
