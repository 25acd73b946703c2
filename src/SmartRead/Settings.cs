/*
 * Keeps named string settings in memory and stores them as <add key value> elements inside
 * configuration/appSettings in an XML file next to the running assembly. Fetch must run before
 * SetSetting or UpdateFile, since it creates the collection they use. GetSetting alone falls back
 * to its default when nothing is loaded. Changes stay in memory until UpdateFile rewrites the
 * whole file.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Xml;

namespace ZalbeRio.SmartRead
{
	public class Settings
	{
		private NameValueCollection settingsCollection = null;
		private string file = "";

		// -------------------------------------------------------------------
		// Settings()
		// -------------------------------------------------------------------
		public Settings() : this("AppConfig.xml")
		{
		}

		// -------------------------------------------------------------------
		// Settings(string)
		// -------------------------------------------------------------------
		public Settings(string filePath)
		{
			// The name is joined with a backslash to the assembly's directory, so a relative name
			// such as the default "AppConfig.xml" refers to the program folder.
			file = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + "\\" + filePath;
		}

		// -------------------------------------------------------------------
		// Fetch()
		// -------------------------------------------------------------------
		public void Fetch()
		{
			StreamReader reader = null;
			XmlTextReader xmlReader = null;
			// A new collection is made even when no file exists, so a missing file leaves it empty
			// and every lookup gives its default.
			settingsCollection = new NameValueCollection();
			try
			{
				if (File.Exists(file))
				{
					reader = new StreamReader(file);
					xmlReader = new XmlTextReader(reader);
					// With no resolver, external DTDs and entities are not fetched while reading.
					xmlReader.XmlResolver = null;
					while (xmlReader.Read())
					{
						// get to the <add> node
						if ((xmlReader.NodeType == XmlNodeType.Element) && (xmlReader.Name == "add"))
						{
							string keyValue = "";
							string valueValue = "";
							while (xmlReader.MoveToNextAttribute())
							{
								if (xmlReader.Name == "key")
								{
									keyValue = xmlReader.Value;
								}
								else if (xmlReader.Name == "value")
								{
									valueValue = xmlReader.Value;
								}
							}
							// Add keeps repeated keys as several values under one name; GetSetting
							// reads only the first.
							settingsCollection.Add(keyValue, valueValue);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (xmlReader != null)
				{
					xmlReader.Close();
				}
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		// -------------------------------------------------------------------
		// GetSetting()
		// -------------------------------------------------------------------
		public string GetSetting(string settingName, string defaultSetting)
		{
			string returned = defaultSetting;
			try
			{
				// A missing key returns null and an unloaded collection is null; both throw below
				// and fall through to the default.
				string[] returnValues = settingsCollection.GetValues(settingName);
				// A stored empty string also counts as unset, so "" for Password gives the default
				// back.
				if (returnValues[0].Length > 0)
				{
					returned = returnValues[0];
				}
			}
			catch (Exception)
			{
				// don't care
			}
			return returned;
		}

		// -------------------------------------------------------------------
		// SetSetting()
		// -------------------------------------------------------------------
		public void SetSetting(string settingName, string newValue)
		{
			try 
			{
				// Set replaces all values under the name with this one, or adds the name; it
				// throws if Fetch never ran.
				settingsCollection.Set(settingName, newValue);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		// -------------------------------------------------------------------
		// UpdateFile()
		// -------------------------------------------------------------------
		public void UpdateFile()
		{
			XmlTextWriter xmlWriter = null;

			try 
			{
				// Opening by path creates or overwrites the file, so the file always mirrors the
				// collection.
				xmlWriter = new XmlTextWriter(file, System.Text.Encoding.UTF8);
				xmlWriter.WriteStartDocument();
				xmlWriter.WriteStartElement("configuration");
				xmlWriter.WriteStartElement("appSettings");

				for (int i = 0; i < settingsCollection.Count ; i ++)
				{
					xmlWriter.WriteStartElement("add");

					xmlWriter.WriteStartAttribute("key", string.Empty);
					xmlWriter.WriteString(settingsCollection.GetKey(i));
					xmlWriter.WriteEndAttribute();
					
					xmlWriter.WriteStartAttribute("value", string.Empty);
					// For a name holding several values, Get joins them with commas into one
					// attribute.
					xmlWriter.WriteString(settingsCollection.Get(i));
					xmlWriter.WriteEndAttribute();

					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
			}
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if  (xmlWriter != null)
                {
                    xmlWriter.Close();
                }
            }
		}
	}
}
