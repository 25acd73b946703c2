using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZalbeRio.NewsGatorAPI;
using ZalbeRio.PodcastControl.RSS;
using ZalbeRio.SmartRead;
using Timer = System.Windows.Forms.Timer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartRead.Tests
{
	// after each test, passed or not: no answer is left waiting, and no form is left open or to the
	// finalizer (the program leaves its dialogs to it)
	public class UiTest : IDisposable
	{
		public void Dispose()
		{
			// ToArray takes a copy, because disposing forms changes Application.OpenForms. Timers
			// go first so that no handler fires onto a disposed form.
			foreach (IDisposable left in Ui.Timers.Concat<IDisposable>(Application.OpenForms.Cast<Form>()).Concat(Ui.Handled).ToArray())
			{
				left.Dispose();
			}
			Ui.Timers.Clear();
			Ui.Handled.Clear();
		}
	}

	// Drives the program's forms as a user would: answers modal dialogs from a timer, pumps messages.
	static class Ui
	{
		public static readonly string ProgramFolder = Path.GetDirectoryName(typeof(FrmHome).Assembly.Location);
		public static readonly string AppConfig = Path.Combine(ProgramFolder, "AppConfig.xml");
		public static readonly List<Control> Handled = new List<Control>();
		public static readonly List<Timer> Timers = new List<Timer>();

		// runs the action once on the first shown form whose type has this name (MessageBoxForm for MessageBox.Show)
		public static void When(string typeName, Action<Form> action)
		{
			// A Windows Forms timer ticks on the UI thread, so it still runs inside a modal
			// ShowDialog loop.
			Timer timer = new Timer();
			timer.Interval = 50;
			Timers.Add(timer);
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
				{
					// Only a visible form is acted on, so a form still being built is not touched.
					if (form.GetType().Name == typeName && form.Visible)
					{
						// Disposed before the action, so a modal form that the action opens cannot
						// make this handler run again.
						timer.Dispose();
						Handled.Add(form);
						action(form);
						return;
					}
				}
			};
			timer.Start();
		}

		// answers the next message box, and tells its caption
		public static Func<string> Answer(DialogResult answer)
		{
			string caption = null;
			When("MessageBoxForm", delegate(Form box) { caption = box.Text; box.DialogResult = answer; });
			// The caption stays null until the box has shown; calling the returned function pumps
			// messages until it has.
			return delegate { Pump(() => caption != null); return caption; };
		}

		public static void Pump(Func<bool> until)
		{
			// A 20-second deadline fails the test instead of letting it hang.
			DateTime deadline = DateTime.Now.AddSeconds(20);
			while (!until())
			{
				Assert.True(DateTime.Now < deadline, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Each index goes one menu deeper: (1, 2) is item 2 under item 1.
		/// </summary>
		public static void Click(Form form, params int[] path)
		{
			Menu menu = form.Menu;
			foreach (int index in path)
			{
				menu = menu.MenuItems[index];
			}
			((MenuItem)menu).PerformClick();
		}

		// a key as the message loop hands it on: to the control's pre-processing, then to its window
		public static void Key(Control control, Keys key)
		{
			Message down = Message.Create(control.Handle, 0x0100, (IntPtr)key, IntPtr.Zero);
			// A key that pre-processing handles never reaches the window, just as in the real
			// message loop.
			if (!control.PreProcessMessage(ref down))
			{
				WndProc(control, down);
			}
		}

		// a tap: the left button goes down and up at x, y
		public static void Tap(Control control, int x, int y)
		{
			// The y value goes in the high 16 bits and x in the low 16 bits: x 20, y 45 gives 45 *
			// 65536 + 20 = 2949140.
			IntPtr at = (IntPtr)((y << 16) | x);
			WndProc(control, Message.Create(control.Handle, 0x0201, (IntPtr)1, at));
			WndProc(control, Message.Create(control.Handle, 0x0202, IntPtr.Zero, at));
		}

		static void WndProc(Control control, Message message)
		{
			// WndProc is protected, so it is reached through reflection.
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { message });
		}

		public static T Get<T>(object o, string field)
		{
			// Reads a field, public or not, of the object's runtime type; properties are not
			// found.
			return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
		}

		public static T Open<T>() where T : Form
		{
			foreach (Form form in Application.OpenForms)
			{
				if (form is T && form.Visible) return (T)form;
			}
			return null;
		}

		public static string NewFolder()
		{
			// A fresh folder for every test keeps feed files apart.
			string folder = "/Storage Card/" + Guid.NewGuid().ToString("N");
			Directory.CreateDirectory(folder);
			return folder;
		}

		// a feed file written by the program's StoreManager; posts are (id, read, days after 1 June 2007)
		public static string WriteFeed(string folder, int feedId, string title, params object[] posts)
		{
			ngFeed feed = new ngFeed();
			feed.Id = feedId;
			feed.Title = title;
			for (int i = 0; i < posts.Length; i += 3)
			{
				FeedItem item = new FeedItem();
				item.Id = (string)posts[i];
				item.Title = "Post " + item.Id;
				item.Link = "http://example.org/" + item.Id;
				item.Description = "<p>Text of " + item.Id + "</p>";
				item.Read = (bool)posts[i + 1];
				// The third value of each triple is a day offset from one fixed day, so a larger
				// offset is a newer post.
				item.PubDate = new DateTime(2007, 6, 1).AddDays((int)posts[i + 2]);
				feed.Items.Add(item);
			}
			string file = Path.Combine(folder, feedId + ".xml");
			new StoreManager(feed, file).Store(false);
			return file;
		}

		// AppConfig.xml as a signed-in user left it
		public static void WriteSettings(params string[] pairs)
		{
			// Deleting first keeps settings from an earlier test from leaking into this one.
			File.Delete(AppConfig);
			Settings settings = new Settings();
			settings.Fetch();
			for (int i = 0; i < pairs.Length; i += 2)
			{
				settings.SetSetting(pairs[i], pairs[i + 1]);
			}
			settings.UpdateFile();
		}

		public static string Saved(string setting)
		{
			Settings settings = new Settings();
			settings.Fetch();
			return settings.GetSetting(setting, "");
		}

		// the sign-in as the home list's Login opens it, over AppConfig.xml as it is; the action answers it
		public static DialogResult SignIn(Sync sync, TreeView tree, System.Collections.ArrayList locations, Action<Form> answer)
		{
			Settings settings = new Settings();
			settings.Fetch();
			// The tree is listed so that UiTest disposes it after the test.
			Handled.Add(tree);
			When("FrmLogin", answer);
			using (FrmLogin login = new FrmLogin(ref settings, ref sync, ref tree, ref locations, false))
			{
				return login.ShowDialog();
			}
		}

		// starts the program's home form, signs in with OK, and waits for the home list
		public static FrmHome Start(string storage, params string[] settings)
		{
			string[] pairs = { "UserName", "alice", "Password", "secret", "FeedStorage", storage };
			WriteSettings(pairs.Concat(settings).ToArray());
			FrmHome home = new FrmHome();
			When("FrmLogin", delegate(Form login) { Click(login, 0); });
			home.Show();
			// Returns only after the login has closed and the home list is showing.
			Pump(() => home.Visible && Open<FrmLogin>() == null);
			return home;
		}

		public static TreeView Tree(FrmHome home)
		{
			return Get<TreeView>(home, "treFeeds");
		}
	}
}
