/*
 * Runs the NewsGator location service program as a separate mono process on a free local port,
 * shared by the tests of LocationTests through an xUnit class fixture, and drives the login form's
 * Update Locations command against it. With the right password the test expects the service's
 * locations after the entry already in the list, and the chosen one saved. With a wrong password
 * it expects a refusal box, a list left empty, and a WebException from a direct call.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.NewsGatorAPI.com.newsgator.services.location;
using ZalbeRio.SmartRead;

namespace SmartRead.Tests
{
	// the NewsGator service's stand-in, started in the background as the README's start command does
	public class NewsGatorServer : IDisposable
	{
		public readonly string Address;
		private Process server;

		public NewsGatorServer()
		{
			// Port 0 asks the system for a free port; the listener is stopped at once so that the
			// service can bind that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The service executable is run under mono from the program folder, with the port as
			// its only argument.
			ProcessStartInfo start = new ProcessStartInfo("mono", "NewsGatorService.exe " + port);
			start.UseShellExecute = false;
			start.WorkingDirectory = Ui.ProgramFolder;
			server = Process.Start(start);
			// The service listens on the whole port prefix, so it answers this path as it would
			// any other.
			Address = "http://localhost:" + port + "/ngws/svc/Location.asmx";
			// A TCP connection that succeeds means the service is listening; Pump fails the
			// fixture after 20 seconds.
			Ui.Pump(delegate
			{
				try { new TcpClient("localhost", port).Close(); return true; }
				catch (SocketException) { return false; }
			});
		}

		public void Dispose()
		{
			// xUnit disposes the fixture after the class's last test, and Kill then ends the
			// service.
			server.Kill();
		}
	}

	public class LocationTests : UiTest, IClassFixture<NewsGatorServer>
	{
		private NewsGatorServer server;

		public LocationTests(NewsGatorServer server)
		{
			this.server = server;
		}

		// the second sign-in, after the first left its one location; Update Locations, then the action
		string[] UpdateLocations(string password, Sync sync, Action<Form> then)
		{
			// The saved password stays the right one; only sync.Credentials carries the password
			// under test.
			Ui.WriteSettings("UserName", "alice", "Password", "secret", "LocationWebService", server.Address);
			sync.Credentials = new NetworkCredential("alice", password);
			ArrayList locations = new ArrayList();
			// The list starts with one entry that has no id, as the first sign-in left it.
			Location first = new Location();
			first.name = "NewsGator Web Edition";
			locations.Add(first);
			string[] names = null;
			Ui.SignIn(sync, new TreeView(), locations, delegate(Form login)
			{
				// Menu 1,3 is Update Locations; the names are read once its click returns and
				// before the action answers the form.
				Ui.Click(login, 1, 3);
				names = locations.Cast<Location>().Select(location => location.name).ToArray();
				then(login);
			});
			return names;
		}

		[Fact]
		public void UpdateLocationsFillsTheListFromTheServiceAndTheChosenOneIsSaved()
		{
			Sync sync = new Sync();
			string shown = null;
			string[] names = UpdateLocations("secret", sync, delegate(Form login)
			{
				ComboBox list = Ui.Get<ComboBox>(login, "cboLocations");
				// Index 1 is the first location from the service, after the entry that was already
				// in the list.
				list.SelectedIndex = 1;
				shown = list.Text;
				Ui.Click(login, 0);
			});

			Assert.Equal(new[] { "NewsGator Web Edition", "Alice's Phone", "Office" }, names);
			Assert.Equal("Alice's Phone", shown);
			Assert.Equal("Alice's Phone", sync.Location);
			Assert.Equal("Alice's Phone", Ui.Saved("NewsGatorLocation"));
		}

		[Fact]
		public void AWrongPasswordIsRefusedByTheServiceAndAddsNoLocation()
		{
			Sync sync = new Sync();
			// Armed before the sign-in, this answers the refusal box; refusal() gives its caption,
			// pumping until the box has been seen.
			Func<string> refusal = Ui.Answer(DialogResult.OK);
			string[] names = UpdateLocations("wrong", sync, delegate(Form login) { login.DialogResult = DialogResult.Cancel; });

			Assert.Equal("Update Locations", refusal());
			Assert.Empty(names);
			// The service answers 401 to credentials that do not match its users, so a direct call
			// is expected to throw.
			Assert.Throws<WebException>(() => sync.GetLocations());
		}
	}
}
