using System;
using System.IO;
using System.Drawing;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

using OpenNETCF.Windows.Forms;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.SmartRead.Utils;

namespace ZalbeRio.SmartRead
{
	/// <summary>
	/// Main form. It lists the feed files kept in the storage folder and opens the selected one.
	/// Nothing loads until the login dialog returns OK.
	/// </summary>
	public class FrmHome : Form
	{
		private TreeView treFeeds;
		private MenuItem mnuOpen;
		private MenuItem mnuLogin;
		private MainMenu mainMenu;

		private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;
		private Sync sync = new Sync();
		private ArrayList locations = new ArrayList();

		public Settings MySettings = new Settings();
		public Globals MyGlobals = new Globals(4);

		// a feed of the home list: its file, its NewsGator id and title, and its unread posts
		private class FeedNode : TreeNode
		{
			public string FeedFile;
			public int FeedId;
			public string Title;
			public int UnreadCount;

			public void SetText()
			{
				Text = Title + " (" + UnreadCount + ")";
			}
		}

		static void Main()
		{
			ApplicationEx.Run(new FrmHome());
		}

		public FrmHome()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.mainMenu = new MainMenu();
			this.mnuOpen = new MenuItem();
			this.mnuLogin = new MenuItem();
			this.treFeeds = new TreeView();

			this.mainMenu.MenuItems.Add(this.mnuOpen);
			this.mainMenu.MenuItems.Add(this.mnuLogin);

			this.mnuOpen.Text = "Open";
			this.mnuOpen.Click += new EventHandler(this.mnuOpen_Click);
			this.mnuLogin.Text = "Login";
			this.mnuLogin.Click += new EventHandler(this.mnuLogin_Click);

			this.treFeeds.Location = new Point(0, 0);
			this.treFeeds.Size = new Size(176, 180);
			this.treFeeds.KeyDown += new KeyEventHandler(this.treFeeds_KeyDown);

			this.ClientSize = new Size(176, 180);
			this.Controls.Add(this.treFeeds);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
			this.Resize += new EventHandler(this.FrmHome_Resize);
			this.Load += new EventHandler(this.FrmHome_Load);
		}

		#endregion

		#region Event Handlers

		private void FrmHome_Load(object sender, EventArgs e)
		{
			FrmSplashScreen splash = new FrmSplashScreen();
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				splash.StatusString = "Loading settings...";
				splash.Show();
				MySettings.Fetch();
				splash.KillMe(this, EventArgs.Empty);

				// Any value other than "false", in any case, keeps the password. A missing value
				// keeps it too. The password is blanked here, before the login dialog reads it, so
				// that dialog opens with an empty password box.
				if (MySettings.GetSetting("RememberMe", "true").ToUpper() == "FALSE")
				{
					MySettings.SetSetting("Password", "");
				}

				// The starting orientation is recorded so that Resize only lays the form out again
				// when the orientation really changes.
				currentOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}
				SizeForm();
			}
			catch (OutOfMemoryException)
			{
				string body = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

			// This runs even after the low-memory catch above, so the login dialog still appears.
			if (Login(true))
			{
				LoadFeeds();
			}
			else
			{
				// the form is still being made: it closes, and the program ends, right after
				BeginInvoke(new MethodInvoker(Close));
			}
		}

		private void FrmHome_Resize(object sender, EventArgs e)
		{
			try
			{
				Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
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

		private void treFeeds_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
			{
				OpenFeed();
			}
		}

		private void mnuOpen_Click(object sender, EventArgs e)
		{
			OpenFeed();
		}

		private void mnuLogin_Click(object sender, EventArgs e)
		{
			if (Login(false))
			{
				LoadFeeds();
			}
		}

		#endregion

		#region Private Methods

		private bool Login(bool initialLogin)
		{
			// The login form works on these same objects. When the user name changes, it clears
			// the tree and the locations and resets the sync token.
			using (FrmLogin frmLogin = new FrmLogin(ref MySettings, ref sync, ref treFeeds, ref locations, initialLogin))
			{
				return (frmLogin.ShowDialog() == DialogResult.OK);
			}
		}

		// fills the home list with the feed files of the storage folder
		private void LoadFeeds()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				treFeeds.Nodes.Clear();

				// With no stored folder, this uses the folder of the running executable. The login
				// form uses the same default.
				string storage = MySettings.GetSetting("FeedStorage", Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName));
				foreach (string file in Directory.GetFiles(storage, "*.xml"))
				{
					if (Path.GetFileName(file).StartsWith("AppConfig"))
					{
						continue;
					}

					try
					{
						XmlDocument document = new XmlDocument();
						// No external DTDs or entities are fetched while the file loads.
						document.XmlResolver = null;
						document.Load(file);

						FeedNode node = new FeedNode();
						node.FeedFile = file;
						// This matches the qualified name, so the prefix must be exactly "ng". A
						// missing element throws, and the file is skipped by the inner catch.
						node.FeedId = Convert.ToInt32(document.GetElementsByTagName("ng:id")[0].InnerText);
						node.Title = document.GetElementsByTagName("title")[0].InnerText;
						// Unread equals items minus those with ng:read true. For example, 10 items
						// with 3 read gives 7. A read value other than "true" or "false" throws,
						// and the whole file is skipped.
						node.UnreadCount = document.GetElementsByTagName("item").Count;
						foreach (XmlNode read in document.GetElementsByTagName("ng:read"))
						{
							if (Convert.ToBoolean(read.InnerText))
							{
								node.UnreadCount--;
							}
						}
						node.SetText();
						// The node is added only after every field has parsed, so a bad file
						// leaves no partial entry.
						treFeeds.Nodes.Add(node);
					}
					catch (Exception)
					{
						// not a feed file
					}
				}

				if (treFeeds.Nodes.Count > 0)
				{
					// Selecting the first feed lets Enter or Open work without a tap first.
					treFeeds.SelectedNode = treFeeds.Nodes[0];
				}
			}
			catch (OutOfMemoryException)
			{
				string body = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			catch (Exception ex)
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("The feeds could not be read from the storage location: " + ex.Message, "Storage Location", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void OpenFeed()
		{
			FeedNode node = treFeeds.SelectedNode as FeedNode;
			if (node != null)
			{
				// Any value other than "true", in any case, gives ascending order.
				bool sortPostsDescendingDate = (MySettings.GetSetting("SortPostsDescendingDate", "true").ToUpper() == "TRUE");
				FrmFeedItems frmFeedItems = new FrmFeedItems(this, node.FeedFile, node.FeedId, sortPostsDescendingDate);
				frmFeedItems.UnreadCount = node.UnreadCount;
				frmFeedItems.Show();
			}
		}

		private void SizeForm()
		{
			treFeeds.Bounds = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
		}

		#endregion

		#region Public Methods

		// shows a feed's new unread count; a stored feed with none left is dropped
		public void UpdateTreeNode(int feedId, int unreadCount, bool persist)
		{
			foreach (FeedNode node in treFeeds.Nodes)
			{
				if (node.FeedId == feedId)
				{
					// When persist is false, the node is kept even at zero.
					if (persist && unreadCount == 0)
					{
						File.Delete(node.FeedFile);
						// The break right after this is required, so the loop never continues over
						// the collection it just changed.
						treFeeds.Nodes.Remove(node);
					}
					else
					{
						node.UnreadCount = unreadCount;
						node.SetText();
					}
					break;
				}
			}
		}

		#endregion
	}
}
