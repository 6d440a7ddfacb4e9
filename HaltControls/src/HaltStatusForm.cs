/*
 * Waiting dialog that polls the service status through a remoting interface and closes once the
 * service settles. The constructor polls once, then starts a one-second WinForms timer whose ticks
 * run UpdateStatusMessage on the UI thread. The form closes on Working or NotWorking, on a socket
 * error, or when Exit is clicked. Only the Exit click sets exit, so the caller can tell a user
 * abort from an automatic close.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HaltControls
{
	/// <summary>
	/// Summary description for HaltStatusForm.
	/// </summary>
	public class HaltStatusForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button exitButton;
		private System.Windows.Forms.Label haltStatusLabel;
		private SWSharedLib.SWProgressBar progressBar;

		private Remoting.HaltControlInterface haltControlInterface=null;
		/// <summary>
		/// True only after Exit was clicked; automatic closes leave it false.
		/// </summary>
		public bool exit=false;
		private System.Windows.Forms.Timer timer=null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HaltStatusForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// When this is null, every poll does nothing and only Exit closes the form.
			this.haltControlInterface=SWControls.GetHaltControlInterface();

			this.UpdateStatusMessage();
			this.timer=new System.Windows.Forms.Timer();
			this.timer.Interval=1000;
			this.timer.Tick+=new EventHandler(this.timer_Tick);
			this.timer.Start();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HaltStatusForm));
			this.exitButton = new System.Windows.Forms.Button();
			this.haltStatusLabel = new System.Windows.Forms.Label();
			this.progressBar = new SWSharedLib.SWProgressBar();
			this.SuspendLayout();
			// 
			// exitButton
			// 
			this.exitButton.Location = new System.Drawing.Point(280, 88);
			this.exitButton.Name = "exitButton";
			this.exitButton.TabIndex = 0;
			this.exitButton.Text = "Exit";
			this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
			// 
			// haltStatusLabel
			// 
			this.haltStatusLabel.Location = new System.Drawing.Point(8, 48);
			this.haltStatusLabel.Name = "haltStatusLabel";
			this.haltStatusLabel.Size = new System.Drawing.Size(344, 40);
			this.haltStatusLabel.TabIndex = 1;
			this.haltStatusLabel.Text = "Status";
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(8, 16);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(348, 23);
			this.progressBar.TabIndex = 2;
			this.progressBar.TabStop = false;
			// 
			// HaltStatusForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 119);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.haltStatusLabel);
			this.Controls.Add(this.exitButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "HaltStatusForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Please wait";
			this.ResumeLayout(false);

		}
		#endregion

		private void exitButton_Click(object sender, System.EventArgs e)
		{
			this.exit=true;
			if(this.timer!=null)
				this.timer.Stop();
			this.Close();

		}

		private void timer_Tick(object sender, System.EventArgs e)
		{
			this.UpdateStatusMessage();
		}

		private void UpdateStatusMessage()
		{
			try
			{
				if(this.haltControlInterface!=null)
				{
					HaltStatus haltStatus=this.haltControlInterface.GetHaltStatus();

					string message="";
					bool closeForm=false;

					// Working and NotWorking are the end states that close the form; the others
					// keep polling. A status not listed leaves message empty, which clears the
					// label.
					if(haltStatus==HaltStatus.Working)
					{
						message="Halt is working.";
						closeForm=true;
					}
					else if(haltStatus==HaltStatus.ResolvingSites)
					{
						// A second remote call on each tick while resolving, so the count shown is
						// current.
						message="Halt is resolving sites, please wait.\nNumber of sites to be resolved: "+this.haltControlInterface.GetNumberOfSitesToBeResolved().ToString();
					}
					else if(haltStatus==HaltStatus.Starting)
					{
						message="Halt is starting, please wait.";
					}
					else if(haltStatus==HaltStatus.NotWorking)
					{
						message="Halt is not working.";
						closeForm=true;
					}
					else if(haltStatus==HaltStatus.ConnectingToTimeServer)
					{
						message="Connecting to time server, please wait.";
					}
					else if(haltStatus==HaltStatus.Stoping)
					{
						message="Halt is trying to stop, please wait.";
					}
					// Assigns only on change, so an unchanged status does not reset the label text
					// every second.
					if(!this.haltStatusLabel.Text.Equals(message))
						this.haltStatusLabel.Text=message;
					if(closeForm)
					{
						if(this.timer!=null)
							this.timer.Stop();
						this.Close();
					}
				}
			}
			catch(System.Net.Sockets.SocketException)
			{
				if(this.timer!=null)
					this.timer.Stop();
				this.Close();
			}
			catch(Exception excp)
			{
				// Any other error is logged, and polling carries on at the next tick.
				SWControls.writeToLogFile("HaltStatusForm: exitButton_Click: "+excp.ToString());
			}
		}

	}
}
