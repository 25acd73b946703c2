using System.Diagnostics;

namespace ZalbeRio.SmartRead.Utils
{
	/// <summary>
	/// Opens an address in the phone's browser.
	/// </summary>
	public class Shell
	{
		/// <summary>
		/// Quotes in the link become %22 so they cannot close the quoted argument early.
		/// </summary>
		public void Execute(string hyperlink)
		{
			// the address is one argument to the browser, quoted
			Process.Start("iexplore.exe", "\"" + hyperlink.Replace("\"", "%22") + "\"");
		}
	}
}
