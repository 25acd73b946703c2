/*
 * Holds a user's NewsGator session values. GetLocations passes the stored Credentials to a new
 * Location service proxy on every call.
 */
using System.Net;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;

namespace ZalbeRio.NewsGatorAPI
{
	/// <summary>
	/// The signed-in user's link to NewsGator Online.
	/// </summary>
	public class Sync
	{
		public string SyncToken = string.Empty;
		public NetworkCredential Credentials = null;
		public string Location = string.Empty;

		public Location[] GetLocations()
		{
			LocationWebService service = new LocationWebService();
			service.Credentials = Credentials;
			return service.GetLocations();
		}
	}
}
