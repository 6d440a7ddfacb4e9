/*
 * Gives each test its own install folder by rewriting the Halt install path in the local machine
 * registry, and restores the old value on Dispose. The assembly attribute turns off parallel
 * tests, since every test shares that one registry value.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SWSharedLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Halt.Tests
{
	/// <summary>
	/// Points the Halt install path in the registry at a new temporary folder, as the installer
	/// would, and puts the previous value back afterwards.
	/// </summary>
	public class TestInstallFolder : IDisposable
	{
		public readonly string Path;
		private readonly object previousPath;

		public TestInstallFolder()
		{
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "halt-test-" + Guid.NewGuid().ToString("N"));
			// Data is created up front because tests write downloaded files there.
			Directory.CreateDirectory(System.IO.Path.Combine(Path, "Data"));
			previousPath = SetInstallPath(Path);
		}

		private static object SetInstallPath(object path)
		{
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software", true);
			RegistryKey halt = software.CreateSubKey(SWShared.soccerwinnersRegistryName).CreateSubKey(SWShared.haltRegistryName);
			object previous = halt.GetValue(SWShared.registryInstallPathName);
			// A null previous value means there was none, so restoring deletes the value instead
			// of storing null.
			if (path != null)
				halt.SetValue(SWShared.registryInstallPathName, path);
			else
				halt.DeleteValue(SWShared.registryInstallPathName, false);
			halt.Close();
			return previous;
		}

		public void Dispose()
		{
			SetInstallPath(previousPath);
			// Attributes are reset because Directory.Delete fails on read-only files.
			foreach (string file in Directory.GetFiles(Path, "*", SearchOption.AllDirectories))
				File.SetAttributes(file, FileAttributes.Normal);
			Directory.Delete(Path, true);
		}
	}
}
