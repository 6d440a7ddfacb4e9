/*
 * A "please wait" dialog that runs one server or time request off the UI thread and closes itself
 * when the request ends. A constructor stores the request type and its inputs, and PerformTask
 * picks the matching worker method, sets the caption and starts the worker through the delegate's
 * BeginInvoke. Each worker records its outcome in the public success field, and the time request
 * also records syncTime. OnRequestDone sets requestDone on the pool thread, and a 100 ms WinForms
 * timer started in OnShown polls that flag and closes the form on its own thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using SWSharedLib;
using SWPlusCommon;

namespace HaltControls
{
    public class WebRequestProgressBar : System.Windows.Forms.Form
    {
        /// <summary>
        /// Raised only by DownloadSiteGroups, after the file is saved, on the worker thread rather
        /// than the UI thread.
        /// </summary>
        public event OnDownloadedSiteGroupsDelegate OnDownloadedSiteGroups;

        #region Private Variables
        private System.Windows.Forms.Button cancelButton;
        /// <summary>
        /// The parameterless constructor keeps this default, so that dialog runs the time request.
        /// </summary>
        private WebRequestType webRequestType = WebRequestType.GetTimeFromInternet;
        private string url = null;
        private string fileToSaveDataTo = null;
        /// <summary>
        /// Stays empty unless the authentication constructor sets it, and the register, verify and
        /// update workers pass it on unchanged.
        /// </summary>
        private string email = "";
        private string username = "";
        private string password = "";
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Every constructor creates the bar in code at (5, 10), and Dispose stops it before
        /// disposing it.
        /// </summary>
        private SWProgressBar progressBar = null;
        /// <summary>
        /// False until a worker sets it, and a caught exception leaves it false. The value is
        /// written on a background thread.
        /// </summary>
        public bool success = false;
        /// <summary>
        /// Starts at the construction time and is replaced by the fetched time, or by the local
        /// clock when the fetch times out.
        /// </summary>
        public DateTime syncTime = DateTime.Now;
        private delegate void MakeRequestHandler();
        /// <summary>
        /// PerformTask sets this, and OnRequestDone needs the same instance to call EndInvoke on
        /// the async result.
        /// </summary>
        private MakeRequestHandler makeRequestHandler = null;
        /// <summary>
        /// Volatile because the pool thread writes it and the timer tick reads it on the UI thread.
        /// </summary>
        private volatile bool requestDone = false;
        /// <summary>
        /// Created only in OnShown, so it stays null for a form that is never shown, which Dispose
        /// checks.
        /// </summary>
        private System.Windows.Forms.Timer closeTimer = null;
        #endregion

        #region Public Delegates
        public delegate void OnDownloadedSiteGroupsDelegate();
        #endregion
        
        public WebRequestProgressBar()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            progressBar = new SWProgressBar();
            progressBar.Top = 10;
            progressBar.Left = 5;
            this.Controls.Add(progressBar);
        }

        /// <summary>
        /// For the downloads: the data-file download uses url and the target path, and
        /// DownloadUserData uses only the path.
        /// </summary>
        public WebRequestProgressBar(WebRequestType webRequestType, string url, string fileToSaveDataTo)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.fileToSaveDataTo = fileToSaveDataTo;
            this.url = url;
            this.webRequestType = webRequestType;

            progressBar = new SWProgressBar();
            progressBar.Top = 10;
            progressBar.Left = 5;
            this.Controls.Add(progressBar);
        }

        /// <summary>
        /// Constructor for user authentication
        /// </summary>
        public WebRequestProgressBar(WebRequestType webRequestType, string email, string username, string password)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.email = email;
            this.username = username;
            this.password = password;
            this.webRequestType = webRequestType;

            progressBar = new SWProgressBar();
            progressBar.Top = 10;
            progressBar.Left = 5;
            this.Controls.Add(progressBar);
        }

        #region Dispose method
        /// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // The controls are released only on an explicit Dispose, never from the finalizer.
            if (disposing && closeTimer != null)
                closeTimer.Dispose();
            // The bar is stopped before it is disposed, and the field is cleared so a second
            // Dispose call skips it.
            if (disposing && progressBar != null)
            {
                progressBar.stop();
                progressBar.Dispose();
                progressBar = null;
            }
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(WebRequestProgressBar));
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(160, 48);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // WebRequestProgressBar
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(394, 79);
            this.ControlBox = false;
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "WebRequestProgressBar";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Please wait";
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Starts the web request selected by the request type on a background delegate.
        /// The form closes itself when the request has finished.
        /// </summary>
        public void PerformTask()
        {
            // Every WebRequestType value has a case here, because the handler must be set before
            // BeginInvoke below.
            switch (webRequestType)
            {
                case WebRequestType.DownloadDataFromServer:
                    {
                        this.Text = "Please wait while downloading data from SW server";
                        makeRequestHandler = new MakeRequestHandler(downloadSitesAndCategoriesDataFileFromServer);
                        break;
                    }
                case WebRequestType.GetTimeFromInternet:
                    {
                        this.Text = "Please wait while trying to get correct time from internet server";
                        makeRequestHandler = new MakeRequestHandler(getTimeFromInternetServer);
                        break;
                    }
                case WebRequestType.DownloadSiteGroups:
                    {
                        this.Text = "Please wait while downloading data from server";
                        makeRequestHandler = new MakeRequestHandler(DownloadSiteGroups);
                        break;
                    }
                case WebRequestType.DownloadUserData:
                    {
                        this.Text = "Please wait while downloading user data from server";
                        makeRequestHandler = new MakeRequestHandler(DownloadUserData);
                        break;
                    }
                case WebRequestType.UploadUserData:
                    {
                        this.Text = "Please wait while uploading user data to server";
                        makeRequestHandler = new MakeRequestHandler(UploadUserData);
                        break;
                    }
                case WebRequestType.RegisterUser:
                    {
                        this.Text = "Please wait while registering your details on server";
                        makeRequestHandler = new MakeRequestHandler(RegisterUser);
                        break;
                    }
                case WebRequestType.VerifyUser:
                    {
                        this.Text = "Please wait while verifing your details on server";
                        makeRequestHandler = new MakeRequestHandler(VerifyUser);
                        break;
                    }
                case WebRequestType.UpdateUserDetails:
                    {
                        this.Text = "Please wait while updating details on server";
                        makeRequestHandler = new MakeRequestHandler(UpdateDetailsOnServer);
                        break;
                    }
            }
            // BeginInvoke runs the chosen worker on a pool thread and returns at once. When the
            // worker returns, OnRequestDone runs on that same pool thread.
            AsyncCallback makeRequestComplete = new AsyncCallback(OnRequestDone);
            makeRequestHandler.BeginInvoke(makeRequestComplete, null);
        }

        /// <summary>
        /// This method downloads sites and categories data from server
        /// </summary>
        public void downloadSitesAndCategoriesDataFileFromServer()
        {
            try
            {                
                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile(this.url, this.fileToSaveDataTo);                                
                // Reached only if DownloadFile returns without throwing. Any failure is logged,
                // and success stays false.
                this.success = true;
            }
            catch (Exception exc)
            {
                SWControls.writeToLogFile("downloadSitesAndCategoriesDataFileFromServer: " + exc.ToString());
            }
        }

        public void getTimeFromInternetServer()
        {
            Thread t = null;
            try
            {
                // A separate background thread does the fetch, so the wait can be capped at
                // GET_TIME_TIMEOUT, and the thread does not keep the process alive.
                t = new Thread(new ThreadStart(callGetTimeMethod));
                t.IsBackground = true;
                t.Start();
                if (t.Join(SWControls.GET_TIME_TIMEOUT) == false)
                {
                    // The late worker is stopped and waited for first, so its write can't land
                    // after the local time.
                    t.Abort();
                    t.Join();
                    this.syncTime = DateTime.Now;
                    t = null;
                }
                // Set on both the on-time path and the timeout path. If the fetch itself fails,
                // callGetTimeMethod logs the error, syncTime keeps its construction value, and
                // success is still true.
                success = true;
            }
            catch (ThreadAbortException)
            {
                // If this pool thread is aborted, the helper is aborted too. After a timeout, t is
                // already null, so this step is skipped.
                if (t != null)
                    t.Abort();
            }
            catch (Exception exc)
            {
                SWControls.writeToLogFile("saveFileOnServer: " + exc.ToString());
            }
        }

        private void callGetTimeMethod()
        {
            try
            {
                // Only a completed call overwrites syncTime. An abort is swallowed without
                // logging, and any other error is logged.
                this.syncTime = SWShared.getTimeFromInternet();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                SWControls.writeToLogFile("callGetTimeMethod:" + exc.ToString());
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // The timer starts only once the form is shown, and its ticks run on the form's
            // thread, so Close is called there. A finished request can take up to about 100 ms to
            // close the dialog.
            closeTimer = new System.Windows.Forms.Timer();
            closeTimer.Interval = 100;
            closeTimer.Tick += new EventHandler(closeTimer_Tick);
            closeTimer.Start();
        }

        private void closeTimer_Tick(object sender, EventArgs e)
        {
            if (requestDone)
            {
                // Stopped first so that no further tick calls Close again.
                closeTimer.Stop();
                this.Close();
            }
        }

        #region Events for cancel and OnDownloadComplete
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            // Closes only the dialog. The background request keeps running and may still set
            // success, syncTime and requestDone afterwards.
            this.Close();
        }

        private void OnRequestDone(IAsyncResult iar)
        {
            try
            {
                // EndInvoke completes the async call and rethrows any exception the worker let
                // escape, such as one from the SWPlusServer calls, which have no handler of their
                // own. That exception lands in the catch below.
                if (makeRequestHandler != null)
                    makeRequestHandler.EndInvoke(iar);
                // The dialog's own timer closes it, on its thread, also when the request ended
                // before the dialog was shown.
                requestDone = true;
            }
            catch (Exception exc)
            {
                SWControls.writeToLogFile("cancelButton:WebRequestProgressBar:" + exc.ToString());
            }
        }
        #endregion

        /// <summary>
        /// This function download the site groups data.
        /// This function overwrites any SiteGroups.xml file that exists.
        /// </summary>
        private void DownloadSiteGroups()
        {
            try
            {
                // The target path is the install path read from the registry, plus
                // \Data\SiteGroups.xml.
                string fileToSaveTo = SWShared.getInstallPathFromRegistryForHalt() + "\\Data\\SiteGroups.xml";
                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile("http://www.sitefilter.example/Halt/Data/SiteGroups.xml", fileToSaveTo);
                success = true;
                // Fires only after a successful download, so handlers can read the new file.
                if (OnDownloadedSiteGroups != null)
                    OnDownloadedSiteGroups();
            }
            catch (Exception e)
            {
                SWControls.writeToLogFile("HaltControl:DownloadSiteGroups: " + e.ToString());
            }
        }

        private void DownloadUserData()
        {
            // Each SWPlusServer worker sets success to the returned value, and exceptions reach
            // OnRequestDone.
            success = SWPlusServer.DownloadUserDataFile(fileToSaveDataTo);
        }

        private void UploadUserData()
        {
            success = SWPlusServer.UploadUserDataFile();
        }

        private void RegisterUser()
        {
            success = SWPlusServer.RegisterHaltUser(username, password, email);
        }

        private void VerifyUser()
        {
            // Argument order differs per call: register takes username, password, email; verify
            // takes email, password; update takes email, username, password.
            success = SWPlusServer.ValidateHaltUser(email, password);
        }

        private void UpdateDetailsOnServer()
        {
            success = SWPlusServer.UpdateDetailsForHaltUser(email, username, password);
        }
        
    }
}
