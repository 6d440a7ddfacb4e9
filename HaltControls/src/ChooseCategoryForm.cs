using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace HaltControls
{
	/// <summary>
	/// Lets the user pick one of the categories in force, for the sites of an imported list.
	/// </summary>
	public class ChooseCategoryForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label chooseCategoryLabel;
		private System.Windows.Forms.ComboBox categoryComboBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		/// <summary>
		/// -1 unless the user picks a category and presses OK.
		/// </summary>
		public long categoryID = -1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ChooseCategoryForm(Halt.HaltControl parent)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The categories that the main window offers for new sites.
			if (parent.chooseCategoryComboBox.DataSource != null)
			{
				categoryComboBox.DataSource = parent.chooseCategoryComboBox.DataSource;
				categoryComboBox.DisplayMember = "Display";
				categoryComboBox.ValueMember = "Value";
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
			this.chooseCategoryLabel = new System.Windows.Forms.Label();
			this.categoryComboBox = new System.Windows.Forms.ComboBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// chooseCategoryLabel
			// 
			this.chooseCategoryLabel.Location = new System.Drawing.Point(8, 16);
			this.chooseCategoryLabel.Name = "chooseCategoryLabel";
			this.chooseCategoryLabel.Size = new System.Drawing.Size(264, 20);
			this.chooseCategoryLabel.TabIndex = 3;
			this.chooseCategoryLabel.Text = "Choose the category of the imported sites:";
			// 
			// categoryComboBox
			// 
			this.categoryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.categoryComboBox.Location = new System.Drawing.Point(8, 40);
			this.categoryComboBox.Name = "categoryComboBox";
			this.categoryComboBox.Size = new System.Drawing.Size(264, 21);
			this.categoryComboBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.Location = new System.Drawing.Point(112, 80);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(197, 80);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// ChooseCategoryForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(282, 115);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.categoryComboBox);
			this.Controls.Add(this.chooseCategoryLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ChooseCategoryForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Choose category";
			this.ResumeLayout(false);

		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			if (categoryComboBox.SelectedIndex != -1)
				categoryID = (long)categoryComboBox.SelectedValue;
			this.Close();
		}
	}
}
