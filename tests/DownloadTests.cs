/*
 * Runs Utils.DownloadData against a small HTTP/1.0 server on loopback port 80, checking that a
 * redirect is followed to the full song and that a missing or truncated body gives null. Serve
 * starts the server once, and both facts share it and the random song bytes. Each fact opens the
 * main window first, so the download's log lines have somewhere to go.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class DownloadTests
{
	private static byte[] bSong = new byte[300000];

	private static TcpListener listener;

	// Answers raw HTTP on 127.0.0.1 port 80: /old redirects to the song, /short promises more
	// than it sends, anything else is not found.
	private static void Serve()
	{
		// The static listener makes later calls return at once, so port 80 is bound only a single
		// time.
		if (listener != null)
		{
			return;
		}
		new Random(3).NextBytes(bSong);
		listener = new TcpListener(IPAddress.Loopback, 80);
		listener.Start();
		new Thread(() =>
		{
			while (true)
			{
				// Each connection carries one response and is then closed, which is how an
				// HTTP/1.0 client sees where the body ends.
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					StreamReader sr = new StreamReader(stream);
					string[] sRequest = sr.ReadLine().Split(' ');
					while (sr.ReadLine() != string.Empty) {}
					byte[] bBody = new byte[0];
					string sHeaders = "HTTP/1.0 404 Not Found\r\n";
					if (sRequest[1] == "/old")
					{
						sHeaders = "HTTP/1.0 302 Found\r\nLocation: /music/track01.mp3\r\n";
					}
					else if (sRequest[1] == "/music/track01.mp3")
					{
						sHeaders = "HTTP/1.0 200 OK\r\nContent-Type: audio/mpeg\r\nContent-Length: " + bSong.Length + "\r\n";
						bBody = bSong;
					}
					else if (sRequest[1] == "/short")
					{
						// Declares 100 bytes but sends only 10 before the connection closes,
						// giving a short body.
						sHeaders = "HTTP/1.0 200 OK\r\nContent-Length: 100\r\n";
						bBody = new byte[10];
					}
					byte[] bHeaders = Utils.CByteASCII(sHeaders + "\r\n");
					stream.Write(bHeaders, 0, bHeaders.Length);
					if (sRequest[0] != "HEAD")
					{
						stream.Write(bBody, 0, bBody.Length);
					}
				}
			}
		}) { IsBackground = true }.Start();
	}

	[Fact]
	public void FollowsTheRedirectAndReturnsTheCompleteResponse()
	{
		MainWindow.Open();
		Serve();
		HTTP_Data hd = null;
		byte[] bData = Utils.DownloadData("GET", "http://localhost/old", null, null, ref hd);
		Assert.Equal(bData, hd.data);
		Assert.Equal(200, hd.BasicResponse);
		Assert.Equal(bSong, hd.FileData);
		Assert.Equal("track01.mp3", hd.FileName);
		// The size line matches the 300000-byte song divided once by 1024.
		Assert.Contains("...... 302 redirection to: http://localhost/music/track01.mp3\r\n......... size: 292.97 KB\r\n", MainWindow.LogText());
	}

	[Fact]
	public void AMissingOrShortBodyGivesNull()
	{
		MainWindow.Open();
		Serve();
		HTTP_Data hd = null;
		Assert.Null(Utils.DownloadData("GET", "http://localhost/missing", null, null, ref hd));
		Assert.Null(Utils.DownloadData("GET", "http://localhost/short", null, null, ref hd));
	}
}
