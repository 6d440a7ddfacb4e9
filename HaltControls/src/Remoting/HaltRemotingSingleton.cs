/*
 * Implements the status contract with plain fields. It starts as not working, with no sites
 * pending and resolving marked done.
 */
namespace HaltControls.Remoting
{
	/// <summary>
	/// Summary description for HaltRemotingSingleton.
	/// </summary>
	public class HaltRemotingSingleton : HaltControlInterface
	{
		string haltStatusDescription = "Not working";
		HaltStatus haltStatus = HaltStatus.NotWorking;
		bool	ResolvingDone = true;
		int		SitesToBeResolved = 0;

		public HaltRemotingSingleton()
		{
		}



		public override string GetHaltStatusMessage()
		{
			return haltStatusDescription;
		}
		public override void SetHaltStatusMessage(string message)
		{
			haltStatusDescription = message;
		}


		public override HaltStatus GetHaltStatus()
		{
			return haltStatus;
		}
		public override void SetHaltStatus(HaltStatus status)
		{
			haltStatus = status;
		}


		public override int  GetNumberOfSitesToBeResolved()
		{
			return SitesToBeResolved;
		}
		public override void SetNumberOfSitesToBeResolved(int sitesToBeResolved)
		{
			SitesToBeResolved = sitesToBeResolved;

			// Setting the count also sets the done flag: a positive count marks resolving as
			// pending, and zero or a negative count marks it done. A later SetResolvingDone call
			// can still override this.
			if (SitesToBeResolved > 0) SetResolvingDone(false);
			else SetResolvingDone(true);
		}

		public override void SetResolvingDone(bool done)
		{
			ResolvingDone = done;
		}
		public override bool IsResolvingDone()
		{
			return ResolvingDone;
		}
	}
}
