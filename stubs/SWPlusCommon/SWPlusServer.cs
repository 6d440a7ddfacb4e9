using System;
using System.IO;
using SWSharedLib;

namespace SWPlusCommon
{
	/// <summary>
	/// Stand-in for the client of the maker's rules server (the maker's SWPlusCommon library, not
	/// part of these sources). Its "server" is the folder SWPlusServer in the Halt install folder:
	/// users.txt holds the registered users (one line each: e-mail, username, password, tab
	/// separated; an e-mail registers once) and userdata.dat the uploaded copy of the saved sites
	/// and categories file.
	/// </summary>
	public class SWPlusServer
	{
		private static string ServerFolder()
		{
			string folder = SWShared.getInstallPathFromRegistryForHalt() + "\\SWPlusServer";
			Directory.CreateDirectory(folder);
			return folder;
		}

		private static string UsersFile()
		{
			return ServerFolder() + "\\users.txt";
		}

		private static string UploadedDataFile()
		{
			return ServerFolder() + "\\userdata.dat";
		}

		// The user's fields: e-mail, username, password; null when the e-mail is not registered.
		private static string[] FindUser(string[] lines, string email, out int index)
		{
			for (index = 0; index < lines.Length; index++)
			{
				string[] fields = lines[index].Split('\t');
				if (fields.Length == 3 && fields[0].Equals(email, StringComparison.OrdinalIgnoreCase))
					return fields;
			}
			return null;
		}

		private static string[] ReadUsers()
		{
			return File.Exists(UsersFile()) ? File.ReadAllLines(UsersFile()) : new string[0];
		}

		public static bool RegisterHaltUser(string username, string password, string email)
		{
			try
			{
				int index;
				if (email == null || email.Length == 0 || FindUser(ReadUsers(), email, out index) != null)
					return false;
				File.AppendAllText(UsersFile(), email + "\t" + username + "\t" + password + Environment.NewLine);
				return true;
			}
			catch (Exception e)
			{
				SWShared.writeToHaltLogFile("SWPlusServer: RegisterHaltUser: " + e.ToString());
				return false;
			}
		}

		public static bool ValidateHaltUser(string email, string password)
		{
			int index;
			string[] user = FindUser(ReadUsers(), email, out index);
			return user != null && user[2].Equals(password);
		}

		public static bool UpdateDetailsForHaltUser(string email, string username, string password)
		{
			try
			{
				int index;
				string[] lines = ReadUsers();
				if (FindUser(lines, email, out index) == null)
					return false;
				lines[index] = email + "\t" + username + "\t" + password;
				File.WriteAllLines(UsersFile(), lines);
				return true;
			}
			catch (Exception e)
			{
				SWShared.writeToHaltLogFile("SWPlusServer: UpdateDetailsForHaltUser: " + e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Keeps a copy of the install folder's saved sites and categories file.
		/// </summary>
		public static bool UploadUserDataFile()
		{
			try
			{
				string saved = SWShared.getInstallPathFromRegistryForHalt() + "\\" + SWShared.sitesAndCategoriesDataFile;
				File.WriteAllBytes(UploadedDataFile(), File.ReadAllBytes(saved));
				return true;
			}
			catch (Exception e)
			{
				SWShared.writeToHaltLogFile("SWPlusServer: UploadUserDataFile: " + e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Fails while nothing has been uploaded.
		/// </summary>
		public static bool DownloadUserDataFile(string fileToSaveTo)
		{
			try
			{
				if (!File.Exists(UploadedDataFile()))
					return false;
				File.WriteAllBytes(fileToSaveTo, File.ReadAllBytes(UploadedDataFile()));
				return true;
			}
			catch (Exception e)
			{
				SWShared.writeToHaltLogFile("SWPlusServer: DownloadUserDataFile: " + e.ToString());
				return false;
			}
		}
	}
}
