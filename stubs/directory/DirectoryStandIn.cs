// Stand-in for the SHOUTcast station directory (www.shoutcast.com) and the stations' stream
// servers, which can't be reached here. Not part of the program: a small HTTP server on 127.0.0.1,
// reached as an HTTP proxy (http_proxy=http://127.0.0.1:PORT) or directly. It serves the genre
// list, a genre's station list, tune-in playlists and ICY streams of silent MP3 frames whose
// StreamTitle steps through each station's songs, all from stations.xml beside it.
// Usage: mono DirectoryStandIn.exe PORT [SECONDS_PER_SONG]
namespace StreamRecord.Stubs
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Xml;

	public class DirectoryStandIn
	{
		private const int metaint = 8000;
		private static XmlDocument data = new XmlDocument();
		private static int port;
		private static int songSeconds;

		public static void Main(string[] args)
		{
			port = Int32.Parse(args[0]);
			songSeconds = args.Length>1 ? Int32.Parse(args[1]) : 20;
			data.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"stations.xml"));
			TcpListener listener = new TcpListener(IPAddress.Loopback,port);
			listener.Start();
			Console.WriteLine("directory stand-in on 127.0.0.1:{0}",port);
			while(true)
			{
				Thread worker = new Thread(new ParameterizedThreadStart(serve));
				worker.IsBackground = true;
				worker.Start(listener.AcceptTcpClient());
			}
		}

		private static void serve(object client)
		{
			try
			{
				using(TcpClient tcp = (TcpClient)client)
				{
					NetworkStream net = tcp.GetStream();
					StreamReader reader = new StreamReader(net,Encoding.ASCII);
					string[] request = reader.ReadLine().Split(' ');
					for(string header = reader.ReadLine();header!=null && header!="";header = reader.ReadLine())
					{
					}

					// a proxy request holds the full URL, a plain one only the path
					Uri uri = new Uri(new Uri("http://127.0.0.1:" + port),request[1]);
					Hashtable query = new Hashtable();
					foreach(string pair in uri.Query.TrimStart('?').Split('&'))
					{
						if(pair.IndexOf('=')>0)
							query[pair.Substring(0,pair.IndexOf('='))] = Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=')+1));
					}
					XmlElement station = null;
					foreach(XmlElement each in data.SelectNodes("/stations/station"))
					{
						if(each.GetAttribute("id")==(string)query["id"] || "/stream/" + each.GetAttribute("id")==uri.AbsolutePath)
							station = each;
					}

					if(uri.AbsolutePath=="/sbin/newxml.phtml" && query["genre"]==null)
						reply(net,"200 OK","text/xml",genreList());
					else if(uri.AbsolutePath=="/sbin/newxml.phtml")
						reply(net,"200 OK","text/xml",stationList((string)query["genre"],Int32.Parse((string)query["minbw"] ?? "0"),Int32.Parse((string)query["maxbw"] ?? "100000")));
					else if(uri.AbsolutePath=="/sbin/tunein-station.pls" && station!=null)
						reply(net,"200 OK","audio/x-scpls",string.Format("[playlist]\r\nnumberofentries=1\r\nFile1=http://127.0.0.1:{0}/stream/{1}\r\nTitle1={2}\r\nLength1=-1\r\nVersion=2\r\n",port,station.GetAttribute("id"),station.GetAttribute("name")));
					else if(uri.AbsolutePath.StartsWith("/stream/") && station!=null)
						stream(net,station);
					else
						reply(net,"404 Not Found","text/plain","not found");
				}
			}
			catch(Exception)
			{
				// the client went away, or sent no request
			}
		}

		private static string genreList()
		{
			XmlDocument list = new XmlDocument();
			list.AppendChild(list.CreateElement("genrelist"));
			ArrayList names = new ArrayList();
			names.Add("All");
			foreach(XmlElement each in data.SelectNodes("/stations/station"))
			{
				if(!names.Contains(each.GetAttribute("genre")))
					names.Add(each.GetAttribute("genre"));
			}
			foreach(string name in names)
			{
				XmlElement genre = list.CreateElement("genre");
				genre.SetAttribute("name",name);
				list.DocumentElement.AppendChild(genre);
			}
			return list.OuterXml;
		}

		private static string stationList(string genre, int minbw, int maxbw)
		{
			XmlDocument list = new XmlDocument();
			list.AppendChild(list.CreateElement("stationlist"));
			XmlElement tunein = list.CreateElement("tunein");
			tunein.SetAttribute("base","/sbin/tunein-station.pls");
			list.DocumentElement.AppendChild(tunein);
			foreach(XmlElement each in data.SelectNodes("/stations/station"))
			{
				int br = Int32.Parse(each.GetAttribute("br"));
				if(each.GetAttribute("genre")!=genre || br<minbw || br>maxbw)
					continue;
				XmlElement station = list.CreateElement("station");
				foreach(XmlAttribute attribute in each.Attributes)
					station.SetAttribute(attribute.Name,attribute.Value);
				list.DocumentElement.AppendChild(station);
			}
			return list.OuterXml;
		}

		private static void reply(Stream net, string status, string type, string body)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			byte[] head = Encoding.ASCII.GetBytes(string.Format("HTTP/1.0 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",status,type,bytes.Length));
			net.Write(head,0,head.Length);
			net.Write(bytes,0,bytes.Length);
		}

		/// <summary>
		/// Silent 128 kbit/s MPEG-1 Layer III frames sent in real time, with a metadata block after
		/// every metaint bytes. The title is sent when it changes; other blocks have length 0.
		/// </summary>
		private static void stream(Stream net, XmlElement station)
		{
			byte[] head = Encoding.ASCII.GetBytes(string.Format("ICY 200 OK\r\nicy-name: {0}\r\nicy-br: {1}\r\ncontent-type: audio/mpeg\r\nicy-metaint: {2}\r\n\r\n",station.GetAttribute("name"),station.GetAttribute("br"),metaint));
			net.Write(head,0,head.Length);

			byte[] frame = new byte[417];
			frame[0] = 0xFF;
			frame[1] = 0xFB;
			frame[2] = 0x90;
			byte[] block = new byte[metaint];
			XmlNodeList songs = station.SelectNodes("song");
			DateTime start = DateTime.Now;
			string sent = null;
			for(long sentBytes = 0;;)
			{
				for(int i=0;i<metaint;i++,sentBytes++)
					block[i] = frame[sentBytes%frame.Length];
				net.Write(block,0,metaint);

				string title = songs[(int)(DateTime.Now.Subtract(start).TotalSeconds/songSeconds)%songs.Count].InnerText;
				byte[] meta = new byte[title==sent ? 0 : (Encoding.UTF8.GetByteCount("StreamTitle='" + title + "';StreamUrl='';")+15)/16*16];
				if(meta.Length>0)
					Encoding.UTF8.GetBytes("StreamTitle='" + title + "';StreamUrl='';").CopyTo(meta,0);
				net.WriteByte((byte)(meta.Length/16));
				net.Write(meta,0,meta.Length);
				sent = title;
				Thread.Sleep(metaint*1000/16000);
			}
		}
	}
}
