/*
 * Lets the user switch the blocking service between its two working modes and register an email
 * address, both kept in one encrypted settings file. The constructor and both button handlers each
 * read that file, and the handlers write it back, between SWControls.unlockFiles and
 * SWControls.lockFiles. A mode change is saved only after the password check passes and the
 * service is found stopped or has been stopped. The owning HaltControl is then told to refresh its
 * labels and start/stop button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HaltControls
{
	/// <summary>
	/// Summary description for HaltOptionsForm.
	/// </summary>
	public class HaltOptionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.CheckBox allowingModeCheckBox;
		private System.Windows.Forms.Label workingModesDescriptionLabel;
		private System.Windows.Forms.Label blockingModeLabel;
		private System.Windows.Forms.Label allowingModeLabel;
		private System.Windows.Forms.Label passwordDescriptionLabel;
		private System.Windows.Forms.TextBox emailTextBox;
		private System.Windows.Forms.Button registerEmailButton;
		private System.Windows.Forms.Label emailDescriptionLabel;
		private System.Windows.Forms.GroupBox emailGroupBox;
		private System.Windows.Forms.GroupBox blockingModeGroupBox;
		private System.Windows.Forms.Button changeWorkingModeButton;
		private System.Windows.Forms.Button closeButton;

		/// <summary>
		/// Owning control. changeWorkingModeButton_Click calls it after a successful mode change,
		/// so it must be non-null by then.
		/// </summary>
		public Halt.HaltControl parent=null;

		/// <summary>
		/// Cached decrypted settings. changeWorkingModeButton_Click re-reads them before use, but
		/// registerEmailButton_Click sends the username and password loaded by the constructor.
		/// </summary>
		private string username="";
		private string password="";
		private string email=null;
		private string filename="";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public HaltOptionsForm(Halt.HaltControl parent)
		{

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.parent=parent;
			// Full path of the encrypted settings file, built once here and reused by both
			// handlers.
			filename=SWSharedLib.SWShared.getInstallPathFromRegistryForHalt()+ "\\"+ UsernameForm.userAndPasswordFilename;
			bool haltWorkingMode=false;
			bool passwordDisabled=false;
			SWControls.unlockFiles();
			// Fills the cached username, password and email, and reports the current mode and
			// whether password entry is off. The two locals only seed the controls below.
			SWControls.getDataDecrypted(filename,out this.username,out this.password,out haltWorkingMode,out passwordDisabled,out this.email);
			SWControls.lockFiles();

			passwordTextBox.Enabled=!passwordDisabled;
			allowingModeCheckBox.Checked=haltWorkingMode;


            
			// A stored valid address locks the email field and the Register button, so a
			// registered address cannot be changed from here. Otherwise both stay editable.
			SWSharedLib.EmailAddress emailAddress=new SWSharedLib.EmailAddress(this.email);
			if(emailAddress.IsValid)
			{
				emailTextBox.Enabled=false;
				emailTextBox.Text=email;
				registerEmailButton.Enabled=false;
			}


		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HaltOptionsForm));
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.changeWorkingModeButton = new System.Windows.Forms.Button();
			this.closeButton = new System.Windows.Forms.Button();
			this.allowingModeCheckBox = new System.Windows.Forms.CheckBox();
			this.workingModesDescriptionLabel = new System.Windows.Forms.Label();
			this.blockingModeLabel = new System.Windows.Forms.Label();
			this.allowingModeLabel = new System.Windows.Forms.Label();
			this.passwordDescriptionLabel = new System.Windows.Forms.Label();
			this.emailTextBox = new System.Windows.Forms.TextBox();
			this.emailGroupBox = new System.Windows.Forms.GroupBox();
			this.registerEmailButton = new System.Windows.Forms.Button();
			this.emailDescriptionLabel = new System.Windows.Forms.Label();
			this.blockingModeGroupBox = new System.Windows.Forms.GroupBox();
			this.emailGroupBox.SuspendLayout();
			this.blockingModeGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(64, 152);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.TabIndex = 1;
			this.passwordTextBox.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(8, 152);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(56, 23);
			this.passwordLabel.TabIndex = 1;
			this.passwordLabel.Text = "Password";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// changeWorkingModeButton
			// 
			this.changeWorkingModeButton.Location = new System.Drawing.Point(168, 152);
			this.changeWorkingModeButton.Name = "changeWorkingModeButton";
			this.changeWorkingModeButton.TabIndex = 2;
			this.changeWorkingModeButton.Text = "Change";
			this.changeWorkingModeButton.Click += new System.EventHandler(this.changeWorkingModeButton_Click);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.closeButton.Location = new System.Drawing.Point(456, 304);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 3;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// allowingModeCheckBox
			// 
			this.allowingModeCheckBox.Dock = System.Windows.Forms.DockStyle.Top;
			this.allowingModeCheckBox.Location = new System.Drawing.Point(3, 103);
			this.allowingModeCheckBox.Name = "allowingModeCheckBox";
			this.allowingModeCheckBox.Size = new System.Drawing.Size(522, 24);
			this.allowingModeCheckBox.TabIndex = 0;
			this.allowingModeCheckBox.Text = "Check this box to make Halt! work in BLOCKING mode";
			// 
			// workingModesDescriptionLabel
			// 
			this.workingModesDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.workingModesDescriptionLabel.Location = new System.Drawing.Point(3, 16);
			this.workingModesDescriptionLabel.Name = "workingModesDescriptionLabel";
			this.workingModesDescriptionLabel.Size = new System.Drawing.Size(522, 24);
			this.workingModesDescriptionLabel.TabIndex = 6;
			this.workingModesDescriptionLabel.Text = "Halt! has two working modes:";
			this.workingModesDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// blockingModeLabel
			// 
			this.blockingModeLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.blockingModeLabel.Location = new System.Drawing.Point(3, 40);
			this.blockingModeLabel.Name = "blockingModeLabel";
			this.blockingModeLabel.Size = new System.Drawing.Size(522, 23);
			this.blockingModeLabel.TabIndex = 7;
			this.blockingModeLabel.Text = "1. BLOCKING Mode - Block sites that are specified in sites list";
			this.blockingModeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// allowingModeLabel
			// 
			this.allowingModeLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.allowingModeLabel.Location = new System.Drawing.Point(3, 63);
			this.allowingModeLabel.Name = "allowingModeLabel";
			this.allowingModeLabel.Size = new System.Drawing.Size(522, 40);
			this.allowingModeLabel.TabIndex = 8;
			this.allowingModeLabel.Text = "2. ALLOWING Mode - Access to sites specified in sites list will be allowed, every" +
				"thing else is blocked.";
			this.allowingModeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// passwordDescriptionLabel
			// 
			this.passwordDescriptionLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.passwordDescriptionLabel.Location = new System.Drawing.Point(3, 127);
			this.passwordDescriptionLabel.Name = "passwordDescriptionLabel";
			this.passwordDescriptionLabel.Size = new System.Drawing.Size(522, 23);
			this.passwordDescriptionLabel.TabIndex = 9;
			this.passwordDescriptionLabel.Text = "Please enter your password to change Halt! working mode.";
			this.passwordDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// emailTextBox
			// 
			this.emailTextBox.Location = new System.Drawing.Point(8, 64);
			this.emailTextBox.Name = "emailTextBox";
			this.emailTextBox.Size = new System.Drawing.Size(216, 20);
			this.emailTextBox.TabIndex = 10;
			this.emailTextBox.Text = "";
			// 
			// emailGroupBox
			// 
			this.emailGroupBox.Controls.Add(this.registerEmailButton);
			this.emailGroupBox.Controls.Add(this.emailDescriptionLabel);
			this.emailGroupBox.Controls.Add(this.emailTextBox);
			this.emailGroupBox.Location = new System.Drawing.Point(8, 200);
			this.emailGroupBox.Name = "emailGroupBox";
			this.emailGroupBox.Size = new System.Drawing.Size(528, 96);
			this.emailGroupBox.TabIndex = 11;
			this.emailGroupBox.TabStop = false;
			this.emailGroupBox.Text = "Email address";
			// 
			// registerEmailButton
			// 
			this.registerEmailButton.Location = new System.Drawing.Point(232, 64);
			this.registerEmailButton.Name = "registerEmailButton";
			this.registerEmailButton.Size = new System.Drawing.Size(96, 23);
			this.registerEmailButton.TabIndex = 12;
			this.registerEmailButton.Text = "Register Email";
			this.registerEmailButton.Click += new System.EventHandler(this.registerEmailButton_Click);
			// 
			// emailDescriptionLabel
			// 
			this.emailDescriptionLabel.Location = new System.Drawing.Point(8, 16);
			this.emailDescriptionLabel.Name = "emailDescriptionLabel";
			this.emailDescriptionLabel.Size = new System.Drawing.Size(488, 40);
			this.emailDescriptionLabel.TabIndex = 11;
			this.emailDescriptionLabel.Text = "Your email address is used for password retrieval purposes and for saving your bl" +
				"ocking rules on QualeTia server.";
			// 
			// blockingModeGroupBox
			// 
			this.blockingModeGroupBox.Controls.Add(this.passwordDescriptionLabel);
			this.blockingModeGroupBox.Controls.Add(this.allowingModeCheckBox);
			this.blockingModeGroupBox.Controls.Add(this.allowingModeLabel);
			this.blockingModeGroupBox.Controls.Add(this.blockingModeLabel);
			this.blockingModeGroupBox.Controls.Add(this.workingModesDescriptionLabel);
			this.blockingModeGroupBox.Controls.Add(this.passwordTextBox);
			this.blockingModeGroupBox.Controls.Add(this.passwordLabel);
			this.blockingModeGroupBox.Controls.Add(this.changeWorkingModeButton);
			this.blockingModeGroupBox.Location = new System.Drawing.Point(8, 8);
			this.blockingModeGroupBox.Name = "blockingModeGroupBox";
			this.blockingModeGroupBox.Size = new System.Drawing.Size(528, 184);
			this.blockingModeGroupBox.TabIndex = 12;
			this.blockingModeGroupBox.TabStop = false;
			this.blockingModeGroupBox.Text = "Blocking mode";
			// 
			// HaltOptionsForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(538, 335);
			this.Controls.Add(this.blockingModeGroupBox);
			this.Controls.Add(this.emailGroupBox);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "HaltOptionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Halt! Options";
			this.TopMost = true;
			this.emailGroupBox.ResumeLayout(false);
			this.blockingModeGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Applies the checkbox state as the new working mode. The file is re-read first, so the
		/// password comparison and the values written back match what is stored now, not what the
		/// constructor saw.
		/// </summary>
		private void changeWorkingModeButton_Click(object sender, System.EventArgs e)
		{
			bool oldWorkingMode=false;
			bool passwordDisabled=false;
			bool outcome=false;
			string message="";

			SWControls.unlockFiles();
			SWControls.getDataDecrypted(filename,out this.username,out this.password,out oldWorkingMode,out passwordDisabled,out this.email);
            
			// A stored password is required unless password entry is disabled; in that case the
			// typed text is ignored entirely.
			if((this.password!=null)||(passwordDisabled))
			{
				if(((this.password!=null)&&(this.password.Equals(passwordTextBox.Text)))||(passwordDisabled))
				{
					// The setting is written only while the service is stopped. If it is running,
					// it is stopped first and restarted after the save; if it is stopped, the save
					// is followed by a start. Any other state, such as one still starting, is
					// refused.
					if (SWControls.getHaltStatus()==System.ServiceProcess.ServiceControllerStatus.Running)
					{
						if(SWControls.stopHaltAndHaltMonitor())
						{
							// Username, password, password flag and email are written back
							// unchanged; only the mode comes from the checkbox.
							SWControls.saveDataEncrypted(filename,username,password,allowingModeCheckBox.Checked,passwordDisabled,email);
							SWControls.startHalt();
							parent.updateLabelsForWorkingMode(this.allowingModeCheckBox.Checked);
							parent.UpdateStartStopButtonText();
							message="You have successfully changed Halt! working mode.";
							outcome=true;
						}
						else
						{
							message="Unable to stop Halt!, please try again later. Halt! working mode hasn't been changed.";
						}
					}
					else if (SWControls.getHaltStatus()==System.ServiceProcess.ServiceControllerStatus.Stopped)
					{
						SWControls.saveDataEncrypted(filename,username,password,allowingModeCheckBox.Checked,passwordDisabled,email);
						SWControls.startHalt();
						parent.updateLabelsForWorkingMode(this.allowingModeCheckBox.Checked);
						parent.UpdateStartStopButtonText();
						message="You have successfully changed Halt! working mode.";
						outcome=true;
					}
					else
					{
						message="Please try again in few minutes, Halt can not be controlled now.";
					}
				}
				else
				{
					message="Your password is not correct.";
				}
			}
			else
			{
				message="Please type your password to change Halt! working mode.";
			}
			// Reached on every branch, so the file is relocked before the message box blocks.
			SWControls.lockFiles();
			
			MessageBox.Show(message);
			// After a failure the dialog stays open so the user can retry.
			if(outcome)
				this.Close();
		}

		/// <summary>
		/// Registers the typed address remotely and stores it in the settings file only on success.
		/// An invalid address does nothing and shows no message.
		/// </summary>
		private void registerEmailButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				SWSharedLib.EmailAddress emailAddress=new SWSharedLib.EmailAddress(emailTextBox.Text);
				if(emailAddress.IsValid)
				{
				
					WebRequestProgressBar webRequestProgressBar=new WebRequestProgressBar(WebRequestType.RegisterUser,emailTextBox.Text,this.username,this.password);
					webRequestProgressBar.PerformTask();
					webRequestProgressBar.ShowDialog();
					// success is read after the modal progress dialog has closed.
					if(webRequestProgressBar.success)
					{
						bool haltWorkingMode=false;
						bool passwordDisabled=false;
						SWControls.unlockFiles();
						// Re-read so that the save keeps the current mode and password flag and
						// changes only the email.
						SWControls.getDataDecrypted(filename,out this.username,out this.password,out haltWorkingMode,out passwordDisabled,out this.email);
						SWControls.saveDataEncrypted(filename,username,password,haltWorkingMode,passwordDisabled,emailTextBox.Text);
						this.email=emailTextBox.Text;
						SWControls.lockFiles();
						emailTextBox.Enabled=false;
						registerEmailButton.Enabled=false;
					}
					webRequestProgressBar.Dispose();
				}
			}
			catch(Exception excp)
			{
				// Errors are only logged. Because the disabling lines come after the request, the
				// controls stay enabled for another try.
				SWControls.writeToLogFile("HaltOptionsForm: registerEmailButton_Click: "+excp.ToString());
			}
		}


	}
}
