/*
 * Collects a username and password. OK and Cancel only set DialogResult, so the caller then calls
 * isValid to compare the entries with those decrypted from the credentials file under the install
 * path passed in. HaltIsProtectedByPassword reads the same file under the registry install path to
 * decide whether the prompt is needed at all.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HaltControls
{
	/// <summary>
	/// Asks for the username and password saved in the install folder's credentials file.
	/// </summary>
	public class UsernameForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Also used by ChangePasswordForm and SWControls to build the same file's path.
		/// </summary>
		public static string userAndPasswordFilename = "user.dat";

		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		private string filename = "";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public UsernameForm(string installationPath)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The path is fixed when the form is built, so isValid always reads this file.
			this.filename = installationPath + "\\" + userAndPasswordFilename;
		}

		/// <summary>
		/// True when the credentials file holds a password that is not disabled.
		/// </summary>
		public static bool HaltIsProtectedByPassword()
		{
			string username, password, email;
			bool haltWorkingMode, passwordDisabled;
			SWControls.getDataDecrypted(SWSharedLib.SWShared.getInstallPathFromRegistryForHalt() + "\\" + userAndPasswordFilename,
				out username, out password, out haltWorkingMode, out passwordDisabled, out email);
			// A missing file gives null and a saved empty password reads back as "", so both count
			// as unprotected, as does a set passwordDisabled flag.
			return !passwordDisabled && password != null && password.Length > 0;
		}

		/// <summary>
		/// The entered username and password are the saved ones.
		/// </summary>
		public bool isValid()
		{
			string username, password, email;
			bool haltWorkingMode, passwordDisabled;
			SWControls.getDataDecrypted(filename, out username, out password, out haltWorkingMode, out passwordDisabled, out email);
			// Exact, case-sensitive comparison. A missing or unreadable file gives null values and
			// so rejects every entry.
			return username != null && password != null
				&& username.Equals(usernameTextBox.Text) && password.Equals(passwordTextBox.Text);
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
			this.usernameLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// usernameLabel
			// 
			this.usernameLabel.Location = new System.Drawing.Point(8, 16);
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size(72, 20);
			this.usernameLabel.TabIndex = 4;
			this.usernameLabel.Text = "Username";
			this.usernameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// usernameTextBox
			// 
			this.usernameTextBox.Location = new System.Drawing.Point(88, 16);
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.Size = new System.Drawing.Size(176, 20);
			this.usernameTextBox.TabIndex = 0;
			this.usernameTextBox.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(8, 48);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(72, 20);
			this.passwordLabel.TabIndex = 5;
			this.passwordLabel.Text = "Password";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(88, 48);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(176, 20);
			this.passwordTextBox.TabIndex = 1;
			this.passwordTextBox.Text = "";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(104, 88);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(189, 88);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "Cancel";
			// 
			// UsernameForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(274, 123);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.usernameLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UsernameForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Halt! username and password";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
