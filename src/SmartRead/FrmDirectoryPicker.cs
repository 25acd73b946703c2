/*
 * Lets the user pick a directory from a tree of the whole file system, built when the form loads
 * by walking down from the root "\\" and preselecting the node whose path equals the starting
 * directory. Each node's Tag holds its full path, which the closing check, the new-folder command
 * and SetNewNode all rely on. When the form closes with any result other than Cancel and a
 * different node is selected, the .xml files not starting with "AppConfig" are moved from the old
 * directory to the new one. Only then is Directory updated; a failure keeps the form open. Layout
 * is redone only when the screen switches between portrait and landscape.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using ZalbeRio.SmartRead.Utils;
using ZalbeRio.SmartRead;

namespace ZalbeRio.SmartRead
{
	public class FrmDirectoryPicker : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem mnuDone;
		private System.Windows.Forms.MenuItem mnuNewFolder;
		private System.Windows.Forms.MenuItem mnuCancel;
		private System.Windows.Forms.TreeView treDirectory;
	    
	    /// <summary>
	    /// Compared with the screen's current shape on each resize, so SizeForm runs only when the
	    /// orientation actually flips.
	    /// </summary>
	    private Utils.Globals.ScreenOrientation currentOrientation = Utils.Globals.ScreenOrientation.Portrait;
		private Form parentForm = null;
		private string newDirectory = string.Empty;
		private string oldDirectory = string.Empty;
		/// <summary>
		/// Set by BuildDirectoryTree to the node whose path matches oldDirectory; stays null when
		/// nothing matches, and then no node is preselected.
		/// </summary>
		private TreeNode selectedNode = null;
		/// <summary>
		/// Returns the starting directory until a close with a different selection has moved the
		/// files and replaced it.
		/// </summary>
		public string Directory
		{
			get {return newDirectory;}
			set {newDirectory = value;}
		}

		#region Constructor and Destructor
		public FrmDirectoryPicker( Form parentForm, string oldDirectory)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.parentForm = parentForm;
			this.oldDirectory = oldDirectory;
			this.newDirectory = oldDirectory;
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
		private void InitializeComponent()
		{
			this.treDirectory = new System.Windows.Forms.TreeView();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			this.mnuNewFolder = new System.Windows.Forms.MenuItem();
			this.mnuCancel = new System.Windows.Forms.MenuItem();
			System.Windows.Forms.MenuItem mnuMenu = new System.Windows.Forms.MenuItem();
			mnuMenu.MenuItems.Add(this.mnuNewFolder);
			mnuMenu.MenuItems.Add(this.mnuCancel);
			mnuMenu.Text = "Menu";
			// 
			// treDirectory
			// 
			this.treDirectory.Indent = 20;
			this.treDirectory.Location = new System.Drawing.Point(50, 47);
			this.treDirectory.Size = new System.Drawing.Size(77, 97);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuDone);
			this.mainMenu.MenuItems.Add(mnuMenu);
			// 
			// mnuDone
			// 
			this.mnuDone.Text = "Done";
			this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
			// 
			// mnuNewFolder
			// 
			this.mnuNewFolder.Text = "New Folder";
			this.mnuNewFolder.Click += new System.EventHandler(this.mnuNewFolder_Click);
			// 
			// mnuCancel
			// 
			this.mnuCancel.Text = "Cancel";
			this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
			// 
			// FrmDirectoryPicker
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.treDirectory);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
			this.Resize += new System.EventHandler(this.FrmDirectoryPicker_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmDirectoryPicker_Closing);
			this.GotFocus += new System.EventHandler(this.FrmDirectoryPicker_GotFocus);
			this.Load += new System.EventHandler(this.FrmDirectoryPicker_Load);

		}
		#endregion

		private void FrmDirectoryPicker_Load(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;

			try
			{
			    this.currentOrientation = Utils.Globals.ScreenOrientation.Portrait;
				if(Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
				    this.currentOrientation = Utils.Globals.ScreenOrientation.Landscape;
				}

				SizeForm();

				TreeNode rootNode = new TreeNode();
				rootNode.Text = "\\";
                // For the root node the display text doubles as its path, so Tag is "\\" like
                // every other node's full path.
                rootNode.Tag = rootNode.Text;

                treDirectory.Nodes.Add(rootNode);

				DirectoryInfo dirInfo = new DirectoryInfo(rootNode.Tag.ToString());
				if(dirInfo.Exists)
				{
					// Fills the whole subtree recursively before the form is shown, which is why
					// the wait cursor is set above.
					BuildDirectoryTree(rootNode);
					if(this.selectedNode != null)
					{
						treDirectory.Focus();
						treDirectory.SelectedNode = this.selectedNode;
					}
				}
				else
				{
					MessageBox.Show("The root directory " + rootNode.Tag + " does not exist", "Directory Picker", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void FrmDirectoryPicker_GotFocus(object sender, System.EventArgs e)
		{
			if(this.treDirectory.Enabled)
			{
				this.treDirectory.Focus();
			}
		}

		private void FrmDirectoryPicker_Resize(object sender, System.EventArgs e)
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
			catch(Exception) {} // eat it
		}

		private void FrmDirectoryPicker_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancel skips both validation and file moves; OK from Done, or any other result, goes
			// through the checks below.
			if(this.DialogResult != DialogResult.Cancel)
			{
				try
				{
					if(this.treDirectory.SelectedNode == null)
					{
						// Keeps the form open so the user must choose a node before leaving with
						// anything but Cancel.
						e.Cancel = true;
						string warning = "Please select a download directory.";
						MessageBox.Show(warning, "Download Location", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					}
					else if(this.oldDirectory != this.treDirectory.SelectedNode.Tag.ToString())
					{
						// Files are moved one at a time; if one throws, the catch below cancels
						// the close and newDirectory keeps its old value.
						string[] files = System.IO.Directory.GetFiles(this.oldDirectory);
						foreach(string file in files)
						{
							FileInfo fileInfo = new FileInfo(file);

							// For example "feeds.xml" is moved, while "AppConfig.xml" and
							// "notes.txt" stay where they are.
							if(fileInfo.Name.EndsWith(".xml") && !fileInfo.Name.StartsWith("AppConfig") && File.Exists(fileInfo.FullName))
							{
								// The destination is the selected path plus "\\" plus the file
								// name, e.g. "\\Storage" gives "\\Storage\\feeds.xml".
								File.Move(fileInfo.FullName, this.treDirectory.SelectedNode.Tag.ToString() + "\\" + fileInfo.Name);
							}
						}
						// Reached only after every matching file has been moved without an
						// exception.
						this.newDirectory = this.treDirectory.SelectedNode.Tag.ToString();
					}
				}
				catch(Exception)
				{
					MessageBox.Show("Could not change the directory. Please check to ensure proper write permissions and sufficient space.", "Directory Picker", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
					e.Cancel = true;
				}
			}
		}

		private void mnuDone_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
		}


		private void mnuNewFolder_Click(object sender, System.EventArgs e)
		{
			// With no node selected there is no parent path, so the command does nothing.
			if(this.treDirectory.SelectedNode != null)
			{
				string parentDirName = this.treDirectory.SelectedNode.Tag.ToString();
				
				FrmNewFolder frmNewFolder = new FrmNewFolder(this, parentDirName);
				frmNewFolder.ShowDialog();
			}
		}

		private void mnuCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void SizeForm()
		{
			foreach(System.Windows.Forms.Control c in this.Controls)
			{
				if(c is Label || c is TextBox || c is CheckBox)
				{
					c.Width = this.ClientSize.Width - (c.Left * 2);
				}
			}

			// The tree fills the entire client area, replacing the position and size set in
			// InitializeComponent.
			this.treDirectory.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);
		}

		private void BuildDirectoryTree(TreeNode node)
		{
			// The match is an exact string comparison against the node's path; an empty
			// oldDirectory never selects anything.
			if(this.oldDirectory.Length > 0 && this.oldDirectory == node.Tag.ToString())
			{
				this.selectedNode = node;
			}

			// An exception here ends only this node's subtree; the caller's loop carries on with
			// the next sibling directory.
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo( node.Tag.ToString() );
				if(directoryInfo.Exists)
				{
					DirectoryInfo[] directories = directoryInfo.GetDirectories();
					foreach(DirectoryInfo dirInfo in directories)
					{
						TreeNode childNode = new TreeNode();
						childNode.Text = dirInfo.Name;
						childNode.Tag = dirInfo.FullName;
						node.Nodes.Add(childNode);

						BuildDirectoryTree(childNode);
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Adds the node under the current selection and selects it, and does nothing when nothing
		/// is selected. Its Tag must hold a full path, because the closing and new-folder handlers
		/// read Tag as one.
		/// </summary>
		public void SetNewNode(TreeNode newNode)
		{
			if(this.treDirectory.SelectedNode != null)
			{
				this.treDirectory.SelectedNode.Nodes.Add(newNode);
				this.treDirectory.SelectedNode = newNode;
			}
		}
	}
}
