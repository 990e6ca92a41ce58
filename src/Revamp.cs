/*
 * Records audio streams from a station directory into song files. At startup it loads saved
 * stations from an XML prefs file in the user's app-data folder. It then fetches genre and station
 * lists from the directory over HTTP and reads them with XPath. Adding a station starts
 * RecordStream on a thread-pool thread through ShoutStream, which reports progress to
 * RecordStreamUpdate. RecordStreamUpdate marshals onto the UI thread, updates the matching Station
 * in stationHash and calls refreshTransferControls to redraw. currentRecording and
 * stationList.Items are kept index-aligned, the prefs are rewritten at application exit, and an
 * unregistered copy is held to two stations and three songs.
 */
namespace StreamRecord
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Xml;
	using System.Xml.XPath;
	using System.Runtime.InteropServices;

	public class Revamp : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button stationFinderButton;
		private System.Windows.Forms.Button transferButton;
		private System.Windows.Forms.Panel transferPanel;
		private System.Windows.Forms.Panel stationFinderPanel;
		private System.Windows.Forms.ListBox genreListBox;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Panel transferControlsPanel;
		private System.Windows.Forms.Label trackNumLabel;
		private System.Windows.Forms.ListView trackList;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.ColumnHeader columnHeader3;
		private System.Windows.Forms.Button stopButton;
		private System.Windows.Forms.Label songLabel;
		private System.Windows.Forms.Label recordingLabel;
		private System.Windows.Forms.Label sizeLabel;
		private System.Windows.Forms.Label timeLabel;
		private System.Windows.Forms.Label stationInfoLabel;
		private System.Windows.Forms.ListView stationListView;
		private System.Windows.Forms.ColumnHeader StationName;
		private System.Windows.Forms.ColumnHeader StationPlaying;
		private System.Windows.Forms.ColumnHeader StationBitrate;
		private System.Windows.Forms.ColumnHeader StationGenre;
		private System.Windows.Forms.ImageList stateList;
		private System.Windows.Forms.ListView stationList;
		private System.Windows.Forms.ColumnHeader columnHeader4;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Button upgradeButton;
		private System.Windows.Forms.PictureBox pictureBox2;
		private System.Windows.Forms.Panel splashPanel;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem6;
		public FileStream userData;

		// Data
		private bool registered = false;
		/// <summary>
		/// Written back to the prefs file on exit even when empty, so the registration element is
		/// always present in the saved file.
		/// </summary>
		private string regCode = "";
		/// <summary>
		/// Navigators for the current directory listing; each list-view row stores its index here
		/// in a hidden fifth subitem, so sorting the view does not break the lookup.
		/// </summary>
		private ArrayList curStations = new ArrayList();
		/// <summary>
		/// The directory station last selected in stationListView; null until a selection, and
		/// addButton_Click does nothing while it is null.
		/// </summary>
		private XPathNavigator curStationInfo = null;

		/// <summary>
		/// Navigators of the stations being tracked; entry i matches row i of stationList, so every
		/// add or remove must touch both at the same index.
		/// </summary>
		private ArrayList currentRecording = new ArrayList();
		/// <summary>
		/// Maps a station id to its Station; only the UI thread writes it, because
		/// RecordStreamUpdate marshals through Invoke first.
		/// </summary>
		private Hashtable stationHash = new Hashtable();

		/// <summary>
		/// Id of the station whose details are shown; it stays empty until a row is picked, so the
		/// stationHash lookup in stopButton_Click returns null before then.
		/// </summary>
		private string selectedId = "";

		/// <summary>
		/// UI-side mirror of one station's recording state, filled from RecordStreamArgs;
		/// requestStop travels the other way, copied into the args so the recorder can see it.
		/// </summary>
		public class Station
		{
			public Revamp.StationState state;
			public String Status;
			public String id;
			public String curSong;
			public Int64 curBytes;
			public DateTime startTime;
			/// <summary>
			/// Each entry is an ArrayList of [title string, TimeSpan length, Int64 bytes, file path
			/// string], in the order refreshTransferControls casts them.
			/// </summary>
			public ArrayList songs = new ArrayList();
			public bool requestStop;
		}

		/// <summary>
		/// InitializeComponent must run first because ReadPrefsFromFile adds rows to stationList.
		/// </summary>
		public Revamp()
		{
			InitializeComponent();

			// hook up events
			Application.ApplicationExit += new EventHandler(OnApplicationExit);

			ReadPrefsFromFile();
		}

		/// <summary>
		/// Rebuilds the station collections from the prefs file. Any exception is swallowed, so a
		/// missing or malformed file leaves an empty or partial list, and stations read before the
		/// failure stay loaded.
		/// </summary>
		public void ReadPrefsFromFile()
		{
			// reset our variables back to 0
			this.currentRecording = new ArrayList();
			this.stationHash = new Hashtable();

			// xml settings loader
			try 
			{
				// our files
				if(System.IO.File.Exists(Application.UserAppDataPath + "\\mp3collectorprefs.xml"))
				{
					XPathDocument myDoc;
					// The stream is closed when the using block ends, before anything else touches
					// the file; WritePrefsToFile later overwrites the same path.
					using(System.IO.FileStream prefsStream = new System.IO.FileStream(Application.UserAppDataPath + "\\mp3collectorprefs.xml",System.IO.FileMode.Open))
					{
						myDoc = new XPathDocument(prefsStream);
					}
					XPathNavigator myNav = myDoc.CreateNavigator();
					XPathExpression regExpr = myNav.Compile("/Mp3Collector/registration");
					XPathNodeIterator regIt = myNav.Select(regExpr);
					while(regIt.MoveNext())
					{
						// If several registration elements exist, the last one decides registered
						// and regCode.
						XPathNavigator temp = regIt.Current.Clone();
						this.registered = RegisterDialog.checkCode(temp.GetAttribute("code",""));
						this.regCode = temp.GetAttribute("code","");
					}

					// Only audio/mpeg entries are loaded, and the file is rebuilt from
					// currentRecording on save, so any other entries are dropped at the next exit.
					XPathExpression myExpr = myNav.Compile("/Mp3Collector/station[@mt='audio/mpeg']");
					XPathNodeIterator myIt = myNav.Select(myExpr);
					while(myIt.MoveNext())
					{
						XPathNavigator temp = myIt.Current.Clone();

						// create a new array list to hold our xpath nav objects
						if(this.registered||this.currentRecording.Count<2)
						{
							this.currentRecording.Add(temp);
							// Loaded stations begin Stopped; nothing starts recording until the
							// user presses Record.
							this.stationHash[temp.GetAttribute("id","")] = new Station();
							((Station)this.stationHash[temp.GetAttribute("id","")]).state = StationState.Stopped;

							// Added in the same order as currentRecording to keep the two
							// index-aligned.
							this.stationList.Items.Add(temp.GetAttribute("name",""));
						}
					}
				}
			} 
			catch
			{
			}
		}

		/// <summary>
		/// Builds a new document and overwrites the prefs file. The root Mp3Collector holds one
		/// station element per currentRecording entry plus one registration element, which is the
		/// shape ReadPrefsFromFile's XPath queries expect.
		/// </summary>
		public void WritePrefsToFile()
		{
			// try to save our file
			XmlDocument myUpdateDoc = new XmlDocument();
							
			// create our xml doc with our current settings
			XmlNode myUpdateNode = myUpdateDoc.CreateNode(XmlNodeType.XmlDeclaration, "", ""); 
			// The declaration node is appended before the root so it leads the saved file.
			myUpdateDoc.AppendChild(myUpdateNode);
							
			XmlElement myUpdateRootElement = myUpdateDoc.CreateElement("", "Mp3Collector", "");
			myUpdateDoc.AppendChild(myUpdateRootElement);

			foreach(XPathNavigator newNav in this.currentRecording)
			{
				XmlElement myUpdateNavElement = myUpdateDoc.CreateElement("", "station", "");
				// Seven attributes are copied from each navigator; any other attribute of the
				// directory entry is not persisted.
				myUpdateNavElement.SetAttribute("name","", newNav.GetAttribute("name",""));
				myUpdateNavElement.SetAttribute("mt","", newNav.GetAttribute("mt",""));
				myUpdateNavElement.SetAttribute("id","", newNav.GetAttribute("id",""));
				myUpdateNavElement.SetAttribute("br","", newNav.GetAttribute("br",""));
				myUpdateNavElement.SetAttribute("genre","", newNav.GetAttribute("genre",""));
				myUpdateNavElement.SetAttribute("ct","", newNav.GetAttribute("ct",""));
				myUpdateNavElement.SetAttribute("lc","", newNav.GetAttribute("lc",""));

				myUpdateRootElement.AppendChild(myUpdateNavElement);
			}

			// remember if have been registered
			XmlElement myUpdateReg = myUpdateDoc.CreateElement("","registration","");
			// An empty regCode is written as an empty attribute; on reload checkCode then receives
			// an empty string.
			myUpdateReg.SetAttribute("code",this.regCode);
			myUpdateRootElement.AppendChild(myUpdateReg);

			// save it
			myUpdateDoc.Save (Application.UserAppDataPath + "\\mp3collectorprefs.xml");
		}

		/// <summary>
		/// Writes settings to disk
		/// </summary>
		private void OnApplicationExit(object sender, EventArgs e)
		{
			// Exceptions from saving are not caught here.
			WritePrefsToFile();
		}

		/// <summary>
		/// Clean up any resources being used
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Revamp));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.panel1 = new System.Windows.Forms.Panel();
			this.upgradeButton = new System.Windows.Forms.Button();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.label1 = new System.Windows.Forms.Label();
			this.stationFinderButton = new System.Windows.Forms.Button();
			this.transferButton = new System.Windows.Forms.Button();
			this.transferPanel = new System.Windows.Forms.Panel();
			this.stationList = new System.Windows.Forms.ListView();
			this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
			this.stateList = new System.Windows.Forms.ImageList(this.components);
			this.transferControlsPanel = new System.Windows.Forms.Panel();
			this.stopButton = new System.Windows.Forms.Button();
			this.sizeLabel = new System.Windows.Forms.Label();
			this.timeLabel = new System.Windows.Forms.Label();
			this.songLabel = new System.Windows.Forms.Label();
			this.recordingLabel = new System.Windows.Forms.Label();
			this.trackNumLabel = new System.Windows.Forms.Label();
			this.trackList = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
			this.stationFinderPanel = new System.Windows.Forms.Panel();
			this.stationListView = new System.Windows.Forms.ListView();
			this.StationName = new System.Windows.Forms.ColumnHeader();
			this.StationPlaying = new System.Windows.Forms.ColumnHeader();
			this.StationBitrate = new System.Windows.Forms.ColumnHeader();
			this.StationGenre = new System.Windows.Forms.ColumnHeader();
			this.stationInfoLabel = new System.Windows.Forms.Label();
			this.addButton = new System.Windows.Forms.Button();
			this.genreListBox = new System.Windows.Forms.ListBox();
			this.splashPanel = new System.Windows.Forms.Panel();
			this.pictureBox2 = new System.Windows.Forms.PictureBox();
			this.panel1.SuspendLayout();
			this.transferPanel.SuspendLayout();
			this.transferControlsPanel.SuspendLayout();
			this.stationFinderPanel.SuspendLayout();
			this.splashPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem1,
																					  this.menuItem3});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem2});
			this.menuItem1.Text = "File";
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 0;
			this.menuItem2.Shortcut = System.Windows.Forms.Shortcut.CtrlQ;
			this.menuItem2.Text = "Quit";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 1;
			this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuItem5,
																					  this.menuItem6,
																					  this.menuItem4});
			this.menuItem3.Text = "Help";
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 0;
			this.menuItem5.Text = "Register...";
			this.menuItem5.Click += new System.EventHandler(this.upgradeButton_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 1;
			this.menuItem6.Text = "-";
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 2;
			this.menuItem4.Text = "About StreamRecord...";
			this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.upgradeButton);
			this.panel1.Controls.Add(this.pictureBox1);
			this.panel1.Controls.Add(this.label1);
			this.panel1.Controls.Add(this.stationFinderButton);
			this.panel1.Controls.Add(this.transferButton);
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(688, 40);
			this.panel1.TabIndex = 1;
			// 
			// upgradeButton
			// 
			this.upgradeButton.Location = new System.Drawing.Point(128, 8);
			this.upgradeButton.Name = "upgradeButton";
			this.upgradeButton.Size = new System.Drawing.Size(72, 24);
			this.upgradeButton.TabIndex = 4;
			this.upgradeButton.Text = "Upgrade";
			this.upgradeButton.Click += new System.EventHandler(this.upgradeButton_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(8, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(100, 36);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			// 
			// label1
			// 
			this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(424, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(40, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "View:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// stationFinderButton
			// 
			this.stationFinderButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.stationFinderButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.stationFinderButton.Location = new System.Drawing.Point(544, 8);
			this.stationFinderButton.Name = "stationFinderButton";
			this.stationFinderButton.Size = new System.Drawing.Size(88, 23);
			this.stationFinderButton.TabIndex = 1;
			this.stationFinderButton.TabStop = false;
			this.stationFinderButton.Text = "Station Finder";
			this.stationFinderButton.Click += new System.EventHandler(this.stationFinderButton_Click);
			// 
			// transferButton
			// 
			this.transferButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.transferButton.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.transferButton.Location = new System.Drawing.Point(464, 8);
			this.transferButton.Name = "transferButton";
			this.transferButton.TabIndex = 0;
			this.transferButton.TabStop = false;
			this.transferButton.Text = "Transfer";
			this.transferButton.Click += new System.EventHandler(this.transferButton_Click);
			// 
			// transferPanel
			// 
			this.transferPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.transferPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.transferPanel.Controls.Add(this.stationList);
			this.transferPanel.Controls.Add(this.transferControlsPanel);
			this.transferPanel.Location = new System.Drawing.Point(0, 40);
			this.transferPanel.Name = "transferPanel";
			this.transferPanel.Size = new System.Drawing.Size(688, 240);
			this.transferPanel.TabIndex = 2;
			// 
			// stationList
			// 
			this.stationList.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.stationList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						  this.columnHeader4});
			this.stationList.FullRowSelect = true;
			this.stationList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.stationList.Location = new System.Drawing.Point(0, 0);
			this.stationList.MultiSelect = false;
			this.stationList.Name = "stationList";
			this.stationList.Scrollable = false;
			this.stationList.Size = new System.Drawing.Size(232, 240);
			this.stationList.SmallImageList = this.stateList;
			this.stationList.TabIndex = 11;
			this.stationList.View = System.Windows.Forms.View.Details;
			this.stationList.KeyUp += new System.Windows.Forms.KeyEventHandler(this.stationList_KeyUp);
			this.stationList.SelectedIndexChanged += new System.EventHandler(this.stationList_SelectedIndexChanged);
			// 
			// columnHeader4
			// 
			this.columnHeader4.Width = 2000;
			// 
			// stateList
			// 
			this.stateList.ImageSize = new System.Drawing.Size(12, 12);
			this.stateList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("stateList.ImageStream")));
			this.stateList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// transferControlsPanel
			// 
			this.transferControlsPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom);
			this.transferControlsPanel.Controls.Add(this.stopButton);
			this.transferControlsPanel.Controls.Add(this.sizeLabel);
			this.transferControlsPanel.Controls.Add(this.timeLabel);
			this.transferControlsPanel.Controls.Add(this.songLabel);
			this.transferControlsPanel.Controls.Add(this.recordingLabel);
			this.transferControlsPanel.Controls.Add(this.trackNumLabel);
			this.transferControlsPanel.Controls.Add(this.trackList);
			this.transferControlsPanel.Location = new System.Drawing.Point(232, 0);
			this.transferControlsPanel.Name = "transferControlsPanel";
			this.transferControlsPanel.Size = new System.Drawing.Size(456, 240);
			this.transferControlsPanel.TabIndex = 10;
			// 
			// stopButton
			// 
			this.stopButton.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.stopButton.Location = new System.Drawing.Point(344, 8);
			this.stopButton.Name = "stopButton";
			this.stopButton.Size = new System.Drawing.Size(96, 23);
			this.stopButton.TabIndex = 15;
			this.stopButton.Text = "Stop";
			this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
			// 
			// sizeLabel
			// 
			this.sizeLabel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.sizeLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.sizeLabel.Location = new System.Drawing.Point(392, 37);
			this.sizeLabel.Name = "sizeLabel";
			this.sizeLabel.Size = new System.Drawing.Size(56, 16);
			this.sizeLabel.TabIndex = 14;
			this.sizeLabel.Text = "-";
			// 
			// timeLabel
			// 
			this.timeLabel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.timeLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.timeLabel.Location = new System.Drawing.Point(336, 37);
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Size = new System.Drawing.Size(40, 16);
			this.timeLabel.TabIndex = 13;
			this.timeLabel.Text = "--:--";
			// 
			// songLabel
			// 
			this.songLabel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.songLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.songLabel.Location = new System.Drawing.Point(8, 37);
			this.songLabel.Name = "songLabel";
			this.songLabel.Size = new System.Drawing.Size(304, 16);
			this.songLabel.TabIndex = 12;
			this.songLabel.Text = "-";
			// 
			// recordingLabel
			// 
			this.recordingLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.recordingLabel.Location = new System.Drawing.Point(8, 13);
			this.recordingLabel.Name = "recordingLabel";
			this.recordingLabel.Size = new System.Drawing.Size(120, 16);
			this.recordingLabel.TabIndex = 11;
			// 
			// trackNumLabel
			// 
			this.trackNumLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.trackNumLabel.Location = new System.Drawing.Point(16, 213);
			this.trackNumLabel.Name = "trackNumLabel";
			this.trackNumLabel.Size = new System.Drawing.Size(72, 23);
			this.trackNumLabel.TabIndex = 10;
			this.trackNumLabel.Text = "0 tracks";
			// 
			// trackList
			// 
			this.trackList.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.trackList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						this.columnHeader1,
																						this.columnHeader2,
																						this.columnHeader3});
			this.trackList.Location = new System.Drawing.Point(8, 61);
			this.trackList.Name = "trackList";
			this.trackList.Size = new System.Drawing.Size(440, 144);
			this.trackList.TabIndex = 9;
			this.trackList.View = System.Windows.Forms.View.Details;
			this.trackList.DoubleClick += new System.EventHandler(this.trackList_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 316;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Length";
			// 
			// columnHeader3
			// 
			this.columnHeader3.Text = "File Size";
			// 
			// stationFinderPanel
			// 
			this.stationFinderPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.stationFinderPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.stationFinderPanel.Controls.Add(this.stationListView);
			this.stationFinderPanel.Controls.Add(this.stationInfoLabel);
			this.stationFinderPanel.Controls.Add(this.addButton);
			this.stationFinderPanel.Controls.Add(this.genreListBox);
			this.stationFinderPanel.Location = new System.Drawing.Point(0, 280);
			this.stationFinderPanel.Name = "stationFinderPanel";
			this.stationFinderPanel.Size = new System.Drawing.Size(688, 304);
			this.stationFinderPanel.TabIndex = 3;
			// 
			// stationListView
			// 
			this.stationListView.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.stationListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							  this.StationName,
																							  this.StationPlaying,
																							  this.StationBitrate,
																							  this.StationGenre});
			this.stationListView.FullRowSelect = true;
			this.stationListView.GridLines = true;
			this.stationListView.Location = new System.Drawing.Point(128, 16);
			this.stationListView.MultiSelect = false;
			this.stationListView.Name = "stationListView";
			this.stationListView.Size = new System.Drawing.Size(544, 224);
			this.stationListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.stationListView.TabIndex = 7;
			this.stationListView.View = System.Windows.Forms.View.Details;
			this.stationListView.DoubleClick += new System.EventHandler(this.addButton_Click);
			this.stationListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.stationListView_ColumnClick);
			this.stationListView.SelectedIndexChanged += new System.EventHandler(this.stationListView_SelectedIndexChanged);
			// 
			// StationName
			// 
			this.StationName.Text = "Name";
			this.StationName.Width = 206;
			// 
			// StationPlaying
			// 
			this.StationPlaying.Text = "Playing";
			this.StationPlaying.Width = 153;
			// 
			// StationBitrate
			// 
			this.StationBitrate.Text = "Bitrate";
			this.StationBitrate.Width = 64;
			// 
			// StationGenre
			// 
			this.StationGenre.Text = "Genre";
			this.StationGenre.Width = 70;
			// 
			// stationInfoLabel
			// 
			this.stationInfoLabel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.stationInfoLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.stationInfoLabel.Location = new System.Drawing.Point(8, 248);
			this.stationInfoLabel.Name = "stationInfoLabel";
			this.stationInfoLabel.Size = new System.Drawing.Size(584, 48);
			this.stationInfoLabel.TabIndex = 3;
			// 
			// addButton
			// 
			this.addButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.addButton.Location = new System.Drawing.Point(608, 256);
			this.addButton.Name = "addButton";
			this.addButton.Size = new System.Drawing.Size(56, 23);
			this.addButton.TabIndex = 2;
			this.addButton.Text = "Add";
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// genreListBox
			// 
			this.genreListBox.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left);
			this.genreListBox.Location = new System.Drawing.Point(16, 16);
			this.genreListBox.Name = "genreListBox";
			this.genreListBox.Size = new System.Drawing.Size(96, 212);
			this.genreListBox.TabIndex = 0;
			this.genreListBox.SelectedIndexChanged += new System.EventHandler(this.genreListBox_SelectedIndexChanged);
			// 
			// splashPanel
			// 
			this.splashPanel.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.splashPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("splashPanel.BackgroundImage")));
			this.splashPanel.Controls.Add(this.pictureBox2);
			this.splashPanel.Location = new System.Drawing.Point(1000, 200);
			this.splashPanel.Name = "splashPanel";
			this.splashPanel.Size = new System.Drawing.Size(688, 280);
			this.splashPanel.TabIndex = 4;
			// 
			// pictureBox2
			// 
			this.pictureBox2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.pictureBox2.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox2.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox2.Image")));
			this.pictureBox2.Location = new System.Drawing.Point(0, 0);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new System.Drawing.Size(688, 280);
			this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.pictureBox2.TabIndex = 0;
			this.pictureBox2.TabStop = false;
			// 
			// Revamp
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(688, 585);
			this.Controls.Add(this.splashPanel);
			this.Controls.Add(this.stationFinderPanel);
			this.Controls.Add(this.transferPanel);
			this.Controls.Add(this.panel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(576, 552);
			this.Name = "Revamp";
			this.Text = "StreamChopper";
			this.Load += new System.EventHandler(this.Revamp_Load);
			this.panel1.ResumeLayout(false);
			this.transferPanel.ResumeLayout(false);
			this.transferControlsPanel.ResumeLayout(false);
			this.stationFinderPanel.ResumeLayout(false);
			this.splashPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Application.Run returns when this form closes, after which ApplicationExit triggers
			// the save.
			Application.Run(new Revamp());
		}

		/// <summary>
		/// The button's FlatStyle doubles as its pressed state. Standard widens the station list to
		/// the form and hides the details panel. Popup narrows the list back to the panel's left
		/// edge so the two sit side by side.
		/// </summary>
		private void transferButton_Click(object sender, System.EventArgs e)
		{
			// if the transfer button is unpressed
			if(this.transferButton.FlatStyle == FlatStyle.Popup)
			{
				// expand the station list view
				this.transferButton.FlatStyle = FlatStyle.Standard;
				this.stationList.Width = this.Width;
				this.transferControlsPanel.Hide();
			} 
			else
			{
				// shrink the station list view
				this.transferButton.FlatStyle = FlatStyle.Popup;
				this.stationList.Width = transferControlsPanel.Left;
				this.transferControlsPanel.Show();
			}
		}

		/// <summary>
		/// This uses xpath to collect the stations from shoutcast
		/// </summary>
		private void refreshStationList()
		{
			// get our current string
			string myGenre = this.genreListBox.Text;

			// try to parse the data stream of the station finder
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// Ignore skips the directory's DTD instead of throwing, as the default Prohibit
			// setting would.
			readerSettings.DtdProcessing = DtdProcessing.Ignore;
			XPathDocument myDoc;
			// Only '&' in the genre is escaped, as %26, so it cannot split the query string; other
			// characters pass unchanged. Download or parse failures are not caught inside this
			// method.
			using(XmlReader myReader = XmlReader.Create(string.Format("http://www.shoutcast.com/sbin/newxml.phtml?genre={0}&maxbw=400&minbw=1",myGenre.Replace("&","%26")),readerSettings))
			{
				myDoc = new XPathDocument(myReader);
			}
			XPathNavigator myNav = myDoc.CreateNavigator();
			XPathExpression myExpr = myNav.Compile("/stationlist/station[@mt='audio/mpeg']");
			XPathNodeIterator myIt = myNav.Select(myExpr);

			// The old listing is cleared only after a successful download, so a failed fetch
			// leaves the previous results showing.
			this.stationListView.Items.Clear();
			this.curStations.Clear();

			try 
			{
				int count=0;
				while(myIt.MoveNext()) 
				{
					XPathNavigator temp = myIt.Current.Clone();
					ListViewItem add = new ListViewItem(temp.GetAttribute("name",""),-2);
					add.SubItems.Add(temp.GetAttribute("ct",""));
					add.SubItems.Add(temp.GetAttribute("br",""));
					add.SubItems.Add(temp.GetAttribute("genre",""));
					// Hidden index into curStations that refreshInfo reads back; for example, the
					// third station returned carries "2" wherever sorting moves its row.
					add.SubItems.Add(count.ToString());
					this.stationListView.Items.Add(add);
					this.curStations.Add(temp.Clone());
					count++;
				}
			} 
			catch(Exception fault)
			{
				// An error during iteration is only logged, leaving the rows added so far.
				Console.WriteLine(fault.Message);
			}
		}

		/// <summary>
		/// This uses xpath to collect the genre from shoutcast
		/// </summary>
		private void refreshGenre()
		{
			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.DtdProcessing = DtdProcessing.Ignore;
			// a directory that can't be reached leaves the genre list empty
			try 
			{
				XPathDocument myDoc;
				using(XmlReader myReader = XmlReader.Create("http://www.shoutcast.com/sbin/newxml.phtml",readerSettings))
				{
					myDoc = new XPathDocument(myReader);
				}
				XPathNavigator myNav = myDoc.CreateNavigator();
				// Selects the name attribute of every genre; the loop below skips the "All" entry.
				XPathExpression myExpr = myNav.Compile("/genrelist/genre/@name");
				XPathNodeIterator myIt = myNav.Select(myExpr);

				// Cleared only after the fetch succeeds; a failure leaves the list unchanged.
				this.genreListBox.Items.Clear();

				while(myIt.MoveNext()) 
				{
					XPathNavigator temp = myIt.Current.Clone();
					if(temp.Value!="All")
						this.genreListBox.Items.Add(temp.Value);
				}
			} 
			catch(Exception fault)
			{
				Console.WriteLine(fault.Message);
			}
		}

		/// <summary>
		/// FlatStyle again marks the pressed state. Both panels are anchored Top|Left while the
		/// height changes so they are not stretched, then their anchors are restored. In the
		/// Standard branch, equal minimum and maximum heights lock the window to the list bottom
		/// plus 94.
		/// </summary>
		private void stationFinderButton_Click(object sender, System.EventArgs e)
		{
			// if the station finder button is unpressed
			if(this.stationFinderButton.FlatStyle == FlatStyle.Popup)
			{
				// expand the station finder window
				this.stationFinderButton.FlatStyle = FlatStyle.Standard;
				this.stationFinderPanel.Hide();
				this.transferPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				this.stationFinderPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				// The minimum is lowered first so the smaller Height is not clamped by the
				// previous 552 minimum.
				this.MinimumSize = new Size(576,312);
				this.Height = this.stationList.Bottom + 94;
				this.MinimumSize = new Size(576,this.Height);
				this.MaximumSize = new Size(2000,this.Height);
				this.stationFinderPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				this.transferPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			} 
			else
			{
				//shrink the station finder window
				this.stationFinderButton.FlatStyle = FlatStyle.Popup;
				this.transferPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				this.stationFinderPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				this.MinimumSize = new Size(576,552);
				// A MaximumSize of 0,0 removes the height lock set by the other branch.
				this.MaximumSize = new Size(0,0);
				this.Height = this.stationFinderPanel.Bottom + 55;
				this.stationFinderPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
				this.transferPanel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				this.stationFinderPanel.Show();
			}
		}

		/// <summary>
		/// Genres are fetched before the splash dialog is shown. An Abort result from either splash
		/// closes the main form, and then the splash panel moves in from its off-screen design
		/// position.
		/// </summary>
		private void Revamp_Load(object sender, EventArgs e)
		{
			this.refreshGenre();

			// window fade main
			if(this.registered)
			{
				Splash newSplash = new Splash();
				newSplash.ShowDialog();
				// Closing inside Load fails under Mono, so the close is posted to run after it.
				if(newSplash.DialogResult==DialogResult.Abort)
					this.BeginInvoke(new MethodInvoker(this.Close));
			}
			else
			{
				SplashNoReg newSplash = new SplashNoReg();
				newSplash.ShowDialog();
				// Closing inside Load fails under Mono, so the close is posted to run after it.
				if(newSplash.DialogResult==DialogResult.Abort)
					this.BeginInvoke(new MethodInvoker(this.Close));
			}

			this.splashPanel.Location = new Point(0,0);
			// Decides whether the splash panel shows, based on whether any stations are loaded.
			this.refreshTransferControls();
		}

		/// <summary>
		/// Re-downloads the listing on every genre change; failures from refreshStationList
		/// propagate out of this handler.
		/// </summary>
		private void genreListBox_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.refreshStationList();
		}

		/// <summary>
		/// A new comparer is created per click, and assigning ListViewItemSorter re-sorts the view
		/// immediately.
		/// </summary>
		private void stationListView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			this.stationListView.ListViewItemSorter = new ListViewItemComparer(e.Column);
		}

		/// <summary>
		/// With no selection, curStationInfo keeps its previous value.
		/// </summary>
		private void refreshInfo()
		{
			// collect information of stations for listview
			if(this.stationListView.SelectedIndices.Count>0)
			{
				// The hidden fifth subitem, not the row position, picks the navigator, because the
				// view is sorted.
				this.curStationInfo = (XPathNavigator)this.curStations[Convert.ToInt32(this.stationListView.SelectedItems[0].SubItems[4].Text)];
				this.stationInfoLabel.Text = string.Format("{0}\r\nCurrently Playing: {1}",curStationInfo.GetAttribute("name",""),curStationInfo.GetAttribute("ct",""));
			}
		}

		private void stationListView_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			this.refreshInfo();
		}

		/// <summary>
		/// Also handles double-clicks in the listing. Stations are matched by id, because a station
		/// listed again arrives with a new navigator.
		/// </summary>
		private void addButton_Click(object sender, System.EventArgs e)
		{
			// so we dont record the same station twice; a station listed again has a new navigator,
			// so the ids are compared
			foreach(XPathNavigator recording in this.currentRecording)
				if(this.curStationInfo!=null && recording.GetAttribute("id","")==this.curStationInfo.GetAttribute("id",""))
					return;

			if(this.curStationInfo==null)
				return;

			if(!this.registered && this.currentRecording.Count>=2)
			{
				MessageBox.Show("The unregistered version of StreamChopper only supports 2 stations","Unregistered",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}

			// collect the info about the station
			this.currentRecording.Add(this.curStationInfo);
			// A fresh Station replaces any entry already stored for this id. Its state is left at
			// the enum default, Recording (0), until the first update arrives.
			this.stationHash[this.curStationInfo.GetAttribute("id","")] = new Station();
			this.stationList.Items.Add(this.curStationInfo.GetAttribute("name",""));


			// The same three collections are updated in the order the other add paths use before
			// recording begins.
			RecordStreamDelegate recorder = new RecordStreamDelegate(this.RecordStream);
			// Runs RecordStream on a thread-pool thread so the UI stays responsive.
			// It gets a clone: GetAttribute moves a navigator, so two threads may not share one.
			recorder.BeginInvoke(this.curStationInfo.Clone(),null,null);
		}

		private delegate void RecordStreamDelegate(XPathNavigator curStation);

		/// <summary>
		/// Runs on a thread-pool thread; every progress report from captureStream goes through
		/// RecordStreamUpdate.
		/// </summary>
		public void RecordStream(XPathNavigator curStation)
		{
			ShoutStream tempStream = new ShoutStream (curStation);
			tempStream.captureStream (new RecordStreamUpdateHandler(this.RecordStreamUpdate));
		}



		/// <summary>
		/// Walks currentRecording and stationList together by index. It sets each row's state icon,
		/// fills the detail labels and track list for selectedId, toggles the splash panel and
		/// hides the upgrade controls once registered.
		/// </summary>
		public void refreshTransferControls()
		{
			// loop through each station and collect the info
			for(int i=0;i<this.currentRecording.Count;i++)
			{
				string id = ((XPathNavigator)this.currentRecording[i]).GetAttribute("id","");
				// Every path that adds to currentRecording also stores a Station under the same
				// id, so this lookup finds one.
				Station curStation = (Station)this.stationHash[id];

				// A state not matched below leaves -1, meaning no image.
				int imageInd = -1;
				// find the current icon it
				switch(curStation.state)
				{
					case StationState.Recording:
						imageInd = 3;
						break;
					case StationState.Error:
						imageInd = 1;
						break;
					case StationState.Connecting:
						imageInd = 0;
						break;
					case StationState.Stopped:
						imageInd = 4;
						break;
					default:
						break;
				}

				// only update if it changed
				if (this.stationList.Items[i].ImageIndex!=imageInd)
					this.stationList.Items[i].ImageIndex = imageInd;
			
				// update the info for the current collection
				if(this.selectedId==id)
				{
					// the total tracks
					this.trackNumLabel.Text = string.Format("{0} tracks",curStation.songs.Count.ToString());

					// depending on the state of the recording...
					if(curStation.state==StationState.Recording)
					{
						// show the information of the currently recording
						this.recordingLabel.Text = "Recording:";
						this.songLabel.Text = curStation.curSong;
						// Integer division by 1024; 1,500,000 bytes shows as "1464kB".
						this.sizeLabel.Text = string.Format("{0}kB",curStation.curBytes/1024);

						// the amount of time we have been recording
						TimeSpan tempSpan = System.DateTime.Now.Subtract(curStation.startTime);
						// Minutes come from TotalMinutes, so 75 minutes 5 seconds shows "75:05"
						// rather than wrapping into hours.
						String minutes = ((int)tempSpan.TotalMinutes).ToString().PadLeft(2,'0');
						String seconds = (tempSpan.Seconds).ToString().PadLeft(2,'0');
						this.timeLabel.Text = string.Format("{0}:{1}",minutes,seconds);
					
						this.stopButton.Text = "Stop";
					}
					else
					{
						// clear the recording information
						this.songLabel.Text = "-";
						this.sizeLabel.Text = "-";
						this.timeLabel.Text = "--:--";

						if(curStation.state==StationState.Stopped)
						{
							this.recordingLabel.Text = "Stopped";
							this.recordingLabel.ForeColor = System.Drawing.SystemColors.ControlText;

							this.stopButton.Text = "Record";
						}

						// The Error branch writes the status text into songLabel after it was
						// reset to "-" above.
						if(curStation.state==StationState.Error)
						{
							this.recordingLabel.Text = "Error";
							this.songLabel.Text = curStation.Status;
							this.recordingLabel.ForeColor = System.Drawing.Color.Red;

							this.stopButton.Text = "Record";
						}

						if(curStation.state==StationState.Connecting)
						{
							this.recordingLabel.Text = "Connecting";
							this.recordingLabel.ForeColor = System.Drawing.Color.Red;

							this.stopButton.Text = "Stop";
						}
					}

					// for each track....
					if(this.trackList.Items.Count!=curStation.songs.Count)
					{
						// loop thru each track and set up the info
						this.trackList.Items.Clear();
						foreach(ArrayList newSong in curStation.songs)
						{
							string songText = (string)newSong[0];
							TimeSpan songTime = (TimeSpan)newSong[1];
							Int64 size = (Int64)newSong[2];
							string path = (string)newSong[3];

							ListViewItem tempCurrentList = new ListViewItem(songText);
							string minutes = ((int)songTime.TotalMinutes).ToString().PadLeft(2,'0');
							string seconds = (songTime.Seconds).ToString().PadLeft(2,'0');
							tempCurrentList.SubItems.Add(string.Format("{0}:{1}",minutes,seconds));
							tempCurrentList.SubItems.Add(string.Format("{0}kB",size/1024));
							tempCurrentList.SubItems.Add(path);

							// Each track is inserted at the top, so the newest recorded track
							// appears first.
							this.trackList.Items.Insert(0,tempCurrentList);
						}
					}
				}
			}

			// if we dont have any stations show the splash
			if(this.currentRecording.Count==0)
			{
				// show splash
				this.splashPanel.Show();
			}
			else
			{
				// hide splash
				this.splashPanel.Hide();
			}

			// Nothing in this method shows the upgrade button again once it has been hidden.
			if(this.registered)
			{
				// hide our upgrade button
				this.upgradeButton.Hide();
				this.menuItem5.Enabled = false;
			}
		}

		public delegate void RecordStreamUpdateHandler(object sender, RecordStreamArgs e);
		/// <summary>
		/// The recorder thread calls this method, and Invoke blocks it until the UI thread has run
		/// the copy. Because of that, the requestStop value written into e is visible to the
		/// recorder when the call returns.
		/// </summary>
		private void RecordStreamUpdate(object sender, RecordStreamArgs e) 
		{ 
			if (InvokeRequired)
			{
				RecordStreamUpdateHandler d = new RecordStreamUpdateHandler(this.RecordStreamUpdate);
				Invoke (d, new object[] { sender, e});
			}
			else
			{
				// update all current info
				((Station)this.stationHash[e.id]).curSong = e.curSong;
				((Station)this.stationHash[e.id]).Status = e.Status;
				((Station)this.stationHash[e.id]).curBytes = e.curBytes;
				((Station)this.stationHash[e.id]).startTime = e.startTime;
				// Keeps whichever song list is longer. If the station holds 4 songs and a
				// restarted recorder reports 1, e.songs is pointed at the station's 4-entry list,
				// so the count carries across restarts.
				if(((Station)this.stationHash[e.id]).songs.Count>e.songs.Count)
					e.songs = ((Station)this.stationHash[e.id]).songs;
				else
					((Station)this.stationHash[e.id]).songs = e.songs;
				((Station)this.stationHash[e.id]).state = e.state;

				// This is how a stop requested through the UI reaches the recorder.
				e.requestStop = ((Station)this.stationHash[e.id]).requestStop;

				// limit us to 3 songs
				
				if(!this.registered && e.songs.Count>=3 && !e.requestStop)
				{
					e.requestStop = true;
				}

				// When the recorder then reports Stopped, the state is turned into Error with an
				// explanatory status, so the Record button shows for that station.
				if(!this.registered && e.songs.Count>=3 && e.requestStop && e.state==StationState.Stopped)
				{
					((Station)this.stationHash[e.id]).Status = "The unregistered version is limited to 3 songs";
					((Station)this.stationHash[e.id]).state = StationState.Error;
				}
					

				// update the controls
				this.refreshTransferControls();
			}
		}

		/// <summary>
		/// Starts in Recording state with zero bytes and the current time as startTime.
		/// </summary>
		public class RecordStreamArgs : EventArgs 
		{ 
			public RecordStreamArgs(String status, String id) 
			{ 
				this.Status = status; 
				this.curSong = "";
				this.startTime = System.DateTime.Now;
				this.curBytes = 0;
				this.id = id;
				this.state = StationState.Recording;
			}

			public String Status; 
			public Int64 curBytes; 
			public DateTime startTime;
			public string curSong;
			public ArrayList songs = new ArrayList();
			public string id;
			public bool requestStop;
			public StationState state;
		}

		/// <summary>
		/// Recording is 0, which is the state a freshly constructed Station holds.
		/// </summary>
		public enum  StationState
		{
			Recording=0,
			Connecting=1,
			Error=2,
			Stopped=3
		}

		#region ShellApi
		/// <summary>
		/// P/Invoke wrapper for the Win32 ShellExecute, which opens a recorded file with its
		/// associated program.
		/// </summary>
		private class ShellApi
		{
			[DllImport("shell32.dll")]
			public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, ShowCommands nShowCmd);

			/// <summary>
			/// Values are the Win32 SW_ show-window constants passed as nShowCmd.
			/// </summary>
			public enum ShowCommands : int
			{
				SW_HIDE = 0,
				SW_SHOWNORMAL = 1,
				SW_NORMAL = 1,
				SW_SHOWMINIMIZED = 2,
				SW_SHOWMAXIMIZED = 3,
				SW_MAXIMIZE = 3,
				SW_SHOWNOACTIVATE = 4,
				SW_SHOW = 5,
				SW_MINIMIZE = 6,
				SW_SHOWMINNOACTIVE = 7,
				SW_SHOWNA = 8,
				SW_RESTORE = 9,
				SW_SHOWDEFAULT = 10,
				SW_FORCEMINIMIZE = 11,
				SW_MAX = 11
			}
		}
		#endregion

		/// <summary>
		/// Backspace or Delete removes the selected station. It sets requestStop so a running
		/// recorder stops at its next update. The stationHash entry is kept so updates still in
		/// flight find their Station.
		/// </summary>
		private void stationList_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if((e.KeyData==Keys.Back) || (e.KeyCode==Keys.Delete))
			{
				e.Handled = true;
				// if this is a selectable item
				if (this.stationList.SelectedIndices.Count>0)
				{
					string id = ((XPathNavigator)this.currentRecording[this.stationList.SelectedIndices[0]]).GetAttribute("id","");
					Station curStation = (Station)this.stationHash[id];

					// stop the recording
					curStation.requestStop = true;
						
					// remove from all collections
					this.currentRecording.RemoveAt(this.stationList.SelectedIndices[0]);
					// The list view has not changed yet, so SelectedIndices[0] still gives the
					// index just removed from currentRecording.
					this.stationList.Items.RemoveAt(this.stationList.SelectedIndices[0]);
				}
			}
		}


		/// <summary>
		/// Clearing trackList makes its count differ from the station's, so refreshTransferControls
		/// rebuilds it for the new selection.
		/// </summary>
		private void stationList_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.stationList.SelectedIndices.Count>0)
			{
				// gets its current id
				this.selectedId = ((XPathNavigator)this.currentRecording[this.stationList.SelectedIndices[0]]).GetAttribute("id","");

				// clear our list of tracks
				this.trackList.Items.Clear();

				// refresh transfer controls
				this.refreshTransferControls();
			}
		}

		/// <summary>
		/// Toggles the selected station between recording and stopped.
		/// </summary>
		private void stopButton_Click(object sender, System.EventArgs e)
		{
			// nothing to stop or record until a station has been selected
			if(this.stationHash[this.selectedId]==null)
				return;

			// Stopped or Error starts a new recording for the selected station; Recording and
			// Connecting show Stop.
			if(((Station)this.stationHash[this.selectedId]).state!=StationState.Recording && ((Station)this.stationHash[this.selectedId]).state!=StationState.Connecting)
			{
				// start recording
				for(int i=0;i<this.currentRecording.Count;i++)
				{
					string id = ((XPathNavigator)this.currentRecording[i]).GetAttribute("id","");
					Station curStation = (Station)this.stationHash[id];
						
					if(id==this.selectedId)
					{
						// Cleared before starting, or the first update would copy true back into
						// the args and stop the new run.
						curStation.requestStop = false;

						RecordStreamDelegate recorder = new RecordStreamDelegate(this.RecordStream);
						// The recorder gets a clone because GetAttribute moves a navigator and two
						// threads must not share one.
						recorder.BeginInvoke(((XPathNavigator)this.currentRecording[i]).Clone(),null,null);
						break;
					}			
				}
			}
			else
			{
				// stop recording
				((Station)this.stationHash[this.selectedId]).requestStop = true;
			}
					
			// refreshs our transfer controls
			this.refreshTransferControls();
		}

		/// <summary>
		/// Closing the main form ends Application.Run, which raises ApplicationExit and saves the
		/// prefs.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// The fourth subitem holds the file path; the ShellExecute return value is ignored.
		/// </summary>
		private void trackList_DoubleClick(object sender, System.EventArgs e)
		{
			// play a song out of the local library
			if(this.trackList.SelectedIndices.Count>0)
			{
				// open the recorded file
				ShellApi.ShellExecute(IntPtr.Zero, "open", this.trackList.SelectedItems[0].SubItems[3].Text, "", "", ShellApi.ShowCommands.SW_SHOWNOACTIVATE);
			}
		}

		/// <summary>
		/// The entered code is checked again here, and a rejected code changes nothing. It is saved
		/// only at exit, and the upgrade button stays visible until refreshTransferControls next
		/// runs.
		/// </summary>
		private void upgradeButton_Click(object sender, System.EventArgs e)
		{
			RegisterDialog myDialog = new RegisterDialog();
			myDialog.ShowDialog();

			if(myDialog.DialogResult==DialogResult.OK)
			{
				if(RegisterDialog.checkCode(myDialog.textBox1.Text))
				{
					this.regCode = myDialog.textBox1.Text;
					registered = true;
					MessageBox.Show("Thanks for supporting StreamChopper!","Thanks!",MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
		}

		private void menuItem4_Click(object sender, System.EventArgs e)
		{
			About myAboutDialog = new About();
			myAboutDialog.ShowDialog();
		}
		#region ListViewItemComparer

		/// <summary>
		/// Sorts stationListView rows by the clicked column's subitem text.
		/// </summary>
		private class ListViewItemComparer : System.Collections.IComparer
		{
			private int col;
			public ListViewItemComparer()
			{
				col = 0;
			}
			public ListViewItemComparer(int column)
			{
				col = column;
			}
			public int Compare(object x, object y)
			{
				// Column 2 is parsed as integers and sorted in descending order; for "64", "128"
				// and "32" that gives 128, 64, 32, while the string comparison used for other
				// columns would give "128", "32", "64".
				if(col==2)
				{
					// compare number
					if (Convert.ToInt32(((ListViewItem)x).SubItems[col].Text) > Convert.ToInt32(((ListViewItem)y).SubItems[col].Text))
						return -1;
					else if(Convert.ToInt32(((ListViewItem)x).SubItems[col].Text) < Convert.ToInt32(((ListViewItem)y).SubItems[col].Text))
						return 1;
					else
						return 0;
				}
				else
				{
					// compare normally
					return String.Compare(((ListViewItem)x).SubItems[col].Text,((ListViewItem)y).SubItems[col].Text);
				}
			}
		}
		#endregion
	}
}
