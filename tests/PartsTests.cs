/*
 * Tests parts that need no running dialog: the settings file round trip, the feed cache's size
 * limit, title shortening in the task list, and the key filter's handling of two window messages.
 * PartsTests does not derive from UiTest, so no forms or timers are cleaned up after it.
 */
using System;
using System.IO;
using Xunit;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.SmartRead;
using ZalbeRio.SmartRead.Controls;
using ZalbeRio.SmartRead.Utils;
using Message = Microsoft.WindowsCE.Forms.Message;

namespace SmartRead.Tests
{
	public class PartsTests
	{
		[Fact]
		public void SettingsRoundTripThroughAppConfigWithDefaultsForMissingAndEmptyValues()
		{
			// Deleting AppConfig.xml first makes Fetch start with no saved values, so the default
			// is returned.
			File.Delete(Ui.AppConfig);
			Settings settings = new Settings();
			settings.Fetch();
			Assert.Equal("default", settings.GetSetting("UserName", "default"));

			settings.SetSetting("UserName", "alice");
			// An empty value is expected to read back as the default, not as an empty string.
			settings.SetSetting("Password", "");
			settings.UpdateFile();

			Settings fetched = new Settings();
			fetched.Fetch();
			Assert.Equal("alice", fetched.GetSetting("UserName", "default"));
			Assert.Equal("default", fetched.GetSetting("Password", "default"));
		}

		[Fact]
		public void FeedCacheKeepsItsSizeUnlessItWraps()
		{
			// A cache of size 2 is given three feeds. With false, the third is expected to be
			// refused and the first two kept; with true, it is expected to replace the oldest,
			// feed 1.
			Globals globals = new Globals(2);
			ngFeed[] feeds = new ngFeed[3];
			for (int i = 0; i < 3; i++)
			{
				feeds[i] = new ngFeed();
				feeds[i].Id = i + 1;
				globals.AddFeedToCache(feeds[i], false);
			}

			ngFeed found = null;
			globals.GetFeedFromCache(3, ref found);
			Assert.Null(found);
			globals.GetFeedFromCache(2, ref found);
			Assert.Same(feeds[1], found);

			globals.AddFeedToCache(feeds[2], true);
			globals.GetFeedFromCache(3, ref found);
			Assert.Same(feeds[2], found);
			// found is reset so that the Null assert below holds only if the lookup itself yields
			// nothing, whether or not a miss writes the ref argument.
			found = null;
			globals.GetFeedFromCache(1, ref found);
			Assert.Null(found);

			globals.ClearFeedCache();
			globals.GetFeedFromCache(2, ref found);
			Assert.Null(found);
			globals.AddFeedToCache(feeds[0], false);
			globals.GetFeedFromCache(1, ref found);
			Assert.Same(feeds[0], found);
		}

		[Fact]
		public void ATitleWiderThanANarrowListIsCutDownToDots()
		{
			using (TaskListControl list = new TaskListControl())
			{
				// At 30 pixels wide the title cannot fit, so the list is expected to cut it and
				// end it with three dots.
				list.Size = new System.Drawing.Size(30, 30);
				list.InsertItem(0, new TaskListItem("1", TaskListItem.state.UNREAD_ENABLED, "A title much wider than the list", "", DateTime.Today));

				Assert.EndsWith("...", ((TaskListItem)list.List[0]).Title);
			}
		}

		[Fact]
		public void KeyFilterRaisesEscapeKeyUpAndSwallowsHotKeyTwo()
		{
			KeyFilter filter = new KeyFilter();
			int caught = 0;
			filter.MessageCaught += delegate { caught++; };

			Message escapeUp = new Message();
			// 0x0101 is WM_KEYUP and 27 is the Escape key; the filter raises MessageCaught and
			// returns false, so the key still reaches the control.
			escapeUp.Msg = 0x0101;
			escapeUp.WParam = (IntPtr)27;
			Assert.False(filter.PreFilterMessage(ref escapeUp));
			Assert.Equal(1, caught);

			Message hotKey = new Message();
			// 0x0312 is WM_HOTKEY; this message is swallowed by returning true, and no event is
			// raised.
			hotKey.Msg = 0x0312;
			hotKey.WParam = (IntPtr)2;
			Assert.True(filter.PreFilterMessage(ref hotKey));
			Assert.Equal(1, caught);
		}
	}
}
