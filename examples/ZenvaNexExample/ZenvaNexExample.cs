using System;
using System.Collections;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using HaltControls;
using ZenvaNex;

namespace ZenvaNexExample
{
	/// <summary>
	/// Blocks and unblocks one site with ZenvaNex, the way Halt does it through Site and BannedIPs.
	/// Usage: ZenvaNexExample.exe [host name]
	/// </summary>
	public class ZenvaNexExample
	{
		static void Main(string[] args)
		{
			string hostName = args.Length > 0 ? args[0] : "localhost";
			SWFC controller = new SWFC();

			// The filters go on every IPv4 address of this machine's adapters.
			ArrayList addresses = new ArrayList();
			foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
				foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
					if (unicast.Address.AddressFamily == AddressFamily.InterNetwork)
						addresses.Add(unicast.Address);
			IPAddress[] hosts = (IPAddress[])addresses.ToArray(typeof(IPAddress));
			Console.WriteLine("adapter addresses: " + String.Join(", ", Array.ConvertAll(hosts, a => a.ToString())));

			Site site = new Site(hostName, 1, 1, null);
			site.resolveIP(controller, hosts);
			Console.WriteLine(hostName + " resolves to: " + String.Join(", ", Array.ConvertAll(site.bannedIPs.getIP(), a => a.ToString())));

			Console.WriteLine("blocking " + hostName);
			site.bannedIPs.applyFilters();
			Console.WriteLine("unblocking " + hostName);
			site.bannedIPs.disableFilters();

			Console.WriteLine("AddGlobalFilter: " + controller.AddGlobalFilter(hosts[0], SWFC.GF_FRAGCACHE, true));
			Console.WriteLine("RemoveGlobalFilter: " + controller.RemoveGlobalFilter(hosts[0], SWFC.GF_FRAGCACHE));
			Console.WriteLine("UnbindInterfaces: " + controller.UnbindInterfaces());
			controller.Dispose();
		}
	}
}
