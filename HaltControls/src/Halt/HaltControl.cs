/*
 * Edits site and category blocking rules in memory and writes them back to the service's data
 * file. Construction reads a sync time first, then loads and checks the linked site and category
 * lists against it, and that time then decides which categories count as expired and when delayed
 * changes take effect. Edits to a category or site whose change setting is not Immediate become a
 * delayed child category or a scheduled replacement site instead of an in-place change. A save
 * stops the service, writes the file and starts the service again, and the menus import, export,
 * download and merge rule sets and start or stop the service.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using HaltControls;
using HaltControls.Remoting;
using System.Net.Sockets;
using System.ServiceProcess;
using System.IO;

using SWSharedLib;


namespace Halt {
	
	/// <summary>
	/// The form owns the in-memory site and category lists, and every edit, import and merge
	/// changes only those lists. Nothing reaches disk until saveData or the export menu writes
	/// them, and Close drops unsaved changes without a prompt.
	/// </summary>
	public class HaltControl : System.Windows.Forms.Form {

		private System.Windows.Forms.ListView sitesListView;
		private System.Windows.Forms.GroupBox sitesGroupBox;
		private System.Windows.Forms.Panel addSitePanel;
		private System.Windows.Forms.TextBox newSiteTextBox;
		internal System.Windows.Forms.ComboBox chooseCategoryComboBox;
		private System.Windows.Forms.Button addSiteButton;
		private System.Windows.Forms.Button deleteSiteButton;
		private System.Windows.Forms.GroupBox categoryGroupBox;
		private HaltControls.SmartListView categoryListView;
        private Button scheduleButton;
		private System.Windows.Forms.Button addCategoryButton;
		private System.Windows.Forms.Button deleteCategoryButton;
		private System.Windows.Forms.ColumnHeader nameColumnHeader;
		private System.Windows.Forms.ColumnHeader descriptionColumnHeader;
		private System.Windows.Forms.ColumnHeader blockColumnHeader;
		private System.Windows.Forms.ColumnHeader untilColumnHeader;
		private System.Windows.Forms.ColumnHeader changeColumnHeader;
		private System.Windows.Forms.ColumnHeader scheduleColumnHeader;
		private System.Windows.Forms.ColumnHeader autoUpdateColumnHeader;
		private System.Windows.Forms.ColumnHeader siteNameColumnHeader;
		private System.Windows.Forms.ColumnHeader siteCategoryColumnHeader;
		private System.Windows.Forms.Label scheduleTopLeftLabel;
		private System.Windows.Forms.Label blockedLabel;
		private System.Windows.Forms.Label notBlockedLabel;
		private System.Windows.Forms.Panel schedulePanel;
		private System.Windows.Forms.PictureBox greenPictureBox;
		private System.Windows.Forms.PictureBox maroonPictureBox;
		private System.Windows.Forms.PictureBox schedulePictureBox;
		private System.Windows.Forms.ComboBox categoryChangeComboBox;
		private System.Windows.Forms.DateTimePicker categoryUntilDateTimePicker;
		private System.Windows.Forms.ComboBox categoryBlockComboBox;
		private System.Windows.Forms.TextBox categoryDescriptionTextBox;
		private System.Windows.Forms.TextBox categoryNameTextBox;
		private System.Windows.Forms.ComboBox categoryAutoUpdateComboBox;
		private System.Windows.Forms.Button saveAndCloseButton;
		private System.Windows.Forms.Button saveCategoryChangesButton;
		private System.Windows.Forms.Button saveSiteChangesButton;
		private System.Windows.Forms.Button closeButton;
		private System.Windows.Forms.Button stopOrStart;
		private System.Windows.Forms.MenuItem fileMenuItem;
		private System.Windows.Forms.MenuItem helpMenuItem;
		private System.Windows.Forms.MenuItem faqMenuItem;
		private System.Windows.Forms.MenuItem aboutMenuItem;
		private System.Windows.Forms.MenuItem fileImportMenuItem;
		private System.Windows.Forms.MenuItem fileExportMenuItem;
		private System.Windows.Forms.MenuItem fileExitMenuItem;
		private System.Windows.Forms.MenuItem controlsMenuItem;
		private System.Windows.Forms.MenuItem stopHaltMenuItem;
		private System.Windows.Forms.MenuItem startHaltMenuItem;
		private System.Windows.Forms.MenuItem saveMenuItem;
		private System.Windows.Forms.MenuItem fileFirstBreakMenuItem;
		private System.Windows.Forms.MenuItem fileSecondBreakMenuItem;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.Splitter leftSplitter;
		private System.Windows.Forms.Panel bottomCategoryPanel;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.GroupBox controlsGroupBox;
        private Panel bottomPanel;
        private MenuItem controlsChangePasswordMenuItem;
        private MenuItem controlsFirstSeparatorMenuItem;
        private Label scheduledChangeLabel;
        private Label scheduledDeleteLabel;
        private MenuItem controlsSecondSeparatorMenuItem;
        private Button clearInsertRowButton;
        private MenuItem downloadMI;
        private MenuItem updateSiteGroupsMI;
        private MenuItem updateSiteGroupsSeparatorMI;
        private MenuItem sendBlockingRulesToSWMI;
        private MenuItem optionsMenuItem;
        private MenuItem getUserRulesMI;
		/// <summary>
		/// Item and sub-item indexes of the last category cell that was given a tooltip.
		/// categoryListView_ItemHover compares them with the cell under the cursor, and both start
		/// at 0.
		/// </summary>
		private int m_lastItem = 0;
		private int m_lastSubItem = 0;

		/// <summary>
		/// Set in the constructor from SWControls. While it is null, CheckStatusOfHaltService skips
		/// the status query and only updates the start/stop button text.
		/// </summary>
		private HaltControlInterface haltControlInterface = null;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        #region used in schedulePictureBox
        /// <summary>
        /// Set on mouse down in the schedule grid and cleared on the matching mouse up. A release
        /// with no press recorded changes no cell, but the grid is still repainted.
        /// </summary>
        private bool mouseDown;
        private Point mousePoint;
        #endregion

        #region used by others forms
        // used in schedulePictureBox
        private Schedule currentSchedule;

        // used by site list view contextmenu
        private Site currentSite;

        /// <summary>
        /// Head of the singly linked site list, walked through nextSite and getNextSite; null means
        /// there are no sites. Load and import replace the whole list through out arguments.
        /// </summary>
        private Site sites;

        /// <summary>
        /// Head of the singly linked category list. Pending delayed changes are ordinary nodes in
        /// the same list, with parentCID holding the cid of the category they replace, while
        /// top-level categories have parentCID -1.
        /// </summary>
        public Category categories;

        /// <summary>
        /// Read once from the time request in the constructor and never refreshed. Expiry tests,
        /// change delays and category validation compare against it rather than the local clock, so
        /// delays count from when the form opened.
        /// </summary>
        public DateTime syncTime;
        #endregion
     
        

		/// <summary>
		/// The order of steps matters: the controls must exist before the combo boxes and lists are
		/// filled, syncTime must be known before the data is loaded and checked, and the files are
		/// unlocked only around the load.
		/// </summary>
		public HaltControl() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The time from the time server; its dialog closes by itself when the request ends.
			WebRequestProgressBar timeRequest = new WebRequestProgressBar();
			timeRequest.PerformTask();
			timeRequest.ShowDialog();
			syncTime = timeRequest.syncTime;
			timeRequest.Dispose();

			haltControlInterface = SWControls.GetHaltControlInterface();
			populateComboBoxes();

			// The saved data, with what fell due since the last run applied.
			SWControls.unlockFiles();
			Hashtable oldCategories = null, newCategories = null;
			SWControls.loadSitesAndCategoriesData(out oldCategories, out newCategories, out sites, out categories, syncTime, SWShared.sitesAndCategoriesDataFile);
			// The lists go in as input and come back through out parameters, so sites and
			// categories can be replaced here before the views are built.
			SWControls.checkCategoriesAndSites(sites, categories, out sites, out categories, syncTime);
			SWControls.lockFiles();
			populateSitesListView();
			populateCategoriesListView();

			string username, password, email;
			bool haltWorkingMode, passwordDisabled;
			// Of the values decrypted from the user file, haltWorkingMode decides whether the
			// labels read as a block list or an allow list.
			SWControls.getDataDecrypted(SWShared.getInstallPathFromRegistryForHalt() + "\\" + UsernameForm.userAndPasswordFilename, out username, out password, out haltWorkingMode, out passwordDisabled, out email);
			updateLabelsForWorkingMode(haltWorkingMode);
			// The download menu is built from any SiteGroups.xml already on disk, so groups
			// fetched in an earlier run show up without a new download.
			UpdateSiteGroupsMenuItems();

			// The handler shows a tooltip only for category cells whose text is cut off.
			categoryListView.ItemHover += new SmartListView.ItemHoverEventHandler(categoryListView_ItemHover);
			scheduledChangeLabel.BackColor = SWControls.siteScheduledChangeBackColor;
			scheduledChangeLabel.ForeColor = SWControls.siteScheduledChangeForeColor;
			scheduledDeleteLabel.BackColor = SWControls.siteScheduledDeleteBackColor;
			scheduledDeleteLabel.ForeColor = SWControls.siteScheduledDeleteForeColor;
		}

		// The status dialog's Exit closes this form, which it can only do once the form is loaded.
		private void HaltControl_Load(object sender, System.EventArgs e) {
			CheckStatusOfHaltService();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				// components holds the tooltip, which is the only component InitializeComponent
				// creates with the container.
				if (components != null) {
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
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(HaltControl));
            this.sitesListView = new System.Windows.Forms.ListView();
            this.siteNameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.siteCategoryColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.sitesGroupBox = new System.Windows.Forms.GroupBox();
            this.addSitePanel = new System.Windows.Forms.Panel();
            this.scheduledDeleteLabel = new System.Windows.Forms.Label();
            this.scheduledChangeLabel = new System.Windows.Forms.Label();
            this.saveSiteChangesButton = new System.Windows.Forms.Button();
            this.deleteSiteButton = new System.Windows.Forms.Button();
            this.addSiteButton = new System.Windows.Forms.Button();
            this.chooseCategoryComboBox = new System.Windows.Forms.ComboBox();
            this.newSiteTextBox = new System.Windows.Forms.TextBox();
            this.categoryGroupBox = new System.Windows.Forms.GroupBox();
            this.categoryListView = new HaltControls.SmartListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.descriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.blockColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.untilColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.changeColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.scheduleColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.autoUpdateColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.bottomCategoryPanel = new System.Windows.Forms.Panel();
            this.clearInsertRowButton = new System.Windows.Forms.Button();
            this.categoryNameTextBox = new System.Windows.Forms.TextBox();
            this.scheduleButton = new System.Windows.Forms.Button();
            this.saveCategoryChangesButton = new System.Windows.Forms.Button();
            this.categoryChangeComboBox = new System.Windows.Forms.ComboBox();
            this.categoryAutoUpdateComboBox = new System.Windows.Forms.ComboBox();
            this.categoryUntilDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.deleteCategoryButton = new System.Windows.Forms.Button();
            this.addCategoryButton = new System.Windows.Forms.Button();
            this.categoryBlockComboBox = new System.Windows.Forms.ComboBox();
            this.categoryDescriptionTextBox = new System.Windows.Forms.TextBox();
            this.schedulePanel = new System.Windows.Forms.Panel();
            this.scheduleTopLeftLabel = new System.Windows.Forms.Label();
            this.schedulePictureBox = new System.Windows.Forms.PictureBox();
            this.notBlockedLabel = new System.Windows.Forms.Label();
            this.blockedLabel = new System.Windows.Forms.Label();
            this.maroonPictureBox = new System.Windows.Forms.PictureBox();
            this.greenPictureBox = new System.Windows.Forms.PictureBox();
            this.saveAndCloseButton = new System.Windows.Forms.Button();
            this.stopOrStart = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.fileMenuItem = new System.Windows.Forms.MenuItem();
            this.saveMenuItem = new System.Windows.Forms.MenuItem();
            this.sendBlockingRulesToSWMI = new System.Windows.Forms.MenuItem();
            this.fileFirstBreakMenuItem = new System.Windows.Forms.MenuItem();
            this.getUserRulesMI = new System.Windows.Forms.MenuItem();
            this.fileImportMenuItem = new System.Windows.Forms.MenuItem();
            this.fileExportMenuItem = new System.Windows.Forms.MenuItem();
            this.fileSecondBreakMenuItem = new System.Windows.Forms.MenuItem();
            this.fileExitMenuItem = new System.Windows.Forms.MenuItem();
            this.controlsMenuItem = new System.Windows.Forms.MenuItem();
            this.stopHaltMenuItem = new System.Windows.Forms.MenuItem();
            this.startHaltMenuItem = new System.Windows.Forms.MenuItem();
            this.controlsFirstSeparatorMenuItem = new System.Windows.Forms.MenuItem();
            this.controlsChangePasswordMenuItem = new System.Windows.Forms.MenuItem();
            this.controlsSecondSeparatorMenuItem = new System.Windows.Forms.MenuItem();
            this.optionsMenuItem = new System.Windows.Forms.MenuItem();
            this.downloadMI = new System.Windows.Forms.MenuItem();
            this.updateSiteGroupsMI = new System.Windows.Forms.MenuItem();
            this.updateSiteGroupsSeparatorMI = new System.Windows.Forms.MenuItem();
            this.helpMenuItem = new System.Windows.Forms.MenuItem();
            this.faqMenuItem = new System.Windows.Forms.MenuItem();
            this.aboutMenuItem = new System.Windows.Forms.MenuItem();
            this.leftSplitter = new System.Windows.Forms.Splitter();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.controlsGroupBox = new System.Windows.Forms.GroupBox();
            this.bottomPanel = new System.Windows.Forms.Panel();
            this.sitesGroupBox.SuspendLayout();
            this.addSitePanel.SuspendLayout();
            this.categoryGroupBox.SuspendLayout();
            this.bottomCategoryPanel.SuspendLayout();
            this.schedulePanel.SuspendLayout();
            this.controlsGroupBox.SuspendLayout();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // sitesListView
            // 
            this.sitesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.siteNameColumnHeader,
            this.siteCategoryColumnHeader});
            this.sitesListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sitesListView.FullRowSelect = true;
            this.sitesListView.GridLines = true;
            this.sitesListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.sitesListView.Location = new System.Drawing.Point(3, 16);
            this.sitesListView.MultiSelect = false;
            this.sitesListView.Name = "sitesListView";
            this.sitesListView.Size = new System.Drawing.Size(226, 610);
            this.sitesListView.TabIndex = 0;
            this.sitesListView.View = System.Windows.Forms.View.Details;
            this.sitesListView.SelectedIndexChanged += new System.EventHandler(this.sitesListView_SelectedIndexChanged);
            // 
            // siteNameColumnHeader
            // 
            this.siteNameColumnHeader.Text = "Name";
            this.siteNameColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.siteNameColumnHeader.Width = 136;
            // 
            // siteCategoryColumnHeader
            // 
            this.siteCategoryColumnHeader.Text = "Category";
            this.siteCategoryColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.siteCategoryColumnHeader.Width = 86;
            // 
            // sitesGroupBox
            // 
            this.sitesGroupBox.Controls.Add(this.sitesListView);
            this.sitesGroupBox.Controls.Add(this.addSitePanel);
            this.sitesGroupBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.sitesGroupBox.Location = new System.Drawing.Point(0, 0);
            this.sitesGroupBox.Name = "sitesGroupBox";
            this.sitesGroupBox.Size = new System.Drawing.Size(232, 721);
            this.sitesGroupBox.TabIndex = 1;
            this.sitesGroupBox.TabStop = false;
            this.sitesGroupBox.Text = "Sites";
            // 
            // addSitePanel
            // 
            this.addSitePanel.Controls.Add(this.scheduledDeleteLabel);
            this.addSitePanel.Controls.Add(this.scheduledChangeLabel);
            this.addSitePanel.Controls.Add(this.saveSiteChangesButton);
            this.addSitePanel.Controls.Add(this.deleteSiteButton);
            this.addSitePanel.Controls.Add(this.addSiteButton);
            this.addSitePanel.Controls.Add(this.chooseCategoryComboBox);
            this.addSitePanel.Controls.Add(this.newSiteTextBox);
            this.addSitePanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.addSitePanel.Location = new System.Drawing.Point(3, 626);
            this.addSitePanel.Name = "addSitePanel";
            this.addSitePanel.Size = new System.Drawing.Size(226, 92);
            this.addSitePanel.TabIndex = 1;
            // 
            // scheduledDeleteLabel
            // 
            this.scheduledDeleteLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scheduledDeleteLabel.Location = new System.Drawing.Point(0, 74);
            this.scheduledDeleteLabel.Name = "scheduledDeleteLabel";
            this.scheduledDeleteLabel.Size = new System.Drawing.Size(104, 16);
            this.scheduledDeleteLabel.TabIndex = 6;
            this.scheduledDeleteLabel.Text = "Delete scheduled";
            this.scheduledDeleteLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // scheduledChangeLabel
            // 
            this.scheduledChangeLabel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scheduledChangeLabel.Location = new System.Drawing.Point(0, 56);
            this.scheduledChangeLabel.Name = "scheduledChangeLabel";
            this.scheduledChangeLabel.Size = new System.Drawing.Size(104, 16);
            this.scheduledChangeLabel.TabIndex = 5;
            this.scheduledChangeLabel.Text = "Change scheduled";
            this.scheduledChangeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // saveSiteChangesButton
            // 
            this.saveSiteChangesButton.Location = new System.Drawing.Point(160, 32);
            this.saveSiteChangesButton.Name = "saveSiteChangesButton";
            this.saveSiteChangesButton.Size = new System.Drawing.Size(64, 23);
            this.saveSiteChangesButton.TabIndex = 3;
            this.saveSiteChangesButton.Text = "Change";
            this.saveSiteChangesButton.Click += new System.EventHandler(this.saveSiteChangesButton_Click);
            // 
            // deleteSiteButton
            // 
            this.deleteSiteButton.Location = new System.Drawing.Point(160, 56);
            this.deleteSiteButton.Name = "deleteSiteButton";
            this.deleteSiteButton.Size = new System.Drawing.Size(64, 23);
            this.deleteSiteButton.TabIndex = 4;
            this.deleteSiteButton.Text = "Delete";
            this.deleteSiteButton.Click += new System.EventHandler(this.deleteSiteButton_Click);
            // 
            // addSiteButton
            // 
            this.addSiteButton.Location = new System.Drawing.Point(160, 8);
            this.addSiteButton.Name = "addSiteButton";
            this.addSiteButton.Size = new System.Drawing.Size(64, 23);
            this.addSiteButton.TabIndex = 2;
            this.addSiteButton.Text = "Add";
            this.addSiteButton.Click += new System.EventHandler(this.addSiteButton_Click);
            // 
            // chooseCategoryComboBox
            // 
            this.chooseCategoryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.chooseCategoryComboBox.Location = new System.Drawing.Point(0, 32);
            this.chooseCategoryComboBox.Name = "chooseCategoryComboBox";
            this.chooseCategoryComboBox.Size = new System.Drawing.Size(152, 21);
            this.chooseCategoryComboBox.TabIndex = 1;
            // 
            // newSiteTextBox
            // 
            this.newSiteTextBox.Location = new System.Drawing.Point(0, 8);
            this.newSiteTextBox.Name = "newSiteTextBox";
            this.newSiteTextBox.Size = new System.Drawing.Size(152, 20);
            this.newSiteTextBox.TabIndex = 0;
            this.newSiteTextBox.Text = "";
            // 
            // categoryGroupBox
            // 
            this.categoryGroupBox.Controls.Add(this.categoryListView);
            this.categoryGroupBox.Controls.Add(this.bottomCategoryPanel);
            this.categoryGroupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.categoryGroupBox.Location = new System.Drawing.Point(235, 0);
            this.categoryGroupBox.Name = "categoryGroupBox";
            this.categoryGroupBox.Size = new System.Drawing.Size(781, 521);
            this.categoryGroupBox.TabIndex = 3;
            this.categoryGroupBox.TabStop = false;
            this.categoryGroupBox.Text = "Categories";
            // 
            // categoryListView
            // 
            this.categoryListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.descriptionColumnHeader,
            this.blockColumnHeader,
            this.untilColumnHeader,
            this.changeColumnHeader,
            this.scheduleColumnHeader,
            this.autoUpdateColumnHeader});
            this.categoryListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.categoryListView.FullRowSelect = true;
            this.categoryListView.GridLines = true;
            this.categoryListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.categoryListView.Location = new System.Drawing.Point(3, 16);
            this.categoryListView.MultiSelect = false;
            this.categoryListView.Name = "categoryListView";
            this.categoryListView.Size = new System.Drawing.Size(775, 446);
            this.categoryListView.TabIndex = 0;
            this.categoryListView.View = System.Windows.Forms.View.Details;
            this.categoryListView.SelectedIndexChanged += new System.EventHandler(this.categoryListView_SelectedIndexChanged);
            // 
            // nameColumnHeader
            // 
            this.nameColumnHeader.Text = "Name";
            this.nameColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nameColumnHeader.Width = 97;
            // 
            // descriptionColumnHeader
            // 
            this.descriptionColumnHeader.Text = "Description";
            this.descriptionColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.descriptionColumnHeader.Width = 155;
            // 
            // blockColumnHeader
            // 
            this.blockColumnHeader.Text = "Block";
            this.blockColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.blockColumnHeader.Width = 101;
            // 
            // untilColumnHeader
            // 
            this.untilColumnHeader.Text = "Until";
            this.untilColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.untilColumnHeader.Width = 137;
            // 
            // changeColumnHeader
            // 
            this.changeColumnHeader.Text = "Change";
            this.changeColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.changeColumnHeader.Width = 110;
            // 
            // scheduleColumnHeader
            // 
            this.scheduleColumnHeader.Text = "Schedule";
            this.scheduleColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.scheduleColumnHeader.Width = 94;
            // 
            // autoUpdateColumnHeader
            // 
            this.autoUpdateColumnHeader.Text = "Auto Update";
            this.autoUpdateColumnHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.autoUpdateColumnHeader.Width = 79;
            // 
            // bottomCategoryPanel
            // 
            this.bottomCategoryPanel.Controls.Add(this.clearInsertRowButton);
            this.bottomCategoryPanel.Controls.Add(this.categoryNameTextBox);
            this.bottomCategoryPanel.Controls.Add(this.scheduleButton);
            this.bottomCategoryPanel.Controls.Add(this.saveCategoryChangesButton);
            this.bottomCategoryPanel.Controls.Add(this.categoryChangeComboBox);
            this.bottomCategoryPanel.Controls.Add(this.categoryAutoUpdateComboBox);
            this.bottomCategoryPanel.Controls.Add(this.categoryUntilDateTimePicker);
            this.bottomCategoryPanel.Controls.Add(this.deleteCategoryButton);
            this.bottomCategoryPanel.Controls.Add(this.addCategoryButton);
            this.bottomCategoryPanel.Controls.Add(this.categoryBlockComboBox);
            this.bottomCategoryPanel.Controls.Add(this.categoryDescriptionTextBox);
            this.bottomCategoryPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomCategoryPanel.Location = new System.Drawing.Point(3, 462);
            this.bottomCategoryPanel.Name = "bottomCategoryPanel";
            this.bottomCategoryPanel.Size = new System.Drawing.Size(775, 56);
            this.bottomCategoryPanel.TabIndex = 8;
            // 
            // clearInsertRowButton
            // 
            this.clearInsertRowButton.Location = new System.Drawing.Point(668, 32);
            this.clearInsertRowButton.Name = "clearInsertRowButton";
            this.clearInsertRowButton.Size = new System.Drawing.Size(104, 24);
            this.clearInsertRowButton.TabIndex = 10;
            this.clearInsertRowButton.Text = "Clear Ins. Fields";
            this.clearInsertRowButton.Click += new System.EventHandler(this.clearInsertRowButton_Click);
            // 
            // categoryNameTextBox
            // 
            this.categoryNameTextBox.Location = new System.Drawing.Point(0, 8);
            this.categoryNameTextBox.Name = "categoryNameTextBox";
            this.categoryNameTextBox.Size = new System.Drawing.Size(101, 20);
            this.categoryNameTextBox.TabIndex = 0;
            this.categoryNameTextBox.Text = "";
            // 
            // scheduleButton
            // 
            this.scheduleButton.Location = new System.Drawing.Point(608, 8);
            this.scheduleButton.Name = "scheduleButton";
            this.scheduleButton.Size = new System.Drawing.Size(88, 21);
            this.scheduleButton.TabIndex = 5;
            this.scheduleButton.Text = "Schedule";
            this.scheduleButton.Click += new System.EventHandler(this.scheduleButton_Click);
            // 
            // saveCategoryChangesButton
            // 
            this.saveCategoryChangesButton.Location = new System.Drawing.Point(108, 32);
            this.saveCategoryChangesButton.Name = "saveCategoryChangesButton";
            this.saveCategoryChangesButton.Size = new System.Drawing.Size(104, 24);
            this.saveCategoryChangesButton.TabIndex = 8;
            this.saveCategoryChangesButton.Text = "Change Category";
            this.saveCategoryChangesButton.Click += new System.EventHandler(this.saveChangesButton_Click);
            // 
            // categoryChangeComboBox
            // 
            this.categoryChangeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.categoryChangeComboBox.Location = new System.Drawing.Point(496, 8);
            this.categoryChangeComboBox.Name = "categoryChangeComboBox";
            this.categoryChangeComboBox.Size = new System.Drawing.Size(112, 21);
            this.categoryChangeComboBox.TabIndex = 4;
            // 
            // categoryAutoUpdateComboBox
            // 
            this.categoryAutoUpdateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.categoryAutoUpdateComboBox.Enabled = false;
            this.categoryAutoUpdateComboBox.Location = new System.Drawing.Point(696, 8);
            this.categoryAutoUpdateComboBox.Name = "categoryAutoUpdateComboBox";
            this.categoryAutoUpdateComboBox.Size = new System.Drawing.Size(77, 21);
            this.categoryAutoUpdateComboBox.TabIndex = 6;
            // 
            // categoryUntilDateTimePicker
            // 
            this.categoryUntilDateTimePicker.CustomFormat = "dd/MMM/yyyy";
            this.categoryUntilDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.categoryUntilDateTimePicker.Location = new System.Drawing.Point(360, 8);
            this.categoryUntilDateTimePicker.Name = "categoryUntilDateTimePicker";
            this.categoryUntilDateTimePicker.Size = new System.Drawing.Size(136, 20);
            this.categoryUntilDateTimePicker.TabIndex = 3;
            this.categoryUntilDateTimePicker.Value = new System.DateTime(2006, 3, 29, 14, 7, 52, 234);
            // 
            // deleteCategoryButton
            // 
            this.deleteCategoryButton.Location = new System.Drawing.Point(212, 32);
            this.deleteCategoryButton.Name = "deleteCategoryButton";
            this.deleteCategoryButton.Size = new System.Drawing.Size(104, 24);
            this.deleteCategoryButton.TabIndex = 9;
            this.deleteCategoryButton.Text = "Delete Category";
            this.deleteCategoryButton.Click += new System.EventHandler(this.deleteCategoryButton_Click);
            // 
            // addCategoryButton
            // 
            this.addCategoryButton.Location = new System.Drawing.Point(3, 32);
            this.addCategoryButton.Name = "addCategoryButton";
            this.addCategoryButton.Size = new System.Drawing.Size(104, 24);
            this.addCategoryButton.TabIndex = 7;
            this.addCategoryButton.Text = "Add Category";
            this.addCategoryButton.Click += new System.EventHandler(this.addCategoryButton_Click);
            // 
            // categoryBlockComboBox
            // 
            this.categoryBlockComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.categoryBlockComboBox.Location = new System.Drawing.Point(256, 8);
            this.categoryBlockComboBox.Name = "categoryBlockComboBox";
            this.categoryBlockComboBox.Size = new System.Drawing.Size(104, 21);
            this.categoryBlockComboBox.TabIndex = 2;
            // 
            // categoryDescriptionTextBox
            // 
            this.categoryDescriptionTextBox.Location = new System.Drawing.Point(104, 8);
            this.categoryDescriptionTextBox.Name = "categoryDescriptionTextBox";
            this.categoryDescriptionTextBox.Size = new System.Drawing.Size(152, 20);
            this.categoryDescriptionTextBox.TabIndex = 1;
            this.categoryDescriptionTextBox.Text = "";
            // 
            // schedulePanel
            // 
            this.schedulePanel.Controls.Add(this.scheduleTopLeftLabel);
            this.schedulePanel.Controls.Add(this.schedulePictureBox);
            this.schedulePanel.Controls.Add(this.notBlockedLabel);
            this.schedulePanel.Controls.Add(this.blockedLabel);
            this.schedulePanel.Controls.Add(this.maroonPictureBox);
            this.schedulePanel.Controls.Add(this.greenPictureBox);
            this.schedulePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.schedulePanel.Location = new System.Drawing.Point(0, 0);
            this.schedulePanel.Name = "schedulePanel";
            this.schedulePanel.Size = new System.Drawing.Size(677, 200);
            this.schedulePanel.TabIndex = 5;
            this.schedulePanel.Visible = false;
            // 
            // scheduleTopLeftLabel
            // 
            this.scheduleTopLeftLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.scheduleTopLeftLabel.Location = new System.Drawing.Point(0, 0);
            this.scheduleTopLeftLabel.Name = "scheduleTopLeftLabel";
            this.scheduleTopLeftLabel.Size = new System.Drawing.Size(677, 16);
            this.scheduleTopLeftLabel.TabIndex = 5;
            this.scheduleTopLeftLabel.Text = "  Schedule for:";
            this.scheduleTopLeftLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // schedulePictureBox
            // 
            this.schedulePictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.schedulePictureBox.Image = ((System.Drawing.Image)(resources.GetObject("schedulePictureBox.Image")));
            this.schedulePictureBox.Location = new System.Drawing.Point(8, 16);
            this.schedulePictureBox.Name = "schedulePictureBox";
            this.schedulePictureBox.Size = new System.Drawing.Size(521, 129);
            this.schedulePictureBox.TabIndex = 11;
            this.schedulePictureBox.TabStop = false;
            this.schedulePictureBox.Paint += new System.Windows.Forms.PaintEventHandler(this.schedulePictureBox_Paint);
            this.schedulePictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.schedulePictureBox_MouseUp);
            this.schedulePictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.schedulePictureBox_MouseDown);
            // 
            // notBlockedLabel
            // 
            this.notBlockedLabel.Location = new System.Drawing.Point(24, 152);
            this.notBlockedLabel.Name = "notBlockedLabel";
            this.notBlockedLabel.Size = new System.Drawing.Size(504, 16);
            this.notBlockedLabel.TabIndex = 10;
            this.notBlockedLabel.Text = "Not Blocked - left mouse button, click on day, hour or combination";
            this.notBlockedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // blockedLabel
            // 
            this.blockedLabel.Location = new System.Drawing.Point(24, 176);
            this.blockedLabel.Name = "blockedLabel";
            this.blockedLabel.Size = new System.Drawing.Size(504, 16);
            this.blockedLabel.TabIndex = 9;
            this.blockedLabel.Text = "Blocked - right mouse button, click on day, hour or combination";
            this.blockedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // maroonPictureBox
            // 
            this.maroonPictureBox.BackColor = System.Drawing.Color.Maroon;
            this.maroonPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.maroonPictureBox.Location = new System.Drawing.Point(8, 176);
            this.maroonPictureBox.Name = "maroonPictureBox";
            this.maroonPictureBox.Size = new System.Drawing.Size(16, 16);
            this.maroonPictureBox.TabIndex = 8;
            this.maroonPictureBox.TabStop = false;
            // 
            // greenPictureBox
            // 
            this.greenPictureBox.BackColor = System.Drawing.Color.Green;
            this.greenPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.greenPictureBox.Location = new System.Drawing.Point(8, 152);
            this.greenPictureBox.Name = "greenPictureBox";
            this.greenPictureBox.Size = new System.Drawing.Size(16, 16);
            this.greenPictureBox.TabIndex = 7;
            this.greenPictureBox.TabStop = false;
            // 
            // saveAndCloseButton
            // 
            this.saveAndCloseButton.Location = new System.Drawing.Point(8, 48);
            this.saveAndCloseButton.Name = "saveAndCloseButton";
            this.saveAndCloseButton.Size = new System.Drawing.Size(88, 23);
            this.saveAndCloseButton.TabIndex = 6;
            this.saveAndCloseButton.Text = "Save && Close";
            this.saveAndCloseButton.Click += new System.EventHandler(this.saveAndCloseButton_Click);
            // 
            // stopOrStart
            // 
            this.stopOrStart.Location = new System.Drawing.Point(8, 16);
            this.stopOrStart.Name = "stopOrStart";
            this.stopOrStart.Size = new System.Drawing.Size(88, 23);
            this.stopOrStart.TabIndex = 7;
            this.stopOrStart.Text = "Stop Halt";
            this.stopOrStart.Click += new System.EventHandler(this.stopOrStart_Click);
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(8, 80);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(88, 23);
            this.closeButton.TabIndex = 8;
            this.closeButton.Text = "Close";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.fileMenuItem,
            this.controlsMenuItem,
            this.downloadMI,
            this.helpMenuItem});
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.Index = 0;
            this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.saveMenuItem,
            this.sendBlockingRulesToSWMI,
            this.fileFirstBreakMenuItem,
            this.getUserRulesMI,
            this.fileImportMenuItem,
            this.fileExportMenuItem,
            this.fileSecondBreakMenuItem,
            this.fileExitMenuItem});
            this.fileMenuItem.Text = "File";
            // 
            // saveMenuItem
            // 
            this.saveMenuItem.Index = 0;
            this.saveMenuItem.Text = "Save";
            this.saveMenuItem.Click += new System.EventHandler(this.saveMenuItem_Click);
            // 
            // sendBlockingRulesToSWMI
            // 
            this.sendBlockingRulesToSWMI.Index = 1;
            this.sendBlockingRulesToSWMI.Text = "Save blocking rules on QualeTia";
            this.sendBlockingRulesToSWMI.Click += new System.EventHandler(this.sendBlockingRulesToSWMI_Click);
            // 
            // fileFirstBreakMenuItem
            // 
            this.fileFirstBreakMenuItem.Index = 2;
            this.fileFirstBreakMenuItem.Text = "-";
            // 
            // getUserRulesMI
            // 
            this.getUserRulesMI.Index = 3;
            this.getUserRulesMI.Text = "Get my rules from QualeTia";
            this.getUserRulesMI.Click += new System.EventHandler(this.getUserRulesMI_Click);
            // 
            // fileImportMenuItem
            // 
            this.fileImportMenuItem.Index = 4;
            this.fileImportMenuItem.Text = "Import";
            this.fileImportMenuItem.Click += new System.EventHandler(this.fileImportMenuItem_Click);
            // 
            // fileExportMenuItem
            // 
            this.fileExportMenuItem.Index = 5;
            this.fileExportMenuItem.Text = "Export";
            this.fileExportMenuItem.Click += new System.EventHandler(this.fileExportMenuItem_Click);
            // 
            // fileSecondBreakMenuItem
            // 
            this.fileSecondBreakMenuItem.Index = 6;
            this.fileSecondBreakMenuItem.Text = "-";
            // 
            // fileExitMenuItem
            // 
            this.fileExitMenuItem.Index = 7;
            this.fileExitMenuItem.Text = "Exit";
            this.fileExitMenuItem.Click += new System.EventHandler(this.fileExitMenuItem_Click);
            // 
            // controlsMenuItem
            // 
            this.controlsMenuItem.Index = 1;
            this.controlsMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.stopHaltMenuItem,
            this.startHaltMenuItem,
            this.controlsFirstSeparatorMenuItem,
            this.controlsChangePasswordMenuItem,
            this.controlsSecondSeparatorMenuItem,
            this.optionsMenuItem});
            this.controlsMenuItem.Text = "Controls";
            // 
            // stopHaltMenuItem
            // 
            this.stopHaltMenuItem.Index = 0;
            this.stopHaltMenuItem.Text = "Stop Halt";
            this.stopHaltMenuItem.Click += new System.EventHandler(this.stopHaltMenuItem_Click);
            // 
            // startHaltMenuItem
            // 
            this.startHaltMenuItem.Index = 1;
            this.startHaltMenuItem.Text = "Start Halt";
            this.startHaltMenuItem.Click += new System.EventHandler(this.startHaltMenuItem_Click);
            // 
            // controlsFirstSeparatorMenuItem
            // 
            this.controlsFirstSeparatorMenuItem.Index = 2;
            this.controlsFirstSeparatorMenuItem.Text = "-";
            // 
            // controlsChangePasswordMenuItem
            // 
            this.controlsChangePasswordMenuItem.Index = 3;
            this.controlsChangePasswordMenuItem.Text = "Change Password";
            this.controlsChangePasswordMenuItem.Click += new System.EventHandler(this.controlsChangePasswordMenuItem_Click);
            // 
            // controlsSecondSeparatorMenuItem
            // 
            this.controlsSecondSeparatorMenuItem.Index = 4;
            this.controlsSecondSeparatorMenuItem.Text = "-";
            // 
            // optionsMenuItem
            // 
            this.optionsMenuItem.Index = 5;
            this.optionsMenuItem.Text = "Options";
            this.optionsMenuItem.Click += new System.EventHandler(this.optionsMenuItem_Click);
            // 
            // downloadMI
            // 
            this.downloadMI.Index = 2;
            this.downloadMI.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.updateSiteGroupsMI,
            this.updateSiteGroupsSeparatorMI});
            this.downloadMI.Text = "Download Rules";
            // 
            // updateSiteGroupsMI
            // 
            this.updateSiteGroupsMI.Index = 0;
            this.updateSiteGroupsMI.Text = "Get available rules";
            this.updateSiteGroupsMI.Click += new System.EventHandler(this.updateSiteGroupsMI_Click);
            // 
            // updateSiteGroupsSeparatorMI
            // 
            this.updateSiteGroupsSeparatorMI.Index = 1;
            this.updateSiteGroupsSeparatorMI.Text = "-";
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.Index = 3;
            this.helpMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.faqMenuItem,
            this.aboutMenuItem});
            this.helpMenuItem.Text = "Help";
            // 
            // faqMenuItem
            // 
            this.faqMenuItem.Index = 0;
            this.faqMenuItem.Text = "FAQ";
            this.faqMenuItem.Click += new System.EventHandler(this.faqMenuItem_Click);
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Index = 1;
            this.aboutMenuItem.Text = "About";
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // 
            // leftSplitter
            // 
            this.leftSplitter.Location = new System.Drawing.Point(232, 0);
            this.leftSplitter.MinExtra = 460;
            this.leftSplitter.MinSize = 240;
            this.leftSplitter.Name = "leftSplitter";
            this.leftSplitter.Size = new System.Drawing.Size(3, 721);
            this.leftSplitter.TabIndex = 9;
            this.leftSplitter.TabStop = false;
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 20000;
            this.toolTip.InitialDelay = 50;
            this.toolTip.ReshowDelay = 100;
            // 
            // controlsGroupBox
            // 
            this.controlsGroupBox.Controls.Add(this.closeButton);
            this.controlsGroupBox.Controls.Add(this.saveAndCloseButton);
            this.controlsGroupBox.Controls.Add(this.stopOrStart);
            this.controlsGroupBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.controlsGroupBox.Location = new System.Drawing.Point(677, 0);
            this.controlsGroupBox.Name = "controlsGroupBox";
            this.controlsGroupBox.Size = new System.Drawing.Size(104, 200);
            this.controlsGroupBox.TabIndex = 12;
            this.controlsGroupBox.TabStop = false;
            this.controlsGroupBox.Text = "Halt! Controls";
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.schedulePanel);
            this.bottomPanel.Controls.Add(this.controlsGroupBox);
            this.bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.bottomPanel.Location = new System.Drawing.Point(235, 521);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new System.Drawing.Size(781, 200);
            this.bottomPanel.TabIndex = 13;
            // 
            // HaltControl
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(1016, 721);
            this.Controls.Add(this.categoryGroupBox);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.leftSplitter);
            this.Controls.Add(this.sitesGroupBox);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.MinimumSize = new System.Drawing.Size(1024, 748);
            this.Name = "HaltControl";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Halt Control";
            this.Load += new System.EventHandler(this.HaltControl_Load);
            this.sitesGroupBox.ResumeLayout(false);
            this.addSitePanel.ResumeLayout(false);
            this.categoryGroupBox.ResumeLayout(false);
            this.bottomCategoryPanel.ResumeLayout(false);
            this.schedulePanel.ResumeLayout(false);
            this.controlsGroupBox.ResumeLayout(false);
            this.bottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

        #region Schedule functions
        /// <summary>
        /// Only records that a press began in the grid. Every cell change happens on release, where
        /// the button is known.
        /// </summary>
        private void schedulePictureBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            mouseDown = true;
        }

        /// <summary>
        /// Splits the picture box at startWidth and startHeight into four areas: the day column on
        /// the left sets a whole day, the hour header on top sets a whole hour, the grid toggles
        /// one cell, and the corner sets the whole week. A point exactly on startWidth or
        /// startHeight matches no branch. For example, if startWidth were 40 and scheduleBoxWidth
        /// 20, a header click at X 85 gives hour (85 - 40) / 20 = 2.
        /// </summary>
        private void schedulePictureBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            if (mouseDown == true) {
                // The left button sets cells to true and the right button sets them to false. Any
                // other button also counts as true.
                bool value = true;
                if (e.Button == MouseButtons.Left) value = true;
                else if (e.Button == MouseButtons.Right) value = false;
                this.mouseDown = false;
                // left panel
                if (e.X < SWControls.startWidth && e.Y > SWControls.startHeight) {
                    // The division maps a pixel to a row or column, and the clamp keeps clicks on
                    // the grid's far edge inside the week array.
                    int day = Math.Max(0, Math.Min(SWControls.numberOfDays - 1, (e.Y - SWControls.startHeight) / SWControls.scheduleBoxHeight));
                    for (int i = 0; i < SWControls.numberOfHours; i++) {
                        currentSchedule.week[day, i] = value;
                    }
                }
                // upper panel
                else if (e.X > SWControls.startWidth && e.Y < SWControls.startHeight) {
                    int hour = Math.Max(0, Math.Min(SWControls.numberOfHours - 1, (e.X - SWControls.startWidth) / SWControls.scheduleBoxWidth));
                    for (int i = 0; i < SWControls.numberOfDays; i++) {
                        currentSchedule.week[i, hour] = value;
                    }
                }
                // bottom right panel
                else if (e.X > SWControls.startWidth && e.Y > SWControls.startHeight) {
                    int day = Math.Max(0, Math.Min(SWControls.numberOfDays - 1, (e.Y - SWControls.startHeight) / SWControls.scheduleBoxHeight));
                    int hour = Math.Max(0, Math.Min(SWControls.numberOfHours - 1, (e.X - SWControls.startWidth) / SWControls.scheduleBoxWidth));
                    // A single cell click toggles that cell and ignores which button was used.
                    currentSchedule.week[day, hour] = !currentSchedule.week[day, hour];
                }
                // top left corner
                else if (e.X < SWControls.startWidth && e.Y < SWControls.startHeight) {
                    for (int i = 0; i < SWControls.numberOfDays; i++) {
                        for (int j = 0; j < SWControls.numberOfHours; j++) {
                            currentSchedule.week[i, j] = value;
                        }
                    }
                }
            }
            // The grid is repainted after every release, whether or not a cell changed, and the
            // paint handler draws from currentSchedule.
            this.schedulePictureBox.Refresh();
        }

        /// <summary>
        /// Draws one row per day and one column per hour over the picture box image, green where
        /// the cell equals SWControls.accessAllowed and maroon otherwise. Cell (i, j) starts at
        /// startWidth + j * scheduleBoxWidth across and startHeight + i * scheduleBoxHeight down,
        /// the same mapping the mouse-up handler divides back. When no schedule is loaded nothing
        /// is drawn and only the image shows.
        /// </summary>
        private void schedulePictureBox_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
            if (currentSchedule != null) {
                int scheduleLabelX = 0;
                int scheduleLabelY = 0;
                Graphics graphics = e.Graphics;
                Pen pen = new Pen(Brushes.Black, 1.0f);
                for(int i = 0; i < SWControls.numberOfDays; i++) {
                    for (int j = 0; j < SWControls.numberOfHours; j++) {
                        scheduleLabelX = SWControls.startWidth + j * SWControls.scheduleBoxWidth;
                        scheduleLabelY = SWControls.startHeight + i * SWControls.scheduleBoxHeight;
						if (currentSchedule.week[i,j] == SWControls.accessAllowed) {
                            graphics.FillRectangle(Brushes.Green, scheduleLabelX, scheduleLabelY, SWControls.scheduleBoxWidth, SWControls.scheduleBoxHeight);
						}
						else {
                            graphics.FillRectangle(Brushes.Maroon, scheduleLabelX, scheduleLabelY, SWControls.scheduleBoxWidth, SWControls.scheduleBoxHeight);
						}
                        // Separator lines are left off the last row and the last column so the
                        // outer border is not drawn twice.
                        if (SWControls.numberOfDays - 1 != i) {
                            // The line runs along the last pixel row inside the box, at height
                            // minus 1, so it covers the edge of this box's fill instead of the top
                            // of the next row.
                            graphics.DrawLine(pen, scheduleLabelX, scheduleLabelY + SWControls.scheduleBoxHeight - 1, scheduleLabelX + SWControls.scheduleBoxWidth, scheduleLabelY + SWControls.scheduleBoxHeight - 1);
                        }
                        if (SWControls.numberOfHours - 1 != j) {
                            graphics.DrawLine(pen, scheduleLabelX + SWControls.scheduleBoxWidth - 1, scheduleLabelY, scheduleLabelX + SWControls.scheduleBoxWidth - 1, scheduleLabelY + SWControls.scheduleBoxHeight);
                        }
                    }
                }
                pen.Dispose();
            }
        }

        /// <summary>
        /// Toggles the grid panel. The heading label is cleared whether the panel opens or closes.
        /// </summary>
        private void scheduleButton_Click(object sender, System.EventArgs e) {
            this.scheduleTopLeftLabel.Text = "";
            if (!this.schedulePanel.Visible) {
				this.schedulePanel.Visible = true;
                // A new category gets a blank Schedule the first time the grid is opened, so the
                // paint and click handlers have an array to work on.
                if (currentSchedule == null) {
                    currentSchedule = new Schedule();
                }
                this.schedulePictureBox.Refresh();
            }
            else {
                this.schedulePanel.Visible = false;
            }
        }
        #endregion

        #region Fill sites and categories
        /// <summary>
        /// The combo boxes hold the string constants from Category, Schedule and SWControls, and
        /// the rest of the form compares each box's Text with those same constants. An item whose
        /// text did not match a constant would never select the right branch in the save and delete
        /// paths.
        /// </summary>
        private void populateComboBoxes() {
            categoryBlockComboBox.Items.Add(Category.Always_Block);
            categoryBlockComboBox.Items.Add(Category.Schedule_Block);
            categoryBlockComboBox.Items.Add(Category.Never_Block);

            categoryChangeComboBox.Items.Add(Schedule.Immediate);
            categoryChangeComboBox.Items.Add(Schedule.OneDay);
            categoryChangeComboBox.Items.Add(Schedule.SevenDays);
            categoryChangeComboBox.Items.Add(Schedule.OneMonth);
            categoryChangeComboBox.Items.Add(Schedule.OneYear);
            categoryChangeComboBox.Items.Add(Schedule.Never);
            
            categoryAutoUpdateComboBox.Items.Add(SWControls.yes);
            categoryAutoUpdateComboBox.Items.Add(SWControls.no);
            // Index 1 is the "no" entry, so auto update is off by default.
            categoryAutoUpdateComboBox.SelectedIndex = 1;
        }

        /// <summary>
        /// Rebuilds the site view from the linked list. Category references are first resolved from
        /// each site's cid, then refreshSubitems is called on the head node. Site objects are list
        /// view items themselves, so the view holds the same instances that the list links.
        /// </summary>
        private void populateSitesListView() {
            SWControls.forEachSiteSetCategoryReference(sites, categories);
            if (sites != null) {
                sites.refreshSubitems();	
            }
            Site sitesTmp = sites;

            this.sitesListView.Items.Clear();
			
            while (sitesTmp != null) {
                this.sitesListView.Items.Add(sitesTmp);
                sitesTmp = sitesTmp.nextSite;
            }
        }

		/// <summary>
		/// Rebuilds the category view and the chooser that new sites pick their category from.
		/// Every category, child and expired rows included, goes into the view as the Category
		/// object itself. An exception is logged and can leave the view partly filled.
		/// </summary>
		private void populateCategoriesListView() {
            try {
                Category fromArrayCategories = categories;
                this.categoryListView.Items.Clear();
                // The data source is dropped before the rebuild, and it stays null when no
                // category passes the filter below.
                this.chooseCategoryComboBox.DataSource = null;
                ArrayList arrayList = new ArrayList();
                bool atLeastOne = false;
                while (fromArrayCategories != null) {
                    // Only top-level categories that have not expired at syncTime are offered for
                    // new sites; child and expired rows are still listed in the view.
                    if (fromArrayCategories.parentCID == -1 && fromArrayCategories.until.Ticks > syncTime.Ticks) {
                        atLeastOne = true;
                        // ComboBoxItem pairs the cid, used as the value, with the name, used as
                        // the display text. The add and change site handlers read that cid back
                        // through SelectedValue.
                        arrayList.Add(new ComboBoxItem(fromArrayCategories.cid, fromArrayCategories.name));
                    }	
                    this.categoryListView.Items.Add(fromArrayCategories);	
                    fromArrayCategories = fromArrayCategories.getNextCategory();
                }
                // Binding happens only when atLeastOne is set, that is when some category passed
                // the filter above.
                if (arrayList.Capacity > 0) {
                    if (atLeastOne) {
                        chooseCategoryComboBox.DataSource = arrayList;
                        chooseCategoryComboBox.DisplayMember = "Display";
                        chooseCategoryComboBox.ValueMember = "Value";
                    }
                }
                categoryListView.Refresh();
            }
            catch (Exception exc) {
                SWControls.writeToLogFile("populateCategoriesListView: " + exc.ToString());
            }
		}
        #endregion

        #region Category functions
        /// <summary>
        /// Validates the fields, then either folds them into the existing pending child of
        /// parentCID or appends a new Category at the tail of the list. Returns the new cid, or -1
        /// when validation fails or an exception is logged. startDate is used only when a new
        /// category is built. For example, with cids 1, 4 and 2 in the list the result is 5, and in
        /// the update path that 5 is also passed to update.
        /// </summary>
        private long addNewCategory(DateTime startDate, long parentCID, DateTime syncTime, string name, string description, string block, string change, string autoupdate, DateTime untilDateTime, Schedule schedule, bool displayErrorMessage) {
            long CID = -1;
            try {
                // The merge path passes false for displayErrorMessage and the buttons pass true.
                if (Category.isThisValidCategoryData(name, description, block, change, autoupdate, untilDateTime, schedule, syncTime, displayErrorMessage)) {
                    Category tmpCategories = this.categories;
                    long nextCID = 0;
                    Category sameParentCategory = null;
                    // The scan goes over the whole list, so nextCID is the list-wide maximum also
                    // when a matching child is found.
                    while (tmpCategories != null) {
                        // A category whose parentCID matches an existing child (not -1) updates
                        // that pending child in place, so each parent has at most one pending
                        // change.
                        if (sameParentCategory == null && tmpCategories.parentCID == parentCID && tmpCategories.parentCID != -1) {
                            sameParentCategory = tmpCategories;
                        }
                        // New ids are the maximum existing cid plus 1, so an empty list starts at
                        // 1 and ids freed by deletion are not reused.
                        if (tmpCategories.cid > nextCID) {
                            nextCID = tmpCategories.cid;
                        }
                        tmpCategories = tmpCategories.getNextCategory();
                    }
                    nextCID += 1;
                    CID = nextCID;
                    if(sameParentCategory != null) {
                        sameParentCategory.update(name, description, block, untilDateTime, schedule, change, autoupdate.Equals(SWControls.yes), nextCID, syncTime);
                    }
                    else {
                        if (schedule != null) {
                            // The schedule is copied so that later edits in the editor do not
                            // change the stored category.
                            schedule = schedule.GetCopy();
                        }
                        Category category = new Category(name, description, block, untilDateTime, schedule, change, autoupdate.Equals(SWControls.yes), nextCID, null, syncTime, parentCID);
                        category.setStartDate(startDate, syncTime);
                        if (categories == null) {
                            categories = category;
                        }
                        else {
                            // The new node is linked at the tail, so the list keeps insertion
                            // order and new rows show last in the view.
                            Category tmpCat = categories;
                            while (tmpCat.getNextCategory() != null) {
                                tmpCat = tmpCat.getNextCategory();
                            }
                            tmpCat.setNextCategory(category);
                        }
                    }
                }
            }
            catch(Exception exc) {
                SWControls.writeToLogFile("HaltControl:AddNewCategory: " + exc.ToString());
            }
            return CID;
        }

        /// <summary>
        /// Loads the focused category into the insert row. When nothing has focus, or the category
        /// has thisRuleIsInUse false, the row is cleared instead, so such a category cannot be
        /// edited through it.
        /// </summary>
        private void categoryListView_SelectedIndexChanged(object sender, System.EventArgs e) {
            try {
                this.schedulePanel.Visible = false;
                // The schedule is cleared on every selection change so that an edit to one
                // category's grid does not carry over to another.
                currentSchedule = null;
                this.scheduleTopLeftLabel.Text = "-";
                Category category = getFocusedCategory();
                if (category != null && category.thisRuleIsInUse) {
                    this.categoryNameTextBox.Text = category.name;
                    this.categoryDescriptionTextBox.Text = category.description;
                    this.categoryBlockComboBox.Text = category.block;
                    this.categoryChangeComboBox.Text = category.change;
                    // The auto-update box only ever holds the yes or no strings, and the category
                    // stores that choice as a bool.
                    if (category.autoUpdate) {
                        this.categoryAutoUpdateComboBox.Text = SWControls.yes;
                    }
                    else {
                        this.categoryAutoUpdateComboBox.Text = SWControls.no;
                    }
                    // The picker gets category.until with its full time, so
                    // importantFieldIsChanged sees no change in until unless the user moves the
                    // picker.
                    this.categoryUntilDateTimePicker.Value = category.until;
                    if (category.scheduleExists) {
                        // The editor works on a copy; the category's schedule is replaced only
                        // when the changes are saved.
                        currentSchedule = category.schedule.GetCopy();
                        schedulePanel.Visible = true;
                        this.scheduleTopLeftLabel.Text = "Schedule for: " + category.cid + " - " + category.name + " - " + category.description;
                    }
                }
                else {
                    category = null;
                    resetCategoryInsertRow();
                }
            }
            catch(Exception exc) {
                SWControls.writeToLogFile("HaltControl:categoryListView_SelectedIndexChanged: " + exc.ToString());
            }
        }

        /// <summary>
        /// The form's syncTime is used, so a delayed change counts from when the form was opened,
        /// not from this click.
        /// </summary>
        private void saveChangesButton_Click(object sender, System.EventArgs e) {
            saveOneCategoryChanges(this.syncTime);
        }

        /// <summary>
        /// Writes the insert row back to the focused category, either in place or as a delayed
        /// child. The list is searched again by cid, so the change lands on the list node with that
        /// cid. The views are rebuilt and the row cleared only after validation passes; on failure
        /// nothing changes and the row keeps what the user typed.
        /// </summary>
        private void saveOneCategoryChanges(DateTime syncTime)
        {
			Category category = getFocusedCategory();
            if (category != null) {
				if (Category.isThisValidCategoryData(this.categoryNameTextBox.Text, this.categoryDescriptionTextBox.Text, this.categoryBlockComboBox.Text, this.categoryChangeComboBox.Text, this.categoryAutoUpdateComboBox.Text, this.categoryUntilDateTimePicker.Value, currentSchedule, syncTime, true)) {
					bool clone = false;
					Category categoriesTmp = categories;
					while (categoriesTmp != null && category.cid != categoriesTmp.cid) {
						categoriesTmp = categoriesTmp.getNextCategory();	
					}
					// A category whose change setting is Never cannot be edited here at all,
					// because the whole branch is skipped.
					if (categoriesTmp != null && !categoriesTmp.change.Equals(Schedule.Never)) {
						// A change to block, until or change on a category that has not yet
						// expired, and whose change setting is not Immediate, is applied as a
						// delayed child copy instead of in place.
						if (importantFieldIsChanged(category) && categoriesTmp.until.Ticks > syncTime.Ticks && !categoriesTmp.change.Equals(Schedule.Immediate)) {
							clone = true;
							// Moving from Never to Schedule or Always, or from Schedule to Always,
							// only makes blocking stricter, so it is applied at once without a delay.
							if (category.block.Equals(Category.Never_Block) && (this.categoryBlockComboBox.Text.Equals(Category.Schedule_Block) || this.categoryBlockComboBox.Text.Equals(Category.Always_Block))) {
								clone = false;
							}
							else if (category.block.Equals(Category.Schedule_Block) && this.categoryBlockComboBox.Text.Equals(Category.Always_Block)) {
								clone = false;
							}	
						}
                        if (clone) {
                            DateTime changeHappensAt = Schedule.getChangeTime(category.change, syncTime);
                            // The old rule ends at the earlier of its own expiry and the delayed
                            // change time. For example, with a change of SevenDays at syncTime 1
                            // Jan and until 1 Mar, the old rule now ends 8 Jan and the copy starts
                            // then.
                            if (changeHappensAt.Ticks < categoriesTmp.until.Ticks) {
                                categoriesTmp.until = changeHappensAt;
                            }
                            else {
                                changeHappensAt = categoriesTmp.until;
                                // If the old rule expires before the delay ends, the copy starts
                                // at that expiry. The new until is pushed a year past it so the
                                // copy is never dead on arrival.
                                if (changeHappensAt.Ticks > categoryUntilDateTimePicker.Value.Ticks) {
                                    categoryUntilDateTimePicker.Value = changeHappensAt;
                                    categoryUntilDateTimePicker.Value = categoryUntilDateTimePicker.Value.AddYears(1);
                                }
                            }
                            // The child's start date is changeHappensAt, the same moment the
                            // original now ends, and its parentCID is the edited category's cid.
                            this.addNewCategory(changeHappensAt, category.cid, syncTime, this.categoryNameTextBox.Text, this.categoryDescriptionTextBox.Text, this.categoryBlockComboBox.Text, this.categoryChangeComboBox.Text, this.categoryAutoUpdateComboBox.Text, this.categoryUntilDateTimePicker.Value, currentSchedule, true);
                        }
                        else if (categoriesTmp != null) {
                            // In-place path. It runs when the change setting is Immediate, when
                            // only minor fields changed, when the rule has already expired at
                            // syncTime, or when the edit only makes blocking stricter.
                            categoriesTmp.name = this.categoryNameTextBox.Text;
                            categoriesTmp.description = this.categoryDescriptionTextBox.Text;
                            categoriesTmp.block = this.categoryBlockComboBox.Text;
                            categoriesTmp.until = this.categoryUntilDateTimePicker.Value;
                            categoriesTmp.change = this.categoryChangeComboBox.Text;
                            categoriesTmp.autoUpdate = this.categoryAutoUpdateComboBox.Text.Equals(SWControls.yes);
                            if (currentSchedule != null) {
                                categoriesTmp.scheduleExists = true;
                            }
                            categoriesTmp.schedule = currentSchedule;
                        }
                        // Runs on the list node in both paths; in the delayed path it picks up the
                        // shortened until on the original.
                        categoriesTmp.refreshSubitems(syncTime);
                    }
                    this.populateCategoriesListView();
            		this.resetCategoryInsertRow();
                }
			}
		}

		/// <summary>
		/// Only block, until and change count as important, so name, description, auto update and
		/// the schedule grid are always edited in place. until is compared tick for tick, so a
		/// different time on the same date also counts as a change.
		/// </summary>
		private bool importantFieldIsChanged(Category category) {
			if (category != null) {
				if (!category.block.Equals(this.categoryBlockComboBox.Text)) {
					return true;
				}
				else if (category.until.Ticks != categoryUntilDateTimePicker.Value.Ticks) {
					return true;
				}
				else if (!category.change.Equals(this.categoryChangeComboBox.Text)) {
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Clears the category insert row. The block and change boxes lose their selection, so
        /// their Text is empty, and auto update goes back to index 1, the no entry. The picker is
        /// set from the local clock, not from syncTime.
        /// </summary>
        private void resetCategoryInsertRow() {
            try {
                this.categoryNameTextBox.Text = "";
                this.categoryDescriptionTextBox.Text = "";
                this.categoryBlockComboBox.SelectedIndex = -1;
                this.categoryUntilDateTimePicker.Value = DateTime.Now;
                currentSchedule = null;
                this.categoryChangeComboBox.SelectedIndex = -1;
                this.categoryAutoUpdateComboBox.SelectedIndex = 1;
                this.schedulePanel.Visible = false;
                currentSchedule = null;
                this.scheduleTopLeftLabel.Text = "";
            }
            catch(Exception exc) {
                SWControls.writeToLogFile("resetCategoryInsertRow: " + exc.ToString());
            }
        }

        /// <summary>
        /// Returns null when nothing has focus or the focused item is not a Category.
        /// </summary>
        public Category getFocusedCategory() {
            // FocusedItem can be focused without being selected, so the category used is the one
            // with focus.
            if (categoryListView.FocusedItem != null && categoryListView.FocusedItem is Category) {
                return (Category)categoryListView.FocusedItem;
            }
            return null;
        }

		/// <summary>
		/// Unlinks c from the category list by cid and returns true. It returns false when c is
		/// null, when any site uses its cid, or when an exception is logged. Only sites are
		/// checked; child categories whose parentCID points at c do not stop the delete.
		/// </summary>
		private bool DeleteCategory(Category c) {
            try {
                if (c != null) {
                    Site otherTmp = sites;
                    bool ok = true;
                    while (otherTmp != null) {
                        // A category cannot be deleted while any site still refers to its cid; in
                        // that case the method returns false.
                        if (otherTmp.cid == c.cid) {
                            ok = false;
                        }
                        otherTmp = otherTmp.getNextSite();
                    }
                    if (ok) {
                        Category tmpCats = categories;
                        Category previousCategory = categories;
                        // The loop tests tmpCats.cid before the null check, so the category is
                        // expected to be in the list.
                        while (c.cid != tmpCats.cid && tmpCats != null) {
                            previousCategory = tmpCats;
                            tmpCats = tmpCats.getNextCategory();
                        }
                        // When the match is the head, the head moves on to the next node;
                        // otherwise the previous node is linked past the match.
                        if (tmpCats == categories) {
                            categories = categories.getNextCategory();
                        }
                        else {
                            previousCategory.setNextCategory(tmpCats.getNextCategory());
                        }
                        return true;
                    }
                }
			}
			catch(Exception exc) {
                SWControls.writeToLogFile("HaltControl: DeleteCategory: " + exc.ToString());
			}
            return false;
        }
        #endregion

        #region Site functions
        /// <summary>
        /// SelectedValue is the cid from the bound ComboBoxItem, so new sites can only go into
        /// top-level categories that had not expired at syncTime.
        /// </summary>
        private void addSiteButton_Click(object sender, System.EventArgs e) {
            if(this.chooseCategoryComboBox.SelectedIndex == -1) {
                System.Windows.Forms.MessageBox.Show("Please select one of the categories.");
            }
            else if(this.newSiteTextBox.Text == "") {
                System.Windows.Forms.MessageBox.Show("You must enter site url.");	
            }
            else {
                addSite(this.newSiteTextBox.Text, (long)this.chooseCategoryComboBox.SelectedValue);
                this.populateSitesListView();
                this.resetSiteInsertRow();
            }
        }

        /// <summary>
        /// Nothing is added while the category list is empty. The URL goes through cleanUpUrl
        /// before the Site is built, and the sid is worked out here, so the other overload is told
        /// not to assign one.
        /// </summary>
        private void addSite(string url, long cid) {
            Category tmpCategories = this.categories;
            if (tmpCategories != null) {
                long nextSid = this.getNextSiteId();
                Site site = new Site(SWControls.cleanUpUrl(url), cid, nextSid, null);
                addSite(site, true);
            }
        }

		/// <summary>
		/// Appends s at the tail unless its url is already in the list. When idSpecified is false,
		/// s gets a fresh sid in place of whatever it carried.
		/// </summary>
		private void addSite(Site s, bool idSpecified) {
			if (s != null) {
				if (!idSpecified) {
					s.sid = getNextSiteId();
				}
				if (sites == null) {
                    sites = s;
				}
				else {
					Site tmpSites = sites;
					bool okToAdd = false;
					// A URL that is already present stops the append. The loop stops on the last
					// node, which is compared before the append; a site added to an empty list is
					// not checked at all.
					while (tmpSites.getNextSite() != null) {
						if (tmpSites.url.Equals(s.url)) {
							okToAdd = true;
						}
						tmpSites = tmpSites.getNextSite();	
					}
					if (!okToAdd && !tmpSites.url.Equals(s.url)) {
						tmpSites.setNextSite(s);
					}
				}
			}
		}

		/// <summary>
		/// Site ids are the maximum existing sid plus 1; an empty list gives 1.
		/// </summary>
		private long getNextSiteId() {
			Site sitesTmp = sites;
			long nextSid = 0;
			while (sitesTmp != null) {
				if (sitesTmp.sid > nextSid) {
					nextSid = sitesTmp.sid;
				}
				sitesTmp = sitesTmp.getNextSite();
			}
			// For example, sids 3, 7 and 5 give 8.
			nextSid += 1;
            return nextSid;
		}

        private void deleteSiteButton_Click(object sender, System.EventArgs e) {
            if (currentSite != null) {
                if (currentSite.category != null) {
                    // When the site's category has change set to Never, delete does nothing.
                    // Immediate deletes now. Any other value records a deletion, as an empty
                    // replacement site, that takes effect at the computed time.
                    if (!currentSite.category.change.Equals(Schedule.Never)) {
                        if (currentSite.category.change.Equals(Schedule.Immediate)) {
                            deleteCurrentSite();
                        }
                        else {
                            // The replacement has cid and sid -1 and no url, and it is attached
                            // with the computed change time.
                            DateTime changeOnDataTime = Schedule.getChangeTime(currentSite.category.change, this.syncTime);
                            currentSite.setChangeToSite(new Site("", -1, -1, null), changeOnDataTime);
                            System.Windows.Forms.MessageBox.Show("This change will be applyed on " + changeOnDataTime);	
                        }
                    }
                }
                else {
                    // A site with no resolved category is removed at once.
                    deleteCurrentSite();
                }
            }
            // The insert row is cleared in every case, including when nothing was deleted.
            this.resetSiteInsertRow();
        }

        /// <summary>
        /// Unlinks the node whose sid matches currentSite, then rebuilds the site view from the
        /// list.
        /// </summary>
        private void deleteCurrentSite() {
            Site sitesTmp = sites;
            Site previousSite = sitesTmp;
            // The sid comparison runs before the null check, so currentSite must still be in the
            // list.
            while (sitesTmp.sid != currentSite.sid && sitesTmp != null) {
                previousSite = sitesTmp;
                sitesTmp = sitesTmp.getNextSite();
            }
            if (sitesTmp == sites) {
                sites = sites.getNextSite();
            }
            else {
                previousSite.setNextSite(sitesTmp.getNextSite());
            }
            populateSitesListView();
            // garbage collector
            System.GC.Collect();
        }

        /// <summary>
        /// Selecting a row copies its url and category into the insert row so Change and Delete can
        /// act on it. When the site's cid is not among the chooser items, for example a child or
        /// expired category, the chooser selection is left as it was.
        /// </summary>
        private void sitesListView_SelectedIndexChanged(object sender, System.EventArgs e) {
            if (this.sitesListView.SelectedItems.Count > 0) {
                // Site items are the Site objects themselves, so the cast returns the list node.
                currentSite = (Site)this.sitesListView.SelectedItems[0];
                this.newSiteTextBox.Text = currentSite.url;
				foreach (ComboBoxItem comboItem in this.chooseCategoryComboBox.Items) {
					if(comboItem.id == currentSite.cid) {
						this.chooseCategoryComboBox.SelectedItem = comboItem;
					}
				}
            } 
            else {
                resetSiteInsertRow();
            }
        }

        private void resetSiteInsertRow() {
            this.chooseCategoryComboBox.SelectedIndex = -1;
            // Clearing currentSite ends the edit, so Change and Delete do nothing until another
            // row is selected.
            this.newSiteTextBox.Text = "";
            currentSite = null;
        }

        /// <summary>
        /// Edits the selected site. With change Immediate the url and cid are rewritten on the list
        /// node, with Never nothing happens, and any other value attaches a replacement Site with
        /// the same sid and the computed change time. A site with no resolved category is not
        /// changed here.
        /// </summary>
        private void saveSiteChangesButton_Click(object sender, System.EventArgs e) {
            if (currentSite != null) {
                if (this.chooseCategoryComboBox.SelectedIndex == -1) {
                    System.Windows.Forms.MessageBox.Show("Please select one of the categories.");
                }
                else if (this.newSiteTextBox.Text == "") {
                    System.Windows.Forms.MessageBox.Show("You must enter site url.");
                }
                else if(currentSite.category != null ) {
                    // Sites whose category change is Immediate are edited in place; other values
                    // are queued as a scheduled replacement.
                    if (currentSite.category.change == Schedule.Immediate) {
                        Site sitesTmp = sites;
                        while (sitesTmp.sid != currentSite.sid && sitesTmp != null) {
                            sitesTmp = sitesTmp.getNextSite();
                        }
                        if (sitesTmp != null) {
                            sitesTmp.url = SWControls.cleanUpUrl(this.newSiteTextBox.Text);
                            sitesTmp.cid = (long)this.chooseCategoryComboBox.SelectedValue;	
                            sitesTmp.refreshSubitems();
                            this.populateSitesListView();
                        }
                    }
                    else if (!currentSite.category.change.Equals(Schedule.Never)) {
                        currentSite.setChangeToSite(new Site(SWControls.cleanUpUrl(this.newSiteTextBox.Text), (long)this.chooseCategoryComboBox.SelectedValue, currentSite.sid, null), Schedule.getChangeTime(currentSite.category.change, this.syncTime));
                        System.Windows.Forms.MessageBox.Show("This change will be applyed on " + Schedule.getChangeTime(currentSite.category.change, this.syncTime));
                    }
                }
            }
			this.resetSiteInsertRow();	
        }
        #endregion

        #region CATEGORY AND SITES MENU FUNCTIONS
        /// <summary>
        /// Sends the user data in an upload request; the arguments after the request type are null.
        /// PerformTask is called before ShowDialog, the order every request in this form uses, and
        /// any exception is only logged.
        /// </summary>
        private void sendBlockingRulesToSWMI_Click(object sender, System.EventArgs e) {
            try {
                WebRequestProgressBar progress = new WebRequestProgressBar(WebRequestType.UploadUserData, null,
                                                                            null,null);
                progress.PerformTask();
                progress.ShowDialog();
                progress.Dispose();
            } catch (Exception exc) {
                SWControls.writeToLogFile("HaltControl: sendBlockingRulesToSWMI_Click: " + exc.ToString());
            }
        }

        /// <summary>
        /// The download goes to temp.dat in the install folder and is merged into the in-memory
        /// lists only, so nothing is saved until the user saves.
        /// </summary>
        private void getUserRulesMI_Click(object sender, System.EventArgs e) {
            string file = SWShared.getInstallPathFromRegistryForHalt() + "\\temp.dat";
            try {
                WebRequestProgressBar progress = new WebRequestProgressBar(WebRequestType.DownloadUserData, null,
                                                                            file);
                progress.PerformTask();
                progress.ShowDialog();
                // The temporary download is deleted whether or not the merge ran.
                if (progress.success) {
                    mergeDataFileFromSWServerWithUserData(file);
                }
                if (File.Exists(file)) {
                    File.Delete(file);
                }
                progress.Dispose();
            } catch (Exception exc) {
                SWControls.writeToLogFile("HaltControl: getUserRulesMI_Click: " + exc.ToString());
            }
        }

        private void optionsMenuItem_Click(object sender, System.EventArgs e) {
            HaltOptionsForm optionsForm = new HaltOptionsForm(this);
            optionsForm.ShowDialog();
            optionsForm.Dispose();
        }

        /// <summary>
        /// When this is false the list works as an allow list, so the column and legend wording is
        /// swapped while the grid colours stay the same.
        /// </summary>
        public void updateLabelsForWorkingMode(bool blockOnlySitesInTheList) {
            if (blockOnlySitesInTheList) {
                this.blockColumnHeader.Text = "Block";
                this.blockedLabel.Text = "Blocked - right mouse button, click on day, hour or combination";
                this.notBlockedLabel.Text = "Not Blocked - left mouse button, click on day, hour or combination";
            }
            else {
                this.blockColumnHeader.Text = "Allow";
                this.blockedLabel.Text = "Not Blocked - right mouse button, click on day, hour or combination";
                this.notBlockedLabel.Text = "Blocked - left mouse button, click on day, hour or combination";
            }
        }
        #endregion

        #region Other actions
        /// <summary>
        /// The message is shown for every false result from DeleteCategory, including when no
        /// category has focus.
        /// </summary>
        private void deleteCategoryButton_Click(object sender, System.EventArgs e) {
			Category category = getFocusedCategory();
			if (DeleteCategory(category)) {
        		populateCategoriesListView();
                // garbage collector
                System.GC.Collect();
			}
			else {
				System.Windows.Forms.MessageBox.Show("You can not delete this category because some sites use it");
			}			
        }

        /// <summary>
        /// A start date of DateTime.MinValue and parentCID -1 make this a new top-level category,
        /// never an update to a pending child.
        /// </summary>
        private void addCategoryButton_Click(object sender, System.EventArgs e) {
            long cid = addNewCategory(DateTime.MinValue, -1, this.syncTime, this.categoryNameTextBox.Text, this.categoryDescriptionTextBox.Text, this.categoryBlockComboBox.Text, this.categoryChangeComboBox.Text, this.categoryAutoUpdateComboBox.Text, this.categoryUntilDateTimePicker.Value, currentSchedule, true);
            if (cid != -1) {
                this.populateCategoriesListView();
                this.resetCategoryInsertRow();
            }
        }

        /// <summary>
        /// The form is disposed only when saveData returns true, so a failed save or restart keeps
        /// it open.
        /// </summary>
        private void saveAndCloseButton_Click(object sender, System.EventArgs e) {
            if (saveData()) {
        		Dispose(true);	
            }
        }

        private void stopOrStart_Click(object sender, System.EventArgs e) {
            // The status is checked before acting because the service may have changed state
            // outside this form.
            CheckStatusOfHaltService();
            if (SWControls.getHaltStatus() == ServiceControllerStatus.Running) {
                bool ok = true;
                // Stopping needs the password when one is set; starting never asks for it.
                if (UsernameForm.HaltIsProtectedByPassword()) {
                    string installationPath = SWShared.getInstallPathFromRegistryForHalt();
                    UsernameForm usernameForm = new UsernameForm(installationPath);
                    usernameForm.ShowDialog();
                    ok = usernameForm.isValid();
                }
                if (ok) {
                    SWControls.stopHaltAndHaltMonitor();
                }
            }
            else if (SWControls.getHaltStatus() == ServiceControllerStatus.Stopped) {
                SWControls.startHalt();

            }

            // The status is checked again afterwards so the button text reflects the new service
            // state.
            CheckStatusOfHaltService();
        }

        /// <summary>
        /// Close raises the form's closing events and Dispose then releases it; in-memory edits
        /// that were not saved are dropped.
        /// </summary>
        private void closeButton_Click(object sender, System.EventArgs e) {
            Close();
            Dispose();
        }

        private void faqMenuItem_Click(object sender, System.EventArgs e) {
        	// The help address is opened with the shell's default handler.
        	System.Diagnostics.Process.Start(SWControls.haltWebAddress);
		}

		/// <summary>
		/// The same stop sequence as stopOrStart_Click, with no start branch; the password check
		/// applies when one is set.
		/// </summary>
		private void stopHaltMenuItem_Click(object sender, System.EventArgs e) {
			CheckStatusOfHaltService();

			if(SWControls.getHaltStatus() == ServiceControllerStatus.Running) {
                bool ok = true;
                if (UsernameForm.HaltIsProtectedByPassword()) {
                    string installationPath = SWShared.getInstallPathFromRegistryForHalt();
                    UsernameForm usernameForm = new UsernameForm(installationPath);
                    usernameForm.ShowDialog();
                    ok = usernameForm.isValid();
                }
                if (ok) {
                    SWControls.stopHaltAndHaltMonitor();
                }
            }

            CheckStatusOfHaltService();

		}

		/// <summary>
		/// A service in a pending state matches neither branch and is left alone apart from the
		/// status checks.
		/// </summary>
		private void startHaltMenuItem_Click(object sender, System.EventArgs e) {
            CheckStatusOfHaltService();
			if(SWControls.getHaltStatus() == ServiceControllerStatus.Running) {
				MessageBox.Show("Halt is already running!");	
			}
			else if(SWControls.getHaltStatus() == ServiceControllerStatus.Stopped) {
				SWControls.startHalt();
			}
            CheckStatusOfHaltService();
		}

		/// <summary>
		/// The result of saveData is not used here, and the form stays open either way.
		/// </summary>
		private void saveMenuItem_Click(object sender, System.EventArgs e) {
			saveData();
		}

        private void fileExitMenuItem_Click(object sender, System.EventArgs e) {
            Close();
            Dispose();
        }

        /// <summary>
        /// The first filter passes the form's own lists as out arguments, so they are replaced by
        /// whatever the loader writes rather than merged, and the views are rebuilt only when it
        /// returns true. The second filter adds plain URLs to the existing list instead.
        /// </summary>
        private void fileImportMenuItem_Click(object sender, System.EventArgs e) {
            OpenFileDialog of = new OpenFileDialog();
            of.Filter = SWShared.haltFileFilterExtension + "|" + SWShared.simpleSitesFilterExtension;
            of.CheckFileExists = true;
            of.Multiselect = false;
            of.InitialDirectory = SWShared.getInstallPathFromRegistryForHalt();
            of.ShowDialog();

            // FileNames is empty when the dialog is cancelled, which skips the import.
            if (of.FileNames.Length > 0) {
                // FilterIndex is 1-based: 1 is the Halt data file filter and 2 is the plain site
                // list, matching the order in the Filter string.
                switch (of.FilterIndex) {
                    case 1:
                        {
                            // first files from simple file
                            SWControls.unlockFiles();

                            // The two cid tables are filled by the loader but not used here; only
                            // the sites and categories lists are kept.
                            Hashtable cidTableA = null, cidTableB = null;
                            if (SWControls.loadSitesAndCategoriesData(out cidTableA, out cidTableB, out this.sites, out this.categories, syncTime, of.FileName)) {
                                SWControls.forEachSiteSetCategoryReference(sites, categories);
                                if (sites != null) {
                                    sites.refreshSubitems();	
                                }
                                SWControls.checkCategoriesAndSites(sites, categories, out sites, out categories, syncTime);
                                this.populateSitesListView();
                                this.populateCategoriesListView();
                            }
                            SWControls.lockFiles();
                            break;
                        }

                    case 2:
                        {
                            // then sites from txt file
                            this.loadSitesFromTXTFile(of.FileName);
                            break;
                        }
                    default:
                        break;
                }
            }
        }

        private void aboutMenuItem_Click(object sender, System.EventArgs e) {
            About about = new About();
            about.ShowDialog();
            about.Close();
            about.Dispose();
        }

        /// <summary>
        /// Writes the in-memory lists, unsaved edits included, to the chosen file. Unlike saveData
        /// it does not stop or restart the service.
        /// </summary>
        private void fileExportMenuItem_Click(object sender, System.EventArgs e) {
            SaveFileDialog sf = new SaveFileDialog();
            sf.Filter = SWShared.haltFileFilterExtension;
            sf.InitialDirectory = SWShared.getInstallPathFromRegistryForHalt();
            sf.ShowDialog();

            if (sf.FileNames.Length > 0) {
                SWControls.unlockFiles();
				SWControls.saveSitesAndCategoriesData(sites, categories, sf.FileName);
                SWControls.lockFiles();
            }
        }

        private void clearInsertRowButton_Click(object sender, System.EventArgs e) {
            resetCategoryInsertRow();
        }

        /// <summary>
        /// With no password in use there is nothing to change, so only a message is shown.
        /// </summary>
        private void controlsChangePasswordMenuItem_Click(object sender, System.EventArgs e) {
            if (!UsernameForm.HaltIsProtectedByPassword()) {
                MessageBox.Show("You have chosen not to use password.");
            }
            else {
                ChangePasswordForm cpf = new ChangePasswordForm();
                cpf.ShowDialog();
                cpf.Dispose();
            }
        }

        #endregion

        #region Import/Export function
        /// <summary>
        /// A plain text file holds one URL per line, and every line goes into the single category
        /// picked in the dialog. A URL already in the list is still skipped by addSite.
        /// </summary>
        private void loadSitesFromTXTFile(string filename) {
            try {
                if (categories == null) {
                    MessageBox.Show("You must first add at least one category!");	
                }
                else {
                    ChooseCategoryForm categoryForm = new ChooseCategoryForm(this);
                    categoryForm.ShowDialog();
                    // A categoryID of -1 skips reading the file.
                    if (categoryForm.categoryID != -1) {
                        TextReader tr = new StreamReader(filename);
                        string line = tr.ReadLine();
                        while (line != null) {
                            this.addSite(line, categoryForm.categoryID);
                            line = tr.ReadLine();
                        }
                        tr.Close();
                        this.populateSitesListView();
                        this.resetSiteInsertRow();
                    }
                    categoryForm.Dispose();
                }
            }
            catch(Exception exc) {
                SWControls.writeToLogFile("loadSitesFromTXTFile:" + exc.ToString());
            }
        }

        /// <summary>
        /// Returns true only when the file was written and the service started again. When the
        /// service is neither running nor stopped, for example still pending, the else branch
        /// reports failure without writing. The status is checked before and after, so the button
        /// text follows the result.
        /// </summary>
        private bool saveData() {
            CheckStatusOfHaltService();
            bool ok = true;
			try {
                // The service is stopped before the data file is written and restarted only after
                // a successful save. If it cannot be stopped, the save is not attempted.
                if (SWControls.getHaltStatus() == ServiceControllerStatus.Running && !SWControls.stopHaltAndHaltMonitor()) {
                    MessageBox.Show("Unable to stop Halt now, please try again in few seconds.");
                    ok = false;	
                }
                if (SWControls.getHaltStatus() == ServiceControllerStatus.Stopped) {
                    // lockFiles leaves the data file read-only, which the save can't replace.
                    SWControls.unlockFiles();
                    bool saved = SWControls.saveSitesAndCategoriesData(sites, categories, SWShared.sitesAndCategoriesDataFile);
                    SWControls.lockFiles();
					if (saved) {
						MessageBox.Show("Data saved successfully!");	
                        // ok then reflects the restart, so a successful save followed by a failed
                        // restart still returns false and the form stays open.
                        ok = SWControls.startHalt();
                    }
                    else {
                        MessageBox.Show("Unable to save data now, please try again in few minutes.");
                        ok = false;
                    }
                }
                else {
                    MessageBox.Show("Unable to save data now, please try again in few minutes.");
                    ok = false;
                }
            }
			catch(Exception exc) {
				SWControls.writeToLogFile("Halt Control: " + exc.ToString());
				ok = false;
			}
            CheckStatusOfHaltService();
			return ok;
		}

        /// <summary>
        /// Loads the downloaded file into separate lists and merges them into this form's lists in
        /// memory, then rebuilds both views and clears both insert rows. Nothing happens when the
        /// file does not exist.
        /// </summary>
        private void mergeDataFileFromSWServerWithUserData(string downloadedFile) {
            if (File.Exists(downloadedFile)) {
                Site sitesInComeData = null;
                Category categoriesInComeData = null;
                Hashtable oldHashCategory = null, newHashCategory = null;
                SWControls.loadSitesAndCategoriesData(out oldHashCategory, out newHashCategory, out sitesInComeData, out categoriesInComeData, syncTime, downloadedFile);

                // Each incoming category is re-added with a fresh cid, and its sites are moved to
                // that cid. A site whose URL already exists locally, or whose category is refused
                // (cid -1), is skipped, and its cid is set to -1 so later categories do not pick it
                // up again.
                while (categoriesInComeData != null) {
                    // autoUpdate is turned back into the yes or no string because addNewCategory
                    // takes the combo box form.
                    string auto = categoriesInComeData.autoUpdate ? SWControls.yes : SWControls.no;
                    // parentCID -1 means a top-level category, so an incoming category is never
                    // merged into an existing parent chain.
                    long newCid = this.addNewCategory(categoriesInComeData.getStartDate(), -1, syncTime, categoriesInComeData.name, categoriesInComeData.description, categoriesInComeData.block, categoriesInComeData.change, auto, categoriesInComeData.until, categoriesInComeData.schedule, false);
                    Site tmpData = sitesInComeData;
                    while (tmpData != null) {
                        if (tmpData.cid == categoriesInComeData.cid) {
                            tmpData.cid = newCid;
                            // search if this site already exists
                            Site tmpSite = sites;
                            bool ok = false;
                            while (tmpSite != null) {
                                if (tmpSite.url.Equals(tmpData.url)) {
                                    ok = true;
                                }
                                tmpSite = tmpSite.nextSite;
                            }
                            if (!ok && newCid != -1) {
                                // The new Site is built from the incoming one with nextSite
                                // cleared, so adding it does not link the rest of the incoming
                                // chain into the local list. addSite is told to assign a fresh
                                // sid.
                                Site newSite = new Site();
                                newSite.bannedIPs = tmpData.bannedIPs;
                                newSite.category = tmpData.category;
                                newSite.changeToSite = tmpData.changeToSite;
                                newSite.changeToSiteDate = tmpData.changeToSiteDate;
                                newSite.cid = tmpData.cid;
                                newSite.nextSite = null;
                                newSite.nextSiteSpecified = false;
                                newSite.sid = tmpData.sid;
                                newSite.url = tmpData.url;
                                this.addSite(newSite, false);
                            }
                            tmpData.cid = -1;
                        }
                        tmpData = tmpData.nextSite;
                    }
                    // The incoming category's cid is set to the new cid and DeleteCategory is then
                    // called on it. If no local site uses the new cid, the category just added is
                    // unlinked from the list again.
                    categoriesInComeData.cid = newCid;
                    if (newCid != -1)
                        this.DeleteCategory(categoriesInComeData);
                    categoriesInComeData = categoriesInComeData.getNextCategory();
                }
                this.populateCategoriesListView();
                this.resetCategoryInsertRow();
                this.populateSitesListView();
                this.resetSiteInsertRow();
            }
        }
        #endregion

		#region HaltControlCenterInterface Calls
		private void categoryListView_ItemHover(object sender, HaltControls.SmartListView.ItemHoverEventArgs e) {
			// The tooltip is shown only when the cell text does not fit, and it is set again only
			// when the cell under the cursor changes, to stop flicker.
			if(e.ItemTextInVisible == true) {
				string description  = categoryListView.Items[e.Item].SubItems[e.SubItem].Text;
			
				// Only display a new tooltip if item under 
				// cursor has changed, otherwise it will 
				// keep blinking 
				if (this.m_lastItem != e.Item || 
					this.m_lastSubItem != e.SubItem) 
				{ 
					// Use the tooltip component to show the description 
					// as its simple 
					this.toolTip.SetToolTip( 
						this.categoryListView, 
						WrapWords(description)); 

					// Track changes to the item 
					this.m_lastItem = e.Item; 
					this.m_lastSubItem = e.SubItem; 
				} 
			} 
			else {
				this.toolTip.SetToolTip( 
					this.categoryListView, 
					string.Empty); 
			}
		}
		
		/// <summary>
		/// Line length, in characters, that WrapWords uses for the tooltip text.
		/// </summary>
		private const int m_maxWidth = 15;
		private string WrapWords(string actualText) {
			// Break the description into lines where no line is 
			// more than m_maxWidth characters. 
			// We do this by keep a running count of the characters 
			// and inserting a CR / LF after a word which makes us 
			// go over the limit 
			string[] words = actualText.Split(' '); 
			string processedText = string.Empty; 
			int lineCount = 1; 

			foreach(string word in words) 
			{ 
				// The limit grows with each line break, so it acts on the total text length. With
				// m_maxWidth 15, a break comes before the word that would take the total past 15,
				// then 30, and so on.
				if ( processedText.Length + word.Length > 
					m_maxWidth * lineCount) 
				{ 
					// For example, with the words "alpha beta gamma delta": alpha and beta give "
					// alpha beta", 11 characters; gamma would reach 16, past 15, so it starts a
					// new line, and delta fits under 30. The result after Trim is "alpha beta" and
					// "gamma delta" on two lines.
					processedText += "\n" + word; 
					lineCount++; 
				} 
				else 
				{ 
					processedText += ' ' + word; 
				} 
			} 

			// Each word is added after a leading space, so the first one is trimmed off here.
			return processedText.Trim(); 
		} 
		
		/// <summary>
		/// Asks the remoting interface for the service state. Working and NotWorking pass, and any
		/// other result opens the status dialog; if the user chooses exit there, the controls are
		/// disabled and the form closes. A SocketException is ignored, and the button text is
		/// updated in every case.
		/// </summary>
		private void CheckStatusOfHaltService() {
			try {
				if (haltControlInterface != null) {
					switch (haltControlInterface.GetHaltStatus()) {
						case HaltStatus.NotWorking: {
							break;
						}
						case HaltStatus.Working: {
							break;
						}
						default: {
							HaltStatusForm statusForm = new HaltStatusForm();
							statusForm.ShowDialog();
							if (statusForm.exit) {
								EnableHaltControlCenter(false);
								Close();
							}
							break;
						}
					}
				}
			}
			catch(SocketException) {

			}
			catch (Exception exc) {
				SWControls.writeToLogFile("HaltControl: CheckStatusOfHaltService: " + exc.ToString());
			}
			UpdateStartStopButtonText();
		}

		
		/// <summary>
		/// Reads the state from SWControls, not from the remoting interface. Any state other than
		/// running, stopped or their pending forms leaves the text as it was.
		/// </summary>
		public void UpdateStartStopButtonText() {
			try {
                ServiceControllerStatus ss = SWControls.getHaltStatus();
				// Pending states are grouped with the state they are heading to, so the button
				// offers the opposite action.
				if(ServiceControllerStatus.Running == ss || ServiceControllerStatus.StartPending == ss) {
					this.stopOrStart.Text = "Stop Halt";
				}
                else if (ServiceControllerStatus.Stopped == ss || ServiceControllerStatus.StopPending == ss) {
					this.stopOrStart.Text = "Start Halt";
				}
			}
			catch(Exception exc) {
				SWControls.writeToLogFile("HaltControls:UpdateStartStopButtonText: " + exc.ToString());
			}
		}
		
		/// <summary>
		/// Called with false before the form closes from the status dialog. The Close button, the
		/// Exit item and the Download and Help menus are not touched.
		/// </summary>
		private void EnableHaltControlCenter(bool enable) {
			this.sitesGroupBox.Enabled = enable;
			this.categoryGroupBox.Enabled = enable;
            this.schedulePanel.Enabled = enable;
			this.controlsMenuItem.Enabled = enable;
            this.saveAndCloseButton.Enabled = enable;
			this.saveMenuItem.Enabled = enable;
			this.fileImportMenuItem.Enabled = enable;
			this.fileExportMenuItem.Enabled = enable;
			this.stopOrStart.Enabled = enable;	
		}
		#endregion

		#region HaltControlCenter Create SiteGroup
		/// <summary>
		/// The menu is rebuilt from the XML on disk after the request, whether or not it succeeded.
		/// </summary>
		private void DownloadSiteGroups() {
			try {
                WebRequestProgressBar progress = new WebRequestProgressBar(WebRequestType.DownloadSiteGroups, null,
                                                                            null);
				progress.PerformTask();
				progress.ShowDialog();
				UpdateSiteGroupsMenuItems();
			}
			catch (Exception exc) {
				SWControls.writeToLogFile("HaltControl:DownloadSiteGroups: " + exc.ToString());
			}
		}
		
		/// <summary>
		/// Reads Data\SiteGroups.xml under the install folder and adds one menu per sitegroup
		/// element, with a clickable item for each sitesubgroup that follows it. A sitesubgroup
		/// before any sitegroup is dropped, and when the file is missing the menu is left as it
		/// was.
		/// </summary>
		private void UpdateSiteGroupsMenuItems() {
			TextReader sReader = null;
			XmlTextReader xmlReader = null;
			try {
				string curr_path = SWShared.getInstallPathFromRegistryForHalt();
				string siteGroupsPath = curr_path + "\\Data\\SiteGroups.xml";
				if(File.Exists(siteGroupsPath)) {
					// The menu is rebuilt from scratch each time, keeping only the fixed "Get
					// available rules" item and its separator, so group entries do not pile up.
					downloadMI.MenuItems.Clear();
					downloadMI.MenuItems.Add(updateSiteGroupsMI);
					downloadMI.MenuItems.Add(updateSiteGroupsSeparatorMI);

					sReader = new StreamReader(siteGroupsPath);
					xmlReader = new XmlTextReader(sReader);
					// With no resolver, external entities and DTD references in the downloaded XML
					// are not fetched.
					xmlReader.XmlResolver = null;
					MenuItem miCurrent = null;
					while(xmlReader.Read()) {
						switch(xmlReader.NodeType) {
							case XmlNodeType.Element: {
								// found a sitegroup element
								if(xmlReader.Name.Equals("sitegroup")) {
									// Group items get no link and no click handler; they only hold
									// their subgroup items.
									SitesGroupMenuItem sgmiGroup = new SitesGroupMenuItem(xmlReader.GetAttribute("name"),null, null, null);
									downloadMI.MenuItems.Add(sgmiGroup);
									miCurrent = sgmiGroup;
								}
								// found a sitesubgroup element
								else if(xmlReader.Name.Equals("sitesubgroup")) {
									// we need a valid parent group
									if(miCurrent != null) {
										// The element's name, link and filename attributes are
										// handed to the item, and siteGroupMI_Click later uses its
										// url and filename.
										SitesGroupMenuItem sgmiSubGroup = new SitesGroupMenuItem(xmlReader.GetAttribute("name"), xmlReader.GetAttribute("link"), xmlReader.Value, xmlReader.GetAttribute("filename"));
										sgmiSubGroup.Click += new EventHandler(siteGroupMI_Click);
										miCurrent.MenuItems.Add(sgmiSubGroup);
									}
								}
								break;
							}
							default: {
								break;
							}
						}
					}
				}
			}
			catch (Exception exc) {
				SWControls.writeToLogFile("HaltControl: UpdateSiteGroupsMenuItems: " + exc.ToString());
			}
			finally {
				// Closed also when the downloaded file is malformed, so it is not left locked.
				if (xmlReader != null)
					xmlReader.Close();
				if (sReader != null)
					sReader.Close();
			}
		}
		
		private void updateSiteGroupsMI_Click(object sender, System.EventArgs e) {
			DownloadSiteGroups();
		}
		
		/// <summary>
		/// Downloads the clicked subgroup's data into the Data folder and merges it into the
		/// in-memory lists when the request reports success. An item with a null url does nothing,
		/// and unlike getUserRulesMI_Click the downloaded file is kept.
		/// </summary>
		private void siteGroupMI_Click(object sender, System.EventArgs e) {
			try {
				if(sender != null && sender is SitesGroupMenuItem) {
					SitesGroupMenuItem miSiteGroup = (SitesGroupMenuItem)sender;
					if(miSiteGroup.url != null) {
						// initialize a filename for the download data
						string dataFolder = SWShared.getInstallPathFromRegistryForHalt() + @"\Data\";
						string siteGroupPath = dataFolder + miSiteGroup.filename;
						// The file name comes from the downloaded SiteGroups.xml, so it is checked
						// before anything is written under the data folder.
						if (!IsPathInsideFolder(dataFolder, siteGroupPath)) {
							SWControls.writeToLogFile("HaltControl: siteGroupMI_Click: file name outside data folder: " + miSiteGroup.filename);
							return;
						}
                        WebRequestProgressBar progress = new WebRequestProgressBar(WebRequestType.DownloadDataFromServer,
                                                                                    miSiteGroup.url, siteGroupPath);
						progress.PerformTask();
						progress.ShowDialog();
                        if (progress.success) {
                            mergeDataFileFromSWServerWithUserData(siteGroupPath);							
						}
					}
				}
			}
			catch (Exception exc) {
				SWControls.writeToLogFile("HaltControl: siteGroupMI_Click: " + exc.ToString());
			}
		}

		/// <summary>
		/// For example, a file name of "..\x.dat" resolves beside the Data folder rather than in
		/// it, so the test fails, while "groups\x.dat" resolves inside the folder and passes.
		/// </summary>
		private static bool IsPathInsideFolder(string folder, string path) {
			// Full paths resolve ".." segments first, so a file name that climbs out of the data
			// folder fails the prefix test below.
			string folderFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string pathFull = Path.GetFullPath(path);
			// The length test rejects the folder itself; the trailing separator on folderFull
			// stops a sibling such as "Data2" from matching "Data".
			return pathFull.Length > folderFull.Length && pathFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
		}
		#endregion
	}
}
