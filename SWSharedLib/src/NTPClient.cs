using System;
using System.Net;
using System.Net.Sockets;

namespace SWSharedLib
{
	/// <summary>
	/// SNTP client: one 48-byte request to the time server's port 123 and its 48-byte reply.
	/// </summary>
	public class NTPClient
	{
		private const int NTP_PORT = 123;
		private const int NTP_DATA_LENGTH = 48;
		private const int NTP_VERSION = 3;
		private const int RECEIVE_TIMEOUT = 3000;
		private const int TRANSMIT_TIMESTAMP_OFFSET = 40;

		private IPAddress timeServer;
		private byte[] ntpData = new byte[NTP_DATA_LENGTH];

		public NTPClient(IPAddress timeServer)
		{
			this.timeServer = timeServer;
		}

		/// <summary>
		/// A timeout or a refused request comes back as a SocketException. The system clock is
		/// never set here, whatever updateSystemTime says.
		/// </summary>
		public void Connect(bool updateSystemTime)
		{
			UdpClient udpClient = new UdpClient();
			try
			{
				udpClient.Client.ReceiveTimeout = RECEIVE_TIMEOUT;
				udpClient.Connect(new IPEndPoint(timeServer, NTP_PORT));

				// First byte: leap indicator (2 bits), version (3 bits), mode (3 bits); the wire
				// numbers the modes from 1, _Mode from 0.
				byte[] request = new byte[NTP_DATA_LENGTH];
				request[0] = (byte)(((int)_LeapIndicator.NoWarning << 6) | (NTP_VERSION << 3) | ((int)_Mode.Client + 1));
				udpClient.Send(request, request.Length);

				IPEndPoint remote = null;
				byte[] reply = udpClient.Receive(ref remote);
				if (reply.Length < NTP_DATA_LENGTH)
					throw new SocketException((int)SocketError.NoData);
				Array.Copy(reply, ntpData, NTP_DATA_LENGTH);
			}
			finally
			{
				udpClient.Close();
			}
		}

		/// <summary>
		/// The reply's transmit time, local time: seconds since 1 Jan 1900 UTC in 32.32 fixed point.
		/// </summary>
		public DateTime TransmitTimestamp
		{
			get
			{
				ulong seconds = 0, fraction = 0;
				for (int i = 0; i < 4; i++)
				{
					seconds = (seconds << 8) | ntpData[TRANSMIT_TIMESTAMP_OFFSET + i];
					fraction = (fraction << 8) | ntpData[TRANSMIT_TIMESTAMP_OFFSET + 4 + i];
				}
				double milliseconds = seconds * 1000.0 + fraction * 1000.0 / 0x100000000L;
				DateTime epoch = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				return epoch.AddMilliseconds(milliseconds).ToLocalTime();
			}
		}
	}
}
