/*
 * Drives the folder picker, the new-folder dialog, a post's detail view and the dialog caption
 * helpers through Ui, on a file system where the phone's folders such as /My Documents and
 * /Storage Card exist as real directories. Each test arms its dialog answers with Ui.When before
 * the action that opens the dialog, because a modal ShowDialog or PerformClick blocks until a
 * timer tick answers it. A When nested inside another is armed only once the outer dialog has been
 * seen, so the nesting gives the order in which the program must show its dialogs.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.SmartRead;
using ZalbeRio.SmartRead.Controls;

namespace SmartRead.Tests
{
	// these run inside stubs/device, whose "\" is the phone's
	public class DeviceTests : UiTest
	{
		/// <summary>
		/// Single throws when the node has no child with that text, or more than one, so a missing
		/// or duplicated folder name fails the test at once.
		/// </summary>
		static TreeNode Child(TreeNode node, string name)
		{
			return node.Nodes.Cast<TreeNode>().Single(child => child.Text == name);
		}

		[Fact]
		public void StorageLocationShowsThePhoneAndMovesTheFeedsToTheChosenFolder()
		{
			string storage = Ui.NewFolder();
			Ui.WriteSettings("UserName", "alice", "Password", "secret", "FeedStorage", storage);
			// The feed file is put in the old storage folder so that its move can be checked, and
			// AppConfig.xml is copied there so the test can check that it stays behind rather than
			// moving with the feeds.
			string feed = Ui.WriteFeed(storage, 5, "Fifth", "a", false, 1);
			File.Copy(Ui.AppConfig, Path.Combine(storage, "AppConfig.xml"));
			string[] top = null;
			string selected = null, refusal = null;
			Assert.Equal(DialogResult.OK, Ui.SignIn(new Sync(), new TreeView(), new ArrayList(), delegate(Form login)
			{
				// The picker is opened by login menu 1,0 below; its first OK is pressed with
				// nothing selected to get the refusal box, and only after that box is answered is
				// the picker answered again with My Documents.
				Ui.When("FrmDirectoryPicker", delegate(Form picker)
				{
					TreeView folders = Ui.Get<TreeView>(picker, "treDirectory");
					top = folders.Nodes[0].Nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
					selected = (string)folders.SelectedNode.Tag;
					// With the selection cleared, OK has no folder to use, and the test expects a
					// message box captioned Download Location.
					folders.SelectedNode = null;
					Ui.When("MessageBoxForm", delegate(Form box)
					{
						refusal = box.Text;
						box.DialogResult = DialogResult.OK;
						Ui.When("FrmDirectoryPicker", delegate(Form again)
						{
							folders.SelectedNode = Child(folders.Nodes[0], "My Documents");
							Ui.Click(again, 0);
						});
					});
					Ui.Click(picker, 0);
				});
				// PerformClick returns only when the modal picker has closed, so the login's OK
				// comes after the folder is chosen and the sign-in saves that folder.
				Ui.Click(login, 1, 0);
				Ui.Click(login, 0);
			}));

			// Subset checks that these four phone folders are all at the picker's top level;
			// others may be there too.
			Assert.Subset(top.ToHashSet(), new[] { "My Documents", "Program Files", "Storage Card", "Windows" }.ToHashSet());
			// The picker is expected to open with the saved FeedStorage folder selected, and that
			// node's Tag holds its path.
			Assert.Equal(storage, selected);
			Assert.Equal("Download Location", refusal);
			Assert.False(File.Exists(feed));
			Assert.True(File.Exists("/My Documents/5.xml"));
			Assert.True(File.Exists(Path.Combine(storage, "AppConfig.xml")));
			Assert.Equal("/My Documents", Ui.Saved("FeedStorage"));
			// /My Documents is shared by every test rather than being a fresh folder, so the moved
			// file is removed.
			File.Delete("/My Documents/5.xml");
		}

		[Fact]
		public void NewFolderIsMadeUnderTheSelectedOneAndSelectedAndAnEmptyNameMakesNone()
		{
			// A unique name keeps this folder from clashing with one that an earlier run left
			// behind.
			string name = "Feeds" + Guid.NewGuid().ToString("N");
			// The count taken before lets the last assert prove that only one directory was made,
			// so the empty-name attempt made none.
			int before = Directory.GetDirectories("/My Documents").Length;
			string selected = null;
			Ui.When("FrmDirectoryPicker", delegate(Form picker)
			{
				TreeView folders = Ui.Get<TreeView>(picker, "treDirectory");
				folders.SelectedNode = Child(folders.Nodes[0], "My Documents");
				// The first New Folder dialog is confirmed with its name left empty; only the
				// second is given a name and a message box answer.
				Ui.When("FrmNewFolder", delegate(Form empty) { Ui.Click(empty, 0); });
				// Menu 1,0 opens the New Folder dialog modally, so the second When below is armed
				// only after the first dialog has closed.
				Ui.Click(picker, 1, 0);
				Ui.When("FrmNewFolder", delegate(Form newFolder)
				{
					// OK with a name is expected to show one message box, which this answers.
					Ui.Answer(DialogResult.OK);
					Ui.Get<TextBox>(newFolder, "txtNewFolder").Text = name;
					Ui.Click(newFolder, 0);
				});
				Ui.Click(picker, 1, 0);
				// The folder just made is expected to be the selected node.
				selected = folders.SelectedNode.Text;
				// Menu 1,1 is expected to close the picker; otherwise the ShowDialog below would
				// never return.
				Ui.Click(picker, 1, 1);
			});

			// The When armed above answers this picker once it is visible.
			using (FrmDirectoryPicker picker = new FrmDirectoryPicker(null, "/Program Files/SmartRead"))
			{
				picker.ShowDialog();
			}

			Assert.Equal(name, selected);
			Assert.True(Directory.Exists("/My Documents/" + name));
			Assert.Equal(before + 1, Directory.GetDirectories("/My Documents").Length);
		}

		[Fact]
		public void FullPostAndALinkClickedInAPostOpenThePhonesBrowser()
		{
			// The test expects each launch of iexplore.exe to add one line to this file, so the
			// file is deleted first and the line counts start from zero.
			File.Delete("/Windows/iexplore.txt");
			string storage = Ui.NewFolder();
			// The apostrophe in the post id puts a quote character into its link. WebBrowser's
			// link pattern stops at a raw apostrophe, so the full link expected below shows that
			// the page writes the href in encoded form, which HtmlDecode turns back.
			Ui.WriteFeed(storage, 9, "Ninth", "it's", false, 1);
			FrmHome home = Ui.Start(storage);
			Ui.Click(home, 0);
			FrmFeedItems feedItems = null;
			// The feed list fills asynchronously, so messages are pumped until the form is open
			// and shows the feed's one post.
			Ui.Pump(() => (feedItems = Ui.Open<FrmFeedItems>()) != null && Ui.Get<TaskListControl>(feedItems, "lstFeedItems").List.Count == 1);
			Ui.Get<TaskListControl>(feedItems, "lstFeedItems").SelectedItem = 0;
			// ViewFeed is private; it is called by reflection to open the selected post without
			// simulating a tap.
			typeof(FrmFeedItems).GetMethod("ViewFeed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(feedItems, null);
			FrmFeedItemDetail detail = Ui.Open<FrmFeedItemDetail>();

			Ui.Answer(DialogResult.OK); // a browser that could not be started is told, and nothing recorded
			// Menu 1,2 of the detail view is expected to open the full post in the browser.
			Ui.Click(detail, 1, 2);
			Ui.Pump(() => File.Exists("/Windows/iexplore.txt") && File.ReadAllLines("/Windows/iexplore.txt").Length == 1);
			Control browser = Ui.Get<Control>(detail, "browser");
			// OnClick is protected, so it is invoked by reflection to make the browser control
			// follow the link in its document.
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(browser, new object[] { EventArgs.Empty });
			Ui.Pump(() => File.ReadAllLines("/Windows/iexplore.txt").Length == 2);

			// There is one line per launch, and both carry the apostrophe unchanged.
			Assert.Equal(new[] { "http://example.org/it's", "http://example.org/it's" }, File.ReadAllLines("/Windows/iexplore.txt"));
		}

		[Fact]
		public void DialogsHandTheCaptionOverAndBackAndActivateThroughCoredll()
		{
			using (Form parent = new Form())
			using (Form dialog = new Form())
			{
				parent.Text = "NewsGator Mobile";
				// Between these two calls the caption is held by only one of the two forms at a
				// time.
				Dialogs.SetCaption(dialog, parent);
				Assert.Equal("NewsGator Mobile", dialog.Text);
				Assert.Equal("", parent.Text);

				Dialogs.ResetCaption(dialog, parent);
				Assert.Equal("NewsGator Mobile", parent.Text);
				Assert.Equal("", dialog.Text);

				// The parent is shown first so that it has a window to activate; the test passes
				// if Activate returns without throwing.
				parent.Show();
				Dialogs.Activate(parent);
			}
		}
	}
}
