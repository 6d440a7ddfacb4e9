/*
 * Shared helpers for a halt service and a client. They read each install path from the registry
 * and keep size-capped log files under those paths. They also encrypt and decrypt data with a
 * length prefix, record an install date, query a time server with a local-clock fallback, check
 * and display exchange result codes, and load event durations into combo-box items. Almost every
 * file path is built from the registry getters, so an unreadable install path yields an empty
 * prefix and a file rooted at the current drive. Logging, encryption and registry methods catch
 * every exception and report failure as false, null or an empty string instead of throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Threading;
using Microsoft.Win32;
namespace SWSharedLib
{
	public enum _Mode		// NTP message can be sent from either client or server with different modes, 
	{					// i.e. symmetric, broadcast.
		SymmetricActive,// there are 6 of them.
		SymmetricPassive,
		Client,
		Server,
		Broadcast,
		Unknown
	}

	/// <summary>
	/// Members take the default values 0 to 3 in declaration order.
	/// </summary>
	public enum _Stratum	// There are several types of time servers. type1 : primary reference, the smallest error
		// type2 or type3 others
	{
		Unspecified,
		PrimaryReference,
		SecondaryReference,
		Reserved
	}

	/// <summary>
	/// Members take the values 0 to 3 in the order used by the two-bit leap indicator field of NTP:
	/// no warning, a 61-second last minute, a 59-second last minute, and alarm.
	/// </summary>
	public enum _LeapIndicator		// time synchronization
	{
		NoWarning,
		LastMinute61,
		LastMinute59,
		Alarm
	}

	public class SWShared{
		public const String DATA_FILES_FOLDER = "data";
		public const String USER_SAVED_DATA_FILES_FOLDER = "saved";
		public const String STRATEGIES_DATA_FOLDER = "strategies";
		public const String SAVED_STRATEGIES_FILENAME = "strategies.xml";
		
		public const String OPTIONS_FILENAME ="betdaq.opt";
		public const String BETS_FILENAME ="bets.dat";
		public const String OLD_BETS_FILENAME ="old_bets.dat";

		/// <summary>
		/// Both bounds are exclusive in isSuccessCode, so only codes 100 to 199 count as success.
		/// </summary>
		public const int SUCCESS_CODE_LOWER_VALUE = 99;
		public const int SUCCESS_CODE_UPPER_VALUE = 200;

		public static String soccerwinnersRegistryName;
		public static String registryInstallPathName;

		public static String registeredName;
		public static String applicationInstallDateName;

		public static String userRegistryName;
		public static String userRegistrySurname;
		public static String userRegistryEmail;

		public static String haltMonitorServiceName;
		public static String haltServiceName;

		public static TimeSpan trialLength;

		public static String logFilename;
		public static String clientLogFilename;

		public static IPAddress SOCCERWINNERSPLUS_IP;

		public static String haltFileExtension;
		public static String simpleSitesFileExtension;
		public static String strategiesSavedDataExtension;

		public static String haltFileFilterExtension;
		
		public static String simpleSitesFilterExtension;
		
		public static String sitesAndCategoriesDataFile;

		public static String bannedWordsFilename;

		public static String clientRegistryName;
		public static String haltRegistryName;

		public static String ftpServerName;
		public static String dataFilenameOnServer;
		public static String dataFileOnServer;

		public static String SAVED_FILES_FILENAME;

		public static String topLevelEventsFilename;
		public static String eventsDurationFilename;
		public static String customEventsFilename;

		/// <summary>
		/// Holds 1,048,576 bytes and is the size above which every log or binary file here is
		/// deleted before the next append.
		/// </summary>
		public static int maxLogFileSize;

		public static byte[] defaultSecretKey;

		public static IPAddress internetTimeIPAddress;

		/// <summary>
		/// The static constructor runs once, before any static member is first used, so every
		/// method below sees these names and the key already set.
		/// </summary>
		static SWShared()
		{
			soccerwinnersRegistryName = "Qualetia";
			haltRegistryName = "Halt";
			clientRegistryName = "Client";
			registryInstallPathName = "InstallPath";
			applicationInstallDateName = "InstallDate";

			haltServiceName = "Halt";
			haltMonitorServiceName = "HaltMonitor";

			logFilename = "halt.log";
			clientLogFilename = "client.log";
			maxLogFileSize = 1024 * 1024;

			defaultSecretKey = new byte[] {0x0C, 0x30, 0x49, 0x23, 0x09, 0x3F, 0x66, 0x21, 0x7F, 0x72, 0x57, 0x4F, 0x18, 0x3D, 0x0E, 0x67};

			sitesAndCategoriesDataFile = "sitesAndCategories.dat";
			dataFilenameOnServer = "dataFromServer.dat";
			haltFileFilterExtension = "Halt data files (*.hlt)|*.hlt";
			simpleSitesFilterExtension = "Text files with sites (*.txt)|*.txt";
			eventsDurationFilename = "eventsDuration.csv";

			// A missing or wrong setting leaves the address null, and getTimeFromInternet then
			// answers with the local time.
			try
			{
				// AppSettings returns null for an absent key, and IPAddress.Parse throws on null
				// or on malformed text, so both cases reach the catch.
				internetTimeIPAddress = IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["internetTimeIPAddress"]);
			}
			catch(Exception e)
			{
				internetTimeIPAddress = null;
			}
		}

		/// <summary>
		/// Walks HKLM\Software, then the subkey named by soccerwinnersRegistryName, then the one
		/// named by haltRegistryName, and reads InstallPath. OpenSubKey returns null for a missing
		/// key, so the next call throws and the method returns an empty string.
		/// </summary>
		public static String getInstallPathFromRegistryForHalt()
		{
			try
			{
				RegistryKey hkml = Registry.LocalMachine.OpenSubKey("Software");
				RegistryKey soccerwinnersPlusKey = hkml.OpenSubKey(soccerwinnersRegistryName);
				RegistryKey haltKey = soccerwinnersPlusKey.OpenSubKey(haltRegistryName);
				String serviceInstallPath = (String)haltKey.GetValue(registryInstallPathName);
				haltKey.Close();
				soccerwinnersPlusKey.Close();
				hkml.Close();
				return serviceInstallPath;
			}
			catch(Exception e)
			{
				return "";
			}
		}

		/// <summary>
		/// Same walk as the halt getter but through the subkey named by clientRegistryName; any
		/// missing key or a failed read gives an empty string.
		/// </summary>
		public static String getInstallPathFromRegistryForClient()
		{
			try
			{
				RegistryKey hkml = Registry.LocalMachine.OpenSubKey("Software");
				RegistryKey soccerwinnersPlusKey = hkml.OpenSubKey(soccerwinnersRegistryName);
				RegistryKey clientKey = soccerwinnersPlusKey.OpenSubKey(clientRegistryName);
				String clientInstallPath = (String)clientKey.GetValue(registryInstallPathName);
				clientKey.Close();
				soccerwinnersPlusKey.Close();
				hkml.Close();
				return clientInstallPath;
			}
			catch(Exception e)
			{
				return "";
			}
		}

		/// <summary>
		/// The returned value is always a DateTime and never an exception. Socket failures fall
		/// back to DateTime.Now without a log line, while any other failure is logged to the halt
		/// log first.
		/// </summary>
		public static DateTime getTimeFromInternet()
		{
			NTPClient ntpClient;

			try 
			{
				writeToHaltLogFile("Connecting to time server...");
				ntpClient = new NTPClient(internetTimeIPAddress);
				ntpClient.Connect(false);
				// The transmit timestamp read after Connect is both logged and returned as the
				// current time.
				writeToHaltLogFile("Got time from time server: " + ntpClient.TransmitTimestamp.ToString());
				return ntpClient.TransmitTimestamp;
			}
			catch(ThreadAbortException e)
			{
				return DateTime.Now;
			}
			catch(SocketException e)
			{
				return DateTime.Now;
			}
			catch(Exception e)
			{
				writeToHaltLogFile("getTimeFromInternet::"+e.ToString());
				return DateTime.Now;
			}
		}

		/// <summary>
		/// Writes the characters one at a time with no timestamp, then a newline, unlike the string
		/// overload below.
		/// </summary>
		public static bool writeToHaltLogFile(char[] message)
		{
			try
			{
				String localLogFilename = getInstallPathFromRegistryForHalt() + "\\" + logFilename;
				if (File.Exists(localLogFilename))
				{
					FileInfo fileInfo = new FileInfo(localLogFilename);
					// The size is checked before appending, so a file can exceed the cap by one
					// message before it is deleted and restarted on the next call.
					if (fileInfo.Length>maxLogFileSize) fileInfo.Delete();
				}

				FileStream fileStream = new FileStream (localLogFilename,FileMode.Append,FileAccess.Write);
				TextWriter logWriter = new StreamWriter(fileStream);

				for(int i = 0; i < message.Length; i++)
					logWriter.Write(message[i]);

				logWriter.Write(logWriter.NewLine);
				logWriter.Close();
				fileStream.Close();
				return true;
			}
			catch(Exception e)
			{
				return false;
			}
		}

		/// <summary>
		/// Each line reads "&lt;local time&gt; - &lt;message&gt;"; false means the file could not
		/// be opened or written.
		/// </summary>
		public static bool writeToHaltLogFile(String message)
		{
			try
			{
				String localLogFilename = getInstallPathFromRegistryForHalt() + "\\" + logFilename;
				if (File.Exists(localLogFilename))
				{
					FileInfo fileInfo = new FileInfo(localLogFilename);
					if (fileInfo.Length>maxLogFileSize) fileInfo.Delete();
				}

				FileStream fileStream = new FileStream (localLogFilename,FileMode.Append,FileAccess.Write);
				TextWriter logWriter = new StreamWriter(fileStream);
				logWriter.WriteLine(DateTime.Now.ToString() + " - " + message);
				logWriter.Close();
				fileStream.Close();
				return true;
			}
			catch(Exception e)
			{
				return false;
			}
		}

		/// <summary>
		/// Appends the raw bytes with no separator and uses the same 1 MiB delete-and-restart rule
		/// as the logs.
		/// </summary>
		public static bool writeToHaltBinaryFile(byte[] bytes, String filename)
		{
			try
			{
				String localFilename = getInstallPathFromRegistryForHalt() + "\\" + filename;
				if (File.Exists(localFilename))
				{
					FileInfo fileInfo = new FileInfo(localFilename);
					if (fileInfo.Length>maxLogFileSize) fileInfo.Delete();
				}

				FileStream fileStream = new FileStream (localFilename,FileMode.Append,FileAccess.Write);
				BinaryWriter binaryWriter = new BinaryWriter(fileStream);
				binaryWriter.Write(bytes);
				binaryWriter.Close();
				fileStream.Close();
				return true;
			}
			catch(Exception e)
			{
				return false;
			}
		}

		/// <summary>
		/// Output is ciphertext of a 4-byte length prefix followed by the data, which decodeData
		/// reads back in the same order. With a 16-byte block and PKCS7 padding, 10 data bytes make
		/// 14 plaintext bytes and one 16-byte ciphertext block.
		/// </summary>
		public static byte[] encodeData(byte[] data, byte[] secretKey)
		{
			try
			{
				MemoryStream ms = new MemoryStream();
				
				SymmetricAlgorithm crypt = SymmetricAlgorithm.Create();
				
				// ValidKeySize takes bits, so a 16-byte key is tested as 128. A key the algorithm
				// rejects is silently replaced, so decodeData must apply the same substitution to
				// reach the same key.
				if (!crypt.ValidKeySize(secretKey.Length*8)) secretKey = defaultSecretKey;

				CryptoStream cs = new CryptoStream(
					ms, 
					crypt.CreateEncryptor(secretKey, getInitializationVectorForEncryption()), 
					CryptoStreamMode.Write);

				//push data length
				cs.Write(BitConverter.GetBytes(data.Length),0,4);

				//push data
				cs.Write(data, 0, data.Length);

				// Closing the crypto stream writes the final padded block; ToArray is read
				// afterwards, which MemoryStream still allows once closed.
				cs.Close();
				ms.Close();

				return ms.ToArray();
			}
			catch(Exception e)
			{
				writeToClientLogFile("encodeData:"+e.ToString());
				return null;
			}
		}

		/// <summary>
		/// Expects data produced by encodeData. It returns null and logs if the key, IV or
		/// algorithm differ, for example when padding fails or the decoded length is negative.
		/// </summary>
		public static byte[] decodeData(byte[] data, byte[] secretKey)
		{
			try
			{
				MemoryStream ms = new MemoryStream(data);
				SymmetricAlgorithm crypt = SymmetricAlgorithm.Create();
				if (!crypt.ValidKeySize(secretKey.Length*8)) secretKey = defaultSecretKey;
				CryptoStream cs = new CryptoStream(ms, crypt.CreateDecryptor(secretKey, getInitializationVectorForEncryption()), CryptoStreamMode.Read);

				//get data lenght
				byte[] lbuffer = new byte[4];
				cs.Read(lbuffer,0,4);
				// The prefix written by BitConverter.GetBytes is read back with
				// BitConverter.ToInt32, so both sides use the same machine byte order.
				Int32 length = BitConverter.ToInt32(lbuffer,0);

				//get data
				byte[] buffer = new byte[length];
				cs.Read(buffer, 0, length);

				cs.Close();
				ms.Close();
				return buffer;
			}
			catch(Exception e)
			{
				writeToClientLogFile("decodeData:"+e.ToString());
				return null;
			}
		}

		/// <summary>
		/// Returns the bytes 0 to 15 in order. Because the vector is fixed, encodeData and
		/// decodeData agree on it without storing it alongside the data.
		/// </summary>
		private static byte[] getInitializationVectorForEncryption()
		{
			try
			{
				byte[] iv = new byte[16];
				for (byte i=0; i<16; i++)
					iv[i] = i;
				return iv;
			}
			catch(Exception e)
			{
				writeToClientLogFile("getInitializationVectorForEncryption:"+e.ToString());
				return null;
			}
		}

		/// <summary>
		/// The Software key and the client subkey are opened writable because SetValue needs write
		/// access on the key it changes. The intermediate key is only traversed.
		/// </summary>
		public static bool setInstallDateTime()
		{
			try
			{
				RegistryKey hkml = Registry.LocalMachine.OpenSubKey("Software",true);
				RegistryKey soccerwinnersPlusKey = hkml.OpenSubKey(soccerwinnersRegistryName);
				RegistryKey clientKey = soccerwinnersPlusKey.OpenSubKey(SWShared.clientRegistryName,true);

				// Stores the 8-byte tick count encoded with the default key. Decoding yields those
				// 8 bytes, which BitConverter.ToInt64 turns back into ticks.
				byte[] a = BitConverter.GetBytes(DateTime.Now.Ticks);
				byte[] b = SWShared.encodeData(a,SWShared.defaultSecretKey);
				clientKey.SetValue(applicationInstallDateName,b);
				return true;
			}
			catch(Exception e)
			{
				writeToClientLogFile("setInstallDateTime: "+e.ToString());
				return false;
			}
		}

		public static bool writeToClientLogFile(String message)
		{
			// A null message returns false before any registry or file access.
			if (message == null) return false;
			try
			{
				String localLogFilename = getInstallPathFromRegistryForClient() + "\\" + clientLogFilename;
				if (File.Exists(localLogFilename))
				{
					FileInfo fileInfo = new FileInfo(localLogFilename);
					if (fileInfo.Length>maxLogFileSize) fileInfo.Delete();
				}

				FileStream fileStream = new FileStream (localLogFilename,FileMode.Append,FileAccess.Write);
				TextWriter logWriter = new StreamWriter(fileStream);
				logWriter.WriteLine(DateTime.Now.ToString() + " - " + message);
				logWriter.Close();
				fileStream.Close();
				return true;
			}
			catch(Exception e)
			{
				return false;
			}
		}

		/// <summary>
		/// Code 150 returns true. Code 200 or 99 returns false, and with displayError set it writes
		/// a client log line and shows a message box.
		/// </summary>
		public static bool isSuccessCode(int code, bool displayError)
		{
			if ((SUCCESS_CODE_LOWER_VALUE < code) && (code < SUCCESS_CODE_UPPER_VALUE))
				return true;
			else
			{
				if (displayError)
				{
					writeToClientLogFile("Code received from Betdaq Exchange: "+code);
					displayCode(code);
				}
				return false;
			}
		}

		/// <summary>
		/// Always shows a message box, even for a code inside the success range.
		/// </summary>
		public static void displayCode(int code)
		{
			string msg = "Unknown code!";
			// The range texts cover 201 to 298, 301 to 398 and 401 to 498. Codes at the edges,
			// such as 299, 300 or 400, keep "Unknown code!" unless the switch below matches.
			if((code >  SUCCESS_CODE_UPPER_VALUE) && ( code < 299)) msg = "Warning code: the operation completed, but with warnings";
			else if((code < 399) && (code > 300)) msg = "Error code: the operation did not complete.";
			else if((code > 400) && (code < 499)) msg = "Fatal code: the operation did not complete, the system may be unavailable.";

			// The switch runs after the range checks, so a listed code replaces its generic range
			// text. For example, 201 shows the market message, not the warning text.
			switch(code)
			{
				case 201:
					msg = "That market does not exist";
					break;

				case 203:
					msg = "That event does not exist";
					break;

				case 301:
					msg = "BetdaqExternalAPIHeader SOAP Header was not supplied.";
					break;

				case 302:
					msg = "Incorrect version specified in BetdaqExternalAPIHeader. Please refer to WSDL for correct version.";
					break;

				case 303:
					msg = "Your bet could not be placed at this time.";
					break;

				case 304:
					msg = "The currency type that you submitted your bet in does not match the currency type of your account.";
					break;

				case 305:
					msg = "You have exceeded your API request limit.";
					break;

				case 306:
					msg = "You must specify your username in the BetdaqExternalAPIHeader.";
					break;

				case 307:
					msg = "Invalid username.";
					break;

				case 308:
					msg = "Simultaneous Bet placement. Your order could not be placed at this time.";
					break;

				case 309:
					msg = "The bet specified could not be placed, cancelled or changed because the amount requested is negative or the entire stake of the bet has already been matched.";
					break;

				case 310:
					msg = "Reset occured. Please check selectionResetCount and expectedSelectionResetCount. (There has been a change to the market e.g. a runner has been withdrawn or a goal is scored in an in-running market).";
					break;

				case 311:
					msg = "The odds that you submitted do not fit into the Odds Ladder.";
					break;

				case 314: 
					msg = "Invalid parameters were passed to the web method.";
					break;

				case 315:
					msg = "Bet not placed due to insufficient funds.";
					break;

				case 316:
					msg = "The market is not active";
					break;

				case 317:
					msg = "Your account is not active";
					break;

				case 318:
					msg = "Trading is currently suspended on the exchange. You can not place or update bets, but you can cancel bets.";
					break;

				case 319:
					msg = "The action requested cannot be performed because the Selection specified is not active.";
					break;

				case 320:
					msg = "The action requested cannot be performed because the Market specified is neither suspended nor active";
					break;

				case 321:
					msg = "You cannot place or update a bet with the ExpiresAt field in the past.";
					break;
			}

			System.Windows.Forms.MessageBox.Show("ERROR " + code + " : " + msg);
		}

		/// <summary>
		/// Returns null when the file is missing or cannot be opened. It returns an empty list when
		/// the file exists but no line parses.
		/// </summary>
		public static ArrayList loadEventsDurationList()
		{
			ArrayList eventsDurationList = null;
			try
			{
				String filename = getInstallPathFromRegistryForClient() + "\\" + eventsDurationFilename;
				if (File.Exists(filename))
				{
					TextReader reader = new StreamReader(filename);
					eventsDurationList = new ArrayList();
				
					String line=null;
					while ((line=reader.ReadLine())!=null)
					{
						try
						{
							// The limit of 4 keeps any extra commas inside the last field, so
							// "Name,A,B,90" gives text "Name (A, B) 00:01:30" and a 90-second
							// period. "Name,A,B,90,x" fails int.Parse and is skipped.
							String[] s = line.Split(",".ToCharArray(),4);
							// Lines with fewer than four fields are skipped without a log entry.
							if (s!=null && s.Length == 4)
							{
								String text = "";
								if (s[0]!=null)
								{
									text = text + s[0];
								}
							
								if ((s[1]!=null) && (s[2]!=null)) text = text + " (" + s[1] + ", " + s[2] + ")";
							
								if (s[3]!=null)
								{
									TimeSpan span = TimeSpan.FromSeconds(int.Parse(s[3]));
									text = text + " " + span.ToString();
									eventsDurationList.Add(new TimeSpanComboBoxItem(new TimeSpan(0,0,0,int.Parse(s[3]),0),text));
								}
							}
						}
						catch (Exception e)
						{
							// A bad line is logged and skipped, and reading carries on with the
							// next line.
							writeToClientLogFile("loadEventsDurationList: Invalid csv line!");
						}
					}
					reader.Close();

				}
			}
			catch (Exception e)
			{
				writeToClientLogFile("loadEventsDurationlist:"+e.ToString());
			}
			return eventsDurationList;
		}
	}

	/// <summary>
	/// Pairs a duration with its label. Display and Value are properties because list controls bind
	/// to members by property name, not by field.
	/// </summary>
	public class TimeSpanComboBoxItem
	{
		public String text = "";
		public TimeSpan period;

		public TimeSpanComboBoxItem(TimeSpan v, String t)
		{
			this.text = t;
			this.period = v;
		}

		public String Display {	get { return text; } }
		public TimeSpan Value	{ get { return period; } set {period = value;} }
	}

	/// <summary>
	/// Same label-and-value pairing as TimeSpanComboBoxItem, but the value is a long id.
	/// </summary>
	public class ComboBoxItem
	{
		public String text = "";
		public long id;

		public ComboBoxItem(long v, String t)
		{
			this.text = t;
			this.id = v;
		}

		public String Display {	get { return text; } }
		public long Value	{ get { return id; } set {id = value;} }
	}
}
