using System.Xml.Serialization;

namespace ZalbeRio.NewsGatorAPI.com.newsgator.services.location
{
	/// <summary>
	/// A location of a NewsGator Online user, as the Location web service sends it.
	/// </summary>
	[XmlType(Namespace = LocationWebService.ServiceNamespace)]
	public class Location
	{
		private int idField;
		private string nameField;

		public int id
		{
			get { return idField; }
			set { idField = value; }
		}

		public string name
		{
			get { return nameField; }
			set { nameField = value; }
		}
	}
}
