/*
 * Builds two-second clips with the ffmpeg command-line tool and checks what the FFMPEG class reads
 * from them: frame size, aspect, length, codec names, bitrates and audio layout. It also checks
 * the defaults for a missing file, an audio-only file and an analyzer that cannot be found.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class FFMPEGTests
{
	private static string MakeMedia(string sName, string sArguments)
	{
		string sFile = Path.Combine(Path.GetTempPath(), sName);
		// -v error keeps ffmpeg quiet except for errors, -y overwrites a clip left by an earlier
		// run, and -t 2 caps the output at two seconds, which the Length assertion relies on.
		Process process = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y " + sArguments + " -t 2 \"" + sFile + "\"") { UseShellExecute = false });
		process.WaitForExit();
		return sFile;
	}

	[Fact]
	public void ReadsTheStreamDetailsOfAClip()
	{
		MainWindow.Open();
		string sFile = MakeMedia("clip.mpg", "-f lavfi -i testsrc=size=1280x720:rate=25 -f lavfi -i sine -ac 2 -b:v 1000k");
		FFMPEG info = new FFMPEG(sFile);
		Assert.True(info.Valid);
		Assert.Equal(1280, info.Width);
		Assert.Equal(720, info.Height);
		Assert.Equal("16:9", info.Aspect);
		Assert.Equal(new TimeSpan(0, 0, 2), info.Length);
		Assert.Equal("MPEG-1", info.VideoCodec);
		Assert.Equal("MPEG1VIDEO", info.VideoCodecRaw);
		Assert.Equal("104857", info.VideoBitrate);
		Assert.Equal("MP2", info.AudioCodec);
		Assert.Equal("MP2", info.AudioCodecRaw);
		Assert.Equal("44100", info.AudioFreq);
		Assert.Equal("2", info.AudioChannels);
		Assert.Equal("384", info.AudioBitrate);
		Assert.Equal("Great (720p HD)", info.Quality);
		Assert.Equal("720p", info.QualityShort);
		Assert.Equal("16:9", FFMPEG.GetAspect(sFile));
		Assert.Equal(1280, FFMPEG.GetWidth(sFile));
		Assert.Equal(720, FFMPEG.GetHeight(sFile));
	}

	[Fact]
	public void AClipWithACodecTagAndNoDisplayRatio()
	{
		MainWindow.Open();
		// setsar=0 leaves the video with no sample or display ratio, yet 16:9 is still expected,
		// matching 1280 by 720.
		FFMPEG info = new FFMPEG(MakeMedia("clip.mp4", "-f lavfi -i testsrc=size=1280x720:rate=25 -f lavfi -i sine -vf setsar=0 -pix_fmt yuv420p -c:v libx264 -c:a aac"));
		Assert.Equal("16:9", info.Aspect);
		Assert.Equal("MPEG-4", info.VideoCodec);
		Assert.Equal("H264", info.VideoCodecRaw);
		Assert.Equal("AAC", info.AudioCodec);
	}

	[Fact]
	public void MissingFilesAnalyzerOrVideoGiveNoDetails()
	{
		MainWindow.Open();
		FFMPEG missing = new FFMPEG(Path.Combine(Path.GetTempPath(), "no such clip.mpg"));
		Assert.False(missing.Valid);
		Assert.Equal("unknown", missing.Aspect);
		Assert.Equal(0, missing.Width);
		Assert.Equal(TimeSpan.Zero, missing.Length);
		Assert.Equal(string.Empty, missing.AudioChannels);
		Assert.Equal("unknown", missing.Quality);

		// A sine tone with no video, so the aspect stays unknown while the audio fields are
		// filled.
		string sSong = MakeMedia("song.mp3", "-f lavfi -i sine=sample_rate=22050");
		FFMPEG song = new FFMPEG(sSong);
		Assert.True(song.Valid);
		Assert.Equal("unknown", song.Aspect);
		Assert.Equal("mono", song.AudioChannels);
		Assert.Equal("22050", song.AudioFreq);
		Assert.Equal("MP3", song.AudioCodec);

		string sPath = Environment.GetEnvironmentVariable("PATH");
		// With PATH holding only the temp folder the analyzer cannot be found, and the finally
		// block restores PATH so later tests can start ffmpeg again.
		Environment.SetEnvironmentVariable("PATH", Path.GetTempPath());
		try
		{
			Assert.False(new FFMPEG(sSong).Valid);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", sPath);
		}
	}
}
