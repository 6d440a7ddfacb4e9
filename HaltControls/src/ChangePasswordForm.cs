/*
 * Checks the typed current password against the one decrypted from the credentials file in the
 * install folder, then checks that a new password was typed and that its confirmation matches. On
 * success it rewrites the file with only the password replaced, keeping the username, working
 * mode, disabled flag and e-mail as read. The write is wrapped in unlockFiles and lockFiles. When
 * the stored e-mail is valid, a web request then updates the user details on the server before the
 * form closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SWSharedLib;

namespace HaltControls
{
	/// <summary>
	/// Changes the password in the credentials file, and on the server where an e-mail is registered.
	/// </summary>
	public class ChangePasswordForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label currentPasswordLabel;
		private System.Windows.Forms.TextBox currentPasswordTextBox;
		private System.Windows.Forms.Label newPasswordLabel;
		private System.Windows.Forms.TextBox newPasswordTextBox;
		private System.Windows.Forms.Label confirmPasswordLabel;
		private System.Windows.Forms.TextBox confirmPasswordTextBox;
		private System.Windows.Forms.Button changeButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ChangePasswordForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			this.currentPasswordLabel = new System.Windows.Forms.Label();
			this.currentPasswordTextBox = new System.Windows.Forms.TextBox();
			this.newPasswordLabel = new System.Windows.Forms.Label();
			this.newPasswordTextBox = new System.Windows.Forms.TextBox();
			this.confirmPasswordLabel = new System.Windows.Forms.Label();
			this.confirmPasswordTextBox = new System.Windows.Forms.TextBox();
			this.changeButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// currentPasswordLabel
			// 
			this.currentPasswordLabel.Location = new System.Drawing.Point(8, 16);
			this.currentPasswordLabel.Name = "currentPasswordLabel";
			this.currentPasswordLabel.Size = new System.Drawing.Size(112, 20);
			this.currentPasswordLabel.TabIndex = 5;
			this.currentPasswordLabel.Text = "Current password";
			this.currentPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// currentPasswordTextBox
			// 
			this.currentPasswordTextBox.Location = new System.Drawing.Point(128, 16);
			this.currentPasswordTextBox.Name = "currentPasswordTextBox";
			this.currentPasswordTextBox.PasswordChar = '*';
			this.currentPasswordTextBox.Size = new System.Drawing.Size(160, 20);
			this.currentPasswordTextBox.TabIndex = 0;
			this.currentPasswordTextBox.Text = "";
			// 
			// newPasswordLabel
			// 
			this.newPasswordLabel.Location = new System.Drawing.Point(8, 48);
			this.newPasswordLabel.Name = "newPasswordLabel";
			this.newPasswordLabel.Size = new System.Drawing.Size(112, 20);
			this.newPasswordLabel.TabIndex = 6;
			this.newPasswordLabel.Text = "New password";
			this.newPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// newPasswordTextBox
			// 
			this.newPasswordTextBox.Location = new System.Drawing.Point(128, 48);
			this.newPasswordTextBox.Name = "newPasswordTextBox";
			this.newPasswordTextBox.PasswordChar = '*';
			this.newPasswordTextBox.Size = new System.Drawing.Size(160, 20);
			this.newPasswordTextBox.TabIndex = 1;
			this.newPasswordTextBox.Text = "";
			// 
			// confirmPasswordLabel
			// 
			this.confirmPasswordLabel.Location = new System.Drawing.Point(8, 80);
			this.confirmPasswordLabel.Name = "confirmPasswordLabel";
			this.confirmPasswordLabel.Size = new System.Drawing.Size(112, 20);
			this.confirmPasswordLabel.TabIndex = 7;
			this.confirmPasswordLabel.Text = "Confirm password";
			this.confirmPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// confirmPasswordTextBox
			// 
			this.confirmPasswordTextBox.Location = new System.Drawing.Point(128, 80);
			this.confirmPasswordTextBox.Name = "confirmPasswordTextBox";
			this.confirmPasswordTextBox.PasswordChar = '*';
			this.confirmPasswordTextBox.Size = new System.Drawing.Size(160, 20);
			this.confirmPasswordTextBox.TabIndex = 2;
			this.confirmPasswordTextBox.Text = "";
			// 
			// changeButton
			// 
			this.changeButton.Location = new System.Drawing.Point(128, 120);
			this.changeButton.Name = "changeButton";
			this.changeButton.TabIndex = 3;
			this.changeButton.Text = "Change";
			this.changeButton.Click += new System.EventHandler(this.changeButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(213, 120);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			// 
			// ChangePasswordForm
			// 
			this.AcceptButton = this.changeButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(298, 155);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.changeButton);
			this.Controls.Add(this.confirmPasswordTextBox);
			this.Controls.Add(this.confirmPasswordLabel);
			this.Controls.Add(this.newPasswordTextBox);
			this.Controls.Add(this.newPasswordLabel);
			this.Controls.Add(this.currentPasswordTextBox);
			this.Controls.Add(this.currentPasswordLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChangePasswordForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Change password";
			this.ResumeLayout(false);

		}
		#endregion

		private void changeButton_Click(object sender, System.EventArgs e)
		{
			string filename = SWShared.getInstallPathFromRegistryForHalt() + "\\" + UsernameForm.userAndPasswordFilename;
			string username, password, email;
			bool haltWorkingMode, passwordDisabled;
			// getDataDecrypted leaves password null when the file is missing or can't be read, so
			// the null test below rejects every entry in that case.
			SWControls.getDataDecrypted(filename, out username, out password, out haltWorkingMode, out passwordDisabled, out email);

			if (password == null || !password.Equals(currentPasswordTextBox.Text))
			{
				MessageBox.Show("Your current password is not correct.");
			}
			else if (newPasswordTextBox.Text.Length == 0)
			{
				MessageBox.Show("Please type a new password.");
			}
			else if (!newPasswordTextBox.Text.Equals(confirmPasswordTextBox.Text))
			{
				MessageBox.Show("The new password and its confirmation are not the same.");
			}
			else
			{
				// lockFiles leaves the file read-only and hidden, which makes the write fail, so
				// the attributes are cleared first and set again straight after.
				SWControls.unlockFiles();
				// Every value read above is written back unchanged except the password, so the
				// working mode, disabled flag and e-mail survive the change.
				SWControls.saveDataEncrypted(filename, username, newPasswordTextBox.Text, haltWorkingMode, passwordDisabled, email);
				SWControls.lockFiles();

				// The server keeps the details of a registered e-mail, so they follow the change.
				if (new EmailAddress(email).IsValid)
				{
					WebRequestProgressBar webRequestProgressBar = new WebRequestProgressBar(WebRequestType.UpdateUserDetails, email, username, newPasswordTextBox.Text);
					webRequestProgressBar.PerformTask();
					webRequestProgressBar.ShowDialog();
					// ShowDialog does not dispose a form when it closes, so it is disposed here.
					webRequestProgressBar.Dispose();
				}
				// This message is shown whether or not the server update ran.
				MessageBox.Show("Your password has been changed.");
				this.Close();
			}
		}
	}
}
