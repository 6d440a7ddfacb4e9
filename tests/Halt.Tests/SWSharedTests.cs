/*
 * Tests the NTP client against a local UDP responder, the round trip of the data encoding, and
 * email address validation.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SWSharedLib;
using Xunit;

namespace Halt.Tests
{
	public class SWSharedTests
	{
		[Fact]
		public void NTPClientReadsTheTransmitTimeOfTheReply()
		{
			// 2026-03-04 05:06:07.5 UTC as NTP seconds since 1900 and a half-second fraction
			DateTime sent = new DateTime(2026, 3, 4, 5, 6, 7, 500, DateTimeKind.Utc);
			// Whole seconds only; the half second travels in the fraction field.
			uint seconds = (uint)(sent - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
			byte firstRequestByte = 0;
			IPAddress server = IPAddress.Parse("127.0.0.2");
			// A loopback address on the NTP port keeps the exchange on this machine.
			using (UdpClient responder = new UdpClient(new IPEndPoint(server, 123)))
			{
				Thread thread = new Thread(() =>
				{
					IPEndPoint client = null;
					byte[] request = responder.Receive(ref client);
					firstRequestByte = request[0];
					byte[] reply = new byte[48];
					// 0x1C is a server reply header (version 3, mode 4). The client's request is
					// expected to start with 0x1B (version 3, mode 3).
					reply[0] = 0x1C;
					byte[] s = BitConverter.GetBytes(seconds);
					// Reversed into network byte order before it goes into the transmit-timestamp
					// seconds at offset 40.
					Array.Reverse(s);
					Array.Copy(s, 0, reply, 40, 4);
					// A top fraction byte of 0x80 gives 0x80000000 / 2^32 = 0.5 s, the 500 ms in
					// sent.
					reply[44] = 0x80;
					responder.Send(reply, reply.Length, client);
				});
				thread.Start();

				NTPClient ntp = new NTPClient(server);
				ntp.Connect(false);
				thread.Join();

				Assert.Equal(0x1B, firstRequestByte);
				Assert.Equal(sent, ntp.TransmitTimestamp.ToUniversalTime());
				Assert.Equal(DateTimeKind.Local, ntp.TransmitTimestamp.Kind);
			}
		}

		[Fact]
		public void NTPClientWithoutServerRaisesSocketException()
		{
			NTPClient ntp = new NTPClient(IPAddress.Parse("127.0.0.3"));
			// Nothing answers on this address, so Connect fails with a socket error.
			Assert.ThrowsAny<SocketException>(() => ntp.Connect(false));
		}

		[Fact]
		public void EncodedDataDecodesAndAWrongSizeKeyFallsBackToTheDefaultKey()
		{
			byte[] data = Encoding.UTF8.GetBytes("sites and categories");
			byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef");

			byte[] encoded = SWShared.encodeData(data, key);
			Assert.NotEqual(data, encoded);
			Assert.Equal(data, SWShared.decodeData(encoded, key));

			byte[] withShortKey = SWShared.encodeData(data, new byte[] { 1, 2, 3 });
			// Data encoded with a three-byte key decodes with the default key, so a key of the
			// wrong size is replaced by that one.
			Assert.Equal(data, SWShared.decodeData(withShortKey, SWShared.defaultSecretKey));
		}

		[Theory]
		[InlineData("name@host.tld", true)]
		[InlineData("first.last+tag@mail.example.co.uk", true)]
		[InlineData(null, false)]
		[InlineData("", false)]
		[InlineData("name.host.tld", false)]
		[InlineData("name@host", false)]
		[InlineData("name@@host.tld", false)]
		[InlineData("na me@host.tld", false)]
		public void EmailAddressIsValidOnlyForAPlainAddress(string address, bool valid)
		{
			Assert.Equal(valid, new EmailAddress(address).IsValid);
		}
	}
}
