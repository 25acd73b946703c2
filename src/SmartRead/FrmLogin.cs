/*
 * Collects the NewsGator user name, password, feed storage folder and location before a sync, and
 * writes them to the settings file and the sync object when the dialog closes with any result but
 * Cancel. The constructor keeps the caller's settings, sync, tree and location list, so clearing
 * the tree or list here also empties the caller's objects. Load fills the fields from settings.
 * The menu handlers set DialogResult, which closes the modal form. FrmLogin_Closing then checks
 * the input, resets sync state when the user changes, saves everything and hands credentials to
 * sync. The caller reads SaveLocations afterwards to learn whether the location list was fetched
 * again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Net;
using System.ComponentModel;

using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
using ZalbeRio.SmartRead.Utils;

namespace ZalbeRio.SmartRead
{
	public class FrmLogin : Form
	{
		private TextBox txtUserName;
		private TextBox txtPassword;
		private Label lblUsername;
		private Label lblPassword;
		private MenuItem mnuDone;
		private MenuItem mnuMenu;
		private CheckBox chkRememberMe;
		private MenuItem mnuStorage;
		private MenuItem mnuOptions;
		private MenuItem mnuExit;
		private ComboBox cboLocations;
		private MenuItem mnuLocations;
		private MainMenu mainMenu;

		/// <summary>
		/// Becomes true only after mnuLocations_Click fetches the list without an exception, so the
		/// caller can tell that the shared list was replaced.
		/// </summary>
		private bool saveLocations = false;
		/// <summary>
		/// Holds the chosen feed folder until FrmLogin_Closing stores it under "FeedStorage".
		/// </summary>
		private string storageLocation = string.Empty;	
		private XmlElement subscriptionList = null;
		private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;
		private Settings settings = null;
		private Sync sync = null;
		private TreeView tree = null;
		private ArrayList locations = null;

		public bool SaveLocations
		{
			set {saveLocations = value;}
			get {return saveLocations;}
		}
		public System.Xml.XmlElement SubscriptionList
		{
			set {subscriptionList = value;}
			get {return subscriptionList;}
		}

		// -------------------------------------------------------------------
		// FrmLogin(Settings, Sync, TreeView, Arraylist)
		// -------------------------------------------------------------------
		public FrmLogin( ref Settings settings, ref Sync sync, ref TreeView tree, ref ArrayList locations, bool initialLogin)
		{
			InitializeComponent();

			this.settings = settings;
			this.sync = sync;
			this.tree = tree;
			this.locations = locations;
			
			// Exit is offered only on a later login; on the first one the user can leave only with
			// OK, which must pass the checks in FrmLogin_Closing.
			if (!initialLogin)
			{
				mnuExit.Enabled = true;
				// The combo box is shown only when a location list already exists; otherwise it
				// stays as the designer left it.
				if (locations.Count > 0)
				{
					cboLocations.Visible = true;
					cboLocations.Items.Clear();
					foreach(ZalbeRio.NewsGatorAPI.com.newsgator.services.location.Location location in locations)
					{
						cboLocations.Items.Add(location);
					}
				}
			}
			else
			{
				mnuExit.Enabled = false;
				cboLocations.Visible = false;
			}
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		// -------------------------------------------------------------------
		// InitializeComponent()
		// -------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuStorage = new System.Windows.Forms.MenuItem();        
			this.mnuOptions = new System.Windows.Forms.MenuItem();
			this.mnuExit = new System.Windows.Forms.MenuItem();
			this.mnuLocations = new System.Windows.Forms.MenuItem();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblUsername = new System.Windows.Forms.Label();
			this.lblPassword = new System.Windows.Forms.Label();
			this.chkRememberMe = new System.Windows.Forms.CheckBox();
			this.cboLocations = new System.Windows.Forms.ComboBox();

			this.mainMenu.MenuItems.Add(this.mnuDone);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			
			// OK menu
			this.mnuDone.Text = "OK";
			this.mnuDone.Click +=new EventHandler(mnuDone_Click);
				
			// menu menu
			this.mnuMenu.MenuItems.Add(this.mnuStorage);
			this.mnuMenu.MenuItems.Add(this.mnuOptions);
			this.mnuMenu.MenuItems.Add(this.mnuExit);
			this.mnuMenu.MenuItems.Add(this.mnuLocations);
			this.mnuMenu.Text = "Menu";
			this.mnuStorage.Text = "Storage Location";
			this.mnuStorage.Click +=new EventHandler(mnuStorage_Click);
			this.mnuOptions.Text = "Options";
			this.mnuOptions.Click +=new EventHandler(mnuOptions_Click);
			this.mnuExit.Text = "Exit";
			this.mnuExit.Click +=new EventHandler(mnuExit_Click);
			this.mnuLocations.Text = "Update Locations";
			this.mnuLocations.Click +=new EventHandler(mnuLocations_Click);

			// username textbox
			this.txtUserName.Location = new System.Drawing.Point(0, 22);
			this.txtUserName.Size = new System.Drawing.Size(176, 24);

			// password textbox
			this.txtPassword.Location = new System.Drawing.Point(0, 75);
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size(176, 24);

			// username label
			this.lblUsername.Location = new System.Drawing.Point(0, 0);
			this.lblUsername.Size = new System.Drawing.Size(152, 22);
			this.lblUsername.Text = "Username:";

			// password label
			this.lblPassword.Location = new System.Drawing.Point(0, 53);
			this.lblPassword.Size = new System.Drawing.Size(152, 22);
			this.lblPassword.Text = "Password:";

			// remember me checkbox
			this.chkRememberMe.Location = new System.Drawing.Point(0, 101);
			this.chkRememberMe.Size = new System.Drawing.Size(152, 22);
			this.chkRememberMe.Text = "Remember Me";

			// locations
			this.cboLocations.DisplayMember = "name";
			this.cboLocations.Location = new System.Drawing.Point(0, 138);
			this.cboLocations.Size = new System.Drawing.Size(176, 24);
			this.cboLocations.ValueMember = "id";

			// login form
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(txtUserName);
			this.Controls.Add(txtPassword);
			this.Controls.Add(chkRememberMe);
			this.Controls.Add(lblUsername);
			this.Controls.Add(lblPassword);
			this.Controls.Add(cboLocations);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
			this.Resize +=new EventHandler(FrmLogin_Resize);
			this.Closing +=new System.ComponentModel.CancelEventHandler(FrmLogin_Closing);
			this.Load +=new EventHandler(FrmLogin_Load);
		}
		#endregion

		// -----------------------------------------------------------------------
		// FrmLogin_Load(sender, e)
		// -----------------------------------------------------------------------
		private void FrmLogin_Load(object sender, EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				currentOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width >
					Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}

				txtUserName.Text = settings.GetSetting("UserName", "<NewsGator Username>");
				txtPassword.Text = settings.GetSetting("Password", "");
				// When the placeholder is shown it is selected, so the first key typed replaces
				// it; with a saved name the caret goes straight to the password.
				if (txtUserName.Text == "<NewsGator Username>")
				{
					txtUserName.Focus();
					txtUserName.SelectAll();
				}
				else
				{
					txtPassword.Focus();
				}

				chkRememberMe.Checked = true;
				// Only a stored value of "false", in any letter case, clears the box; a missing or
				// other value leaves it checked.
				if (settings.GetSetting("RememberMe", "true").ToUpper() == "FALSE")
				{
					chkRememberMe.Checked = false;
				}

				if ((cboLocations.Visible == true) &&
					(cboLocations.Items.Count > 0))
				{
					// Setting Text selects the item whose display name matches the saved location,
					// which needs the items added in the constructor.
					cboLocations.Text = settings.GetSetting("NewsGatorLocation", "NewsGator Web Edition");
				}

				// With no saved folder the default is the directory of the running assembly's
				// module.
				storageLocation = settings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));

				SizeForm();
			}
			catch (Exception)
			{
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		// -----------------------------------------------------------------------
		// FrmLogin_Resize(sender, e)
		// -----------------------------------------------------------------------
		private void FrmLogin_Resize(object sender, EventArgs e)
		{
			try
			{
				// The orientation comes from the screen bounds, not the form size, and the layout
				// runs again only when it flips, not on every resize.
				Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width >
					Screen.PrimaryScreen.Bounds.Height)
				{
					newOrientation = Globals.ScreenOrientation.Landscape;
				}

				if (newOrientation != currentOrientation)
				{
					currentOrientation = newOrientation;
					SizeForm();
				}
			}
			catch (Exception)
			{
			}
		}

		// -----------------------------------------------------------------------
		// FrmLogin_Closing(sender, e)
		// -----------------------------------------------------------------------
		private void FrmLogin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			string message = string.Empty;
			// Exit sets Cancel, so leaving that way skips every check and saves nothing.
			if (this.DialogResult != DialogResult.Cancel)
			{
				try
				{
					if ((txtPassword.Text.Length == 0) ||
						(txtUserName.Text.Length == 0))
					{
						message = "Please enter a user name and password";
						MessageBox.Show(message, "NewsGator Mobile Credentials", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
						if (txtPassword.Text.Length == 0)
						{
							txtPassword.Focus();
						}
						else if (txtUserName.Text.Length == 0)
						{
							txtUserName.Focus();
						}
						e.Cancel = true;
					}
					else
					{
						if (txtUserName.Text.Trim() != settings.GetSetting("UserName", "<NewsGator Username>"))
						{
							sync.SyncToken = string.Empty;
							tree.Nodes.Clear();
							locations.Clear();
						}

						// With no fetched list, one entry with id 0 and the saved location name is
						// added, so the combo box and sync.Location still get a name.
						if (locations.Count == 0)
						{
							Location location = new Location();
							location.name = settings.GetSetting("NewsGatorLocation", "NewsGator Web Edition");
							location.id = 0;
							locations.Add(location);

							cboLocations.Items.Clear();
							foreach(Location loc in locations)
							{
								cboLocations.Items.Add(loc);
							}
							cboLocations.SelectedIndex = 0;
						}

						settings.SetSetting("UserName", txtUserName.Text.Trim());
						// With Remember Me cleared an empty password is stored, and GetSetting
						// gives the "" default back on the next load.
						settings.SetSetting("Password", chkRememberMe.Checked ? txtPassword.Text.Trim() : "");
						if (chkRememberMe.Checked)
						{
							settings.SetSetting("RememberMe", "true");
						}
						else
						{
							settings.SetSetting("RememberMe", "false");
						}
						settings.SetSetting("FeedStorage", storageLocation);
						settings.SetSetting("NewsGatorLocation", cboLocations.Text);
						// The whole settings file is rewritten here, which also persists the
						// options and folder changed through the menu.
						settings.UpdateFile();

						sync.Credentials = new System.Net.NetworkCredential(txtUserName.Text.Trim(), txtPassword.Text.Trim());
						sync.Location = cboLocations.Text;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("The sign-in could not be saved: " + ex.Message, "NewsGator Mobile Credentials", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
					// Cancelling the close keeps the form open so the user can try again.
					e.Cancel = true;
				}
			}
		}

		// -----------------------------------------------------------------------
		// SizeForm()
		// -----------------------------------------------------------------------
		private void SizeForm()
		{
			foreach (Control control in this.Controls)
			{
				if (control is Label || control is TextBox ||
					control is CheckBox || control is ComboBox)
				{
					// Each listed control keeps equal margins on both sides: with a 240-pixel
					// client width and Left 0 it becomes 240 wide.
					control.Width = this.ClientSize.Width - (control.Left * 2);
				}
			}
		}

		// -----------------------------------------------------------------------
		// GetLocations()
		// -----------------------------------------------------------------------
		private void GetLocations(ref ArrayList locations)
		{
			// Results are appended to the given list, which is not cleared here;
			// mnuLocations_Click clears it first, and errors pass to that caller.
			try 
			{
				Location[] locs = sync.GetLocations();
				foreach(Location loc in locs)
				{
					locations.Add(loc);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		
		// -----------------------------------------------------------------------
		// Event handlers
		// -----------------------------------------------------------------------
		private void mnuStorage_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			FrmDirectoryPicker frmDirPicker = new FrmDirectoryPicker(this, storageLocation);
			// The folder changes only when the picker returns OK, and it reaches the settings file
			// only when this form later closes without Cancel.
			if (frmDirPicker.ShowDialog() == DialogResult.OK)
			{
				storageLocation = frmDirPicker.Directory;
			}
		}

		private void mnuOptions_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			bool launchExternalBrowser = false;
			bool maximumPostsPerFeedEnabled = false;
			bool sortPostsDescendingDate = false;
			// Each option defaults to true when unset; a stored value counts as true only if it
			// reads "true" in any case.
			if (settings.GetSetting("LaunchExternalBrowser", "true").ToUpper() == "TRUE")
			{
				launchExternalBrowser = true;
			}
			if (settings.GetSetting("MaximumPostsPerFeedEnabled", "true").ToUpper() == "TRUE")
			{
				maximumPostsPerFeedEnabled = true;
			}
			if (settings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE")
			{
				sortPostsDescendingDate = true;
			}
			FrmSettings frmSettings = new FrmSettings(launchExternalBrowser, maximumPostsPerFeedEnabled, sortPostsDescendingDate);
			if (frmSettings.ShowDialog() == DialogResult.OK)
			{
				// bool.ToString() writes "True" or "False", which the upper-case comparisons above
				// read back correctly.
				settings.SetSetting("LaunchExternalBrowser", frmSettings.LaunchExternalBrowser.ToString());
				settings.SetSetting("MaximumPostsPerFeedEnabled", frmSettings.MaximumPostsPerFeedEnabled.ToString());
				settings.SetSetting("SortPostsDescendingDate", frmSettings.SortPostsDescendingDate.ToString());
			}
		}

		private void mnuExit_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void mnuDone_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}

		private void mnuLocations_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// The shared list is emptied before fetching, so after a failed fetch it may stay
				// empty or hold only part of the results.
				locations.Clear();
				GetLocations(ref locations);
				if (locations.Count > 0)
				{
					cboLocations.Items.Clear();
					foreach(ZalbeRio.NewsGatorAPI.com.newsgator.services.location.Location loc in locations)
					{
						cboLocations.Items.Add(loc);
					}
					// The saved location is selected again by name after the items are rebuilt.
					cboLocations.Text = settings.GetSetting("NewsGatorLocation", "NewsGator Web Edition");
				}
				saveLocations = true;						
			}
			catch (Exception)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("The locations could not be updated from NewsGator Online.", "Update Locations", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
	}
}
