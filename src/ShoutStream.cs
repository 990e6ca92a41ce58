namespace StreamRecord
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Xml.XPath;

	/// <summary>
	/// Records one station: tunes in through the directory, reads the stream with its in-stream
	/// titles and writes one MP3 file a song into the station's folder under My Music.
	/// </summary>
	public class ShoutStream
	{
		private XPathNavigator station;
		private FileStream song = null;

		public ShoutStream(XPathNavigator station)
		{
			this.station = station;
		}

		/// <summary>
		/// Runs until the stream fails or the update handler asks it to stop. Every state change and
		/// every block of audio is reported through update.
		/// </summary>
		public void captureStream(Revamp.RecordStreamUpdateHandler update)
		{
			Revamp.RecordStreamArgs args = new Revamp.RecordStreamArgs("", this.station.GetAttribute("id",""));
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), cleanName(this.station.GetAttribute("name","")));
			try
			{
				args.state = Revamp.StationState.Connecting;
				if(this.send(update,args))
					return;

				// the directory's playlist names the stream address
				string address = null;
				WebRequest request = WebRequest.Create("http://www.shoutcast.com/sbin/tunein-station.pls?id=" + args.id);
				using(WebResponse response = request.GetResponse())
				using(StreamReader playlist = new StreamReader(response.GetResponseStream()))
				{
					string line;
					while(address==null && (line = playlist.ReadLine())!=null)
					{
						if(line.StartsWith("File") && line.IndexOf('=')>0)
							address = line.Substring(line.IndexOf('=')+1).Trim();
					}
				}
				if(address==null)
					throw new IOException("The playlist holds no stream address");

				Uri uri = new Uri(address);
				using(TcpClient client = new TcpClient(uri.Host,uri.Port))
				{
					Stream net = client.GetStream();
					byte[] ask = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Authority + "\r\nIcy-MetaData: 1\r\n\r\n");
					net.Write(ask,0,ask.Length);

					// "ICY 200 OK" or "HTTP/1.x 200 OK", then headers up to a blank line
					string status = readLine(net);
					if(status.Split(' ').Length<2 || status.Split(' ')[1]!="200")
						throw new IOException("The stream server answered: " + status);
					int metaint = 0;
					for(string header = readLine(net);header!="";header = readLine(net))
					{
						if(header.ToLower().StartsWith("icy-metaint:"))
							metaint = Int32.Parse(header.Substring(12).Trim());
					}
					if(metaint<=0)
						throw new IOException("The stream server sent no icy-metaint header");

					args.state = Revamp.StationState.Recording;
					args.startTime = DateTime.Now;
					DateTime songStart = args.startTime;
					string songPath = "";
					// audio that comes before the first title goes into the first song
					MemoryStream lead = new MemoryStream();
					byte[] block = new byte[metaint];
					while(true)
					{
						// a block of audio, then one length byte and length*16 bytes of metadata
						readFull(net,block,metaint);
						(this.song==null ? lead : (Stream)this.song).Write(block,0,metaint);
						args.curBytes += metaint;

						int length = net.ReadByte();
						if(length<0)
							throw new IOException("The stream ended");
						byte[] meta = new byte[length*16];
						readFull(net,meta,meta.Length);
						string text = Encoding.UTF8.GetString(meta);
						int start = text.IndexOf("StreamTitle='")+13;
						int end = start<13 ? -1 : text.IndexOf("';",start);

						if(end>start && text.Substring(start,end-start)!=args.curSong)
						{
							// the title changed: the song so far is finished
							if(this.song!=null)
							{
								ArrayList done = new ArrayList();
								done.Add(args.curSong);
								done.Add(DateTime.Now.Subtract(songStart));
								done.Add(this.song.Length);
								done.Add(songPath);
								this.closeSong();
								args.songs.Add(done);
								songStart = DateTime.Now;
							}
							args.curSong = text.Substring(start,end-start);
							Directory.CreateDirectory(folder);
							songPath = Path.Combine(folder,cleanName(args.curSong) + ".mp3");
							this.song = new FileStream(songPath,FileMode.Create);
							lead.WriteTo(this.song);
							lead.SetLength(0);
						}

						if(this.send(update,args))
							return;
					}
				}
			}
			catch(Exception fault)
			{
				this.closeSong();
				args.state = Revamp.StationState.Error;
				args.Status = fault.Message;
				update(this,args);
			}
		}

		/// <summary>
		/// Reports to the handler. If it asks to stop, the song is closed, Stopped is reported and
		/// true is returned.
		/// </summary>
		private bool send(Revamp.RecordStreamUpdateHandler update, Revamp.RecordStreamArgs args)
		{
			update(this,args);
			if(!args.requestStop)
				return false;

			this.closeSong();
			args.state = Revamp.StationState.Stopped;
			update(this,args);
			return true;
		}

		private void closeSong()
		{
			if(this.song!=null)
				this.song.Close();
			this.song = null;
		}

		private static string cleanName(string name)
		{
			foreach(char bad in Path.GetInvalidFileNameChars())
				name = name.Replace(bad,'_');
			return name;
		}

		private static string readLine(Stream net)
		{
			StringBuilder line = new StringBuilder();
			for(int c = net.ReadByte();c!='\n';c = net.ReadByte())
			{
				if(c<0)
					throw new IOException("The stream ended");
				if(c!='\r')
					line.Append((char)c);
			}
			return line.ToString();
		}

		private static void readFull(Stream net, byte[] buffer, int count)
		{
			for(int done = 0;done<count;)
			{
				int got = net.Read(buffer,done,count-done);
				if(got<=0)
					throw new IOException("The stream ended");
				done += got;
			}
		}
	}
}
