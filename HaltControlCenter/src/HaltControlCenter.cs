/*
 * Program entry point: shows a HaltControl form modally and writes any exception to the log
 * instead of crashing.
 */
using System;
using Halt;
using HaltControls;

namespace Halt_Control_Center
{
	public class HaltControlCenter
	{
		public HaltControlCenter()
		{
		}

		[STAThread]
		static void Main()
		{
			try
			{
				HaltControl myForm = new HaltControl();
				// ShowDialog blocks until the form closes, so Main ends only once the user closes
				// it.
				myForm.ShowDialog();
			}
			catch (Exception ex)
			{
				SWControls.writeToLogFile("Control Center: " + ex.ToString());
			}
		}
	}
}
