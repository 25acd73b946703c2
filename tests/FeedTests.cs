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
		static FrmFeedItems OpenFeed(FrmHome home)
		{
			Ui.Click(home, 0);
			FrmFeedItems feedItems = null;
			Ui.Pump(() => (feedItems = Ui.Open<FrmFeedItems>()) != null && !Ui.Get<ProgressBar>(feedItems, "pbaPostRestore").Visible);
			return feedItems;
		}

		static string[] Posts(FrmFeedItems feedItems)
		{
			return Ui.Get<TaskListControl>(feedItems, "lstFeedItems").List.Cast<TaskListItem>().Select(item => item.TaskID).ToArray();
		}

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
			Assert.False(home.Visible);
			feedItems.Close();
			home.Close();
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
			System.Func<string> clipQuestion = Ui.Answer(DialogResult.Yes);
			Ui.Click(feedItems, 1, 1);
			Assert.Equal("Clip Post", clipQuestion());
			Ui.Click(feedItems, 1, 2);

			Assert.Contains("a", home.MyGlobals.readPosts.Cast<string>());
			Assert.Contains("a", home.MyGlobals.clippedPosts.Cast<string>());
			Assert.Equal("Eighth (1)", Ui.Tree(home).Nodes[0].Text);
			Assert.True(home.Visible);

			feedItems = OpenFeed(home);
			ngFeed feed = Ui.Get<ngFeed>(feedItems, "feed");
			Assert.True(feed.Items["a"].Read);
			Assert.True(feed.Items["a"].Clipped);
			Assert.False(feed.Items["b"].Read);

			Ui.Click(feedItems, 0);
			Assert.Contains("b", home.MyGlobals.readPosts.Cast<string>());
			Ui.Click(feedItems, 1, 2);

			Assert.Empty(Ui.Tree(home).Nodes);
			Assert.False(System.IO.File.Exists(file));
			home.Close();
		}
	}
}
