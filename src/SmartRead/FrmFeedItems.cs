using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;

using ZalbeRio.SmartRead.Utils;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.SmartRead.Controls;
using ZalbeRio.PodcastControl.RSS;

using System.Threading;
using System.Text.RegularExpressions;

namespace ZalbeRio.SmartRead  
{
	public class FrmFeedItems : Form
	{
        private TaskListControl lstFeedItems;
        private int unreadCount = 0;
        private MenuItem mnuMarkAll;
        private MenuItem mnuMenu;
        private MenuItem mnuMarkPostReadState;
        private MenuItem mnuDone;
        private MenuItem mnuClipPost;
        private PictureBox pctIcon;
        private Label lblHeading;
        private ProgressBar pbaPostRestore;
        private MainMenu mainMenu;

        private bool sortPostsDescendingDate = true;
        private bool persistFeed = false;
        private bool restore = true;
        private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;

        public FrmHome parentForm = null;
        private ngFeed feed = null;
        private string feedFile = string.Empty;

		public FrmFeedItems(FrmHome parentForm, string feedFile, int feedId, bool sortPostsDescendingDate)
		{
            InitializeComponent();
            
            this.parentForm = parentForm;
            this.feedFile = feedFile;
            this.feed = new ngFeed();
            // Seeds the id for UpdateTreeNode on close. An ng:id element in the cached file
            // replaces it.
            this.feed.Id = feedId;
            this.sortPostsDescendingDate = sortPostsDescendingDate;

            this.lstFeedItems = new TaskListControl();
            this.lstFeedItems.Location = new Point(2, 2);
            // Placeholder size; SizeForm sets the real bounds on Load.
            this.lstFeedItems.Size = new Size(2, 2);
            this.lstFeedItems.KeyDown += new KeyEventHandler(lstFeedItems_KeyDown);
            this.lstFeedItems.MouseUp += new MouseEventHandler(lstFeedItems_MouseUp);
            Controls.Add(this.lstFeedItems);
		}

        // feed file
        public string FeedFile
        {
            get { return this.feedFile; }
            set { this.feedFile = value; }
        }

        // unread count
        public int UnreadCount
        {
            get { return this.unreadCount; }
            set { this.unreadCount = value; }
        }

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}	

        #region VS generated code

        private void InitializeComponent()
        {
            this.mainMenu = new MainMenu();
            this.mnuMarkAll = new MenuItem();
            this.mnuMenu = new MenuItem();
            this.mnuMarkPostReadState = new MenuItem();
            this.mnuClipPost = new MenuItem();
            this.mnuDone = new MenuItem();
            this.pctIcon = new PictureBox();
            this.lblHeading = new Label();
            this.pbaPostRestore = new ProgressBar();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.mnuMarkAll);
            this.mainMenu.MenuItems.Add(this.mnuMenu);
            // 
            // mnuMarkAll
            // 
            this.mnuMarkAll.Text = "Mark All";
            this.mnuMarkAll.Click += new System.EventHandler(this.mnuMarkAllRead_Click);
            // 
            // mnuMenu
            // 
            this.mnuMenu.MenuItems.Add(this.mnuMarkPostReadState);
            this.mnuMenu.MenuItems.Add(this.mnuClipPost);
            this.mnuMenu.MenuItems.Add(this.mnuDone);
            this.mnuMenu.Text = "Menu";
            this.mnuMenu.Popup += new EventHandler(this.mnuMenu_Popup);
            // 
            // mnuMarkPostReadState
            // 
            this.mnuMarkPostReadState.Text = "Mark Read";
            this.mnuMarkPostReadState.Click += new System.EventHandler(this.mnuMarkPostReadState_Click);
            // 
            // mnuClipPost
            // 
            this.mnuClipPost.Text = "Clip";
            this.mnuClipPost.Click += new System.EventHandler(this.mnuClipPost_Click);
            // 
            // mnuDone
            // 
            this.mnuDone.Text = "Done";
            this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
            // 
            // pctIcon
            // 
            this.pctIcon.Location = new Point(2, 2);
            this.pctIcon.Size = new Size(16, 16);
            // 
            // lblHeading
            // 
            this.lblHeading.Font = new Font("Nina", 10f, FontStyle.Bold);
            this.lblHeading.ForeColor = SystemColors.ActiveCaption;
            this.lblHeading.Location = new Point(24, 0);
            this.lblHeading.Size = new Size(152, 22);
            // 
            // pbaPostRestore
            // 
            this.pbaPostRestore.Location = new Point(0, 157);
            this.pbaPostRestore.Size = new Size(176, 22);
            this.pbaPostRestore.Visible = false;
            // 
            // FrmFeedItems
            // 
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.pctIcon);
            this.Controls.Add(this.lblHeading);
            this.Controls.Add(this.pbaPostRestore);
            this.Menu = this.mainMenu;
            this.Text = "NewsGator Mobile";
            this.Resize += new EventHandler(this.FrmFeedItems_Resize);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFeedItems_Closing);
            this.GotFocus += new System.EventHandler(this.FrmFeedItems_GotFocus);
            this.Load += new System.EventHandler(this.FrmFeedItems_Load);
        }

        #endregion

        #region Event Handlers

        private void FrmFeedItems_Resize(object sender, EventArgs e)
        {
            try
            {
                Globals.ScreenOrientation newOrientation = Globals.ScreenOrientation.Portrait;
                // A square screen counts as portrait. Layout is redone only when the orientation
                // actually flips, not on every resize.
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    newOrientation = Globals.ScreenOrientation.Landscape;
                }

                if (newOrientation != this.currentOrientation)
                {
                    this.currentOrientation = newOrientation;
                    this.SizeForm();
                }
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            { }
        }

        private void FrmFeedItems_GotFocus(object sender, EventArgs e)
        {
            if (this.lstFeedItems.Enabled)
            {
                this.lstFeedItems.Focus();
            }
        }

        private void FrmFeedItems_Load(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // Hidden here and shown again in Closing.
                this.parentForm.Hide();

                // determine current orientation
                this.currentOrientation = Globals.ScreenOrientation.Portrait;
                if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
                {
                    this.currentOrientation = Globals.ScreenOrientation.Landscape;
                }
                this.SizeForm();

                // set the icon
                try
                {
                    this.pctIcon.Visible = true;
                    this.pctIcon.Image = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("ZalbeRio.SmartRead.Images.feed16x16.png"));
                }
                catch (Exception exc)
                {
                    // An icon failure reaches the outer handlers: low memory shows a message,
                    // anything else closes the form.
                    throw exc;
                }

                // Input stays disabled until AllPostsRestored, so no action runs against a partly
                // built list.
                this.SetControlState(false);
                // Returns at once; the posts arrive later on the worker thread.
                this.RestorePosts();
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {
                Close();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void FrmFeedItems_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Stops the worker's parse loops before the feed is stored or the parent is shown.
                this.restore = false;
                // Storing happens only when a change was flagged and at least one post is still
                // unread.
                if (this.persistFeed && this.unreadCount > 0)
                {
                    StoreManager sm = new StoreManager(this.feed, this.feedFile);
                    sm.Store(false);
                }

                this.parentForm.UpdateTreeNode(this.feed.Id, this.unreadCount, this.persistFeed);
                this.parentForm.Show();
            }
            catch (Exception exc)
            {
                MessageBox.Show("The feed could not be stored: " + exc.Message, "Store Feed", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                // The parent is shown on failure too, so it never stays hidden after Load hid it.
                this.parentForm.Show();
            }
        }

        #endregion

        #region Menu and Control Events

        // key down events
        private void lstFeedItems_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter opens, Left toggles read state, Right clips and Escape closes. Only low
                // memory is handled here.
                switch (e.KeyCode)
                {
                    case System.Windows.Forms.Keys.Enter: // forward
                        this.ViewFeed();
                        break;
                    case System.Windows.Forms.Keys.Left: // left
                        this.ToggleReadState();
                        break;
                    case Keys.Right: // Right
                        this.ClipPost();
                        break;
                    case Keys.Escape: // Escape
                        this.Close();
                        break;
                    case Keys.Up: // Up
                        break;
                }
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
        }
        
        // mouse up events
        private void lstFeedItems_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Selects the row under the tap before opening it, so the tapped post opens, not
                // the previous one.
                this.lstFeedItems.SelecItemByLocation(e.X, e.Y);
                this.ViewFeed();
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {}
        }

        // popup events
        private void mnuMarkPostReadState_Click(object sender, EventArgs e)
        {
            try
            {
                this.ToggleReadState();
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {}
        }
        private void mnuDone_Click(object sender, EventArgs e)
        {
            Close();
        }
        private void mnuClipPost_Click(object sender, EventArgs e)
        {
            try
            {
                this.ClipPost();
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {}
        }
        private void mnuMenu_Popup(object sender, System.EventArgs e)
        {
            try
            {
                // With nothing selected the menu keeps the text and enabled state from its last
                // popup.
                if (this.lstFeedItems.SelectedItem >= 0)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    
                    // feed.Items keeps file order while the list is sorted by date, so the post is
                    // looked up by SelectedTask and the row by SelectedItem.
                    FeedItem feedItem = this.feed.Items[this.lstFeedItems.SelectedTask];
                    if (feedItem.Read)
                    {
                        this.mnuMarkPostReadState.Text = "Mark Unread";
                    }
                    else
                    {
                        this.mnuMarkPostReadState.Text = "Mark Read";
                    }
                    
                    // Clip is offered only for posts not yet clipped, matching the check in
                    // ClipPost.
                    if (!feedItem.Clipped)
                    {
                        this.mnuClipPost.Enabled = true;
                    }
                    else
                    {
                        this.mnuClipPost.Enabled = false;
                    }
                }
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {}
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        private void mnuMarkAllRead_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                Boolean allRead = true;
                foreach (FeedItem feedItem in this.feed.Items)
                {
                    if (!feedItem.Read)
                    {
                        allRead = false;
                        break;
                    }
                }

                // Toggles as a whole: only when every post is already read does this mark all
                // unread. Otherwise only unread posts are marked read and recorded. An empty feed
                // counts as all read and changes nothing.
                if (allRead)
                {
                    foreach (FeedItem feedItem in this.feed.Items)
                    {
                        feedItem.Read = false;
                        this.parentForm.MyGlobals.AddToReadUnreadPosts(false, feedItem.Id);
                    }
                    
                    foreach(TaskListItem taskItem in this.lstFeedItems.List)
                    {
                        taskItem.State  = TaskListItem.state.UNREAD_ENABLED;            
                    }
                }
                else
                {
                    foreach (FeedItem feedItem in this.feed.Items)
                    {
                        if (!feedItem.Read)
                        {
                            feedItem.Read = true;
                            this.parentForm.MyGlobals.AddToReadUnreadPosts(true, feedItem.Id);
                        }
                    }

                    foreach (TaskListItem taskItem in this.lstFeedItems.List)
                    {
                        taskItem.State  = TaskListItem.state.READ_ENABLED;
                    }
                }
 
                if (this.feed.Items.Count > 0)
                {
                    this.lstFeedItems.SelectedItem = 0;
                }

                // -1 keeps the selection made above, and true flags the feed for storing on close.
                this.RefreshUI(true, -1);
            }
            catch (OutOfMemoryException)
            {
                string body = "This action can not be performed. Your device is running low on memory.";
                MessageBox.Show(body, "Low Memory", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
            }
            catch (Exception)
            {}
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion

        #region Private Methods

        private void RemoveAnchors(ref string inString)
        {
            // Removes opening and closing anchor tags in any case, with or without attributes, and
            // keeps their inner text. For example, <a href="x">Hi</a> becomes Hi.
            Regex rx = new Regex("</?a+((\\s+\\w+(\\s*=\\s*(?:\"(.|\\n)*?\"|'(.|\\n)*?'|[^'\">\\s]+))?)+\\s*|\\s*)/?>",
                                 RegexOptions.Compiled | RegexOptions.IgnoreCase);
            inString = rx.Replace(inString, "");
        }

        private void ClipPost()
        {
            if (this.lstFeedItems.SelectedItem >= 0)
            {
                FeedItem feedItem = this.feed.Items[this.lstFeedItems.SelectedTask];
                // Clipping is one way: nothing here unclips. It asks first, then records the post
                // globally and flags the feed for storing.
                if (!feedItem.Clipped)
                {
                    string body = "Are you sure you want to clip this post?";
                    if (MessageBox.Show(body, "Clip Post", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        feedItem.Clipped = true;
	                    this.parentForm.MyGlobals.AddToClippedPosts(feedItem.Id);
                        this.persistFeed = true;
                    }
                }
            }
        }

        private void ToggleReadState()
        {
            if (this.lstFeedItems.SelectedItem >= 0)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    FeedItem feedItem = this.feed.Items[this.lstFeedItems.SelectedTask];
                    // Each toggle updates three places together: the post, its list row and the
                    // global read record.
                    if (!feedItem.Read)
                    {
                        // mark as read
                        feedItem.Read = true;
                        ((TaskListItem)this.lstFeedItems.List[this.lstFeedItems.SelectedItem]).State = TaskListItem.state.READ_ENABLED;
                        this.parentForm.MyGlobals.AddToReadUnreadPosts(true, feedItem.Id);
                    }
                    else
                    {
                        // mark as unread
                        feedItem.Read = false;
                        ((TaskListItem)this.lstFeedItems.List[this.lstFeedItems.SelectedItem]).State = TaskListItem.state.UNREAD_ENABLED;
                        this.parentForm.MyGlobals.AddToReadUnreadPosts(false, feedItem.Id);
                    }

                    this.RefreshUI(true, -1);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        // sets the control state
        public void SetControlState(bool enabled)
        {
            if (this.lstFeedItems.Enabled != enabled)
            {
                this.lstFeedItems.Enabled = enabled;
            }

            // Focus is taken only when the list is enabled, since a disabled list cannot hold it.
            if (this.lstFeedItems.Enabled)
            {
                this.lstFeedItems.Focus();
            }

            // Covers both the top-level items and the Menu submenu, so every command follows the
            // list state.
            foreach (MenuItem menu in this.mainMenu.MenuItems)
            {
                if (menu.Enabled != enabled)
                {
                    menu.Enabled = enabled;
                }
            }

            foreach(MenuItem menu in this.mnuMenu.MenuItems)
            {
                if (menu.Enabled != enabled)
                {
                    menu.Enabled = enabled;
                }
            }       
        }

        // forces the form to adjust to the current orientation
        private void SizeForm()
        {
            // size the heading
            this.lblHeading.Width = (this.ClientSize.Width - (this.pctIcon.Left + this.pctIcon.Width + 2));
            this.lblHeading.Left = (this.pctIcon.Left + this.pctIcon.Width + 2);

            // size the progress
            this.pbaPostRestore.Location = new Point(0, (this.ClientSize.Height - this.pbaPostRestore.Height));
            this.pbaPostRestore.Width = this.ClientSize.Width;

            // size the list control
            int nTaskListHeight = (this.ClientSize.Height - (this.lblHeading.Top + this.lblHeading.Height + 2));

            this.lstFeedItems.Bounds = new Rectangle(0,
                                                     (this.lblHeading.Top + this.lblHeading.Height + 2),
                                                     this.ClientSize.Width,
                                                     nTaskListHeight);
        }

        // loads an icon from a file
        private System.Drawing.Icon LoadIcon(string name)
        {
            using (Stream fs = File.OpenRead(name))
            {
                return new Icon(fs);
            }
        }

        // adds a feeditem to the list control
        private void AddFeedItemToList(FeedItem feedItem)
        {
            TaskListItem taskItem = new TaskListItem();
            taskItem.Title = feedItem.Title;
            taskItem.TaskID = feedItem.Id;
            taskItem.Date = feedItem.PubDate;
            
            string description = string.Empty;
            // Builds "Author (rating)". Trim drops the trailing space when there is an author but
            // no rating.
            if (feedItem.Author.Length > 0)
            {
                description = feedItem.Author + " ";
            }

            if (feedItem.NGRating.Length > 0)
            {
                description = description + "(" + feedItem.NGRating + ")";
            }

            taskItem.Description = description.Trim();
            taskItem.State = TaskListItem.state.UNREAD_ENABLED;
            if (feedItem.Read)
            {
                taskItem.State = TaskListItem.state.READ_ENABLED;
            }

            // Finds the sorted slot by scanning from the top. Descending: the new item goes before
            // the first item not newer than it, so equal dates put the newest insert first.
            // Ascending: it goes after all items with equal or earlier dates, so equal dates keep
            // arrival order.
            int insertPos = 0;
            if (this.sortPostsDescendingDate)
            {
                foreach (TaskListItem item in this.lstFeedItems.List)
                {
                    if (taskItem.Date >= item.Date) break;
                    insertPos++;
                }
            }
            else
            {
                foreach (TaskListItem item in this.lstFeedItems.List)
                {
                    if (taskItem.Date < item.Date) break;
                    insertPos++;
                }
            }
            this.lstFeedItems.InsertItem(insertPos, taskItem);
        }
        #endregion

        #region Public Methods

        // refreshes
        public void RefreshUI(Boolean saveChanges, int newSelectedIndex)
        { 
            // determine new unread count
            if (this.feed != null)
            {
                // Recounted from the posts, so the value handed to the parent on close matches the
                // read flags.
                unreadCount = 0;
                foreach (FeedItem item in this.feed.Items)
                {
                    if (!item.Read)
                    {
                        unreadCount++;
                    }
                }
            }

            // An index of -1 or one past the list only repaints and keeps the current selection.
            if (newSelectedIndex >= 0 && newSelectedIndex < this.lstFeedItems.List.Count)
            {
                this.lstFeedItems.SelectedItem = newSelectedIndex;
            }
            else
            {
                this.lstFeedItems.Invalidate();
            }

            // Only sets the store flag, never clears it, so one change keeps the feed marked until
            // close.
            if (saveChanges)
            {
                this.persistFeed = true;
            }
        }

        // restores posts
        public void RestorePosts()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                this.pbaPostRestore.Visible = true;
                this.pbaPostRestore.Maximum = this.unreadCount;
                this.pbaPostRestore.Value = 0;

                this.restore = true;
                // The parse runs off the UI thread so the form stays responsive while posts are
                // added one by one.
                Thread retrieveThread = new Thread(new ThreadStart(RestorePostsFromCache));
                retrieveThread.Start();

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        // restores posts from a feed
        private void RestorePostsFromCache()
        {
            Boolean success = true;
            StreamReader sr = null;
            System.Xml.XmlTextReader reader = null;
            // The count restarts because it is rebuilt from the file. The progress bar maximum was
            // already fixed from the earlier value in RestorePosts.
            this.unreadCount = 0;

            try
            {
                if (File.Exists(this.feedFile))
                {
                    sr = new StreamReader(this.feedFile);
                    reader = new System.Xml.XmlTextReader(sr);
                    // No DTD or external entity in the cached file is fetched while reading.
                    reader.XmlResolver = null;

                    // Runs on a worker thread, so every UI change goes through ControlInvoker.
                    // Clearing restore (done in Closing) ends every nested loop at its next read,
                    // so a closing form stops the parse early.
                    while (this.restore && reader.Read())
                    {
                        // look for channel nodes
                        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "CHANNEL")
                        {
                            while (this.restore && reader.Read())
                            {
                                // Titles inside an item are consumed by the item loop, so they
                                // never reach this branch.
                                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "TITLE")
                                {
                                    this.feed.Title = reader.ReadString();
                                    ControlInvoker invoker = new ControlInvoker(this);
                                    invoker.Invoke(new MethodCallInvoker(PostBeginRestore), new object[] { this.feed.Title });
                                }
                                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "NG:ID")
                                {
                                    this.feed.Id = Convert.ToInt32(reader.ReadString());
                                }
                                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "NG:FOLDERID")
                                {
                                    this.feed.FolderID = Convert.ToInt32(reader.ReadString());
                                }
                                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "DESCRIPTION")
                                {
                                    this.feed.Description = reader.ReadString();
                                }
                                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "LINK")
                                {
                                    this.feed.Link = reader.ReadString();
                                }
                                else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "ITEM")
                                {
                                    FeedItem feedItem = new FeedItem();
                                    string currentDescription = string.Empty;

                                    // An item is added only when its closing tag is reached. An
                                    // item cut off by end of file or by clearing restore is
                                    // dropped.
                                    while (this.restore && reader.Read())
                                    {
                                        if (reader.NodeType == System.Xml.XmlNodeType.EndElement && reader.Name.ToUpper() == "ITEM")
                                        {
                                            feedItem.Description = currentDescription;
                                            this.feed.Items.Add(feedItem);

                                            if (!feedItem.Read)
                                            {
                                                this.unreadCount++;
                                            }

                                            ControlInvoker invoker = new ControlInvoker(this);
                                            invoker.Invoke(new MethodCallInvoker(PostRestored), new object[] { feedItem, true });
                                            break;
                                        }

                                        if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "TITLE")
                                        {
                                            feedItem.Title = reader.ReadString();
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "LINK")
                                        {
                                            feedItem.Link = reader.ReadString();
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "DESCRIPTION")
                                        {
                                            currentDescription = reader.ReadString();
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "PUBDATE")
                                        {
                                            // A bad date, id or boolean throws and ends the whole
                                            // restore with success false. Only the rating below
                                            // has its own handler.
                                            feedItem.PubDate = Convert.ToDateTime(reader.ReadString());
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "NG:POSTID")
                                        {
                                            feedItem.Id = reader.ReadString();
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "NG:READ")
                                        {
                                            feedItem.Read = Convert.ToBoolean(reader.ReadString());
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "NG:CLIPPED")
                                        {
                                            feedItem.Clipped = Convert.ToBoolean(reader.ReadString());
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "NG:SCRUBBED")
                                        {
                                            feedItem.Scrubbed = Convert.ToBoolean(reader.ReadString());
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "AUTHOR")
                                        {
                                            feedItem.Author = reader.ReadString();
                                        }
                                        else if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name.ToUpper() == "NG:AVGRATING")
                                        {
                                            try
                                            {
                                                Decimal rating = Convert.ToDecimal(reader.ReadString());
                                                // Zero, negative or unparsable ratings leave
                                                // NGRating untouched. A rating of 3.456 is stored as
                                                // "3.46".
                                                if (rating > 0)
                                                {
                                                    rating = Math.Round(rating, 2);
                                                    feedItem.NGRating = rating.ToString();
                                                }
                                            }
                                            catch
                                            { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }
            finally
            {
                if (reader != null) reader.Close();
                if (null != sr) sr.Close();

                ControlInvoker invokers = new ControlInvoker(this);
                // Reached on success, failure and early stop alike, after both readers are closed.
                // The UI is re-enabled only by this call, and a false result closes the form.
                invokers.Invoke(new MethodCallInvoker(AllPostsRestored), new object[] { success });
            }
        }

        // view a feed item
        private void ViewFeed()
        {
            if (this.lstFeedItems.SelectedItem >= 0)
            {
                FeedItem feedItem = null;
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    feedItem = this.feed.Items[this.lstFeedItems.SelectedTask];
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }

                if (feedItem != null)
                {
                    // The detail form gets both lists and the row index so it can work on the same
                    // posts and rows.
                    FrmFeedItemDetail fid = new FrmFeedItemDetail(this, this.feed.Items, this.lstFeedItems.List, this.lstFeedItems.SelectedItem);
                    fid.Show();
                }
            }
        }

        public void PostRestored(object[] arguments)
        {
            // ControlInvoker passes arguments as an object array, so this overload unpacks them
            // for the typed version.
            FeedItem item = (FeedItem)arguments[0];
            Boolean success = (Boolean)arguments[1];

            PostRestored(item, success);
        }

        // post restored
        public void PostRestored(FeedItem feedItem, Boolean success)
        {
            // add to list
            AddFeedItemToList(feedItem);

            // refresh
            this.lstFeedItems.Invalidate();
            // Read posts also advance the bar while Maximum holds only the unread count, so the
            // value is capped. For example, with Maximum 3 and 5 posts the bar stays at 3 after
            // the third post.
            this.pbaPostRestore.Value = Math.Min(this.pbaPostRestore.Value + 1, this.pbaPostRestore.Maximum);
        }

        public void PostBeginRestore(object[] arguments)
        {
            try
            {
                PostBeginRestore((string)arguments[0]);
            }
            catch
            { }
        }

        // restore posts begin
        public void PostBeginRestore(string title)
        {
            int len = 2;
            // The title is adjusted by TaskListControl.AjustString before display.
            TaskListControl.AjustString(this, ref title, this.lblHeading.Font, (this.lblHeading.Left + len));
            this.lblHeading.Text = title;
        }

        public void AllPostsRestored(object[] arguments)
        {
            // A missing or mistyped argument counts as failure, which closes the form.
            Boolean success = false;
            try
            {
                success = (Boolean)arguments[0];
            }
            catch (Exception)
            { }

            this.AllPostsRestored(success);
        }

        private void AllPostsRestored(Boolean success)
        {
            try
            {
                this.SetControlState(true);

                this.pbaPostRestore.Visible = false;
                if (!success)
                {
                    // a feed only partly read is not shown, so it is never stored over the whole file
                    MessageBox.Show("The feed could not be read.", "Restore Posts", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                }
                // An empty feed closes the form even after a successful read.
                if (this.feed.Items.Count == 0 || !success)
                {
                    this.Close();
                }
            }
            catch (Exception)
            { }
        }

        #endregion
    }
}
