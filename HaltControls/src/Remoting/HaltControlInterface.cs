/*
 * Declares a remotable status contract. As a MarshalByRefObject, an instance is called by
 * reference across application domains, with get/set pairs for a status message, a status value, a
 * pending site count and a resolving-done flag.
 */
using System;

namespace HaltControls.Remoting
{
	/// <summary>
	/// Summary description for HaltControlInterface.
	/// </summary>
	public abstract class HaltControlInterface: MarshalByRefObject
	{
		public abstract void SetHaltStatusMessage(string message);
		public abstract string GetHaltStatusMessage();

		public abstract void SetHaltStatus(HaltStatus status);
		public abstract HaltStatus GetHaltStatus();

		public abstract void SetNumberOfSitesToBeResolved(int sitesToBeResolved);
		public abstract int  GetNumberOfSitesToBeResolved();

		public abstract bool IsResolvingDone();
		public abstract void SetResolvingDone(bool done);
	}
}
