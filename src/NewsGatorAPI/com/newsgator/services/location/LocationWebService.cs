/*
 * SOAP client proxy. The constructor fetches Settings and sets Url from the LocationWebService
 * setting, passing the built-in address as the second argument. GetLocations then calls the
 * document/literal wrapped operation with no parameters.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using ZalbeRio.SmartRead;

namespace ZalbeRio.NewsGatorAPI.com.newsgator.services.location
{
	/// <summary>
	/// Proxy of NewsGator Online's Location web service; its address is the LocationWebService setting.
	/// </summary>
	[WebServiceBinding(Name = "LocationWebServiceSoap", Namespace = ServiceNamespace)]
	public class LocationWebService : SoapHttpClientProtocol
	{
		public const string ServiceNamespace = "http://services.newsgator.com/svc/Location.asmx";

		public LocationWebService()
		{
			Settings settings = new Settings();
			// Fetch runs before GetSetting reads a value.
			settings.Fetch();
			this.Url = settings.GetSetting("LocationWebService", "http://services.newsgator.com/ngws/svc/Location.asmx");
		}

		[SoapDocumentMethod(ServiceNamespace + "/GetLocations", RequestNamespace = ServiceNamespace, ResponseNamespace = ServiceNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public Location[] GetLocations()
		{
			object[] results = this.Invoke("GetLocations", new object[0]);
			// The first element of Invoke's result array is the operation's return value, cast to
			// a Location array.
			return (Location[])results[0];
		}
	}
}
