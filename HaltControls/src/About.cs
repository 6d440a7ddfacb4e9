/*
 * Shows a fixed-size, centered dialog with a logo, a version label, a web link and a feedback
 * email link. InitializeComponent builds every control in code and loads the images and icon from
 * the form's embedded resources. The two link handlers pass the label text to the shell. The Close
 * button closes the form and then disposes it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HaltControls
{
	/// <summary>
	/// Summary description for About.
	/// </summary>
	public class About : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.PictureBox logoPictureBox;
		private System.Windows.Forms.LinkLabel qualetiaLinkLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.PictureBox qualeTiaTopPictureBox;
		private System.Windows.Forms.GroupBox registrationGroupBox;
		private System.Windows.Forms.Label registeredDescriptionLabel;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.LinkLabel emailLinkLabel;

		public About()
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
				// The container is released only on an explicit dispose (disposing is true). The
				// base form is disposed in either case.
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(About));
			this.versionLabel = new System.Windows.Forms.Label();
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			this.qualetiaLinkLabel = new System.Windows.Forms.LinkLabel();
			this.qualeTiaTopPictureBox = new System.Windows.Forms.PictureBox();
			this.registrationGroupBox = new System.Windows.Forms.GroupBox();
			this.emailLinkLabel = new System.Windows.Forms.LinkLabel();
			this.registeredDescriptionLabel = new System.Windows.Forms.Label();
			this.closeButton = new System.Windows.Forms.Button();
			this.registrationGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// versionLabel
			// 
			this.versionLabel.Location = new System.Drawing.Point(112, 40);
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size(64, 16);
			this.versionLabel.TabIndex = 0;
			this.versionLabel.Text = "Version 1.2";
			this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// logoPictureBox
			// 
			this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
			this.logoPictureBox.Location = new System.Drawing.Point(8, 8);
			this.logoPictureBox.Name = "logoPictureBox";
			this.logoPictureBox.Size = new System.Drawing.Size(90, 90);
			this.logoPictureBox.TabIndex = 1;
			this.logoPictureBox.TabStop = false;
			// 
			// qualetiaLinkLabel
			// 
			this.qualetiaLinkLabel.Location = new System.Drawing.Point(112, 56);
			this.qualetiaLinkLabel.Name = "qualetiaLinkLabel";
			this.qualetiaLinkLabel.Size = new System.Drawing.Size(160, 16);
			this.qualetiaLinkLabel.TabIndex = 3;
			this.qualetiaLinkLabel.TabStop = true;
			this.qualetiaLinkLabel.Text = "http://www.haltsoftware.example";
			this.qualetiaLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.qualetiaLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.qualetiaLinkLabel_LinkClicked);
			// 
			// qualeTiaTopPictureBox
			// 
			this.qualeTiaTopPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("qualeTiaTopPictureBox.Image")));
			this.qualeTiaTopPictureBox.Location = new System.Drawing.Point(112, 16);
			this.qualeTiaTopPictureBox.Name = "qualeTiaTopPictureBox";
			this.qualeTiaTopPictureBox.Size = new System.Drawing.Size(192, 16);
			this.qualeTiaTopPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.qualeTiaTopPictureBox.TabIndex = 2;
			this.qualeTiaTopPictureBox.TabStop = false;
			// 
			// registrationGroupBox
			// 
			this.registrationGroupBox.Controls.Add(this.emailLinkLabel);
			this.registrationGroupBox.Controls.Add(this.registeredDescriptionLabel);
			this.registrationGroupBox.Location = new System.Drawing.Point(8, 104);
			this.registrationGroupBox.Name = "registrationGroupBox";
			this.registrationGroupBox.Size = new System.Drawing.Size(312, 96);
			this.registrationGroupBox.TabIndex = 4;
			this.registrationGroupBox.TabStop = false;
			// 
			// emailLinkLabel
			// 
			this.emailLinkLabel.Location = new System.Drawing.Point(8, 56);
			this.emailLinkLabel.Name = "emailLinkLabel";
			this.emailLinkLabel.Size = new System.Drawing.Size(296, 23);
			this.emailLinkLabel.TabIndex = 1;
			this.emailLinkLabel.TabStop = true;
			this.emailLinkLabel.Text = "halt@haltsoftware.example";
			this.emailLinkLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.emailLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.emailLinkLabel_LinkClicked);
			// 
			// registeredDescriptionLabel
			// 
			this.registeredDescriptionLabel.Location = new System.Drawing.Point(8, 16);
			this.registeredDescriptionLabel.Name = "registeredDescriptionLabel";
			this.registeredDescriptionLabel.Size = new System.Drawing.Size(296, 40);
			this.registeredDescriptionLabel.TabIndex = 0;
			this.registeredDescriptionLabel.Text = "Want to help? If you have an idea to improve Halt! then send us an email:";
			this.registeredDescriptionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// closeButton
			// 
			this.closeButton.Location = new System.Drawing.Point(128, 224);
			this.closeButton.Name = "closeButton";
			this.closeButton.TabIndex = 5;
			this.closeButton.Text = "Close";
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			// 
			// About
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(330, 255);
			this.Controls.Add(this.closeButton);
			this.Controls.Add(this.registrationGroupBox);
			this.Controls.Add(this.qualetiaLinkLabel);
			this.Controls.Add(this.qualeTiaTopPictureBox);
			this.Controls.Add(this.logoPictureBox);
			this.Controls.Add(this.versionLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About Halt!";
			this.registrationGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void qualetiaLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Process.Start with the label's text opens it with whatever handler the shell has for
			// that link.
			System.Diagnostics.Process.Start(qualetiaLinkLabel.Text);
		}

		private void closeButton_Click(object sender, System.EventArgs e)
		{
			// Close ends the dialog. Dispose then releases the form and its components through the
			// override above.
			this.Close();
			this.Dispose();
		}

		private void emailLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Builds a mailto URI from the label's address plus a fixed subject query, which the
			// shell opens in the default mail client.
			System.Diagnostics.Process.Start("mailto:" + emailLinkLabel.Text + "?subject=Feedback from user of Halt Control Center");
		}
	}
}
