/*
 * A small dialog that asks for a folder name and creates the folder under the given path. Done
 * returns OK only for a name that is not blank. The Closing handler then creates the directory,
 * reports the new location and hands the parent picker a TreeNode whose Text is the name and whose
 * Tag is the full path. On failure it shows the error and cancels the close so the name can be
 * changed. Load and Resize widen the label and text box to the form when the screen orientation
 * changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;
using ZalbeRio.SmartRead.Controls;
using System.Xml.Serialization;
using System.Web.Services.Protocols;
using ZalbeRio.SmartRead.Utils;

namespace ZalbeRio.SmartRead
{
    public class FrmNewFolder : System.Windows.Forms.Form
    {
        private MenuItem mnuDone;
        private MenuItem mnuCancel;
        private TextBox txtNewFolder;
        private Label lblNewFolder;
        private MainMenu mainMenu;
        /// <summary>
        /// Orientation last laid out for, so Resize calls SizeForm only on a real change between
        /// portrait and landscape.
        /// </summary>
        private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;
        private string path = string.Empty;
        private FrmDirectoryPicker parentForm = null;

        public FrmNewFolder(FrmDirectoryPicker parentForm, string path)
        {
            InitializeComponent();
            this.parentForm = parentForm;
            this.path = path;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            mainMenu = new MainMenu();
            mnuDone = new MenuItem();
            mnuCancel = new MenuItem();
            txtNewFolder = new TextBox();
            lblNewFolder = new Label();

            mainMenu.MenuItems.Add(mnuDone);
            mainMenu.MenuItems.Add(mnuCancel);
            mnuDone.Text = "Done";
            mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
            mnuCancel.Text = "Cancel";
            mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);

            txtNewFolder.Location = new System.Drawing.Point(0, 36);
            txtNewFolder.Size = new System.Drawing.Size(176, 24);

            lblNewFolder.Location = new System.Drawing.Point(0, 11);
            lblNewFolder.Size = new System.Drawing.Size(176, 22);
            lblNewFolder.Text = "New Folder:";

            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(txtNewFolder);
            this.Controls.Add(lblNewFolder);

            this.Menu = mainMenu;
            this.Text = "NewsGator Mobile";
            this.Resize += new System.EventHandler(this.FrmNewFolder_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmNewFolder_Closing);
            this.GotFocus += new System.EventHandler(this.FrmNewFolder_GotFocus);
            this.Load += new System.EventHandler(this.FrmNewFolder_Load);

        }

        /// <summary>
        /// A name of only spaces counts as Cancel; setting DialogResult closes a dialog shown
        /// modally.
        /// </summary>
        private void mnuDone_Click(object sender, System.EventArgs e)
        {
            if (txtNewFolder.Text.Trim().Length > 0)
                DialogResult = DialogResult.OK;
            else
                DialogResult = DialogResult.Cancel;
        }

        private void mnuCancel_Click(object sender, System.EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void FrmNewFolder_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                try
                {
                    // With path \Storage and name Books this gives \Storage\Books; CreateDirectory
                    // succeeds quietly if the folder already exists.
                    string dirPath = path + "\\" + txtNewFolder.Text.Trim();
                    Directory.CreateDirectory(dirPath);

                    TreeNode node = new TreeNode();
                    node.Text = txtNewFolder.Text.Trim();
                    node.Tag = dirPath;

                    string      msg = "The storage location has been changed to " + dirPath;
                    MessageBox.Show(msg, "Storage Location", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

                    this.parentForm.SetNewNode(node);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("The folder could not be created: " + ex.Message, "Storage Location", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                    // Keeps the dialog open so the name can be corrected.
                    e.Cancel = true;
                }
            }
        }

        private void FrmNewFolder_Resize(object sender, System.EventArgs e)
        {
            try
            {
                Globals.ScreenOrientation orientation = Globals.ScreenOrientation.Portrait;
                // Orientation is judged from the screen bounds, not the form's own size.
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                    orientation = Globals.ScreenOrientation.Landscape;

                if (orientation != currentOrientation)
                {
                    currentOrientation = orientation;
                    SizeForm();
                }
            }
            catch (Exception)
            {

            }
        }

        private void FrmNewFolder_Load(object sender, System.EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                currentOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                    currentOrientation = Globals.ScreenOrientation.Landscape;

                SizeForm();
            }
            catch
            {
            }

            finally
            {
                Cursor.Current = Cursors.Default;
            }

        }

        private void FrmNewFolder_GotFocus(object sender, System.EventArgs e)
        {
            if (txtNewFolder.Enabled)
                txtNewFolder.Focus();
        }

        /// <summary>
        /// Each label, text box or check box gets the client width less twice its left offset,
        /// which leaves a right margin equal to the left one: Left 0 in a 240-wide client gives
        /// width 240.
        /// </summary>
        private void SizeForm()
        {
            foreach (Control ctrl in this.Controls)
            {
                if (ctrl is Label || ctrl is TextBox || ctrl is CheckBox)
                    ctrl.Width = this.ClientSize.Width - (ctrl.Left * 2);
            }
        }
    }
}
