using System;
using System.IO;
using Microsoft.Win32;
using SWSharedLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Halt.Tests
{
	/// <summary>
	/// Points the Halt install path in the registry at a new temporary folder, as the installer would.
	/// </summary>
	public class TestInstallFolder : IDisposable
	{
		public readonly string Path;

		public TestInstallFolder()
		{
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "halt-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(System.IO.Path.Combine(Path, "Data"));
			RegistryKey software = Registry.LocalMachine.OpenSubKey("Software", true);
			RegistryKey halt = software.CreateSubKey(SWShared.soccerwinnersRegistryName).CreateSubKey(SWShared.haltRegistryName);
			halt.SetValue(SWShared.registryInstallPathName, Path);
			halt.Close();
		}

		public void Dispose()
		{
			foreach (string file in Directory.GetFiles(Path, "*", SearchOption.AllDirectories))
				File.SetAttributes(file, FileAttributes.Normal);
			Directory.Delete(Path, true);
		}
	}
}
