/*
 * Runs ShoutStream.captureStream directly against small local servers and records every state
 * report it makes. One test feeds a hand-built ICY stream in three-byte pieces and checks that
 * metadata titles split the audio into one file per song; the other checks the Error ending for an
 * unknown station and for a refused connection. Each capture runs to its end before the test
 * checks the last report.
 */
namespace StreamRecord.Tests
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading;
	using System.Xml.XPath;
	using Xunit;

	/// <summary>
	/// The rules a recording rests on: titles and audio split into songs, and the error paths.
	/// </summary>
	public class ShoutStreamTests : FormTest
	{
		/// <summary>
		/// Every reported state in order; last keeps the final report, with its song list and
		/// status.
		/// </summary>
		private ArrayList states = new ArrayList();
		private Revamp.RecordStreamArgs last;

		private void capture(string id, string name)
		{
			// Builds the single station node captureStream reads, carrying only name and id.
			XPathNavigator station = new XPathDocument(new StringReader(string.Format("<station name=\"{0}\" id=\"{1}\" />",name,id))).CreateNavigator().SelectSingleNode("/station");
			new ShoutStream(station).captureStream((sender,e) =>
			{
				this.states.Add(e.state);
				this.last = e;
			});
		}

		/// <summary>Records with the directory's requests sent to another proxy.</summary>
		private void captureThrough(int port, string id, string name)
		{
			// The previous proxy is restored even if the capture throws, so later tests keep the
			// fixture's proxy.
			IWebProxy directory = WebRequest.DefaultWebProxy;
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
			try
			{
				this.capture(id,name);
			}
			finally
			{
				WebRequest.DefaultWebProxy = directory;
			}
		}

		private static void readRequest(Stream net)
		{
			// Reads one byte at a time until the blank line that ends the request headers; any
			// body is left unread.
			for(string seen = "";!seen.EndsWith("\r\n\r\n");seen += (char)net.ReadByte())
			{
			}
		}

		private static void block(MemoryStream stream, string audio, string meta)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(audio);
			stream.Write(bytes,0,bytes.Length);
			// Metadata is padded with zero bytes to a multiple of 16 and preceded by one byte
			// counting 16-byte units, e.g. a 20-character title takes 32 bytes with length byte 2;
			// empty metadata is a lone zero byte.
			bytes = new byte[(meta.Length+15)/16*16];
			Encoding.ASCII.GetBytes(meta).CopyTo(bytes,0);
			stream.WriteByte((byte)(bytes.Length/16));
			stream.Write(bytes,0,bytes.Length);
		}

		[Fact]
		public void TitlesSplitTheAudioIntoSongsAlsoWhenBlocksArriveInPieces()
		{
			MemoryStream stream = new MemoryStream();
			// icy-metaint 4 means four audio bytes come before each metadata length byte.
			byte[] head = Encoding.ASCII.GetBytes("ICY 200 OK\r\nicy-metaint: 4\r\n\r\n");
			stream.Write(head,0,head.Length);
			block(stream,"aaaa","StreamTitle='A/B - It's';StreamUrl='';");
			block(stream,"bbbb","");
			block(stream,"cccc","StreamTitle='A/B - It's';");
			block(stream,"dddd","StreamTitle='C - D';");
			block(stream,"eeee","StreamUrl='x';");
			block(stream,"ffff","StreamTitle='';");
			// Expected split: empty metadata, a repeated title, a StreamUrl-only block and an
			// empty title all keep the current song, and only C - D starts a new one; the trailing
			// gg reaches neither song's file.
			stream.Write(Encoding.ASCII.GetBytes("gg"),0,2);

			// the directory and the stream server in one: the stream comes three bytes at a time
			TcpListener server = new TcpListener(IPAddress.Loopback,0);
			server.Start();
			int port = ((IPEndPoint)server.LocalEndpoint).Port;
			Thread serving = new Thread(() =>
			{
				using(TcpClient tunein = server.AcceptTcpClient())
				{
					readRequest(tunein.GetStream());
					// The first connection acts as the directory: any request gets a playlist that
					// points back to this same server.
					byte[] playlist = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n[playlist]\r\nFile1=http://127.0.0.1:" + port + "/s\r\n");
					tunein.GetStream().Write(playlist,0,playlist.Length);
				}
				using(TcpClient client = server.AcceptTcpClient())
				{
					client.NoDelay = true;
					readRequest(client.GetStream());
					// NoDelay, three bytes per write and a pause between writes make headers,
					// audio, length bytes and metadata arrive split across reads.
					for(int sent = 0;sent<stream.Length;sent += 3)
					{
						client.GetStream().Write(stream.ToArray(),sent,(int)Math.Min(3,stream.Length-sent));
						Thread.Sleep(10);
					}
				}
			});
			serving.Start();
			this.captureThrough(port,"900","Parse Test");
			server.Stop();

			// Only A/B - It's is a finished song; an entry holds the title at 0, the byte count at
			// 2 and the path at 3, so 16 is its four audio blocks.
			ArrayList song = (ArrayList)Assert.Single(this.last.songs);
			Assert.Equal("A/B - It's",song[0]);
			Assert.Equal(16L,song[2]);
			Assert.Equal(Path.Combine(Music,"Parse Test","A_B - It's.mp3"),song[3]);
			Assert.Equal("aaaabbbbccccdddd",File.ReadAllText((string)song[3]));
			Assert.Equal("C - D",this.last.curSong);
			Assert.Equal("eeeeffff",File.ReadAllText(Path.Combine(Music,"Parse Test","C - D.mp3")));
			// A stream the server closes ends the capture in Error with this status.
			Assert.Equal(Revamp.StationState.Error,this.last.state);
			Assert.Equal("The stream ended",this.last.Status);
		}

		[Fact]
		public void UnknownStationsAndRefusedConnectionsEndInError()
		{
			// The directory answers 404 for station 999; the first report is still Connecting.
			this.capture("999","Nowhere");
			Assert.Equal(Revamp.StationState.Connecting,this.states[0]);
			Assert.Equal(Revamp.StationState.Error,this.last.state);
			Assert.Contains("404",this.last.Status);

			// A free port refuses the connection; only a non-empty status is checked.
			this.captureThrough(FreePort(),"101","Test Rock Radio");
			Assert.Equal(Revamp.StationState.Error,this.last.state);
			Assert.NotEqual("",this.last.Status);
		}
	}
}
