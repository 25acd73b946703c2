/*
 * Holds state that the reader shares: the screen orientation enum, a bounded cache of feeds, and
 * the ID lists of read, unread and clipped posts.
 */
using System;
using System.Collections;

using ZalbeRio.NewsGatorAPI;

namespace ZalbeRio.SmartRead.Utils
{
	public class Globals
	{
		// -------------------------------------------------------------------
		// enums
		// -------------------------------------------------------------------
	    [FlagsAttribute]
	    public enum ScreenOrientation
	    {
	        Portrait = 0x0,
	        Landscape = 0x1
	    }

		public ngFeed[] feedsRestored = new ngFeed[4];
		public int insertIndex = 0;
		
		/// <summary>
		/// The next slot to fill; it can pass the capacity, which AddFeedToCache checks before
		/// inserting.
		/// </summary>
		private int feedsCachedInsertIndex = 0;
		private int numberOfFeedsToCache = 0;
		private ArrayList feedsCached;

		public ArrayList readPosts = new ArrayList();
		public ArrayList unreadPosts = new ArrayList();
		public ArrayList clippedPosts = new ArrayList();

        public Globals(int numberOfFeedsToCache)
        {
            this.feedsCached = new ArrayList(numberOfFeedsToCache);
            this.numberOfFeedsToCache = numberOfFeedsToCache;
        }

        public void AddFeedToCache(ngFeed feed, bool wrap)
        {
			try 
			{
				// When full, wrap restarts at slot 0 and replaces cached feeds in order; without
				// wrap the feed is dropped.
				if (feedsCachedInsertIndex >= numberOfFeedsToCache)
				{
					if (wrap)
					{
						feedsCachedInsertIndex = 0;
					}
					else
					{
						return;
					}
				}

				// Replacement keeps the count at capacity: with capacity 3 holding A, B, C, adding
				// D with wrap gives D, B, C and the next slot is 1.
				if (!feedsCached.Contains(feed))
				{
					// a wrapped index replaces the feed cached there
					if (feedsCachedInsertIndex < feedsCached.Count)
						feedsCached.RemoveAt(feedsCachedInsertIndex);
					feedsCached.Insert(feedsCachedInsertIndex, feed);
					feedsCachedInsertIndex++;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// An ID sits in at most one of the read and unread lists, moving when its state changes;
		/// repeated calls add nothing twice.
		/// </summary>
		public void AddToReadUnreadPosts(bool read, string id)
		{
			if (read)
			{
				if (!readPosts.Contains(id))
				{
					readPosts.Add(id);
				}
				if (unreadPosts.Contains(id))
				{
					unreadPosts.Remove(id);
				}
			}
			else // unread
			{
				if (!unreadPosts.Contains(id))
				{
					unreadPosts.Add(id);
				}
				if (readPosts.Contains(id))
				{
					readPosts.Remove(id);
				}
			}
		}

		public void AddToClippedPosts(string id)
		{
			if (!clippedPosts.Contains(id))
			{
				clippedPosts.Add(id);
			}
		}

		public void ClearFeedCache()
		{
			feedsCached.Clear();
			feedsCachedInsertIndex = 0;
		}

		/// <summary>
		/// The feed argument stays as passed when no cached feed has this Id.
		/// </summary>
		public void GetFeedFromCache(int feedId, ref ngFeed feed)
		{
			try
			{
				foreach(ngFeed feedCached in feedsCached)
				{
					if (feedCached.Id == feedId)
					{
						feed = feedCached;
						break;
					}
				}
			}
			catch
			{
			}
		}
	}
}
