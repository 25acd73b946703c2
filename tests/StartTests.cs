/*
 * Tests the program's start: the home list built from the feed files in the storage folder, the
 * first sign-in that FrmHome opens, and FrmLogin saving its fields and options to AppConfig.xml
 * and handing the credentials to Sync. Each test writes AppConfig.xml first. Dialogs are answered
 * by Ui.When timers armed before the form that shows them.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.SmartRead;

namespace SmartRead.Tests
{
	public class StartTests : UiTest
	{
		[Fact]
		public void HomeListShowsEachFeedFileWithItsUnreadCountButNotAppConfig()
		{
			string storage = Ui.NewFolder();
			// Posts are given as (id, read, day) triples: feed 1 has one unread post of two, and
			// feed 2 has two unread, which gives the counts in brackets.
			Ui.WriteFeed(storage, 1, "First", "a", false, 1, "b", true, 2);
			Ui.WriteFeed(storage, 2, "Second", "c", false, 1, "d", false, 2);
			// A valid feed file renamed AppConfig.xml must still be left out of the list.
			File.Move(Ui.WriteFeed(storage, 3, "Settings", "e", false, 1), Path.Combine(storage, "AppConfig.xml"));

			FrmHome home = Ui.Start(storage);

			string[] feeds = Ui.Tree(home).Nodes.Cast<TreeNode>().Select(node => node.Text).OrderBy(text => text).ToArray();
			Assert.Equal(new[] { "First (1)", "Second (2)" }, feeds);
		}

		[Fact]
		public void FirstSignInRefusesAnEmptyPasswordAndClosingItEndsTheProgram()
		{
			// With RememberMe false, the saved password is expected not to fill the box, so OK on
			// the sign-in is refused as an empty password.
			Ui.WriteSettings("UserName", "alice", "Password", "secret", "RememberMe", "false");
			// The old timestamp lets the last assert check that a refused and then cancelled
			// sign-in never rewrites AppConfig.xml.
			File.SetLastWriteTime(Ui.AppConfig, new System.DateTime(2007, 1, 1));
			string password = null, caption = null;
			Ui.When("FrmLogin", delegate(Form login)
			{
				password = Ui.Get<TextBox>(login, "txtPassword").Text;
				Ui.When("MessageBoxForm", delegate(Form box)
				{
					caption = box.Text;
					box.DialogResult = DialogResult.OK;
					// Cancelling the reopened sign-in is expected to end the program by closing or
					// hiding the home form, which the pump below waits for.
					Ui.When("FrmLogin", delegate(Form again) { again.DialogResult = DialogResult.Cancel; });
				});
				Ui.Click(login, 0);
			});

			FrmHome home = new FrmHome();
			home.Show();
			Ui.Pump(() => home.IsDisposed || !home.Visible);

			Assert.Equal("", password);
			Assert.Equal("NewsGator Mobile Credentials", caption);
			Assert.Equal(new System.DateTime(2007, 1, 1), File.GetLastWriteTime(Ui.AppConfig));
		}

		[Fact]
		public void SignInSavesTheSettingsAndHandsTheCredentialsToSyncAndANewUserClearsTheList()
		{
			Ui.WriteSettings("UserName", "alice", "Password", "secret");
			Sync sync = new Sync();
			// The token and the tree node are the previous user's state, which a sign-in as a
			// different user is expected to clear.
			sync.SyncToken = "token";
			TreeView tree = new TreeView();
			tree.Nodes.Add("alice's feed");

			Assert.Equal(DialogResult.OK, Ui.SignIn(sync, tree, new ArrayList(), delegate(Form login)
			{
				Ui.Get<TextBox>(login, "txtUserName").Text = "bob";
				Ui.Get<TextBox>(login, "txtPassword").Text = "pw";
				Ui.Click(login, 0);
			}));

			Assert.Equal("bob", Ui.Saved("UserName"));
			Assert.Equal("pw", Ui.Saved("Password"));
			Assert.Equal("bob", sync.Credentials.UserName);
			Assert.Equal("pw", sync.Credentials.Password);
			Assert.Equal("", sync.SyncToken);
			Assert.Empty(tree.Nodes);

			// A second sign-in as the same user with Remember Me cleared is expected to blank the
			// saved password while keeping it in the credentials.
			Ui.SignIn(sync, tree, new ArrayList(), delegate(Form login)
			{
				Ui.Get<CheckBox>(login, "chkRememberMe").Checked = false;
				Ui.Click(login, 0);
			});
			Assert.Equal("", Ui.Saved("Password"));
			Assert.Equal("pw", sync.Credentials.Password);
		}

		[Fact]
		public void OptionsChosenInFrmSettingsAreSavedWithTheSignIn()
		{
			Ui.WriteSettings("UserName", "alice", "Password", "secret");
			string version = null;
			Assert.Equal(DialogResult.OK, Ui.SignIn(new Sync(), new TreeView(), new ArrayList(), delegate(Form login)
			{
				// FrmSettings opens from login menu 1,1 and is answered by its own When; its OK
				// returns to the login, whose OK then saves everything.
				Ui.When("FrmSettings", delegate(Form options)
				{
					version = Ui.Get<Label>(options, "lblVersion").Text;
					Ui.Get<CheckBox>(options, "chkLaunchExternalBrowser").Checked = false;
					Ui.Get<CheckBox>(options, "chkPostsDescending").Checked = false;
					Ui.Click(options, 0);
				});
				Ui.Click(login, 1, 1);
				Ui.Click(login, 0);
			}));

			Assert.Equal("False", Ui.Saved("LaunchExternalBrowser"));
			// This option was not touched, so the saved True is what the form held from the start.
			Assert.Equal("True", Ui.Saved("MaximumPostsPerFeedEnabled"));
			Assert.Equal("False", Ui.Saved("SortPostsDescendingDate"));
			Assert.Equal("Version 1.0.0", version);
		}
	}
}
