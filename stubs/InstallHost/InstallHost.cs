using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;

namespace InstallHost
{
	/// <summary>
	/// Stand-in for the Windows installer, which calls the custom action at the end of an install
	/// and for an uninstall (Mono's installutil can't: it never sets Installer.Context). It lays
	/// out the install folder's Data folder and hands the custom action the Windows-style path
	/// of Install.dll in that folder. Nothing else of the installer is done here.
	/// Usage: InstallHost.exe install|uninstall FOLDER
	/// </summary>
	public class InstallHost
	{
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length != 2 || (args[0] != "install" && args[0] != "uninstall"))
			{
				Console.Error.WriteLine("usage: InstallHost.exe install|uninstall FOLDER");
				return 2;
			}
			string folder = Path.GetFullPath(args[1]);
			Install.CustomAction action = CreateCustomAction(folder);
			try
			{
				if (args[0] == "install")
				{
					Directory.CreateDirectory(Path.Combine(folder, "Data"));
					IDictionary savedState = new Hashtable();
					action.Install(savedState);
					action.Commit(savedState);
				}
				else
				{
					action.Uninstall(null);
				}
				Console.WriteLine(args[0] + " finished: " + folder);
				return 0;
			}
			catch (InstallException e)
			{
				Console.Error.WriteLine(args[0] + " failed: " + e.Message);
				return 1;
			}
		}

		/// <summary>
		/// The custom action with the context the Windows installer gives it.
		/// </summary>
		public static Install.CustomAction CreateCustomAction(string folder)
		{
			string assemblyPath = Path.Combine(folder, "Install.dll").Replace('/', '\\');
			Install.CustomAction action = new Install.CustomAction();
			action.Context = new InstallContext();
			action.Context.Parameters["assemblypath"] = assemblyPath;
			return action;
		}
	}
}
