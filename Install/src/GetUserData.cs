/*
 * The installer shows this dialog and reads its public fields after it closes. OK clears username
 * and password, checks the entries only when the password option is chosen, and always records the
 * e-mail and whether EmailAddress accepts it; Cancel only sets status 3. The radio handler enables
 * the three credential boxes only while the password option is checked. doNotUsePasswordRB and
 * saveDetailsOnServerCB are public so the caller can read them directly.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using SWSharedLib;

namespace Install
{
	/// <summary>
	/// The install dialog: a username and password for Halt, or none, and an e-mail address.
	/// status: 0 not answered, 1 accepted, 2 entries not valid (asked again), 3 refused (Cancel).
	/// </summary>
	public class GetUserData : System.Windows.Forms.Form
	{
		/// <summary>
		/// Stays 0 when the dialog is closed from the title bar, since no handler runs; the form
		/// has no CancelButton, so Escape does nothing.
		/// </summary>
		public int status = 0;
		public string username = "";
		public string password = "";
		public string email = "";
		public bool emailIsValid = false;

		private System.Windows.Forms.RadioButton usePasswordRB;
		public System.Windows.Forms.RadioButton doNotUsePasswordRB;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox usernameTextBox;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.TextBox passwordTextBox;
		private System.Windows.Forms.Label confirmPasswordLabel;
		private System.Windows.Forms.TextBox confirmPasswordTextBox;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.TextBox emailTextBox;
		public System.Windows.Forms.CheckBox saveDetailsOnServerCB;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GetUserData()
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
			this.usePasswordRB = new System.Windows.Forms.RadioButton();
			this.doNotUsePasswordRB = new System.Windows.Forms.RadioButton();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.usernameTextBox = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.passwordTextBox = new System.Windows.Forms.TextBox();
			this.confirmPasswordLabel = new System.Windows.Forms.Label();
			this.confirmPasswordTextBox = new System.Windows.Forms.TextBox();
			this.emailLabel = new System.Windows.Forms.Label();
			this.emailTextBox = new System.Windows.Forms.TextBox();
			this.saveDetailsOnServerCB = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// usePasswordRB
			// 
			this.usePasswordRB.Checked = true;
			this.usePasswordRB.Location = new System.Drawing.Point(8, 8);
			this.usePasswordRB.Name = "usePasswordRB";
			this.usePasswordRB.Size = new System.Drawing.Size(320, 20);
			this.usePasswordRB.TabIndex = 0;
			this.usePasswordRB.TabStop = true;
			this.usePasswordRB.Text = "Protect Halt! with a username and password";
			this.usePasswordRB.CheckedChanged += new System.EventHandler(this.usePasswordRB_CheckedChanged);
			// 
			// doNotUsePasswordRB
			// 
			this.doNotUsePasswordRB.Location = new System.Drawing.Point(8, 128);
			this.doNotUsePasswordRB.Name = "doNotUsePasswordRB";
			this.doNotUsePasswordRB.Size = new System.Drawing.Size(320, 20);
			this.doNotUsePasswordRB.TabIndex = 4;
			this.doNotUsePasswordRB.Text = "Do not use a username and password";
			// 
			// usernameLabel
			// 
			this.usernameLabel.Location = new System.Drawing.Point(24, 36);
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size(112, 20);
			this.usernameLabel.TabIndex = 10;
			this.usernameLabel.Text = "Username";
			this.usernameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// usernameTextBox
			// 
			this.usernameTextBox.Location = new System.Drawing.Point(144, 36);
			this.usernameTextBox.Name = "usernameTextBox";
			this.usernameTextBox.Size = new System.Drawing.Size(184, 20);
			this.usernameTextBox.TabIndex = 1;
			this.usernameTextBox.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.Location = new System.Drawing.Point(24, 64);
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size(112, 20);
			this.passwordLabel.TabIndex = 11;
			this.passwordLabel.Text = "Password";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// passwordTextBox
			// 
			this.passwordTextBox.Location = new System.Drawing.Point(144, 64);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(184, 20);
			this.passwordTextBox.TabIndex = 2;
			this.passwordTextBox.Text = "";
			// 
			// confirmPasswordLabel
			// 
			this.confirmPasswordLabel.Location = new System.Drawing.Point(24, 92);
			this.confirmPasswordLabel.Name = "confirmPasswordLabel";
			this.confirmPasswordLabel.Size = new System.Drawing.Size(112, 20);
			this.confirmPasswordLabel.TabIndex = 12;
			this.confirmPasswordLabel.Text = "Confirm password";
			this.confirmPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// confirmPasswordTextBox
			// 
			this.confirmPasswordTextBox.Location = new System.Drawing.Point(144, 92);
			this.confirmPasswordTextBox.Name = "confirmPasswordTextBox";
			this.confirmPasswordTextBox.PasswordChar = '*';
			this.confirmPasswordTextBox.Size = new System.Drawing.Size(184, 20);
			this.confirmPasswordTextBox.TabIndex = 3;
			this.confirmPasswordTextBox.Text = "";
			// 
			// emailLabel
			// 
			this.emailLabel.Location = new System.Drawing.Point(8, 164);
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size(128, 20);
			this.emailLabel.TabIndex = 13;
			this.emailLabel.Text = "E-mail address";
			this.emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// emailTextBox
			// 
			this.emailTextBox.Location = new System.Drawing.Point(144, 164);
			this.emailTextBox.Name = "emailTextBox";
			this.emailTextBox.Size = new System.Drawing.Size(184, 20);
			this.emailTextBox.TabIndex = 5;
			this.emailTextBox.Text = "";
			// 
			// saveDetailsOnServerCB
			// 
			this.saveDetailsOnServerCB.Location = new System.Drawing.Point(8, 192);
			this.saveDetailsOnServerCB.Name = "saveDetailsOnServerCB";
			this.saveDetailsOnServerCB.Size = new System.Drawing.Size(320, 20);
			this.saveDetailsOnServerCB.TabIndex = 6;
			this.saveDetailsOnServerCB.Text = "Save my details on the server";
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(168, 228);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 7;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Location = new System.Drawing.Point(253, 228);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 8;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// GetUserData
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(338, 263);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.saveDetailsOnServerCB);
			this.Controls.Add(this.emailTextBox);
			this.Controls.Add(this.emailLabel);
			this.Controls.Add(this.doNotUsePasswordRB);
			this.Controls.Add(this.confirmPasswordTextBox);
			this.Controls.Add(this.confirmPasswordLabel);
			this.Controls.Add(this.passwordTextBox);
			this.Controls.Add(this.passwordLabel);
			this.Controls.Add(this.usernameTextBox);
			this.Controls.Add(this.usernameLabel);
			this.Controls.Add(this.usePasswordRB);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GetUserData";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Halt! user details";
			this.ResumeLayout(false);

		}
		#endregion

		private void usePasswordRB_CheckedChanged(object sender, System.EventArgs e)
		{
			// Both radio buttons share a container, so checking doNotUsePasswordRB unchecks this
			// one and also raises this handler.
			usernameTextBox.Enabled = usePasswordRB.Checked;
			passwordTextBox.Enabled = usePasswordRB.Checked;
			confirmPasswordTextBox.Enabled = usePasswordRB.Checked;
		}

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// Starts as accepted and drops to 2 on the first failed check; username and password
			// are cleared, so a failed or passwordless answer leaves them "".
			status = 1;
			username = "";
			password = "";
			if (usePasswordRB.Checked)
			{
				if (usernameTextBox.Text.Length == 0)
				{
					MessageBox.Show("Please enter a username.");
					status = 2;
				}
				else if (passwordTextBox.Text.Length == 0)
				{
					MessageBox.Show("Please enter a password.");
					status = 2;
				}
				else if (!passwordTextBox.Text.Equals(confirmPasswordTextBox.Text))
				{
					MessageBox.Show("The password and its confirmation are not the same.");
					status = 2;
				}
				else
				{
					username = usernameTextBox.Text;
					password = passwordTextBox.Text;
				}
			}
			// The e-mail is recorded even when status is 2.
			email = emailTextBox.Text;
			emailIsValid = new EmailAddress(email).IsValid;
			// The form closes on every path, so asking again after status 2 is left to the caller.
			this.Close();
		}

		private void cancelButton_Click(object sender, System.EventArgs e)
		{
			status = 3;
			this.Close();
		}
	}
}
