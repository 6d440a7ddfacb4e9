/*
 * Tests the SWFC packet-filter controller, which keeps one native interface per adapter address in
 * its interfaces table. Filters and global filters are added and removed through that interface,
 * and Dispose deletes it.
 */
using System.Net;
using ZenvaNex;
using Xunit;

namespace Halt.Tests
{
	/// <summary>
	/// SWFC through the native stand-in of the IP Helper packet filter (libiphlpapi.so).
	/// </summary>
	public class ZenvaNexTests
	{
		private static SWIpFilter OutboundFilter(IPAddress destination)
		{
			// Matches TCP traffic from any source to port 80 of one destination.
			SWIpFilter filter = new SWIpFilter();
			filter.direction = SWIpFilter.OUT_DIRECTION;
			filter.ipSource = IPAddress.Any;
			filter.maskSource = IPAddress.Any;
			filter.ipDestination = destination;
			// The all-ones mask makes the destination match only that exact address.
			filter.maskDestination = IPAddress.Broadcast;
			filter.protocol = SWIpFilter.TCP_PROTOCOL;
			filter.destinationPort = 80;
			return filter;
		}

		[Fact]
		public void AFilterIsAddedAndRemovedOnce()
		{
			SWFC controller = new SWFC();
			IPAddress adapter = IPAddress.Parse("127.0.0.1");
			SWIpFilter filter = OutboundFilter(IPAddress.Parse("10.1.2.3"));
			SWIpFilter inbound = OutboundFilter(IPAddress.Parse("10.1.2.3"));
			inbound.direction = SWIpFilter.IN_DIRECTION;

			Assert.Equal(0, controller.AddFilter(adapter, filter, true));
			Assert.Equal(0, controller.AddFilter(adapter, inbound, true));
			// Both directions on one adapter share a single interface entry.
			Assert.Single(controller.interfaces);
			Assert.Equal(0, controller.RemoveFilter(adapter, filter));
			// A second removal of the same filter fails.
			Assert.NotEqual(0, controller.RemoveFilter(adapter, filter));
			Assert.Equal(0, controller.RemoveFilter(adapter, inbound));
			controller.Dispose();
		}

		[Fact]
		public void AnAddressWithoutInterfaceGivesMinusOne()
		{
			SWFC controller = new SWFC();
			IPAddress adapter = IPAddress.Parse("127.0.0.5");
			// Nothing was ever added for this adapter, so it has no interface and both removals
			// return -1.
			Assert.Equal(-1, controller.RemoveFilter(adapter, OutboundFilter(IPAddress.Loopback)));
			Assert.Equal(-1, controller.RemoveGlobalFilter(adapter, SWFC.GF_FRAGMENTS));
		}

		[Fact]
		public void GlobalFiltersUnbindAndDisposeReachTheNativeInterfaces()
		{
			SWFC controller = new SWFC();
			IPAddress adapter = IPAddress.Parse("127.0.0.1");

			Assert.Equal(0, controller.AddGlobalFilter(adapter, SWFC.GF_STRONGHOST, false));
			Assert.Equal(0, controller.RemoveGlobalFilter(adapter, SWFC.GF_STRONGHOST));
			// A global filter, too, can be removed only once.
			Assert.NotEqual(0, controller.RemoveGlobalFilter(adapter, SWFC.GF_STRONGHOST));
			Assert.Equal(0, controller.UnbindInterfaces());

			controller.Dispose();
			// Dispose deleted the native interface and dropped it from the table.
			Assert.Empty(controller.interfaces);
		}
	}
}
