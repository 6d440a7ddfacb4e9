using System;
using System.Net;
using System.IO;

namespace HaltControls
{
	/// <summary>
	/// Summary description for BannedIPs.
	/// </summary>
	public class BannedIPs
	{
		public String url;

		/// <summary>
		/// Null means never resolved. An empty array means the last lookup failed, and it is kept
		/// until expiry.
		/// </summary>
		private IPAddress[] ip = null;
		private DateTime resolveTime = DateTime.Now;

		private IPAddress[] hosts= null;
		public ZenvaNex.SWFC fltCont = null;
		public ZenvaNex.SWIpFilter[] filters=null;

		public Site parent = null;

		/// <summary>
		/// During make new IP resolving
		/// </summary>
		/// <param name="url"></param>
		public BannedIPs(String url, ZenvaNex.SWFC fltCont, IPAddress[] hosts, Site parent)
		{
			// The fields must be assigned before doResolve, which uses parent, hosts and fltCont.
			this.parent = parent;
			this.hosts = hosts;
			this.fltCont = fltCont;

			this.url = url;
			
			
			doResolve();
		}


		/// <summary>
		/// During add existing site to site list
		/// </summary>
		/// <param name="url"></param>
		/// <param name="file"></param>
		public BannedIPs(String url, BinaryReader file, Site parent)
		{
			this.url = url;
			this.parent = parent;

			// Loads cached addresses only. No filters are built, and hosts and fltCont stay null,
			// so applyFilters does nothing until doResolve(fltCont, hosts) is called.
			readIPsFromFile(file);
		}

		public void doResolve()
		{
			// The old rules must come off the adapters first, because resolveAddress replaces the
			// filters array and the old entries could not be removed afterwards.
			disableFilters();
			resolveAddress();
		}
		public void doResolve(ZenvaNex.SWFC fltCont, IPAddress[] hosts)
		{
			this.hosts = hosts;
			this.fltCont = fltCont;

			doResolve();
		}

		
		/// <summary>
		/// Resolves a URL into an IP address by performing a DNS query. 
		/// After an IP address is found, new filter entries are created.
		/// </summary>
		private void resolveAddress()
		{
			try
			{
				IPHostEntry hostEntry;
				
				
				// query DNS if necessary
				if (ip == null 
					|| (DateTime.Now.Ticks - SWControls.expireTimeForResolvedIPs.Ticks) > resolveTime.Ticks)
				{
					SWControls.writeToLogFile("Resolve: " + url);
					hostEntry = Dns.GetHostByName(url);

					ip = hostEntry.AddressList;
					resolveTime = DateTime.Now;
				}
				

				int j, i;
				if (ip != null)
				{
					parent.OnURLResolved();
					// Layout: the first half holds outbound rules (OUT_DIRECTION, destination =
					// address) and the second half holds inbound rules (IN_DIRECTION, source =
					// address). For example, with 2 addresses, indices 0-1 are outbound and 2-3
					// are inbound.
					filters = new ZenvaNex.SWIpFilter[ip.Length*2];
					for(i = 0; i < ip.Length; i++)
					{
						filters[i] = new ZenvaNex.SWIpFilter();

						// do not change the order of filters[...].direction !!!!!!!!
						filters[i].direction         = ZenvaNex.SWIpFilter.OUT_DIRECTION;
						filters[i].ipSource          = IPAddress.Any;
						filters[i].maskSource        = IPAddress.Any;
						filters[i].ipDestination     = ip[i];
						filters[i].maskDestination   = ip[i];
						filters[i].protocol          = ZenvaNex.SWIpFilter.ANY_PROTOCOL;
						filters[i].sourcePort        = ZenvaNex.SWIpFilter.ANY_TCPUDP_PORTS;
						filters[i].destinationPort   = ZenvaNex.SWIpFilter.ANY_TCPUDP_PORTS;

						// do not change the order of filters[...].direction !!!!!!!!
						j = ip.Length + i;
						filters[j] = new ZenvaNex.SWIpFilter();
						filters[j].direction          = ZenvaNex.SWIpFilter.IN_DIRECTION;
						filters[j].ipSource           = ip[i];
						filters[j].maskSource         = ip[i];
						filters[j].ipDestination      = IPAddress.Any;
						filters[j].maskDestination    = IPAddress.Any;
						filters[j].protocol           = ZenvaNex.SWIpFilter.ANY_PROTOCOL;
						filters[j].sourcePort         = ZenvaNex.SWIpFilter.ANY_TCPUDP_PORTS;
						filters[j].destinationPort    = ZenvaNex.SWIpFilter.ANY_TCPUDP_PORTS;
					}
				} else
				{
					SWControls.writeToLogFile("Resolve returned NULL");
				}
			} 
				// couldn't resolve address (it happens if user put wrong URL in
				// not connected to Internet, for example)
			catch (System.Net.Sockets.SocketException)
			{
				// Dns.GetHostByName throws SocketException for a name it cannot resolve. The
				// failure is cached as an empty list stamped now, so there is no retry before
				// expiry, and filters keep their previous content.
				ip = new IPAddress[0];
				resolveTime = DateTime.Now;
			}
			catch (Exception e)
			{
				SWControls.writeToLogFile(String.Concat("BannedIPs:resolveAddress: ", url, " Exception message: " , e.ToString()));
			}
			finally
			{
				// Runs on every path, success or failure, so the parent is always told that this
				// entry finished.
				if (parent != null)
					parent.OnInitializationComplete();
			}
		}
		

		/// <summary>
		/// Short description:
		///		Applies this filter into ALL network devices, so after applying
		///		this, no connections from any adapter (dial-up, LAN, wireless)
		///		will be made to this particular URL.
		/// </summary>
		public void applyFilters()
		{
			if (hosts != null
				&& filters != null)
			{
				int errorCode = 0;

				// Every filter is added on every host: hosts × filters calls. Null entries are
				// skipped, and a positive error code is only logged before the loop goes on.
				for(int i = 0; i < hosts.Length; i++)
				{
					for(int j= 0; j < filters.Length; j++)
					{
						if (hosts[i] != null && filters[j] != null)
						{
							errorCode = fltCont.AddFilter(hosts[i], filters[j], true);
							if (errorCode > 0)
								SWControls.writeToLogFile("BannedIPs:applyFilters:errorCode: " + errorCode);
						}
					}
				}
			}

		}
		/// <summary>
		/// Short description:
		///		Removes this filter from ALL network devices, so after applying
		///		and then disabling, connections will be made to this particular URL.
		///		It applies without stopping filtering.
		/// </summary>
		public void disableFilters()
		{
			if (hosts != null
				&& filters != null)
			{
				int errorCode = 0;

				for(int i = 0; i < hosts.Length; i++)
				{
					for(int j= 0; j < filters.Length; j++)
					{
						if (hosts[i] != null && filters[j] != null)
						{
							errorCode = fltCont.RemoveFilter(hosts[i], filters[j]);
							if (errorCode > 0)
								SWControls.writeToLogFile("BannedIPs:disableFilters:errorCode: " + errorCode);
						}
					}
				}
			}
		}

		public IPAddress[] getIP()
		{
			return this.ip;
		}
		public void setIP(IPAddress[] ipa)
		{
			ip = ipa;
		}

		/// <summary>
		/// Writes all IPAddresses to binary file, characters in Unicode encoding.
		/// </summary>
		/// <param name="file"></param>
		public void writeIPsToFile(BinaryWriter file)
		{
			if (ip != null)
			{
				// Layout: count (int), resolve time in ticks (long), then one string per address.
				// A lone -1 marks an unresolved entry. The reader must follow this order.
				file.Write(ip.Length);
				file.Write(resolveTime.Ticks);

				for(int i = 0; i < ip.Length; i++)
				{
					file.Write(ip[i].ToString());
				}
			} else
			{
				file.Write(-1);
			}
		}

		/// <summary>
		/// Reads what writeIPsToFile wrote: -1 alone for never resolved, else the count, the
		/// resolve time and the addresses.
		/// </summary>
		public void readIPsFromFile(BinaryReader file)
		{
			int count = file.ReadInt32();
			if (count == -1)
			{
				ip = null;
				return;
			}
			resolveTime = new DateTime(file.ReadInt64());
			ip = new IPAddress[count];
			for(int i = 0; i < count; i++)
			{
				ip[i] = IPAddress.Parse(file.ReadString());
			}
		}
		
	}
}
