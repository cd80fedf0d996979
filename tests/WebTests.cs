/*
 * Starts an HttpListener on a free loopback port and checks each Utils page helper against it:
 * plain and credentialed GET, GET and POST through a shared CookieContainer, POST without one, and
 * a binary download. The echo path reports the method, path, cookie and body it received, so each
 * assertion shows what the helper actually sent. A port with no listener must give text starting
 * with [exception: .
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public class WebTests
{
	private static byte[] bSong = new byte[300000];

	private static int FreePort()
	{
		// Port 0 lets the system choose a free port, and stopping the listener releases it so the
		// test can use it.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int iPort = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return iPort;
	}

	// Answers on loopback: /data with a binary body, /auth after a Basic challenge, anything else
	// with the method, path, cookie and body it was sent, setting a cookie.
	private static string Serve()
	{
		new Random(7).NextBytes(bSong);
		string sURL = "http://localhost:" + FreePort() + "/";
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(sURL);
		listener.Start();
		new Thread(() =>
		{
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string sAuth = context.Request.Headers["Authorization"];
				byte[] bBody;
				if (context.Request.Url.AbsolutePath == "/data")
				{
					context.Response.ContentType = "audio/mpeg";
					bBody = bSong;
				}
				else if (context.Request.Url.AbsolutePath == "/auth" && sAuth == null)
				{
					context.Response.StatusCode = 401;
					context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"raid\"");
					bBody = new byte[0];
				}
				else if (sAuth != null)
				{
					// Drops the six-character Basic prefix and decodes the base64 user:password
					// pair.
					bBody = Utils.CByteASCII("auth " + Encoding.ASCII.GetString(Convert.FromBase64String(sAuth.Substring(6))));
				}
				else
				{
					string sSent = new StreamReader(context.Request.InputStream).ReadToEnd();
					// Every echo sets sid=7, which the shared container sends back on the next
					// POST.
					context.Response.AppendHeader("Set-Cookie", "sid=7; path=/");
					bBody = Utils.CByteASCII(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " cookie=" + context.Request.Headers["Cookie"] + " body=" + sSent);
				}
				context.Response.ContentLength64 = bBody.Length;
				context.Response.OutputStream.Write(bBody, 0, bBody.Length);
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return sURL;
	}

	[Fact]
	public void RequestsOfEveryFormAnswerOnOneHost()
	{
		string sURL = Serve();
		Assert.Equal("GET /page cookie= body=", Utils.PageFetch(sURL + "page"));
		Assert.Equal("auth bob:pw", Utils.PageFetch(sURL + "auth", "bob", "pw"));
		CookieContainer cc = new CookieContainer();
		Assert.Equal("GET /login cookie= body=", Utils.PageFetch(sURL + "login", ref cc));
		Assert.Equal("POST /search cookie=sid=7 body=q=raid", Utils.PagePost(sURL + "search", "q=raid", ref cc));
		Assert.Equal("POST /form cookie= body=a=1&b=2", Utils.PagePost(sURL + "form", "a=1&b=2"));
		Assert.Equal(bSong, Utils.DataFetch(sURL + "data"));
		// A plain fetch after the cookie requests still sends no cookie.
		Assert.Equal("GET /page cookie= body=", Utils.PageFetch(sURL + "page"));
	}

	[Fact]
	public void AnUnreachableHostGivesTheException()
	{
		string sURL = "http://localhost:" + FreePort() + "/";
		Assert.StartsWith("[exception: ", Utils.PageFetch(sURL));
		Assert.StartsWith("[exception: ", Utils.PagePost(sURL, "a=1"));
		// The first 12 bytes of the download hold the exception text's prefix.
		Assert.StartsWith("[exception: ", Utils.CStr(Utils.DataFetch(sURL), 12));
	}
}
