/*
 * Field container for one post. Strings start empty, PubDate starts at DateTime.MinValue and the
 * three flags start false. StoreManager writes each field as one element.
 */
using System;

namespace ZalbeRio.PodcastControl.RSS
{
	/// <summary>
	/// One post of a feed.
	/// </summary>
	public class FeedItem
	{
		public string Id = string.Empty;
		public string Title = string.Empty;
		public string Link = string.Empty;
		public string Description = string.Empty;
		public DateTime PubDate = DateTime.MinValue;
		public string Author = string.Empty;
		public string NGRating = string.Empty;
		public bool Read = false;
		public bool Clipped = false;
		public bool Scrubbed = false;
	}
}
