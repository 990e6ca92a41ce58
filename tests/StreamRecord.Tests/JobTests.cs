/*
 * Drives the main window end to end through its controls and checks what a user would see:
 * restored and added stations, the station finder and its sorting, recording into one file per
 * song, stop and record, the unregistered limits, key deletion, opening a track, panel toggles,
 * registration and saved settings. Each test starts its own window; private controls and protected
 * handlers are reached by name, and results that arrive asynchronously are awaited with Pump,
 * whose result is asserted.
 */
namespace StreamRecord.Tests
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Sockets;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Xml;
	using Xunit;

	/// <summary>
	/// One test a job, through the main window as a user reaches it.
	/// </summary>
	public class JobTests : FormTest
	{
		/// <summary>
		/// Returns each row's first-column text in display order, so sorted or trimmed lists
		/// compare as plain arrays.
		/// </summary>
		private static string[] Names(ListView list)
		{
			return list.Items.Cast<ListViewItem>().Select(row => row.Text).ToArray();
		}

		[Fact]
		public void StartRestoresTwoSavedStationsAsStoppedWhileUnregistered()
		{
			// Of four saved stations only the mpeg ones are restored, and only two while
			// unregistered: Aac and Three are dropped, leaving One and Two.
			WritePrefs(Station("One","1","audio/mpeg") + Station("Aac","2","audio/aacp") + Station("Two","3","audio/mpeg") + Station("Three","4","audio/mpeg"));
			Revamp form = this.Start();
			ListView stations = Get<ListView>(form,"stationList");
			Assert.Equal(new[] {"One","Two"},Names(stations));
			// Every restored row shows image 4, the same image a station gets after Stop.
			Assert.All(stations.Items.Cast<ListViewItem>(),row => Assert.Equal(4,row.ImageIndex));
			// Selecting a row puts that station's state in the recording label and its action on
			// the stop button.
			stations.Items[1].Selected = true;
			Assert.Equal("Stopped",Get<Label>(form,"recordingLabel").Text);
			Assert.Equal("Record",Get<Button>(form,"stopButton").Text);

			// a directory out of reach leaves the genre list empty
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());
			try
			{
				Assert.Empty(Get<ListBox>(this.Start(),"genreListBox").Items);
			}
			finally
			{
				WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
			}

			// Quit on the start-up dialog closes the window
			this.splashButton = "quitButton";
			// With Quit answered on the start-up dialog, the window is awaited until it is no
			// longer visible.
			Revamp quitting = this.Start();
			Assert.True(Pump(() => !quitting.Visible));
		}

		[Fact]
		public void StationFinderListsGenresAndAGenresMpegStations()
		{
			Revamp form = this.Start();
			// Rock comes before Jazz, so the genre list is not sorted alphabetically.
			Assert.Equal(new[] {"Rock","Jazz"},Get<ListBox>(form,"genreListBox").Items.Cast<string>());
			Choose(form,"Rock","Garage Wave");
			// Only the genre's mpeg stations are listed, and choosing one fills the info label
			// with its name and current song.
			Assert.Equal(new[] {"Big Riff FM","Garage Wave","Test Rock Radio"},Names(Get<ListView>(form,"stationListView")));
			Assert.Equal("Garage Wave\r\nCurrently Playing: Tin Cans - Lo-Fi",Get<Label>(form,"stationInfoLabel").Text);
		}

		[Fact]
		public void SortingPutsBitrateHighestFirstAndOtherColumnsAscending()
		{
			Revamp form = this.Start();
			Choose(form,"Rock","");
			ListView finder = Get<ListView>(form,"stationListView");
			Label info = Get<Label>(form,"stationInfoLabel");

			// Column 2 sorts bitrate highest first, moving Garage Wave last; selecting row 0
			// afterwards shows Big Riff FM, so selection follows the displayed row and not the
			// original position.
			Raise(finder,"OnColumnClick",new ColumnClickEventArgs(2));
			Assert.Equal(new[] {"Big Riff FM","Test Rock Radio","Garage Wave"},Names(finder));
			finder.Items[0].Selected = true;
			Assert.StartsWith("Big Riff FM\r\n",info.Text);

			// Column 0 sorts names ascending, which brings Garage Wave back to second place.
			Raise(finder,"OnColumnClick",new ColumnClickEventArgs(0));
			Assert.Equal(new[] {"Big Riff FM","Garage Wave","Test Rock Radio"},Names(finder));
			finder.Items[1].Selected = true;
			Assert.StartsWith("Garage Wave\r\n",info.Text);
		}

		[Fact]
		public void AddingRecordsAStationOnceAndRefusesAThirdWhileUnregistered()
		{
			Revamp form = this.Start();
			Button add = Get<Button>(form,"addButton");
			ListView stations = Get<ListView>(form,"stationList");
			// With nothing chosen in the finder, Add leaves the list empty.
			add.PerformClick();
			Assert.Empty(stations.Items);

			Choose(form,"Rock","Garage Wave");
			add.PerformClick();
			add.PerformClick();
			Choose(form,"Jazz","");
			Choose(form,"Rock","Garage Wave");
			// Two clicks plus a re-add after switching genres still leave a single row, so
			// duplicates are caught by station and not by click.
			add.PerformClick();
			Assert.Equal(new[] {"Garage Wave"},Names(stations));
			// Image 3 appears once the newly added station starts recording, which happens
			// asynchronously.
			Assert.True(Pump(() => stations.Items[0].ImageIndex==3));

			Choose(form,"Rock","Big Riff FM");
			add.PerformClick();
			Choose(form,"Jazz","Smooth Jazz Room");
			add.PerformClick();
			// The second station is accepted and the third refused; the last dialog shown is the
			// unregistered notice.
			Assert.Equal(new[] {"Garage Wave","Big Riff FM"},Names(stations));
			Assert.Equal("Unregistered",((Form)this.dialogs[this.dialogs.Count-1]).Text);
		}

		[Fact]
		public void RecordingWritesOneFileASongNamedAfterItsTitle()
		{
			Revamp form = this.Start();
			Record(form,"Test Rock Radio");
			ListView tracks = Get<ListView>(form,"trackList");
			// Two finished songs are awaited; the song still playing shows in the song label
			// instead.
			Assert.True(Pump(() => tracks.Items.Count==2));

			Assert.Equal(new[] {"AC/DC Tribute - Won't Stop","The Static - Open Road"},Names(tracks));
			string path = tracks.Items[0].SubItems[3].Text;
			// Files go in a folder named after the station, and the slash in the title becomes an
			// underscore in the file name.
			Assert.Equal(Path.Combine(Music,"Test Rock Radio","AC_DC Tribute - Won't Stop.mp3"),path);
			// The size column is the file length divided by 1024 with integer division, e.g. 5000
			// bytes show as 4kB.
			Assert.Equal(new FileInfo(path).Length/1024 + "kB",tracks.Items[0].SubItems[2].Text);
			// Durations show as mm:ss; these test songs last under ten seconds.
			Assert.Matches(@"^00:0\d$",tracks.Items[0].SubItems[1].Text);
			Assert.Equal("2 tracks",Get<Label>(form,"trackNumLabel").Text);
			Assert.Equal("Recording:",Get<Label>(form,"recordingLabel").Text);
			Assert.Equal("Low Gear - Night Drive",Get<Label>(form,"songLabel").Text);
			Assert.Matches(@"^\d+kB$",Get<Label>(form,"sizeLabel").Text);
			Assert.Matches(@"^00:0\d$",Get<Label>(form,"timeLabel").Text);
		}

		[Fact]
		public void StopStopsTheRecordingAndRecordStartsItAgain()
		{
			Revamp form = this.Start();
			Label state = Get<Label>(form,"recordingLabel");
			Button stop = Get<Button>(form,"stopButton");
			Choose(form,"Rock","Big Riff FM");
			Get<Button>(form,"addButton").PerformClick();
			// no station selected yet: Stop does nothing
			stop.PerformClick();
			ListView stations = Get<ListView>(form,"stationList");
			// Adding starts a recording, so selecting the row shows it as Recording.
			stations.Items[0].Selected = true;
			Assert.True(Pump(() => state.Text=="Recording:"));

			// Stop turns the button into Record and the row into image 4; a second click records
			// again and the button reads Stop.
			stop.PerformClick();
			Assert.True(Pump(() => state.Text=="Stopped" && stop.Text=="Record" && stations.Items[0].ImageIndex==4));
			stop.PerformClick();
			Assert.True(Pump(() => state.Text=="Recording:" && stop.Text=="Stop"));

			// Stop while a station is connecting starts no second recording of it
			TcpListener silent = new TcpListener(IPAddress.Loopback,0);
			silent.Start();
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
			try
			{
				Record(form,"Garage Wave");
				// Pending is true once the first connection attempt is queued, before it is
				// accepted.
				Assert.True(Pump(() => state.Text=="Connecting" && silent.Pending()));
				stop.PerformClick();
				// Accepting the queued connection clears Pending, so any later Pending means a new
				// connection attempt.
				silent.AcceptTcpClient();
				DateTime end = DateTime.Now.AddSeconds(3);
				// Used only as a three-second wait; the result is ignored.
				Pump(() => DateTime.Now>end);
				Assert.False(silent.Pending());
			}
			finally
			{
				WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
				silent.Stop();
			}
		}

		[Fact]
		public void UnregisteredRecordingStopsAfterThreeSongsWithTheLimitError()
		{
			Revamp form = this.Start();
			ListView stations = Record(form,"Test Rock Radio");
			// Recording ends in Error after the third song, with the limit message in the song
			// label, exactly three tracks kept and the row at image 1.
			Assert.True(Pump(() => Get<Label>(form,"recordingLabel").Text=="Error"));
			Assert.Equal("The unregistered version is limited to 3 songs",Get<Label>(form,"songLabel").Text);
			Assert.Equal(3,Get<ListView>(form,"trackList").Items.Count);
			Assert.Equal(1,stations.Items[0].ImageIndex);
		}

		[Fact]
		public void DeleteOrBackspaceRemovesTheSelectedStation()
		{
			WritePrefs(Station("One","1","audio/mpeg") + Station("Two","2","audio/mpeg"));
			Revamp form = this.Start();
			ListView stations = Get<ListView>(form,"stationList");
			stations.Items[0].Selected = true;
			// Shift+Back is not a plain Backspace, so both rows stay; only unmodified Delete or
			// Back remove the selected station.
			Raise(stations,"OnKeyUp",new KeyEventArgs(Keys.Back | Keys.Shift));
			Assert.Equal(2,stations.Items.Count);

			Raise(stations,"OnKeyUp",new KeyEventArgs(Keys.Delete));
			Assert.Equal(new[] {"Two"},Names(stations));
			// Reselects the remaining row so Back has a station to remove.
			stations.Items[0].Selected = true;
			Raise(stations,"OnKeyUp",new KeyEventArgs(Keys.Back));
			Assert.Empty(stations.Items);
		}

		/// <summary>
		/// Raw libc calls redirect standard error, descriptor 2, into a file around the
		/// double-click.
		/// </summary>
		[DllImport("libc")]
		private static extern int dup(int fd);
		[DllImport("libc")]
		private static extern int dup2(int fd, int to);
		[DllImport("libc")]
		private static extern int open(string path, int flags, int mode);
		[DllImport("libc")]
		private static extern int close(int fd);

		[Fact]
		public void DoubleClickingATrackOpensItThroughTheShell()
		{
			Revamp form = this.Start();
			Record(form,"Garage Wave");
			ListView tracks = Get<ListView>(form,"trackList");
			Assert.True(Pump(() => tracks.Items.Count>0));
			tracks.Items[0].Selected = true;

			// what the shell stand-in prints on standard error goes to a file meanwhile
			string said = Path.GetTempFileName();
			// Keeps a copy of descriptor 2 so standard error can be put back once the file has
			// taken its place.
			int saved = dup(2);
			int file = open(said,577,420); // O_WRONLY | O_CREAT | O_TRUNC, mode 0644
			dup2(file,2);
			// Opening the track goes through the shell; what that process writes to standard error
			// lands in the file.
			Raise(tracks,"OnDoubleClick",EventArgs.Empty);
			// Standard error is restored before the file is read, and both the file and the saved
			// copy are closed so no descriptors stay open.
			dup2(saved,2);
			close(file);
			close(saved);
			Assert.Equal("open " + tracks.Items[0].SubItems[3].Text,File.ReadAllText(said).Trim());
		}

		[Fact]
		public void TransferButtonTogglesTheTrackPanel()
		{
			Revamp form = this.Start();
			Button transfer = Get<Button>(form,"transferButton");
			Panel controls = Get<Panel>(form,"transferControlsPanel");
			ListView stations = Get<ListView>(form,"stationList");
			transfer.PerformClick();
			// With the transfer panel hidden the station list takes the full form width; shown
			// again, the list ends where the panel begins.
			Assert.False(controls.Visible);
			Assert.Equal(form.Width,stations.Width);
			transfer.PerformClick();
			Assert.True(controls.Visible);
			Assert.Equal(controls.Left,stations.Width);
		}

		[Fact]
		public void StationFinderButtonTogglesTheFinderAndLocksTheHeight()
		{
			Revamp form = this.Start();
			Button finderButton = Get<Button>(form,"stationFinderButton");
			Panel finder = Get<Panel>(form,"stationFinderPanel");
			finderButton.PerformClick();
			Assert.False(finder.Visible);
			// With the finder hidden, the form height is set to the list bottom plus 94 and locked
			// there through MaximumSize.
			Assert.Equal(Get<ListView>(form,"stationList").Bottom+94,form.Height);
			Assert.Equal(form.Height,form.MaximumSize.Height);
			finderButton.PerformClick();
			Assert.True(finder.Visible);
			// Showing the finder again clears the limit and sizes the form to the finder bottom
			// plus 55.
			Assert.Equal(Size.Empty,form.MaximumSize);
			Assert.Equal(finder.Bottom+55,form.Height);
		}

		[Fact]
		public void WrongOrEmptyCodesLeaveTheCopyUnregistered()
		{
			WritePrefs(Station("One","1","audio/mpeg"));
			Revamp form = this.Start();
			// Register is the first item of the second top-level menu; About is its third item.
			MenuItem register = form.Menu.MenuItems[1].MenuItems[0];
			// Each code breaks a different rule of checkCode: empty, one group, three groups, and
			// a character outside base 36.
			foreach(string wrong in new[] {"","AB12","ABCD-EFGH-IJKL","ABCD-EFGH-IJK!-MNOP"})
			{
				// Sets the code the next registration dialog is answered with.
				this.code = wrong;
				register.PerformClick();
			}
			// This code passes every format rule, so only its checksum can reject it.
			this.code = "ABCD-EFGH-IJKL-MNOP";
			// The upgrade button opens the same registration dialog, making five in all.
			Get<Button>(form,"upgradeButton").PerformClick();

			Assert.Equal(5,this.dialogs.OfType<RegisterDialog>().Count());
			Assert.DoesNotContain(this.dialogs.Cast<Form>(),dialog => dialog.Text=="Thanks!");
			Get<ListView>(form,"stationList").Items[0].Selected = true;
			// The upgrade button is still visible and Register still enabled, as for any
			// unregistered copy.
			Assert.True(Get<Button>(form,"upgradeButton").Visible);
			Assert.True(register.Enabled);
		}

		[Fact]
		public void AboutShowsTheNameAndVersion()
		{
			Revamp form = this.Start();
			// About is the third item of the same menu; the version line must start with a digit
			// from the product version.
			form.Menu.MenuItems[1].MenuItems[2].PerformClick();
			About about = this.dialogs.OfType<About>().Single();
			Assert.Matches(@"^StreamChopper\r\nVersion \d",Get<Label>(about,"nameLabel").Text);
			Assert.Equal(DialogResult.OK,about.DialogResult);
		}

		[Fact]
		public void QuitWritesTheSettingsThatTheNextStartReads()
		{
			WritePrefs(Station("One","1","audio/mpeg") + Station("Two","2","audio/mpeg"));
			// Runs once the real window is up: deletes the first station, then clicks the first
			// item of the first menu, which quits.
			this.whenRunning = form =>
			{
				ListView stations = Get<ListView>(form,"stationList");
				stations.Items[0].Selected = true;
				Raise(stations,"OnKeyUp",new KeyEventArgs(Keys.Delete));
				form.Menu.MenuItems[0].MenuItems[0].PerformClick();
			};
			// Main is private and static, so it is invoked by reflection; the checks below read
			// the settings file only after it returns.
			typeof(Revamp).GetMethod("Main",BindingFlags.NonPublic | BindingFlags.Static).Invoke(null,null);

			XmlDocument saved = new XmlDocument();
			saved.Load(Prefs);
			// The saved file keeps only the remaining station and an empty registration code, and
			// a window built directly reads it back.
			Assert.Equal("Two",saved.SelectSingleNode("/Mp3Collector/station/@name").Value);
			Assert.Equal(1,saved.SelectNodes("/Mp3Collector/station").Count);
			Assert.Equal("",saved.SelectSingleNode("/Mp3Collector/registration/@code").Value);
			Assert.Equal(new[] {"Two"},Names(Get<ListView>(new Revamp(),"stationList")));
		}
	}
}
