[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace StreamRecord.Tests
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;

	/// <summary>
	/// Starts the directory stand-in once, moves the settings file and the music folder out of the
	/// tests' way, and answers the program's modal dialogs as a user would.
	/// </summary>
	public class FormTest : IDisposable
	{
		public static readonly string Prefs = Application.UserAppDataPath + "\\mp3collectorprefs.xml";
		public static readonly string Music = Path.Combine(Path.GetTempPath(),"StreamRecordTests");
		public static readonly int Port;

		/// <summary>Every modal form seen, in order.</summary>
		protected ArrayList dialogs = new ArrayList();
		protected string splashButton = "continueButton";
		protected string code = "";
		protected Action<Revamp> whenRunning;
		private string savedPrefs;
		private System.Windows.Forms.Timer robot = new System.Windows.Forms.Timer();

		static FormTest()
		{
			Port = FreePort();
			Thread directory = new Thread(() => StreamRecord.Stubs.DirectoryStandIn.Main(new string[] {Port.ToString(),"1"}));
			directory.IsBackground = true;
			directory.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
			Environment.SetEnvironmentVariable("XDG_MUSIC_DIR",Music);
			for(int tries = 0;tries<100;tries++)
			{
				try
				{
					new TcpClient("127.0.0.1",Port).Close();
					break;
				}
				catch(SocketException)
				{
					Thread.Sleep(100);
				}
			}
		}

		public FormTest()
		{
			this.savedPrefs = File.Exists(Prefs) ? File.ReadAllText(Prefs) : null;
			File.Delete(Prefs);
			if(Directory.Exists(Music))
				Directory.Delete(Music,true);
			this.robot.Interval = 50;
			this.robot.Tick += (sender,e) => this.answer();
			this.robot.Start();
		}

		public void Dispose()
		{
			this.robot.Stop();
			foreach(Form form in new ArrayList(Application.OpenForms))
				form.Dispose();
			File.Delete(Prefs);
			if(this.savedPrefs!=null)
				File.WriteAllText(Prefs,this.savedPrefs);
		}

		private void answer()
		{
			foreach(Form form in new ArrayList(Application.OpenForms))
			{
				if(form.Modal && !this.dialogs.Contains(form))
				{
					this.dialogs.Add(form);
					if(form is SplashNoReg)
						Get<Button>(form,this.splashButton).PerformClick();
					else if(form is RegisterDialog)
					{
						((RegisterDialog)form).textBox1.Text = this.code;
						Get<Button>(form,"okButton").PerformClick();
					}
					else if(form is About)
						Get<Button>(form,"okButton").PerformClick();
					else
						form.Close();
				}
				else if(form is Revamp && this.whenRunning!=null && this.dialogs.OfType<SplashNoReg>().Any(splash => !splash.Visible))
				{
					// the main window has finished loading
					Action<Revamp> act = this.whenRunning;
					this.whenRunning = null;
					act((Revamp)form);
				}
			}
		}

		/// <summary>
		/// Makes and shows the main window; its start-up dialog is answered with splashButton.
		/// </summary>
		protected Revamp Start()
		{
			Revamp form = new Revamp();
			form.Show();
			return form;
		}

		/// <summary>A loopback port that nothing listens on.</summary>
		protected static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback,0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		protected static void WritePrefs(string stations)
		{
			File.WriteAllText(Prefs,"<Mp3Collector>" + stations + "<registration code=\"\" /></Mp3Collector>");
		}

		protected static string Station(string name, string id, string mt)
		{
			return string.Format("<station name=\"{0}\" mt=\"{2}\" id=\"{1}\" br=\"128\" genre=\"Rock\" ct=\"\" lc=\"1\" />",name,id,mt);
		}

		protected static bool Pump(Func<bool> done)
		{
			for(DateTime end = DateTime.Now.AddSeconds(20);!done() && DateTime.Now<end;)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return done();
		}

		protected static T Get<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name,true)[0];
		}

		/// <summary>Raises a control's event as a user's click or key would.</summary>
		protected static void Raise(Control control, string method, EventArgs e)
		{
			control.GetType().GetMethod(method,BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control,new object[] {e});
		}

		/// <summary>Picks a genre and selects the station finder's row of that name.</summary>
		protected static void Choose(Revamp form, string genre, string name)
		{
			Get<ListBox>(form,"genreListBox").SelectedItem = genre;
			foreach(ListViewItem row in Get<ListView>(form,"stationListView").Items)
				row.Selected = row.Text==name;
		}

		/// <summary>Adds the named Rock station and selects it in the station list.</summary>
		protected static ListView Record(Revamp form, string name)
		{
			Choose(form,"Rock",name);
			Get<Button>(form,"addButton").PerformClick();
			ListView stations = Get<ListView>(form,"stationList");
			stations.Items[stations.Items.Count-1].Selected = true;
			return stations;
		}
	}
}
