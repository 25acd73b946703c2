using System.Collections;

namespace ZalbeRio.PodcastControl.RSS
{
	/// <summary>
	/// The posts of a feed, found by their post id.
	/// </summary>
	public class FeedItemCollection : CollectionBase
	{
		public void Add(FeedItem feedItem)
		{
			List.Add(feedItem);
		}

		public FeedItem this[string id]
		{
			get
			{
				foreach (FeedItem feedItem in List)
				{
					if (feedItem.Id == id)
					{
						return feedItem;
					}
				}
				return null;
			}
		}
	}
}
