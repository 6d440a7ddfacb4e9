using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;
using System.Threading;
using HaltControls;
using HaltControls.Remoting;

namespace HaltServiceStandIn
{
	/// <summary>
	/// Stand-in for the status side of the Halt Windows service, which is not part of these
	/// sources. It publishes one HaltRemotingSingleton at SWControls' TCP port and URI, moves it
	/// through the statuses the service reports (Starting, ResolvingSites counting the sites
	/// down, Working) and stays up until stopped. It resolves and blocks nothing.
	/// Usage: HaltService.exe [seconds starting] [sites to resolve] [seconds per site]
	/// </summary>
	public class HaltService
	{
		static void Main(string[] args)
		{
			int secondsStarting = args.Length > 0 ? int.Parse(args[0]) : 5;
			int sitesToResolve = args.Length > 1 ? int.Parse(args[1]) : 5;
			int secondsPerSite = args.Length > 2 ? int.Parse(args[2]) : 1;

			HaltRemotingSingleton status = new HaltRemotingSingleton();
			ChannelServices.RegisterChannel(new TcpServerChannel(SWControls.HALT_REMOTING_PORT), false);
			RemotingServices.Marshal(status, SWControls.HALT_REMOTING_URI);
			// The sponsor renews the status object's lease, so it stays published while this runs.
			new ClientSponsor().Register(status);

			Report(status, HaltStatus.Starting, "Starting");
			Thread.Sleep(secondsStarting * 1000);

			Report(status, HaltStatus.ResolvingSites, "Resolving sites");
			for (int left = sitesToResolve; left > 0; left--)
			{
				status.SetNumberOfSitesToBeResolved(left);
				Console.WriteLine("sites to be resolved: " + left);
				Thread.Sleep(secondsPerSite * 1000);
			}
			status.SetNumberOfSitesToBeResolved(0);

			Report(status, HaltStatus.Working, "Working");
			Thread.Sleep(Timeout.Infinite);
		}

		private static void Report(HaltRemotingSingleton status, HaltStatus haltStatus, string message)
		{
			status.SetHaltStatus(haltStatus);
			status.SetHaltStatusMessage(message);
			Console.WriteLine("status: " + haltStatus);
		}
	}
}
