/*
 * Feeds HTTP_Data raw response bytes and checks how it splits and reads the status line, headers
 * and body, including bare LF line ends and input with no headers at all.
 */
using System;
using Xunit;

public class HTTPDataTests
{
	[Fact]
	public void ReadsTheHeadersAndBodyOfAResponse()
	{
		HTTP_Data hd = new HTTP_Data(Utils.CByteASCII("HTTP/1.1 302 Found\r\nContent-Length: 3\r\nContent-Type: audio/mpeg\r\nLocation: /music/b.mp3\r\n"
			+ "Content-Disposition: attachment; filename=\"big song.mp3\"\r\nLast-Modified: Tue, 02 Jan 2024 10:00:00 GMT\r\nDate: Wed, 03 Jan 2024 11:00:00 GMT\r\n\r\nabc"));
		Assert.Equal(302, hd.BasicResponse);
		Assert.Equal(3, hd.ContentLength);
		Assert.Equal("audio/mpeg", hd.ContentType);
		Assert.Equal("/music/b.mp3", hd.Location);
		Assert.Equal("big song.mp3", hd.FileName);
		Assert.Equal(DateTime.Parse("Tue, 02 Jan 2024 10:00:00 GMT"), hd.LastModified);
		Assert.Equal(DateTime.Parse("Wed, 03 Jan 2024 11:00:00 GMT"), hd.Date);
		// Seven lines: the status line plus the six headers.
		Assert.Equal(7, hd.Headers.Count);
		Assert.Equal("HTTP/1.1 302 Found", hd.Headers[0]);
		Assert.StartsWith("HTTP/1.1 302 Found\r\nContent-Length: 3\r\n", hd.AllHeaders);
		// HeadersEnd is the offset where the body starts, just before the three bytes of abc.
		Assert.Equal(hd.data.Length - 3, hd.HeadersEnd);
		Assert.Equal(Utils.CByteASCII("abc"), hd.FileData);
	}

	[Fact]
	public void LoneLineEndsMissingHeadersAndFileNameFallbacks()
	{
		// Lines end in bare LF; the unquoted filename ends at the semicolon, and modification-date
		// stands in for the absent Last-Modified.
		HTTP_Data hd = new HTTP_Data(Utils.CByteASCII("HTTP/1.0 200 OK\nContent-Disposition: inline; filename=song.mp3; modification-date=\"Mon, 01 Jan 2024 00:00:00 GMT\"\n\nxy"));
		Assert.Equal(200, hd.BasicResponse);
		Assert.Equal("song.mp3", hd.FileName);
		Assert.Equal(DateTime.Parse("Mon, 01 Jan 2024 00:00:00 GMT"), hd.LastModified);
		Assert.Equal(-1, hd.ContentLength);
		Assert.Equal(string.Empty, hd.Location);
		Assert.Equal(DateTime.MinValue, hd.Date);
		Assert.Equal(hd.data.Length - 2, hd.HeadersEnd);

		// Without a status line the response counts as 500, and the file name comes from the URL's
		// last segment with the query dropped.
		HTTP_Data broken = new HTTP_Data(Utils.CByteASCII("garbage"), "http://localhost/music/track01.mp3?id=7");
		Assert.Equal(500, broken.BasicResponse);
		Assert.Equal(-1, broken.HeadersEnd);
		Assert.Equal("track01.mp3", broken.FileName);
		Assert.Empty(broken.Headers);
	}
}
