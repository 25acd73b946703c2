// Stand-in for OpenNETCF.Windows.Forms (Smart Device Framework): the members SmartRead calls.
// Message filters are handed to System.Windows.Forms' own filtering; WebBrowser stands in
// for the phone's HTML renderer and shows a document as plain text.
using System;
using System.Collections;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	public interface IMessageFilter
	{
		bool PreFilterMessage(ref Microsoft.WindowsCE.Forms.Message m);
	}

	public class ApplicationEx
	{
		private static Hashtable filters = Hashtable.Synchronized(new Hashtable());

		public static void AddMessageFilter(IMessageFilter filter)
		{
			FilterAdapter adapter = new FilterAdapter(filter);
			filters[filter] = adapter;
			Application.AddMessageFilter(adapter);
		}

		public static void RemoveMessageFilter(IMessageFilter filter)
		{
			FilterAdapter adapter = (FilterAdapter)filters[filter];
			if (adapter != null)
			{
				filters.Remove(filter);
				Application.RemoveMessageFilter(adapter);
			}
		}

		public static void Run(Form mainForm)
		{
			Application.Run(mainForm);
		}

		private class FilterAdapter : System.Windows.Forms.IMessageFilter
		{
			private IMessageFilter filter;

			public FilterAdapter(IMessageFilter filter)
			{
				this.filter = filter;
			}

			public bool PreFilterMessage(ref System.Windows.Forms.Message m)
			{
				Microsoft.WindowsCE.Forms.Message message = new Microsoft.WindowsCE.Forms.Message();
				message.Msg = m.Msg;
				message.WParam = m.WParam;
				return filter.PreFilterMessage(ref message);
			}
		}
	}

	public delegate void WebBrowserDocumentCompletedEventHandler(object sender, WebBrowserDocumentCompletedEventArgs e);
	public delegate void WebBrowserNavigatingEventHandler(object sender, WebBrowserNavigatingEventArgs e);
	public delegate void WebBrowserNavigatedEventHandler(object sender, WebBrowserNavigatedEventArgs e);

	public class WebBrowserDocumentCompletedEventArgs : EventArgs
	{
	}

	public class WebBrowserNavigatingEventArgs : EventArgs
	{
		public string Url;
		public WebBrowserNavigatingEventArgs(string url) { Url = url; }
	}

	public class WebBrowserNavigatedEventArgs : EventArgs
	{
		public string Url;
		public WebBrowserNavigatedEventArgs(string url) { Url = url; }
	}

	public class WebBrowser : Label
	{
		private string documentText = string.Empty;

		public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
		public event WebBrowserNavigatingEventHandler Navigating;
		public event WebBrowserNavigatedEventHandler Navigated;

		public bool EnableClearType;

		public string DocumentText
		{
			get { return documentText; }
			set
			{
				documentText = value;
				Text = WebUtility.HtmlDecode(Regex.Replace(value, "<[^>]*>", " "));
				// DocumentCompleted is raised at once, inside the setter, whereas the phone's
				// WebBrowser raises it only after the page has loaded.
				if (DocumentCompleted != null)
				{
					DocumentCompleted(this, new WebBrowserDocumentCompletedEventArgs());
				}
			}
		}

		// the phone's renderer stops loading a page; this one loads none
		public void Stop()
		{
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			// Any click anywhere on the control follows the first anchor in the document, unlike
			// the phone's renderer, which navigates only when a link itself is tapped.
			Match link = Regex.Match(documentText, "<a\\s+href=[\"']?([^\"'\\s>]+)", RegexOptions.IgnoreCase);
			if (link.Success)
			{
				string url = WebUtility.HtmlDecode(link.Groups[1].Value);
				if (Navigating != null)
				{
					Navigating(this, new WebBrowserNavigatingEventArgs(url));
				}
				if (Navigated != null)
				{
					Navigated(this, new WebBrowserNavigatedEventArgs(url));
				}
			}
		}
	}
}
