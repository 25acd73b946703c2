using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.SmartRead;
using ZalbeRio.SmartRead.Controls;

namespace SmartRead.Tests
{
	public class FeedTests : UiTest
	{
		/// <summary>
		/// Clicks the home list's first menu item, then waits until the feed form is shown and its
		/// restore progress bar has hidden, so the posts are loaded before anything is asserted.
		/// </summary>
		static FrmFeedItems OpenFeed(FrmHome home)
		{
			Ui.Click(home, 0);
			FrmFeedItems feedItems = null;
			Ui.Pump(() => (feedItems = Ui.Open<FrmFeedItems>()) != null && !Ui.Get<ProgressBar>(feedItems, "pbaPostRestore").Visible);
			return feedItems;
		}

		// opens a feed of three unread posts, a, b and c, newest first
		static FrmFeedItems OpenUnread(out FrmHome home, out TaskListControl list)
		{
			string storage = Ui.NewFolder();
			// Each post is (id, read, day offset), so a is newest and c oldest at days 3, 2 and 1.
			// None is read, so the home node reads "Tenth (3)".
			Ui.WriteFeed(storage, 10, "Tenth", "a", false, 3, "b", false, 2, "c", false, 1);
			home = Ui.Start(storage);
			FrmFeedItems feedItems = OpenFeed(home);
			list = Ui.Get<TaskListControl>(feedItems, "lstFeedItems");
			return feedItems;
		}

		static string[] Posts(FrmFeedItems feedItems)
		{
			return Ui.Get<TaskListControl>(feedItems, "lstFeedItems").List.Cast<TaskListItem>().Select(item => item.TaskID).ToArray();
		}

		/// <summary>
		/// The days are a 1, b 3 and c 2. Descending date gives b, c, a and ascending gives a, c,
		/// b; b being read does not change its place.
		/// </summary>
		[Theory]
		[InlineData("True", new[] { "b", "c", "a" })]
		[InlineData("False", new[] { "a", "c", "b" })]
		public void FeedOpensWithItsPostsInDateOrderAndItsTitle(string descending, string[] order)
		{
			string storage = Ui.NewFolder();
			Ui.WriteFeed(storage, 7, "Seventh", "a", false, 1, "b", true, 3, "c", false, 2);
			FrmHome home = Ui.Start(storage, "SortPostsDescendingDate", descending);

			FrmFeedItems feedItems = OpenFeed(home);

			Assert.Equal(order, Posts(feedItems));
			Assert.Equal("Seventh", Ui.Get<Label>(feedItems, "lblHeading").Text);
			// The home form hides while a feed is open.
			Assert.False(home.Visible);
		}

		[Fact]
		public void MarkReadClipAndMarkAllReachGlobalsAndTheFeedFile()
		{
			string storage = Ui.NewFolder();
			string file = Ui.WriteFeed(storage, 8, "Eighth", "a", false, 3, "b", false, 2, "c", true, 1);
			FrmHome home = Ui.Start(storage);

			FrmFeedItems feedItems = OpenFeed(home);
			Ui.Get<TaskListControl>(feedItems, "lstFeedItems").SelectedItem = 0;
			Ui.Click(feedItems, 1, 0);
			// The answer must be armed before the click, because the click shows a modal box that
			// blocks until the timer answers it.
			System.Func<string> clipQuestion = Ui.Answer(DialogResult.Yes);
			Ui.Click(feedItems, 1, 1);
			Assert.Equal("Clip Post", clipQuestion());
			Ui.Click(feedItems, 1, 2);

			Assert.Contains("a", home.MyGlobals.readPosts.Cast<string>());
			Assert.Contains("a", home.MyGlobals.clippedPosts.Cast<string>());
			// Only a was marked read and c was read already, so one unread post, b, is left in the
			// count.
			Assert.Equal("Eighth (1)", Ui.Tree(home).Nodes[0].Text);
			Assert.True(home.Visible);

			// Reopening loads the feed from its file, so these checks show that the marks were
			// stored and are not only held in memory.
			feedItems = OpenFeed(home);
			ngFeed feed = Ui.Get<ngFeed>(feedItems, "feed");
			Assert.True(feed.Items["a"].Read);
			Assert.True(feed.Items["a"].Clipped);
			Assert.False(feed.Items["b"].Read);

			Ui.Click(feedItems, 0);
			Assert.Contains("b", home.MyGlobals.readPosts.Cast<string>());
			Ui.Click(feedItems, 1, 2);

			// With every post read, leaving the feed drops it from the home list and deletes its
			// file.
			Assert.Empty(Ui.Tree(home).Nodes);
			Assert.False(System.IO.File.Exists(file));
		}

		[Fact]
		public void AFeedThatCannotBeStoredIsToldAndTheHomeListComesBack()
		{
			FrmHome home;
			TaskListControl list;
			FrmFeedItems feedItems = OpenUnread(out home, out list);
			// A read-only file makes storing fail when the feed is left. The home node still
			// counts three because the file was not rewritten.
			System.IO.File.SetAttributes(feedItems.FeedFile, System.IO.FileAttributes.ReadOnly);
			list.SelectedItem = 0;
			Ui.Click(feedItems, 1, 0);

			System.Func<string> refusal = Ui.Answer(DialogResult.OK);
			Ui.Click(feedItems, 1, 2);

			Assert.Equal("Store Feed", refusal());
			Ui.Pump(() => home.Visible);
			Assert.Equal("Tenth (3)", Ui.Tree(home).Nodes[0].Text);
		}

		[Fact]
		public void KeysMoveTheSelectionToggleReadAskToClipAndEnterOrATapOpensThePost()
		{
			FrmHome home;
			TaskListControl list;
			FrmFeedItems feedItems = OpenUnread(out home, out list);

			Ui.Key(list, Keys.Down);
			Ui.Key(list, Keys.Down);
			Ui.Key(list, Keys.Up);
			Assert.Equal(0, list.SelectedItem);
			Ui.Key(list, Keys.Left);
			Assert.Equal(TaskListItem.state.READ_ENABLED, ((TaskListItem)list.List[0]).State);
			Assert.Contains("a", home.MyGlobals.readPosts.Cast<string>());
			System.Func<string> clipQuestion = Ui.Answer(DialogResult.No);
			Ui.Key(list, Keys.Right);
			Assert.Equal("Clip Post", clipQuestion());
			Assert.Empty(home.MyGlobals.clippedPosts);

			Ui.Key(list, Keys.Enter);
			FrmFeedItemDetail detail = Ui.Open<FrmFeedItemDetail>();
			Assert.Equal(0, detail.FeedItemIndex);
			detail.Close();
			Ui.Pump(() => feedItems.Visible);
			// Item height is only known once the list has laid out. A tap at twice the height plus
			// 5 falls inside row 2: with a height of 20, y is 45, which lies in 40 to 60.
			Ui.Pump(() => Ui.Get<int>(list, "m_itemHeight") > 0);
			Ui.Tap(list, 20, Ui.Get<int>(list, "m_itemHeight") * 2 + 5);
			detail = Ui.Open<FrmFeedItemDetail>();
			Assert.Equal(2, detail.FeedItemIndex);
		}

		[Fact]
		public void APostMovesThroughThePostsMarkingThemReadClipsAndClosesOnDoneAndEscape()
		{
			FrmHome home;
			TaskListControl list;
			FrmFeedItems feedItems = OpenUnread(out home, out list);
			list.SelectedItem = 0;
			Ui.Key(list, Keys.Enter);
			FrmFeedItemDetail detail = Ui.Open<FrmFeedItemDetail>();
			// The first post has no previous post.
			Assert.False(Ui.Get<MenuItem>(detail, "mnuPreviousPost").Enabled);

			Ui.Click(detail, 0);
			Ui.Click(detail, 0);
			// Two Next clicks from post 0 reach the last post, where Next turns into Done.
			Assert.Equal(2, detail.FeedItemIndex);
			Assert.Equal("Done", Ui.Get<MenuItem>(detail, "mnuNext").Text);
			Assert.False(Ui.Get<MenuItem>(detail, "mnuNextPost").Enabled);
			Ui.Click(detail, 1, 1);
			Assert.Equal(1, detail.FeedItemIndex);
			Assert.Equal("Next", Ui.Get<MenuItem>(detail, "mnuNext").Text);
			// Sorted, because only the set of posts read while moving through them matters, not
			// the order.
			Assert.Equal(new[] { "a", "b", "c" }, home.MyGlobals.readPosts.Cast<string>().OrderBy(id => id));
			Ui.Answer(DialogResult.Yes);
			Ui.Click(detail, 1, 3);
			Assert.Equal(new[] { "b" }, home.MyGlobals.clippedPosts.Cast<string>());

			Ui.Click(detail, 1, 4);
			Ui.Pump(() => detail.IsDisposed && feedItems.Visible);
			// Reads made in the detail form show in the list once it closes.
			Assert.All(list.List.Cast<TaskListItem>(), item => Assert.Equal(TaskListItem.state.READ_ENABLED, item.State));
			Assert.Equal(0, feedItems.UnreadCount);

			Ui.Key(list, Keys.Enter);
			detail = Ui.Open<FrmFeedItemDetail>();
			// The key-up goes through the application's message filters, which is how the detail
			// form learns of Escape.
			Message escapeUp = Message.Create(detail.Handle, 0x0101, (System.IntPtr)27, System.IntPtr.Zero);
			Application.FilterMessage(ref escapeUp);
			Ui.Pump(() => detail.IsDisposed && feedItems.Visible);
		}
	}
}
