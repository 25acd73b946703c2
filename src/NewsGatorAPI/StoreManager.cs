/*
 * Writes an ngFeed to an RSS 2.0 file at the path given to the constructor. The standard channel
 * and item elements hold the feed and post text. Elements under the ng prefix hold NewsGator ids,
 * the folder, the read, clipped and scrubbed flags, and the rating. Each Store call builds the
 * whole document again from the feed's current items, with the writer created on the file path.
 */
using System;
using System.Xml;
using ZalbeRio.PodcastControl.RSS;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// Keeps a feed on the phone as an RSS 2.0 file with NewsGator's ng: elements.
	/// </summary>
	public class StoreManager
	{
		private const string ngNamespace = "http://newsgator.com/schema/extensions";

		private ngFeed feed;
		private string feedFile;

		public StoreManager(ngFeed feed, string feedFile)
		{
			this.feed = feed;
			this.feedFile = feedFile;
		}

		// -------------------------------------------------------------------
		// Store(bool): rewrites the whole feed file, indented or not
		// -------------------------------------------------------------------
		public void Store(bool indent)
		{
			XmlTextWriter writer = null;
			try
			{
				writer = new XmlTextWriter(feedFile, System.Text.Encoding.UTF8);
				writer.Formatting = indent ? Formatting.Indented : Formatting.None;
				writer.WriteStartDocument();
				writer.WriteStartElement("rss");
				writer.WriteAttributeString("version", "2.0");
				// The ng prefix is declared once on the rss root, so the later namespaced
				// WriteElementString calls can write ng:-prefixed elements.
				writer.WriteAttributeString("xmlns", "ng", null, ngNamespace);
				writer.WriteStartElement("channel");
				writer.WriteElementString("title", feed.Title);
				writer.WriteElementString("link", feed.Link);
				writer.WriteElementString("description", feed.Description);
				writer.WriteElementString("id", ngNamespace, feed.Id.ToString());
				writer.WriteElementString("folderId", ngNamespace, feed.FolderID.ToString());

				foreach (FeedItem item in feed.Items)
				{
					writer.WriteStartElement("item");
					writer.WriteElementString("title", item.Title);
					writer.WriteElementString("link", item.Link);
					writer.WriteElementString("description", item.Description);
					// The date is converted to UTC and written in the "r" (RFC 1123) pattern,
					// which RSS pubDate expects.
					writer.WriteElementString("pubDate", item.PubDate.ToUniversalTime().ToString("r"));
					writer.WriteElementString("author", item.Author);
					writer.WriteElementString("postId", ngNamespace, item.Id);
					// bool.ToString writes these flags as "True" or "False".
					writer.WriteElementString("read", ngNamespace, item.Read.ToString());
					writer.WriteElementString("clipped", ngNamespace, item.Clipped.ToString());
					writer.WriteElementString("scrubbed", ngNamespace, item.Scrubbed.ToString());
					writer.WriteElementString("avgRating", ngNamespace, item.NGRating);
					writer.WriteEndElement();
				}

				// The first call closes channel and the second closes rss, matching the two start
				// calls.
				writer.WriteEndElement();
				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			finally
			{
				// The writer is null if its constructor threw, so Close runs only for an opened
				// writer.
				if (writer != null)
				{
					writer.Close();
				}
			}
		}
	}
}
