/*
 * Static helpers for logging, loose type conversion, per-user registry settings, substring cutting
 * and HTTP fetching, plus a class that reads raw HTTP response bytes. Many helpers catch every
 * exception and hand back a fallback (0, -1, an empty string, null, or the text "[timeout]" or
 * "[exception: ...]") instead of throwing, so callers must check what they get. The
 * WebRequest-based fetchers share one browser-like header setup and use Chopper to cut the host
 * out of the URL. DownloadData talks HTTP over raw sockets: it sends a HEAD request, reads the
 * reply through HTTP_Data to decide on redirect or size, then sends the real request and checks
 * the body length against Content-Length. HTTP_Data re-parses its byte buffer on every property
 * read, with HeadersEnd finding the blank line that ends the headers.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Microsoft.Win32;

public class Utils
{
	// I dont want anyone to accidentally instanstiate this class
	private Utils()
	{}
	
	#region Log Display
	
	/// <summary>
	/// Hands the text to the Logger of whatever frmMain.ext() returns; DownloadData reports
	/// redirects and sizes through here.
	/// </summary>
	public static void Logger (string sText)
	{
		MP3RaidRaider.frmMain.ext().Logger(sText);
	}
	
	#endregion
	
	#region Datatype Converters

	/// <summary>
	/// Encodes one byte per character with ASCIIEncoding, so "AB" gives {65, 66} and characters
	/// outside ASCII become '?'. If encoding throws, for example on null input, a one-byte array
	/// holding 0 comes back instead.
	/// </summary>
	public static byte[] CByteASCII (string sData)
	{
		byte[] bRet = new byte[1];
		
		try
		{
			ASCIIEncoding encoding = new ASCIIEncoding ();
			byte[] bData = new byte[encoding.GetByteCount(sData)];
			encoding.GetBytes(sData, 0, sData.Length, bData, 0);
			return bData;		
		}
		catch {}
		
		return bRet;
	}
	
	/// <summary>
	/// Decodes the first iCount bytes as UTF-8; a null array or an iCount that is negative or past
	/// the end yields an empty string.
	/// </summary>
	public static string CStr (byte[] bData, int iCount)
	{
		string sTemp = "";

		try
		{
			sTemp = System.Text.Encoding.UTF8.GetString (bData, 0, iCount);
		}
		catch {}
		
		return sTemp;
	}
	
	/// <summary>
	/// Null gives -1, while text that does not parse gives 0, so a result of 0 cannot tell "0" from
	/// bad input. Surrounding spaces are trimmed first, so " 42 " gives 42.
	/// </summary>
	public static int CInt (object oData)
	{
		int iTemp = 0;
		
		if (oData == null) { return -1; }
		
		try { iTemp = int.Parse(oData.ToString().Trim()); } catch {}
		return iTemp;
	}
	
	/// <summary>
	/// Every '.' is swapped for the current culture's decimal separator before parsing, so "3.5"
	/// reads as 3.5 even where the culture uses a comma. Null gives -1 and a failed parse gives 0.
	/// </summary>
	public static double CDbl (object oData)
	{
		double   dTemp = 0;

		if (oData == null) { return -1; }
		
		try {
			string sTemp = oData.ToString().Trim().Replace(".", System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
			dTemp = double.Parse(sTemp);
		} catch {}
		
		return dTemp;
	}
	
	#endregion

	#region Registry Access
	
	/// <summary>
	/// Opens, creating if needed, HKCU\SOFTWARE\&lt;company&gt;\&lt;product&gt; for writing. If
	/// that fails, it takes the path of Application.UserAppDataRegistry, strips the hive prefix and
	/// the last segment, and opens that writable; "HKEY_CURRENT_USER\Software\A\B\X" becomes
	/// "Software\A\B". Each call returns a new key that the caller must Close.
	/// </summary>
	public static Microsoft.Win32.RegistryKey AppSettingKey
	{
		get
		{
			try
			{
				return Microsoft.Win32.Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + Application.CompanyName + "\\" + Application.ProductName);
			}
			catch
			{
				RegistryKey rk = Application.UserAppDataRegistry;
				string sSubKey = rk.ToString().Replace("HKEY_CURRENT_USER\\", "");
				sSubKey = sSubKey.Substring(0, sSubKey.LastIndexOf("\\"));
				rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(sSubKey, true);
				return rk;
			}
		}
	}
    
	/// <summary>
	/// A missing value or any registry error gives an empty string.
	/// </summary>
	public static string GetAppSetting (string sKeyName)
    {
		string sTemp = string.Empty;
    	try { RegistryKey rk = AppSettingKey; sTemp = rk.GetValue(sKeyName, string.Empty).ToString(); rk.Close(); } catch {}
    	return sTemp;
    }
    
	/// <summary>
	/// A null or empty value removes the name instead of storing an empty string; errors, including
	/// deleting a name that is absent, are swallowed.
	/// </summary>
	public static void SetAppSetting (string sKeyName, string sKeyValue)
    {
		try
        {
			RegistryKey rk = AppSettingKey;
			if (string.IsNullOrEmpty(sKeyValue))
			{
				rk.DeleteValue(sKeyName);
			}
			else
			{
				rk.SetValue (sKeyName, sKeyValue);	
			}
			rk.Close();
        }
    	catch {}
    }
	
	#endregion
	
	#region String Manipulation
    
	/// <summary>
	/// Empty pieces are dropped, so "a,,b" split on "," gives ["a", "b"].
	/// </summary>
	public static string[] SubStrings (string sText, string sSplitter)
	{
		 return sText.Split (new string[] {sSplitter}, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// Empty pieces are kept, so "a,,b" split on "," gives ["a", "", "b"].
	/// </summary>
	public static string[] SubStringsDups (string sText, string sSplitter)
	{
		 return sText.Split (new string[] {sSplitter}, StringSplitOptions.None);
	}
    
	public static string Chopper (string sText, string sSearch, string sEnd, int offset)
    {
		string sTemp = "";
		
    	try
        {
        	if (sSearch == null || sSearch == string.Empty)
        	{
        		sTemp = sText.Substring (offset);
        	}
        	else
        	{
        		// A missing start marker returns the whole input, so a miss looks like a match on
        		// the full text.
        		if (!sText.Contains(sSearch)) { return sText; }
        		sTemp = sText.Substring (sText.IndexOf(sSearch) + sSearch.Length + offset);
        	}
        	
			if (sEnd == null || sEnd == string.Empty) { return sTemp; }
			if (!sTemp.Contains (sEnd)) { return sTemp; }
			// sEnd is searched only in the part after the start marker, not in the whole input.
			return sTemp.Substring (0, sTemp.IndexOf(sEnd));
        }
        catch
        {
        	// On failure, such as an offset past the end, the input comes back if nothing was cut
        	// yet, otherwise the part cut so far.
        	if (sTemp == string.Empty) { return sText; }
        	return sTemp;
        }
    }
    
	public static string Chopper (string sText, string sSearch, string sEnd)
    {
    	return Chopper (sText, sSearch, sEnd, 0);
    }
	
	/// <summary>
	/// Same cutting as Chopper, except that a missing start marker, or a failure before anything
	/// was cut, gives an empty string instead of the input.
	/// </summary>
	public static string ChopperBlank (string sText, string sSearch, string sEnd, int offset)
    {
		string sTemp = "";
		
    	try
        {
        	if (sSearch == null || sSearch == string.Empty)
        	{
        		sTemp = sText.Substring (offset);
        	}
        	else
        	{
        		if (!sText.Contains(sSearch)) { return string.Empty; }
        		sTemp = sText.Substring (sText.IndexOf(sSearch) + sSearch.Length + offset);
        	}
        	
			if (sEnd == null || sEnd == string.Empty) { return sTemp; }
			if (!sTemp.Contains (sEnd)) { return sTemp; }
			return sTemp.Substring (0, sTemp.IndexOf(sEnd));
        }
        catch
        {
        	if (sTemp == string.Empty) { return string.Empty; }
        	return sTemp;
        }
    }
    
	public static string ChopperBlank (string sText, string sSearch, string sEnd)
    {
    	return ChopperBlank (sText, sSearch, sEnd, 0);
    }
    
	public static string ProperCase (string stringInput)
	{
		// Lowers every letter that is not capitalized.
		return ProperCase (stringInput, true);
	}
    
	public static string ProperCase (string stringInput, bool bLowerOthers)
    {
        //Our output string
        StringBuilder result = new StringBuilder();
        //Next character should be uppercase
        bool capitalize = true;
        //Loop through every character in the input string
        foreach (char inputCharacter in stringInput)
        {
            // Example: "hello.WORLD x" becomes "Hello.World X"; a '.' or whitespace re-arms
            // capitalizing, and the rest of "WORLD" is lowered.
            char character = inputCharacter;
            //Cehck for whitespace or punctuation
            if (char.IsWhiteSpace(character) || character == '.')
            {
                //Whitespace or punctuation, yes
                capitalize = true;
                //Store the letter as is
            }
            else
            {
                //No punctuation or whitespace
                //Capitalize or not? True/False
                if (char.IsLetter(character) && capitalize != false)
                {
                    //Yes, capitalize
                    character = char.ToUpper(character);
                    //We are done capitalizing
                    
                }
                else
                {
                    // Non-letters pass through ToLower unchanged, so only letters are affected by
                    // bLowerOthers.
                    character = bLowerOthers ? char.ToLower(character) : character;
                }
                // Any character that is not whitespace or '.', even a digit, ends the capitalize
                // state, so "1st" stays "1st".
                capitalize = false;
            }
            //Store the letter as is or capitalized
            result.Append(character);
        }
        return result.ToString();
    }

	#endregion
	
	#region Page Navigation

	/// <summary>
	/// GET with a 10-second timeout and at most 3 redirects, returning the body read as text.
	/// Callers must look for the "[timeout]" and "[exception: ...]" markers, because errors are
	/// returned as ordinary strings.
	/// </summary>
	public static string PageFetch (string sURL)
	{
		try
		{
			var req = WebRequest.Create (sURL);
			HttpWebRequest httpReq = (HttpWebRequest)req;
			
			httpReq.Accept = "*/*";
			httpReq.Referer = sURL;
			
			req.Headers.Add("Accept-Language: en-US");
			req.Headers.Add("Accept-Encoding: plain");
			httpReq.UserAgent = @"Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET CLR 1.1.4322)";
			httpReq.Connection = "false";
			req.Headers.Add("Pragma: no-cache");
			req.Method = "GET";
			req.Timeout = 10000;
			try
			{
				// If adding this header throws, the error is ignored and the request is still
				// sent.
				httpReq.Headers.Add("Host: " + Chopper(sURL, "://", "/"));
			}
			catch {}
			
			httpReq.MaximumAutomaticRedirections = 3;

			// GetResponse throws WebException for error statuses, so a 404 reaches the caller as
			// "[exception: ...]" text.
			WebResponse resp = req.GetResponse();
			var sr = new System.IO.StreamReader(resp.GetResponseStream());
			string sReturn = sr.ReadToEnd();
			sr.Close();
			resp.Close();

			return sReturn;
		}
		catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
		{
			return("[timeout]");
		}
		catch (Exception ex)
		{
			return("[exception: " + ex.Message + "]");
		}
	}
	
	/// <summary>
	/// Same request as PageFetch, but the body comes back as raw bytes. Error markers are returned
	/// as their ASCII bytes, so they look like a short response body.
	/// </summary>
	public static byte[] DataFetch (string sURL)
	{
		try
		{
			var req = WebRequest.Create (sURL);
			HttpWebRequest httpReq = (HttpWebRequest)req;
			
			httpReq.Accept = "*/*";
			httpReq.Referer = sURL;
			
			req.Headers.Add("Accept-Language: en-US");
			req.Headers.Add("Accept-Encoding: plain");
			httpReq.UserAgent = @"Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET CLR 1.1.4322)";
			httpReq.Connection = "false";
			req.Headers.Add("Pragma: no-cache");
			req.Method = "GET";
			req.Timeout = 10000;
			try
			{
				httpReq.Headers.Add("Host: " + Chopper(sURL, "://", "/"));
			}
			catch {}
			
			httpReq.MaximumAutomaticRedirections = 3;

			WebResponse resp = req.GetResponse();
			MemoryStream mStream = new MemoryStream();
			resp.GetResponseStream().CopyTo(mStream);
			resp.Close();

			return mStream.ToArray();
		}
		catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
		{
			return(CByteASCII("[timeout]"));
		}
		catch (Exception ex)
		{
			return(CByteASCII("[exception: " + ex.Message + "]"));
		}
	}
	
	public static string PageFetch (string sURL, string sUser, string sPass)
	{
		try
		{
			var req = WebRequest.Create (sURL);
			HttpWebRequest httpReq = (HttpWebRequest)req;
			
			httpReq.Accept = "*/*";
			httpReq.Referer = sURL;
			
			req.Headers.Add("Accept-Language: en-US");
			req.Headers.Add("Accept-Encoding: plain");
			httpReq.UserAgent = @"Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET CLR 1.1.4322)";
			httpReq.Connection = "false";
			req.Headers.Add("Pragma: no-cache");
			req.Method = "GET";
			req.Timeout = 10000;
			try
			{
				httpReq.Headers.Add("Host: " + Chopper(sURL, "://", "/"));
			}
			catch {}
			
			httpReq.MaximumAutomaticRedirections = 3;

			// The credentials are offered when the server asks for authentication.
			httpReq.Credentials = new NetworkCredential(sUser, sPass);

			WebResponse resp = req.GetResponse();
			var sr = new System.IO.StreamReader(resp.GetResponseStream());
			string sReturn = sr.ReadToEnd();
			sr.Close();
			resp.Close();

			return sReturn;
		}
		catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
		{
			return("[timeout]");
		}
		catch (Exception ex)
		{
			return("[exception: " + ex.Message + "]");
		}
	}

	/// <summary>
	/// Downloads over plain HTTP on port 80 of the URL's host using an IPv4 socket, whatever the
	/// URL's scheme. A HEAD request comes first; its status decides between redirect, failure or
	/// fetch, and its Content-Length must be positive. The real request then uses sMethod, with
	/// optional cookies and body. The return value is the whole response with headers, or null on
	/// any failure; http_data is set only on the success path of the call that fetched the data.
	/// </summary>
	public static byte[] DownloadData (string sMethod, string sURL, string sCookies, string sDataToSend, ref HTTP_Data http_data)
	{
		try
		{
			Uri uri = new Uri (sURL);
			MemoryStream mStream = new MemoryStream();
			Socket s = null;

			#region Headers First
			try
			{
				s = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); // type of socket
				
				s.Connect (uri.Host, 80); // connect socket to host
				
				s.Send (CByteASCII("HEAD " + sURL.Replace("http://" + uri.Host, string.Empty) + " HTTP/1.0\n")); // Send request
				s.Send(CByteASCII("Host: " + uri.Host + "\n"));
				s.Send(CByteASCII("Connection: close\n"));
				s.Send(CByteASCII("User-Agent: Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US) AppleWebKit/532.3 (KHTML, like Gecko) Chrome/4.0.223.16 Safari/532.3\n"));
				s.Send(CByteASCII("Referer: http://" + uri.Host + "\n"));
				s.Send(CByteASCII("Cache-Control: max-age=0\n"));
				s.Send(CByteASCII("Accept: */*\n"));
				s.Send(CByteASCII("Accept-Encoding: identity;q=1.0, gzip;q=0, deflate;q=0, compress;q=0, *;q=0.5\n"));
				s.Send(CByteASCII("Accept-Language: en-US, en;q=0.8\n"));
				s.Send(CByteASCII("Accept-Charset: ISO-8859-1, utf-8;q=0.7, *;q=0.3\n"));
				s.Send(CByteASCII("\n")); // Send extra '\n' to signifiy EOL

				bool bBegin = false;

				// Reads until the socket goes quiet. Before any data arrives it waits up to 5 s
				// (50 × 100 ms) and then 2 s more, so up to about 7 s; after the first bytes, any
				// gap over about 2 s ends the read.
				while (s.Connected)
				{
					if (s.Available > 0)
					{
						bBegin = true;
						byte[] bData = new byte[4096];
						int iCount = s.Available;
						
						// At most 4096 bytes are taken per pass because bData is that size, and only the
						// bytes that Receive reports are written.
						if (iCount > 4096)
						{
							iCount = s.Receive(bData, 4096, System.Net.Sockets.SocketFlags.None );
							mStream.Write (bData, 0, iCount);
						}
						else
						{
							iCount = s.Receive(bData, iCount, System.Net.Sockets.SocketFlags.None );
							mStream.Write (bData, 0, iCount);
						}
					}
					else
					{
						if (!bBegin)
						{
							for (int i = 0; i < 50; i++)
							{
								System.Threading.Thread.Sleep(100);
								if (s.Available > 0) { break; }
							}
						}
						
						if (!s.Connected)
						{
							s.Close();
							break;
						}
						
						for (int i = 0; i < 20; i++)
						{
							System.Threading.Thread.Sleep(100);
							if (s.Available > 0) { break; }
						}
						
						if (s.Available <= 0)
						{
							s.Close();
							break;
						}
					}
				}
				s.Close();
			}
			catch (System.Threading.ThreadAbortException)
			{
				if (s != null) { s.Close(); }
				return null;
			}
			catch
			{
				if (s != null) { s.Close(); }
				return null;
			}
			#endregion

			mStream.Position = 0;
			// Only the HEAD reply's status, Location and Content-Length are used; the stream is
			// replaced so the body fetch starts empty.
			HTTP_Data headers = new HTTP_Data (mStream.ToArray(), sURL);
			
			mStream.Position = headers.HeadersEnd;
			mStream.Close();
			mStream.Dispose();
			mStream = new MemoryStream();
			
			// A status line that cannot be read counts as 500 in BasicResponse, so garbled replies
			// also end here with null.
			if (headers.BasicResponse != 200 &&
			    headers.BasicResponse != 301 &&
			    headers.BasicResponse != 302 &&
			    headers.BasicResponse != 307) { mStream.Close (); mStream.Dispose(); return null; }
			
			if (headers.BasicResponse == 301 || headers.BasicResponse == 302 || headers.BasicResponse == 307)
			{
				string sNewURL = headers.Location;
				if (!sNewURL.ToLower().StartsWith(@"http://")) { sNewURL = @"http://" + uri.Host + sNewURL; }
				Utils.Logger ("...... " + headers.BasicResponse.ToString() + " redirection to: " + sNewURL);
				return DownloadData(sMethod, sNewURL, sCookies, sDataToSend, ref http_data);
			}
			
			// A positive size is required because the final check compares the received body with
			// it.
			if (headers.ContentLength <= 0)
			{
				Utils.Logger ("......... size not provided");
				return null;
			}
			
			Utils.Logger ("......... size: " + Disk.PrettySize(headers.ContentLength));

			#region Data Fetching
			try
			{
				s = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); // type of socket
				
				s.Connect (uri.Host, 80); // connect socket to host
				
				// The same path cut as the HEAD request, but with the caller's method upper-cased,
				// plus Origin, optional Cookie and Content-Length headers.
				s.Send (CByteASCII(sMethod.Trim().ToUpper() + " " + sURL.Replace("http://" + uri.Host, string.Empty) + " HTTP/1.0\n")); // Send request
				s.Send(CByteASCII("Host: " + uri.Host + "\n"));
				s.Send(CByteASCII("Connection: close\n"));
				s.Send(CByteASCII("User-Agent: Mozilla/5.0 (Windows; U; Windows NT 6.0; en-US) AppleWebKit/532.3 (KHTML, like Gecko) Chrome/4.0.223.16 Safari/532.3\n"));
				s.Send(CByteASCII("Referer: http://" + uri.Host + "\n"));
				s.Send(CByteASCII("Origin: http://" + uri.Host + "\n"));
				s.Send(CByteASCII("Cache-Control: max-age=0\n"));
				s.Send(CByteASCII("Accept: */*\n"));
				s.Send(CByteASCII("Accept-Encoding: identity;q=1.0, gzip;q=0, deflate;q=0, compress;q=0, *;q=0.5\n"));
				s.Send(CByteASCII("Accept-Language: en-US, en;q=0.8\n"));
				s.Send(CByteASCII("Accept-Charset: ISO-8859-1, utf-8;q=0.7, *;q=0.3\n"));
				if (!string.IsNullOrEmpty(sCookies)) { s.Send(CByteASCII("Cookie: " + sCookies + "\n")); }
				// The length is the ASCII byte count, which equals the character count because
				// CByteASCII writes one byte per character.
				if (!string.IsNullOrEmpty(sDataToSend)) { s.Send (CByteASCII("Content-Length: " + CByteASCII(sDataToSend).Length + "\n")); }
				s.Send(CByteASCII("\n")); // Send extra '\n' to signifiy EOL
				if (!string.IsNullOrEmpty(sDataToSend)) { s.Send (CByteASCII(sDataToSend)); }

				bool bBegin = false;
				DateTime dtTimer = DateTime.Now;

				while (s.Connected)
				{
					if (s.Available > 0)
					{
						bBegin = true;
						byte[] bData = new byte[4096];
						int iCount = s.Available;
						
						if (iCount > 4096)
						{
							iCount = s.Receive(bData, 4096, System.Net.Sockets.SocketFlags.None );
							mStream.Write (bData, 0, iCount);
						}
						else
						{
							iCount = s.Receive(bData, iCount, System.Net.Sockets.SocketFlags.None );
							mStream.Write (bData, 0, iCount);
						}
					}
					else
					{
						if (!bBegin)
						{
							for (int i = 0; i < 50; i++)
							{
								System.Threading.Thread.Sleep(100);
								if (s.Available > 0) { break; }
							}
						}
						
						if (!s.Connected)
						{
							s.Close();
							break;
						}
						
						for (int i = 0; i < 20; i++)
						{
							System.Threading.Thread.Sleep(100);
							if (s.Available > 0) { break; }
						}
						
						if (s.Available <= 0)
						{
							s.Close();
							break;
						}
					}
				}
				s.Close();
			}
			catch
			{
				if (s != null) { s.Close(); }
				return null;
			}
			
			#endregion
			
			mStream.Position = 0;
			// This is the only place http_data is assigned, so on a null return from this call the
			// caller's object stays as it was.
			http_data = new HTTP_Data (mStream.ToArray(), sURL);

			mStream.Position = http_data.HeadersEnd;

			// The bytes after the headers must equal Content-Length exactly; with headers ending
			// at 300, 1300 bytes in total and Content-Length 1000 the check passes. A short or
			// overlong transfer gives null.
			if (http_data.ContentLength != mStream.Length - http_data.HeadersEnd)
			{
				return null;
			}
			
			// ToArray copies the whole stream whatever Position is, so the result still starts
			// with the headers; use http_data.FileData for the body alone.
			byte[] bReturnData = mStream.ToArray();
			mStream.Close();
			mStream.Dispose();
			return bReturnData;
		}
		catch
		{}
		
		return null;
	}
	
	/// <summary>
	/// Like the plain GET, but sends the container's cookies and then adds the response's cookies
	/// to the same container, so a series of calls keeps one session.
	/// </summary>
	public static string PageFetch (string sURL, ref CookieContainer cc)
	{
		try
		{
			var req = WebRequest.Create (sURL);
			HttpWebRequest httpReq = (HttpWebRequest)req;
			
			httpReq.Accept = "*/*";
			httpReq.Referer = sURL;

			req.Headers.Add("Accept-Language: en-US");
			req.Headers.Add("Accept-Encoding: plain");
			httpReq.UserAgent = @"Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET CLR 1.1.4322)";
			httpReq.Connection = "false";
			req.Headers.Add("Pragma: no-cache");
			req.Method = "GET";
			
			httpReq.CookieContainer = cc;
			
			req.Timeout = 10000;
			try
			{
				httpReq.Headers.Add("Host: " + Chopper(sURL, "://", "/"));
			}
			catch {}
			
			httpReq.MaximumAutomaticRedirections = 3;

			WebResponse resp = req.GetResponse();
			var sr = new System.IO.StreamReader(resp.GetResponseStream());
			string sReturn = sr.ReadToEnd();
			
			HttpWebResponse hwr = (HttpWebResponse)resp;
			cc.Add (hwr.Cookies);
			sr.Close();
			resp.Close();

			return sReturn;
		}
		catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
		{
			return("[timeout]");
		}
		catch (Exception ex)
		{
			return("[exception: " + ex.Message + "]");
		}
	}

	/// <summary>
	/// Posts sPostData as a form body, encoded one byte per character; non-ASCII characters become
	/// '?'. It sends the current user's default credentials. ContentLength must be set and the
	/// request stream written and closed before GetResponse.
	/// </summary>
	public static string PagePost (string sURL, string sPostData)
	{
		try
		{
			var req = WebRequest.Create(sURL);
            req.Credentials = CredentialCache.DefaultCredentials;
            HttpWebRequest httpReq = (HttpWebRequest)req;
			
			httpReq.Referer = sURL;
			
			httpReq.UserAgent = @"Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET CLR 1.1.4322)";


			req.Method = "POST";
			req.Timeout = 10000;
			try
			{
				httpReq.Headers.Add("Host: " + Chopper(sURL, "://", "/"));
			}
			catch {}
			
			httpReq.ContentLength = CByteASCII(sPostData).Length;
			httpReq.ContentType = "application/x-www-form-urlencoded";
			
			httpReq.MaximumAutomaticRedirections = 3;
			
			Stream reqStream = req.GetRequestStream();
			reqStream.Write (CByteASCII(sPostData), 0, CByteASCII(sPostData).Length);
			reqStream.Close();

			WebResponse resp = req.GetResponse();
			var sr = new System.IO.StreamReader(resp.GetResponseStream());
			string sReturn = sr.ReadToEnd();
			sr.Close();
			resp.Close();

			return sReturn;
		}
		catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
		{
			return("[timeout]");
		}
		catch (Exception ex)
		{
			return("[exception: " + ex.Message + "]");
		}
	}

	/// <summary>
	/// Same POST as above, with cookies sent from and added back to the container.
	/// </summary>
	public static string PagePost (string sURL, string sPostData, ref CookieContainer cc)
	{
		try
		{
			var req = WebRequest.Create(sURL);
            req.Credentials = CredentialCache.DefaultCredentials;
            HttpWebRequest httpReq = (HttpWebRequest)req;
			
			httpReq.Referer = sURL;
			
			httpReq.UserAgent = @"Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.1; WOW64; Trident/4.0; SLCC2; .NET CLR 2.0.50727; .NET CLR 3.5.30729; .NET CLR 3.0.30729; Media Center PC 6.0; .NET CLR 1.1.4322)";

			req.Method = "POST";
			req.Timeout = 10000;
			try
			{
				httpReq.Headers.Add("Host: " + Chopper(sURL, "://", "/"));
			}
			catch {}
			
			httpReq.ContentLength = CByteASCII(sPostData).Length;
			httpReq.ContentType = "application/x-www-form-urlencoded";
			
			httpReq.MaximumAutomaticRedirections = 3;
			
			httpReq.CookieContainer = cc;
			
			Stream reqStream = req.GetRequestStream();
			reqStream.Write (CByteASCII(sPostData), 0, CByteASCII(sPostData).Length);
			reqStream.Close();

			WebResponse resp = req.GetResponse();
			var sr = new System.IO.StreamReader(resp.GetResponseStream());
			string sReturn = sr.ReadToEnd();
			HttpWebResponse hwr = (HttpWebResponse)resp;
			cc.Add (hwr.Cookies);
			sr.Close();
			resp.Close();

			return sReturn;
		}
		catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
		{
			return("[timeout]");
		}
		catch (Exception ex)
		{
			return("[exception: " + ex.Message + "]");
		}
	}

	#endregion
}

/// <summary>
/// Wraps one raw HTTP response, headers and body, as bytes. No parsed value is cached: Headers
/// calls AllHeaders, which calls HeadersEnd, and HeadersEnd scans data from the start on every
/// property read.
/// </summary>
public class HTTP_Data
{
	public byte[] data;

	public HTTP_Data (byte[] bData)
	{
		data = bData;
	}
	
	public HTTP_Data (byte[] bData, string sURL)
	{
		data = bData;
		url = sURL;
	}
	
	/// <summary>
	/// Takes ContentLength bytes starting at HeadersEnd. There is no guard, so a missing
	/// Content-Length (-1), a missing blank line, or data shorter than HeadersEnd + ContentLength
	/// makes the MemoryStream constructor throw.
	/// </summary>
	public byte[] FileData
	{
		get
		{
			return new MemoryStream(data, this.HeadersEnd, this.ContentLength).ToArray();			
		}
	}
	
	/// <summary>
	/// Reads the text between the first and second spaces of the first header line: "HTTP/1.0 200
	/// OK" gives 200, and "HTTP/1.0 200" gives 200 too, because with no second space Chopper keeps
	/// the rest. No header lines, or a parse result of 0, gives 500.
	/// </summary>
	public int BasicResponse
	{
		get
		{
			try
			{
				int result = Utils.CInt(Utils.Chopper(this.Headers[0], " ", " "));
				if (result != 0) { return result; }
			}
			catch {}
			
			return 500;
		}
	}
	
	/// <summary>
	/// Matches "content-length: " in any case, with exactly one space after the colon; 16 is the
	/// length of that prefix. A missing header gives -1 and an unparseable value gives 0.
	/// </summary>
	public int ContentLength
	{
		get
		{
			try
			{
				foreach (string sLine in this.Headers)
				{
					if (sLine.ToLower().StartsWith("content-length: "))
					{
						return Utils.CInt(sLine.Substring(16));
					}
				}
			}
			catch {}
			
			return -1;
		}
	}
	
	/// <summary>
	/// 14 is the length of "content-type: "; the value keeps its original case.
	/// </summary>
	public string ContentType
	{
		get
		{
			try
			{
				foreach (string sLine in this.Headers)
				{
					if (sLine.ToLower().StartsWith("content-type: "))
					{
						return sLine.Substring(14);
					}
				}
			}
			catch {}
			
			return string.Empty;
		}
	}
	
	/// <summary>
	/// 10 is the length of "location: "; a missing header gives an empty string, which DownloadData
	/// turns into a bare-host URL.
	/// </summary>
	public string Location
	{
		get
		{
			try
			{
				foreach (string sLine in this.Headers)
				{
					if (sLine.ToLower().StartsWith("location: "))
					{
						return sLine.Substring(10);
					}
				}
			}
			catch {}
			
			return string.Empty;
		}
	}
	
	/// <summary>
	/// A Content-Disposition header without "filename=" comes back whole, because Chopper returns
	/// its input when the marker is missing.
	/// </summary>
	public string FileName
	{
		get
		{
			try
			{
				foreach (string sLine in this.Headers)
				{
					if (sLine.ToLower().StartsWith("content-disposition: "))
					{
						// Quotes around the filename are dropped. The value is cut at the next
						// ';' if there is one.
						return Utils.Chopper (sLine.Substring(21), "filename=", ";").Trim('"');
					}
				}
			}
			catch {}
			
			try { return Utils.Chopper(url.Substring(url.LastIndexOf("/") + 1), string.Empty, "?"); }
			catch {}
			
			return string.Empty;
		}
	}
	
	/// <summary>
	/// The modification-date parameter of Content-Disposition takes priority. It is parsed from the
	/// lower-cased line, and a Content-Disposition line without it does not stop the search.
	/// Otherwise the Last-Modified header is used. DateTime.MinValue means neither was found or
	/// parsed.
	/// </summary>
	public DateTime LastModified
	{
		get
		{
			try
			{
				foreach (string sLine in this.Headers)
				{
					if (sLine.ToLower().StartsWith("content-disposition: "))
					{
						if (sLine.ToLower().Contains("modification-date=\""))
						{
							return DateTime.Parse (Utils.Chopper (sLine.ToLower().Substring(21), "modification-date=\"", "\""));
						}
					}
				}
			}
			catch {}
			
			try
			{
				foreach (string sLine in this.Headers)
				{
					if (sLine.ToLower().StartsWith("last-modified: "))
					{
						return DateTime.Parse (sLine.Substring(15));
					}
				}
			}
			catch {}
			
			return DateTime.MinValue;
		}
	}
	
	public DateTime Date
	{
		get
		{
			try
			{
				foreach (string sLine in this.Headers)
				{
					if (sLine.ToLower().StartsWith("date: "))
					{
						return DateTime.Parse(sLine.Substring(6));
					}
				}
			}
			catch {}
			
			// DateTime.MinValue marks a missing or unparseable Date header.
			return DateTime.MinValue;			
		}
	}
	
	public string AllHeaders
	{
		get
		{
			try
			{
				// The count is HeadersEnd - 1; when no blank line exists HeadersEnd is -1, the
				// count is -2, and CStr returns an empty string.
				return Utils.CStr (data, this.HeadersEnd - 1);
			}
			catch {}
			
			return string.Empty;
		}
	}
	
	public List<string> Headers
	{
		get
		{
			try
			{
				// CR is turned into LF so that "\r\n", "\n" and "\r" line endings all split the
				// same way.
				List<string> LSTemp = new List<string> (this.AllHeaders.Trim().Replace("\r", "\n").Replace("\n\n", "\n").Split (new string[] {"\n"}, StringSplitOptions.RemoveEmptyEntries));

				for (int i = 0; i < LSTemp.Count; i++)
				{
					// Setting i to -1 restarts the scan at 0 after each removal, so lines holding
					// only whitespace are also dropped.
					if (LSTemp[i].Trim() == string.Empty) { LSTemp.RemoveAt(i); i = -1; }
				}

				for (int i = 0; i < LSTemp.Count; i++)
				{
					LSTemp[i] = LSTemp[i].Trim();
				}

				return LSTemp;
			}
			catch {}
			
			return new List<string>();
		}
	}
	
	/// <summary>
	/// Only FileName reads this, as the fallback source of a name; the one-argument constructor
	/// leaves it empty.
	/// </summary>
	public string url = string.Empty;

	/// <summary>
	/// Slides a four-character window over the bytes and returns the index just past the first
	/// blank line, accepting "\n\n", "\r\r", "\r\n\r\n" or "\n\r\n\r". For "HTTP/1.0 200
	/// OK\r\n\r\nX" the window fills at index 18 and 19 is returned, the index of 'X'. With no
	/// blank line it returns -1.
	/// </summary>
	public int HeadersEnd
	{
		get
		{
			char[] cCrumble = new char[4];
			
			for (int i = 0; i < this.data.Length; i++)
			{
				cCrumble[0] = cCrumble[1];
				cCrumble[1] = cCrumble[2];
				cCrumble[2] = cCrumble[3];
				
				// Convert.ToChar maps each byte 0–255 to the same code point, so the scan works on
				// bytes without decoding.
				cCrumble[3] = Convert.ToChar(this.data[i]);
						
				if (cCrumble[2] == '\n' && cCrumble[3] == '\n') { return i+1; }
				if (cCrumble[2] == '\r' && cCrumble[3] == '\r') { return i+1; }
				if (cCrumble[0] == '\r' && cCrumble[1] == '\n' && cCrumble[2] == '\r' && cCrumble[3] == '\n') { return i+1; }
				if (cCrumble[0] == '\n' && cCrumble[1] == '\r' && cCrumble[2] == '\n' && cCrumble[3] == '\r') { return i+1; }
			}

			return -1;
		}
	}
}
