using System;
using System.Text.RegularExpressions;

namespace SWSharedLib
{
	/// <summary>
	/// An e-mail address as typed by the user; IsValid tells whether it has the form name@host.tld.
	/// </summary>
	public class EmailAddress
	{
		private static Regex addressPattern = new Regex(@"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}$");

		private String address;

		public EmailAddress(String address)
		{
			this.address = address;
		}

		public bool IsValid
		{
			get { return address != null && addressPattern.IsMatch(address); }
		}
	}
}
