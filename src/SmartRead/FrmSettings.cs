/*
 * Edits three boolean settings through check boxes. The constructor stores the incoming values,
 * Load copies them into the boxes and shows the assembly version, and Closing copies the box
 * states back into the fields behind the properties. Layout is redone when the screen switches
 * between portrait and landscape: controls are stretched to the form's width and the version label
 * is pinned near the bottom.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Serialization;
using ZalbeRio.SmartRead.Utils;
using ZalbeRio.SmartRead;

namespace ZalbeRio.SmartRead
{
	public class FrmSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuDone;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.CheckBox chkLaunchExternalBrowser;
		private System.Windows.Forms.CheckBox chkMaxPostsPerFeed;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.CheckBox chkPostsDescending;

	    /// <summary>
	    /// Compared with the screen's shape on each resize, so SizeForm runs only on an actual
	    /// orientation change.
	    /// </summary>
	    private Utils.Globals.ScreenOrientation currentOrientation = Utils.Globals.ScreenOrientation.Portrait;
		private bool launchExternalBrowser;
		public bool LaunchExternalBrowser
		{
			get	{ return launchExternalBrowser; }
			set { launchExternalBrowser = value; }
		}

		private bool maximumPostsPerFeedEnabled;
		public bool MaximumPostsPerFeedEnabled
		{
			get	{ return maximumPostsPerFeedEnabled; }
			set { maximumPostsPerFeedEnabled = value; }
		}

		private bool sortPostsDescendingDate;
		public bool SortPostsDescendingDate
		{
			get { return sortPostsDescendingDate; }
			set { sortPostsDescendingDate = value; }
		}

		#region Constructor and Destructor
		public FrmSettings(bool launchExternalBrowser, bool maximumPostsPerFeedEnabled, bool sortPostsDescendingDate)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Kept in fields until Load, which pushes them into the check boxes and replaces the
			// designer's checked defaults.
			this.launchExternalBrowser	 = launchExternalBrowser;
			this.maximumPostsPerFeedEnabled = maximumPostsPerFeedEnabled;
			this.sortPostsDescendingDate = sortPostsDescendingDate;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent() {
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			this.chkLaunchExternalBrowser = new System.Windows.Forms.CheckBox();
			this.chkMaxPostsPerFeed = new System.Windows.Forms.CheckBox();
			this.lblVersion = new System.Windows.Forms.Label();
			this.chkPostsDescending = new System.Windows.Forms.CheckBox();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuDone);
			this.mainMenu.MenuItems.Add(this.mnuCancel);
			// 
			// mnuDone
			// 
			this.mnuDone.Text = "Done";
			this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// chkLaunchExternalBrowser
			// 
			this.chkLaunchExternalBrowser.Checked = true;
			this.chkLaunchExternalBrowser.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkLaunchExternalBrowser.Location = new System.Drawing.Point(0, 4);
			this.chkLaunchExternalBrowser.Size = new System.Drawing.Size(176, 20);
			this.chkLaunchExternalBrowser.Text = "Launch external browser";
			// 
			// chkMaxPostsPerFeed
			// 
			this.chkMaxPostsPerFeed.Checked = true;
			this.chkMaxPostsPerFeed.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkMaxPostsPerFeed.Location = new System.Drawing.Point(0, 30);
			this.chkMaxPostsPerFeed.Size = new System.Drawing.Size(176, 22);
			this.chkMaxPostsPerFeed.Text = "Max 50 posts per feed";
			// 
			// lblVersion
			// 
			this.lblVersion.ForeColor = System.Drawing.SystemColors.Highlight;
			this.lblVersion.Location = new System.Drawing.Point(0, 83);
			this.lblVersion.Size = new System.Drawing.Size(176, 22);
			this.lblVersion.Text = "<version>";
			this.lblVersion.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// chkPostsDescending
			// 
			this.chkPostsDescending.Checked = true;
			this.chkPostsDescending.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkPostsDescending.Location = new System.Drawing.Point(0, 58);
			this.chkPostsDescending.Size = new System.Drawing.Size(176, 22);
			this.chkPostsDescending.Text = "Sort posts descending";
			// 
			// FrmSettings
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.chkLaunchExternalBrowser);
			this.Controls.Add(this.chkMaxPostsPerFeed);
			this.Controls.Add(this.chkPostsDescending);
			this.Controls.Add(this.lblVersion);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
			this.Resize += new System.EventHandler(this.FrmSettings_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmSettings_Closing);
			this.GotFocus += new System.EventHandler(this.FrmSettings_GotFocus);
			this.Load += new System.EventHandler(this.FrmSettings_Load);

		}
		#endregion

		private void mnuDone_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void FrmSettings_Load(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				SizeForm();

				this.chkLaunchExternalBrowser.Checked = this.launchExternalBrowser;
				this.chkMaxPostsPerFeed.Checked = this.maximumPostsPerFeedEnabled;
				this.chkPostsDescending.Checked = this.sortPostsDescendingDate;

				System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
				this.lblVersion.Text = "Version " + version.Major + "." + version.Minor + "." + version.Build;
			}
			catch(System.Exception)
			{
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void FrmSettings_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs for both Done and Cancel, so the properties always mirror the boxes. Callers
			// must check DialogResult before using them.
			this.launchExternalBrowser = this.chkLaunchExternalBrowser.Checked;
			this.maximumPostsPerFeedEnabled = this.chkMaxPostsPerFeed.Checked;
			this.sortPostsDescendingDate = this.chkPostsDescending.Checked;
		}

		private void FrmSettings_Resize(object sender, System.EventArgs e)
		{
			try
			{
				Utils.Globals.ScreenOrientation newOrientation = Utils.Globals.ScreenOrientation.Portrait;
				if(Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					newOrientation = Utils.Globals.ScreenOrientation.Landscape;
				}

				if(newOrientation != this.currentOrientation)
				{
					this.currentOrientation = newOrientation;
					SizeForm();
				}
			}
			catch(System.Exception) {}
		}

		private void FrmSettings_GotFocus(object sender, System.EventArgs e)
		{
			if(this.chkLaunchExternalBrowser != null)
			{
				// Whenever the form gains focus, focus moves to the first check box.
				this.chkLaunchExternalBrowser.Focus();
			}
		}

		private void SizeForm()
		{
			foreach(System.Windows.Forms.Control c in this.Controls)
			{
				if(c is Label || c is TextBox || c is CheckBox || c is ComboBox)
				{
					// Leaves equal margins on both sides, e.g. client width 240 with Left 4 gives
					// a width of 232.
					c.Width = this.ClientSize.Width - (c.Left * 2);
				}
			}
			// Pins the label 4 pixels above the bottom edge, e.g. client height 180 and label
			// height 22 gives Top 154.
			this.lblVersion.Top = this.ClientSize.Height - lblVersion.Height - 4;
		}
	}
}
