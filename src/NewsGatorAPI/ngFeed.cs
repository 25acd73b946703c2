using ZalbeRio.PodcastControl.RSS;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// A feed synchronised from NewsGator Online, with its posts.
	/// </summary>
	public class ngFeed
	{
		public int Id = 0;
		public int FolderID = 0;
		public string Title = string.Empty;
		public string Description = string.Empty;
		public string Link = string.Empty;
		public FeedItemCollection Items = new FeedItemCollection();
	}
}
