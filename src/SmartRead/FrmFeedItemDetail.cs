/*
 * Shows one feed post at a time in an embedded web browser and lets the user step through a list
 * of posts, clip one, open its link in the phone's browser, or close. The form is given a
 * FeedItemCollection keyed by task ID and an ordered list of TaskListItem entries. feedItemIndex
 * selects the current entry in that list, and the menu text and enabled state are kept in step
 * with it. Closing hides this form's work behind a one-second worker thread, then calls back into
 * the form. Closing also refreshes and re-shows the parent form that Load hid.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using OpenNETCF.Windows.Forms;
using ZalbeRio.PodcastControl.RSS;
using ZalbeRio.SmartRead.Controls;
using ZalbeRio.SmartRead.Utils;

namespace ZalbeRio.SmartRead
{
	/// <summary>
	/// Summary description for FrmFeedItemDetail.
	/// </summary>
	public class FrmFeedItemDetail : System.Windows.Forms.Form
	{
		private MenuItem mnuNext;
		private MenuItem mnuMenu;
		private MenuItem mnuNextPost;
		private MenuItem mnuPreviousPost;
		private MenuItem mnuFullPost;
		private MenuItem mnuDone;
		private MenuItem mnuClipPost;
		private MainMenu mainMenu;
		/// <summary>
		/// Set by browser_Navigating and cleared by the Activated handler, which uses it to tell
		/// that a link was followed while the form was away.
		/// </summary>
		private bool navigating = false;
		/// <summary>
		/// Added to the application's message filters in the constructor; Closer and the Closing
		/// handler both remove it again.
		/// </summary>
		public KeyFilter escapeKeyFilter = new KeyFilter();
		private Globals.ScreenOrientation currentOrientation = Globals.ScreenOrientation.Portrait;
		private FrmFeedItems parentForm = null;
		private OpenNETCF.Windows.Forms.WebBrowser browser = new OpenNETCF.Windows.Forms.WebBrowser();
		private string postLink = string.Empty;
		/// <summary>
		/// Looked up by a TaskListItem's TaskID; the bound checks below use its Count while
		/// indexing feedItemsList, so both are expected to have the same length.
		/// </summary>
		private FeedItemCollection feedItems;
		private ArrayList feedItemsList;
		/// <summary>
		/// Position in feedItemsList of the post on screen; valid values are 0 to Count - 1.
		/// </summary>
		private int feedItemIndex = 0;

		/// <summary>
		/// The browser is sized to the current client area here; SizeForm resizes it again once
		/// Load knows the orientation.
		/// </summary>
		public FrmFeedItemDetail(FrmFeedItems parentForm, FeedItemCollection feedItems, ArrayList feedItemsList, 
			int feedItemIndex)
		{
			InitializeComponent();

			this.parentForm = parentForm;
			this.feedItems = feedItems;
			this.feedItemsList = feedItemsList;
			this.feedItemIndex = feedItemIndex;

			// Add the browser
			browser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			browser.EnableClearType = false;
			browser.Location = new Point(0, 0);
			browser.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
			browser.DocumentCompleted += new OpenNETCF.Windows.Forms.WebBrowserDocumentCompletedEventHandler(browser_DocumentCompleted);
			browser.Navigating += new OpenNETCF.Windows.Forms.WebBrowserNavigatingEventHandler(browser_Navigating);
			browser.Navigated += new OpenNETCF.Windows.Forms.WebBrowserNavigatedEventHandler(browser_Navigated);
			browser.Text = "webBrowser";
			this.Controls.Add(browser);

			// The ESC key on the phone will fire this off
			escapeKeyFilter.MessageCaught += new ZalbeRio.SmartRead.Controls.KeyFilter.MessageEvent(escapeKeyFilter_MessageCaught);
			OpenNETCF.Windows.Forms.ApplicationEx.AddMessageFilter(escapeKeyFilter); 
		}

		/// <summary>
		/// Closing is handed to a worker thread so that Closer's one-second sleep does not block
		/// the message loop.
		/// </summary>
		private void escapeKeyFilter_MessageCaught()
		{

			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(this.Closer));
			t.Start();

		}
		#region Dispose

		protected override void Dispose( bool disposing )
		{
			base.Dispose(disposing);

		}
		#endregion

		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.mnuNext = new System.Windows.Forms.MenuItem();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuNextPost = new System.Windows.Forms.MenuItem();
			this.mnuPreviousPost = new System.Windows.Forms.MenuItem();
			this.mnuFullPost = new System.Windows.Forms.MenuItem();
			this.mnuClipPost = new System.Windows.Forms.MenuItem();
			this.mnuDone = new System.Windows.Forms.MenuItem();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.mnuNext);
			this.mainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuNext
			// 
			this.mnuNext.Text = "Next";
			this.mnuNext.Click += new System.EventHandler(this.mnuNextPost_Click);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuNextPost);
			this.mnuMenu.MenuItems.Add(this.mnuPreviousPost);
			this.mnuMenu.MenuItems.Add(this.mnuFullPost);
			this.mnuMenu.MenuItems.Add(this.mnuClipPost);
			this.mnuMenu.MenuItems.Add(this.mnuDone);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuNextPost
			// 
			this.mnuNextPost.Text = "Next Post";
			this.mnuNextPost.Click += new System.EventHandler(this.mnuNextPost_Click);
			// 
			// mnuPreviousPost
			// 
			this.mnuPreviousPost.Text = "Previous Post";
			this.mnuPreviousPost.Click += new System.EventHandler(this.mnuPreviousPost_Click);
			// 
			// mnuFullPost
			// 
			this.mnuFullPost.Text = "View Full Post";
			this.mnuFullPost.Click += new System.EventHandler(this.mnuViewFullPost_Click);
			// 
			// mnuClipPost
			// 
			this.mnuClipPost.Text = "Clip Post";
			this.mnuClipPost.Click += new System.EventHandler(this.mnuClipPost_Click);
			// 
			// mnuDone
			// 
			this.mnuDone.Text = "Done";
			this.mnuDone.Click += new System.EventHandler(this.mnuDone_Click);
			// 
			// FrmFeedItemDetail
			// 
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Menu = this.mainMenu;
			this.Text = "NewsGator Mobile";
			this.Resize += new System.EventHandler(this.FrmFeedItemDetail_Resize);
			this.Activated += new System.EventHandler(this.FrmFeedItemDetail_Activated);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FrmFeedItemDetail_Closing);
			this.GotFocus += new System.EventHandler(this.FrmFeedItemDetail_GotFocus);
			this.Load += new System.EventHandler(this.FrmFeedItemDetail_Load);

		}
		private void FrmFeedItemDetail_GotFocus(object sender, System.EventArgs e)
		{
			if (browser != null) 
				browser.Focus();
		}
		/// <summary>
		/// Any failure, such as a list entry that is not a TaskListItem, closes the form, and the
		/// Closing handler then shows the parent again.
		/// </summary>
		private void FrmFeedItemDetail_Load(object sender, System.EventArgs e)
		{

			try 
			{
				// Hide the parent
				parentForm.Hide();

				// Determine the screen orientation
				currentOrientation = Globals.ScreenOrientation.Portrait;
				// Wider than tall counts as landscape, so 320x240 is landscape and 240x320 or a
				// square screen is portrait.
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					currentOrientation = Globals.ScreenOrientation.Landscape;
				}

				// Set the size
				SizeForm();

				// Show the top post
				ShowCurrentPost();


			} 
			catch (Exception) 
			{
				this.Close();
			}

		}
		/// <summary>
		/// Passes the current index back to the parent so its list matches the post the user ended
		/// on; errors here are ignored so closing cannot be blocked.
		/// </summary>
		private void FrmFeedItemDetail_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{

			try 
			{
				// Cleanup the key fitler
				ApplicationEx.RemoveMessageFilter(escapeKeyFilter);

				// Refresh the parent UI
				parentForm.RefreshUI(true, feedItemIndex);

				// Redisplay the parent form
				parentForm.Show();

				Cursor.Current = Cursors.Default;

			} 
			catch (Exception) 
			{
			}

		}
		/// <summary>
		/// Takes an object array so it fits the MethodCallInvoker delegate that Closer passes to
		/// ControlInvoker.
		/// </summary>
		public void CloseForm(object[] arguments)
		{
			try 
			{
				Cursor.Current = Cursors.Default;
				this.Close();
			} 
			catch 
			{
			}
		}

		/// <summary>
		/// Runs on a worker thread: shows the wait cursor, waits one second, drops the key filter,
		/// then asks a ControlInvoker built on this form to run CloseForm.
		/// </summary>
		private void Closer()
		{
			Cursor.Current = Cursors.WaitCursor;
			System.Threading.Thread.Sleep(1000);
			ApplicationEx.RemoveMessageFilter(escapeKeyFilter);

			ControlInvoker ci = new ControlInvoker(this);
			ci.Invoke(new MethodCallInvoker(this.CloseForm), new object[0]);
		}

		/// <summary>
		/// Only a change of orientation resizes the browser, so a resize that keeps the same shape
		/// does nothing.
		/// </summary>
		private void FrmFeedItemDetail_Resize(object sender, System.EventArgs e)
		{

			Globals.ScreenOrientation theCurrentOrientation;
			string theMessage;

			try 
			{
				// Set the new orientation
				theCurrentOrientation = Globals.ScreenOrientation.Portrait;
				if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
				{
					theCurrentOrientation = Globals.ScreenOrientation.Landscape;
				}

				// If the orientation has change, reset the size
				if (theCurrentOrientation != currentOrientation) 
				{
					currentOrientation = theCurrentOrientation;
					SizeForm();
				}

			}
			catch (OutOfMemoryException)
			{
				theMessage = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(theMessage, "Low Memory", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand,
					MessageBoxDefaultButton.Button1);		
			}
			catch (Exception) 
			{
			}
		}
		/// <summary>
		/// When the form comes back after a link was sent to the external browser, the embedded
		/// browser is stopped and the current post is drawn again. The redraw is delayed on a
		/// worker thread. The setting is compared case-insensitively and defaults to "true" when it
		/// is not stored.
		/// </summary>
		private void FrmFeedItemDetail_Activated(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Read the app setting
				bool launchExternalBrowser = false;
				if (parentForm.parentForm.MySettings.GetSetting("LaunchExternalBrowser", "true").ToUpper() == "TRUE")
				{
					launchExternalBrowser = true;
				}

				// If the browser has navigated off, bring it back 
				if (launchExternalBrowser && navigating)
				{
					this.browser.Stop();
					System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(this.SleepAndShowOriginalPost));
					t.Start();
				}

				// Set the flag back to false
				navigating = false;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		private void browser_DocumentCompleted(object sender, OpenNETCF.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
		{
			Cursor.Current = Cursors.Default;
		}
		
		/// <summary>
		/// Every navigation in the embedded browser sets the flag. With the setting on, the target
		/// URL is also handed to ViewFullPost. The navigation itself is not cancelled here; the
		/// Activated handler later replaces the page with the post.
		/// </summary>
		private void browser_Navigating(object sender, OpenNETCF.Windows.Forms.WebBrowserNavigatingEventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			navigating = true;
			
			// Read the app setting
			bool launchExternalBrowser = false;
			if (parentForm.parentForm.MySettings.GetSetting("LaunchExternalBrowser", "true").ToUpper() == "TRUE")
			{
				launchExternalBrowser = true;
			}

			// Open the link in the external browser
			if (launchExternalBrowser)
				ViewFullPost(e.Url);
		}
		private void browser_Navigated(object sender, OpenNETCF.Windows.Forms.WebBrowserNavigatedEventArgs e)
		{
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Waits 800 ms off the UI thread, then uses a ControlInvoker on this form to run
		/// ShowOriginalPost.
		/// </summary>
		private void SleepAndShowOriginalPost()
		{
			System.Threading.Thread.Sleep(800);
			ControlInvoker ci = new ControlInvoker(this);
			ci.Invoke(new MethodCallInvoker(this.ShowOriginalPost), new object[0]);
		}

		private void ShowOriginalPost(object[] arguments)
		{
			ShowOriginalPost();
		}

		/// <summary>
		/// Redraws the current post without marking it read or touching the menu.
		/// </summary>
		private void ShowOriginalPost()
		{
			TaskListItem item = feedItemsList[feedItemIndex] as TaskListItem;
			FeedItem feedItem = feedItems[item.TaskID];

			// Redisplay the post
			DisplayPost(feedItem);
		}

		// the post's title, linked to the post, above its text
		private void DisplayPost(FeedItem feedItem)
		{
			// Link and title are HTML-encoded. Description is appended as is, so its own markup
			// renders in the browser.
			string hyperlink = "<A HREF=\"" + WebUtility.HtmlEncode(feedItem.Link) + "\">" + WebUtility.HtmlEncode(feedItem.Title) + "</A><HR>";
			browser.DocumentText = hyperlink + feedItem.Description;
		}

        private void ClipPost(FeedItem feedItem)
        {
            
            // An already clipped post is left alone without a prompt; on Yes the flag is set and
            // the post's Id is recorded in the globals.
            if (feedItem.Clipped == false)
            {
                string theMessage = "Are you sure you want to clip this post?";

                if (MessageBox.Show(theMessage, 
                    "Clip Post", 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    feedItem.Clipped = true;
                    parentForm.parentForm.MyGlobals.AddToClippedPosts(feedItem.Id);                  
                }
            }
        }

		/// <summary>
		/// Displays the post, then marks it read in three places: the feed item, the list entry's
		/// state and the globals' read list.
		/// </summary>
		public void ShowCurrentPost(FeedItem feedItem, TaskListItem taskListItem) 
		{
			// Set the post
			DisplayPost(feedItem);

			// Mark it read
			try 
			{
				feedItem.Read = true;
				taskListItem.State = TaskListItem.state.READ_ENABLED;
				parentForm.parentForm.MyGlobals.AddToReadUnreadPosts(true, feedItem.Id);
			} 
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Menu state for the list: one post disables both moves and turns Next into Done; on the
		/// last post Next becomes Done and Next Post is disabled; on the first, Previous Post is
		/// disabled. For example, with three posts and index 2 the menu shows Done.
		/// </summary>
		public void ShowCurrentPost()
		{
			try 
			{
				TaskListItem item = feedItemsList[feedItemIndex] as TaskListItem;
				FeedItem feedItem = feedItems[item.TaskID];
				ShowCurrentPost(feedItem, item);

				// Enable/Disable the content menu
				mnuNext.Text = "Next";
				if (!mnuNextPost.Enabled)				
					mnuNextPost.Enabled = true;
				if (!mnuPreviousPost.Enabled)				
					mnuPreviousPost.Enabled = true;

				if (feedItems.Count == 1)
				{
					mnuNext.Text = "Done";
					mnuNextPost.Enabled = false;
					mnuPreviousPost.Enabled = false;
				}
				else if (feedItemIndex == feedItems.Count - 1)
				{
					mnuNext.Text = "Done";
					mnuNextPost.Enabled = false;	
				}
				else if (this.FeedItemIndex == 0)
				{
					mnuPreviousPost.Enabled = false;
				}

			} 
			catch (OutOfMemoryException)
			{
				string theMessage = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(theMessage, "Low Memory", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand,
					MessageBoxDefaultButton.Button1);		
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public int FeedItemIndex
		{
			set 
			{ 
				feedItemIndex = value; 
			}
			get { return this.feedItemIndex; }
		}

		/// <summary>
		/// Fills the whole client area with the browser.
		/// </summary>
		private void SizeForm()
		{			
			this.browser.Bounds = new Rectangle(0, 0, this.ClientSize.Width, this.ClientSize.Height);		
			this.browser.Visible = true;
		}

		private void ViewFullPost(string hyperlink)
		{
			try 
			{
				Cursor.Current = Cursors.WaitCursor;

				// only a web address goes to the phone's browser, never a program or file on the phone
				Uri address = new Uri(hyperlink);
				// A relative or malformed link already fails in the Uri constructor. Any scheme
				// other than http or https, such as mailto, is refused. Both failures reach the
				// general catch, which names the link in a message box.
				if (address.Scheme != Uri.UriSchemeHttp && address.Scheme != Uri.UriSchemeHttps)
					throw new ArgumentException("not a web address");

				Shell shell = new Shell();
				shell.Execute(address.AbsoluteUri);
			}
			catch (OutOfMemoryException)
			{
				Cursor.Current = Cursors.Default;
				string theMessage = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(theMessage, "Low Memory", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand,
					MessageBoxDefaultButton.Button1);		
			}
			catch (Exception theException) 
			{
				Cursor.Current = Cursors.Default;
				MessageBox.Show("Could not launch " + hyperlink + ": " + theException.Message, 
					"Full Post Browsing", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand,
					MessageBoxDefaultButton.Button1);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Both callers pass true for okay. Moving forward from index 1 of three posts shows index
		/// 2, then sets Done because it is now the last. Moving back always restores Next and
		/// re-enables Next Post before the bound check. Errors while looking up or showing a post
		/// are swallowed, leaving the index as it was incremented or decremented.
		/// </summary>
		private void DoNavigation(bool forward, bool okay)
		{
			try 
			{
				Cursor.Current = Cursors.WaitCursor;

				// Forward or backward
				if (forward) 
				{
					// Are we allowed to
					if (okay) 
					{
						this.mnuPreviousPost.Enabled = true;
						try 
						{
							if (this.feedItemIndex < this.feedItems.Count -1) 
							{
								feedItemIndex++;

								TaskListItem item = feedItemsList[feedItemIndex] as TaskListItem;
								FeedItem feedItem = feedItems[item.TaskID];
								ShowCurrentPost(feedItem, item);
							}
							
							// Update the next button if necessary
							if (this.feedItemIndex == this.feedItems.Count -1) 
							{
								mnuNext.Text = "Done";
								mnuNextPost.Enabled = false;
							}
						}
						catch { }
					}
				} 
				else 
				{
					// Are we allowed to
					if (okay)
					{						
						mnuNext.Text = "Next";
						this.mnuNextPost.Enabled = true;
						try 
						{
							if (this.feedItemIndex > 0) 
							{
								feedItemIndex--;

								TaskListItem item = feedItemsList[feedItemIndex] as TaskListItem;
								FeedItem feedItem = feedItems[item.TaskID];
								ShowCurrentPost(feedItem, item);
							}

							// Update the previous button
							if (this.feedItemIndex == 0) 
							{
								this.mnuPreviousPost.Enabled = false;
							}
						}
						catch { }
					}
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Closes the same way as the Escape key, through Closer on a worker thread.
		/// </summary>
		private void mnuDone_Click(object sender, System.EventArgs e)
		{
			System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(this.Closer));
			t.Start(); 
		}

		private void mnuNextPost_Click(object sender, System.EventArgs e)
		{
			try 
			{
				// The button's text decides the action: "Next" advances and anything else, such as
				// "Done", closes the form.
				if (mnuNext.Text.ToUpper() == "NEXT") 
				{
					DoNavigation(true, true);
				} 
				else 
				{
					System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ThreadStart(this.Closer));
					t.Start();
				}
			} 
			catch (Exception) 
			{
			}
		}

		private void mnuPreviousPost_Click(object sender, System.EventArgs e)
		{
			try 
			{
				DoNavigation(false, true);
			} 
			catch (Exception) 
			{
			}
		}

		/// <summary>
		/// Looks up the current post the same way as ShowCurrentPost; errors other than low memory
		/// are ignored.
		/// </summary>
		private void mnuClipPost_Click(object sender, System.EventArgs e)
		{
			try 
			{
				TaskListItem item = feedItemsList[feedItemIndex] as TaskListItem;
				FeedItem feedItem = feedItems[item.TaskID];
				ClipPost(feedItem);
			}
			catch (OutOfMemoryException)
			{
				string theMessage = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(theMessage, "Low Memory", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand,
					MessageBoxDefaultButton.Button1);		
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Opens the post's own link in the external browser whatever the LaunchExternalBrowser
		/// setting says.
		/// </summary>
		private void mnuViewFullPost_Click(object sender, System.EventArgs e)
		{
			try 
			{
				TaskListItem item = feedItemsList[feedItemIndex] as TaskListItem;
				FeedItem feedItem = feedItems[item.TaskID];
				ViewFullPost(feedItem.Link);
			}
			catch (OutOfMemoryException)
			{
				string theMessage = "This action can not be performed. Your device is running low on memory.";
				MessageBox.Show(theMessage, "Low Memory", 
					MessageBoxButtons.OK, MessageBoxIcon.Hand,
					MessageBoxDefaultButton.Button1);		
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
	}
}
