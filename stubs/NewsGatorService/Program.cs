// Stand-in for NewsGator Online's Location web service (Location.asmx): an HTTP server on localhost,
// at the port its command line names, that answers the SOAP GetLocations request with the locations
// of the user whose HTTP Basic credentials match Users.xml, and with 401 to other credentials.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

class NewsGatorService
{
	const string ServiceNamespace = "http://services.newsgator.com/svc/Location.asmx";

	static void Main(string[] args)
	{
		XmlDocument users = new XmlDocument();
		users.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Users.xml"));

		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://localhost:" + int.Parse(args[0]) + "/");
		listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
		listener.Start();
		Console.WriteLine("NewsGator service stand-in on port " + args[0]);

		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			try
			{
				Answer(context, users);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				context.Response.StatusCode = 500;
			}
			context.Response.Close();
		}
	}

	static void Answer(HttpListenerContext context, XmlDocument users)
	{
		HttpListenerBasicIdentity identity = (HttpListenerBasicIdentity)context.User.Identity;
		XmlElement user = null;
		foreach (XmlElement candidate in users.DocumentElement.SelectNodes("user"))
		{
			if (candidate.GetAttribute("name") == identity.Name && candidate.GetAttribute("password") == identity.Password)
			{
				user = candidate;
			}
		}
		if (user == null)
		{
			context.Response.StatusCode = 401;
			context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"NewsGator\"");
			return;
		}

		XmlDocument request = new XmlDocument();
		request.Load(context.Request.InputStream);
		if (request.GetElementsByTagName("GetLocations", ServiceNamespace).Count == 0)
		{
			context.Response.StatusCode = 400;
			return;
		}

		StringBuilder locations = new StringBuilder();
		foreach (XmlElement location in user.SelectNodes("location"))
		{
			locations.Append("<Location><id>" + location.GetAttribute("id") + "</id><name>" + System.Security.SecurityElement.Escape(location.InnerText) + "</name></Location>");
		}
		byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
			+ "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
			+ "<GetLocationsResponse xmlns=\"" + ServiceNamespace + "\"><GetLocationsResult>" + locations
			+ "</GetLocationsResult></GetLocationsResponse></soap:Body></soap:Envelope>");
		context.Response.ContentType = "text/xml; charset=utf-8";
		context.Response.OutputStream.Write(body, 0, body.Length);
	}
}
