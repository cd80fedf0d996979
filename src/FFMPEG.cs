/*
 * Runs ffmpeg.exe on a media file, keeps its merged console output, and parses stream facts out of
 * that text on demand. The constructor calls LaunchFFMPEG once and stores the text in
 * sResultChunk. Every property re-reads that stored text, and nothing parsed is cached. Most
 * getters first use Utils.ChopperBlank to take the line after ': Video: ' or ': Audio: ' up to a
 * CRLF, then pick fields by their separators. Quality and QualityShort build on Width and Height,
 * and VideoBitrate falls back on AudioBitrate. The static Get helpers each build a fresh instance,
 * so each call runs ffmpeg again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

public class FFMPEG
{
	/// <summary>
	/// True only when the file existed and ffmpeg ran without throwing. When it is false, the
	/// properties still answer with defaults worked out from empty output.
	/// </summary>
	public bool Valid;

	/// <summary>
	/// Everything ffmpeg wrote to stdout and stderr, one line at a time with CRLF endings. It stays
	/// empty unless the constructor succeeds.
	/// </summary>
	private string sResultChunk = string.Empty;

	private string FileAnalyzed = string.Empty;

	public string Aspect
	{
		get
		{
			string sVideoLine = Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n");
			string sAspect = "unknown";
			try
			{
				string[] parts;
				string sWidth, sHeight;
				double dRatio;
				// With no DAR bracket on the video line, the ratio comes from the pixel size.
				// Otherwise the DAR text, such as '16:9', is split on its colon.
				if (Utils.ChopperBlank(sVideoLine, " DAR ", "]").Length == 0)
				{
					// The size field ", 1280x720" is cut out first, so an "x" in a codec tag such as
					// "(avc1 / 0x31637661)" is passed over. The text before its "x" ends with the
					// width, and the text after it is the height; trimming to the last space
					// isolates "1280".
					string sSize = Regex.Match(sVideoLine, ", [0-9]+x[0-9]+").Value;
					sWidth = Utils.ChopperBlank(sSize, string.Empty, "x");
					sHeight = Utils.ChopperBlank(sSize, "x", string.Empty);
					if (sWidth.Contains(" "))
					{
						sWidth = sWidth.Substring(sWidth.LastIndexOf(" ") + 1);
					}
					parts = new string[] { sWidth, sHeight };
				}
				else
				{
					sVideoLine = Utils.ChopperBlank(sVideoLine, " DAR ", "]");
					parts = sVideoLine.Split(new char[] { ':' });
				}
				// Ratios are bucketed: 1280x720 gives 1.78, which is within the 2.0 limit, so
				// '16:9'; 4:3 gives 1.33, at most 1.5, so '4:3'; anything above 2.0 is '2.35:1'.
				dRatio = double.Parse(parts[0]) / double.Parse(parts[1]);
				if (dRatio <= 1.5)
				{
					sAspect = "4:3";
				}
				else if (dRatio <= 2d)
				{
					sAspect = "16:9";
				}
				else
				{
					sAspect = "2.35:1";
				}
			}
			catch
			{
				// Reached when a part is missing or not a number. The raw line is then searched
				// for one of the listed ratios, and with none found the result stays 'unknown'.
				if (sVideoLine.Contains(" 4:3"))
				{
					sAspect = "4:3";
				}
				else if (sVideoLine.Contains(" 5:3"))
				{
					sAspect = "16:9";
				}
				else if (sVideoLine.Contains(" 15:9"))
				{
					sAspect = "16:9";
				}
				else if (sVideoLine.Contains(" 16:9"))
				{
					sAspect = "16:9";
				}
				else if (sVideoLine.Contains(" 11:6"))
				{
					sAspect = "16:9";
				}
				else if (sVideoLine.Contains(" 39:22"))
				{
					sAspect = "2.35:1";
				}
				else if (sVideoLine.Contains(" 49:20"))
				{
					sAspect = "2.35:1";
				}
			}
			return sAspect;
		}
	}

	public int Width
	{
		get
		{
			string sVideoLine = Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n");
			try
			{
				// Regex.Split puts capture groups into its result, so ', 1280x720' splits into the
				// text before, '1280', 'x', '720' and the rest. Without a match there is only one
				// element, parts[1] throws, and the catch returns 0.
				string[] parts = Regex.Split(sVideoLine, ", ([0-9]+)([x]{1})([0-9]+)");
				return Utils.CInt(parts[1]);
			}
			catch
			{
			}
			return 0;
		}
	}

	public int Height
	{
		get
		{
			string sVideoLine = Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n");
			try
			{
				string[] parts = Regex.Split(sVideoLine, ", ([0-9]+)([x]{1})([0-9]+)");
				// Index 3 is the height group of the same split that Width uses.
				return Utils.CInt(parts[3]);
			}
			catch
			{
			}
			return 0;
		}
	}

	public string AudioChannels
	{
		get
		{
			string sAudioLine = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");
			string sChannels = string.Empty;
			if (sAudioLine.Contains(" channel"))
			{
				// Newer output writes "stereo" or "6 channels" after the sample rate; older output
				// ends the field with a comma. The " Hz, " anchor follows any sample rate.
				sChannels = Utils.ChopperBlank(sAudioLine, " Hz, ", " channel");
			}
			else
			{
				sChannels = Utils.ChopperBlank(sAudioLine, " Hz, ", ",");
			}
			// Counts map to layout names, so '6' becomes '5.1'. Any other value, such as 'mono',
			// passes through unchanged.
			if (sChannels == "stereo")
			{
				return "2";
			}
			if (sChannels == "3")
			{
				return "2.1";
			}
			if (sChannels == "6")
			{
				return "5.1";
			}
			if (sChannels == "8")
			{
				return "7.1";
			}
			return sChannels;
		}
	}

	public string AudioCodec
	{
		get
		{
			string sAudioLine = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");
			// The codec is the first word before the first comma, so 'aac (LC), 44100 Hz' gives
			// 'aac', which is returned as 'AAC'.
			string sCodec = Utils.ChopperBlank(Utils.ChopperBlank(sAudioLine, string.Empty, ","), string.Empty, " ");
			if (sCodec == "dca")
			{
				return "DTS";
			}
			if (sCodec == "vorbis")
			{
				return "Vorbis";
			}
			return sCodec.ToUpper();
		}
	}

	public string AudioCodecRaw
	{
		get
		{
			string sAudioLine = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");
			string sCodec = Utils.ChopperBlank(Utils.ChopperBlank(sAudioLine, string.Empty, ","), string.Empty, " ");
			return sCodec.ToUpper();
		}
	}

	public string AudioFreq
	{
		get
		{
			string sAudioLine = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");
			// The frequency is the text from the first ', ' up to ' Hz', so 'aac, 44100 Hz' gives
			// '44100'.
			return Utils.ChopperBlank(sAudioLine, ", ", " Hz");
		}
	}

	public string AudioBitrate
	{
		get
		{
			string sAudioLine = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");
			if (sAudioLine.Contains(", "))
			{
				// Only the last comma-separated field is read, so '..., stereo, fltp, 128 kb/s'
				// gives '128'. The number passes through Utils.CInt and back to text.
				return Utils.CInt(Utils.ChopperBlank(sAudioLine.Substring(sAudioLine.LastIndexOf(", ") + 2), string.Empty, " kb/s")).ToString();
			}
			return string.Empty;
		}
	}

	public string VideoCodec
	{
		get
		{
			string sVideoLine = Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n");
			string sCodec = Utils.ChopperBlank(Utils.ChopperBlank(sVideoLine, string.Empty, ","), string.Empty, " ");
			// Decoder names are grouped into family labels; every listed MPEG-4-family or H.264
			// name reports 'MPEG-4'. Unlisted names come back upper-cased.
			switch (sCodec)
			{
				case "mpegvideo":
				case "mpeg1video":
					return "MPEG-1";
				case "mpeg2video":
					return "MPEG-2";
				case "msmpeg4v1":
				case "msmpeg4v2":
				case "msmpeg4":
				case "mpeg4":
				case "mpeg4v1":
				case "mpeg4v2":
				case "m4v":
				case "mov":
				case "mp4":
				case "m4a":
				case "3gp":
				case "3g2":
				case "mj2":
				case "h264":
				case "libx264":
				case "libxvid":
					return "MPEG-4";
				case "wmv1":
					return "WMV7";
				case "wmv2":
					return "WMV8";
				case "wmv3":
					return "WMV9";
				case "rv10":
					return "RV 1.0";
				case "rv20":
					return "RV 2.0";
				case "rv30":
					return "RV 3.0";
				case "rv40":
					return "RV 4.0";
				case "flv":
					return "Flash";
			}
			return sCodec.ToUpper();
		}
	}

	public string VideoCodecRaw
	{
		get
		{
			string sVideoLine = Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n");
			string sCodec = Utils.ChopperBlank(Utils.ChopperBlank(sVideoLine, string.Empty, ","), string.Empty, " ");
			return sCodec.ToUpper();
		}
	}

	public string VideoBitrate
	{
		get
		{
			int iBitrate = 0;
			string sLine = Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n");
			// The stream bitrate is read after the '], ' that closes the bracketed aspect field.
			iBitrate = Utils.CInt(Utils.ChopperBlank(sLine, "], ", " kb/s"));
			if (iBitrate == 0)
			{
				// With no per-stream figure, the container bitrate from the Duration line minus
				// the audio bitrate is used: 1500 kb/s total and 128 kb/s audio give 1372.
				sLine = Utils.ChopperBlank(sResultChunk, "Duration: ", "\r\n");
				iBitrate = Utils.CInt(Utils.ChopperBlank(sLine, "bitrate: ", " kb/s"));
				iBitrate -= Utils.CInt(AudioBitrate);
			}
			return iBitrate.ToString();
		}
	}

	public TimeSpan Length
	{
		get
		{
			try
			{
				// 'Duration: 01:23:45.67, ' gives the pieces '01', '23' and '45.67', and the
				// seconds are truncated to 45. Any failure gives a zero TimeSpan.
				string[] parts = Utils.SubStringsDups(Utils.ChopperBlank(sResultChunk, "Duration: ", ", "), ":");
				return new TimeSpan(Utils.CInt(parts[0]), Utils.CInt(parts[1]), (int)Utils.CDbl(parts[2]));
			}
			catch
			{
			}
			return new TimeSpan(0, 0, 0);
		}
	}

	public string Quality
	{
		get
		{
			// Exact sizes are tested first, then descending minimum sizes, and the first match
			// wins. 1920x800 misses the 1080 rows but meets 1920 by at least 721, giving
			// 'Excellent (1080-like HD)'. A zero width or height, as after a failed launch, gives
			// 'unknown'.
			int w = Width;
			int h = Height;
			if (w == 720 && h == 576) return "Standard (576i/PAL)";
			if (w == 704 && h == 576) return "Standard (576p/PAL)";
			if (w == 720 && h == 480) return "Standard (480i/NTSC)";
			if (w == 720 && h == 486) return "Standard (480i/NTSC)";
			if (w == 704 && h == 480) return "Standard (480p/NTSC)";
			if (w == 1024 && h == 768) return "Great (XGA)";
			if (w == 800 && h == 600) return "Good (SVGA)";
			if (w == 640 && h == 480) return "Standard (VGA)";
			if (w == 320 && h == 240) return "Poor (QVGA)";
			if (w >= 3840 && h >= 2160) return "Superior (2160p HD)";
			if (w >= 1920 && h >= 1080) return "Excellent (1080p HD)";
			if (w >= 1440 && h >= 1080) return "Excellent (1080i HD)";
			if (w >= 960 && h >= 1080) return "Excellent (1080-like HD)";
			if (w >= 1920 && h >= 721) return "Excellent (1080-like HD)";
			if (w >= 1280 && h >= 720) return "Great (720p HD)";
			if (w >= 940 && h >= 500) return "Good (720-like HD)";
			if (w >= 800 && h >= 600) return "Good";
			if (w >= 640 && h >= 360) return "Standard";
			if (w >= 480 && h >= 240) return "Sub-Standard";
			if (w >= 320 && h >= 120) return "Poor";
			if (w >= 1 && h >= 1) return "Terrible";
			return "unknown";
		}
	}

	public string QualityShort
	{
		get
		{
			// Same order and thresholds as Quality, with short labels. Keep both lists in step
			// when either one changes.
			int w = Width;
			int h = Height;
			if (w == 720 && h == 576) return "576i";
			if (w == 704 && h == 576) return "576p";
			if (w == 720 && h == 480) return "480i";
			if (w == 720 && h == 486) return "480i";
			if (w == 704 && h == 480) return "480p";
			if (w == 1024 && h == 768) return "XGA";
			if (w == 800 && h == 600) return "SVGA";
			if (w == 640 && h == 480) return "SD-VGA";
			if (w == 320 && h == 240) return "LOW-QVGA";
			if (w >= 3840 && h >= 2160) return "2160p";
			if (w >= 1920 && h >= 1080) return "1080p";
			if (w >= 1440 && h >= 1080) return "1080i";
			if (w >= 960 && h >= 1080) return "1080";
			if (w >= 1920 && h >= 721) return "1080";
			if (w >= 1280 && h >= 720) return "720p";
			if (w >= 940 && h >= 500) return "720";
			if (w >= 800 && h >= 600) return "SVGA";
			if (w >= 640 && h >= 360) return "SD";
			if (w >= 480 && h >= 240) return "LOW";
			if (w >= 320 && h >= 120) return "LOW";
			if (w >= 1 && h >= 1) return "LOW";
			return "unknown";
		}
	}

	public FFMPEG(string sFileName)
	{
		// A missing file skips ffmpeg entirely, so sResultChunk stays empty.
		if (!File.Exists(sFileName))
		{
			Valid = false;
			return;
		}
		try
		{
			sResultChunk = LaunchFFMPEG(sFileName);
			FileAnalyzed = sFileName;
			Valid = true;
		}
		catch
		{
			// Any exception from starting or reading ffmpeg, such as ffmpeg.exe not being found,
			// ends here.
			Valid = false;
		}
	}

	public static string GetAspect(string sFileName)
	{
		// Each helper parses a new instance, so reading two values this way runs ffmpeg twice.
		FFMPEG info = new FFMPEG(sFileName);
		return info.Aspect;
	}

	public static int GetWidth(string sFileName)
	{
		FFMPEG info = new FFMPEG(sFileName);
		return info.Width;
	}

	public static int GetHeight(string sFileName)
	{
		FFMPEG info = new FFMPEG(sFileName);
		return info.Height;
	}

	private static string LaunchFFMPEG(string sVideoFile)
	{
		string sLine;
		StringBuilder output = new StringBuilder();
		Process process = new Process();
		ProcessStartInfo startInfo = new ProcessStartInfo();
		startInfo.UseShellExecute = false;
		startInfo.WindowStyle = ProcessWindowStyle.Normal;
		// Only an input is named, and the path is quoted so that spaces in it survive. The text
		// the properties parse is what ffmpeg prints about that input.
		startInfo.Arguments = "-i \"" + sVideoFile + "\" -vn -an";
		startInfo.RedirectStandardOutput = true;
		startInfo.RedirectStandardError = true;
		startInfo.StandardOutputEncoding = Encoding.ASCII;
		// ffmpeg.exe is given without a path, and the current directory is used as the working
		// directory.
		startInfo.FileName = "ffmpeg.exe";
		startInfo.CreateNoWindow = true;
		startInfo.WorkingDirectory = Directory.GetCurrentDirectory();
		process.StartInfo = startInfo;
		process.Start();
		// The priority is set after Start because it can only be changed on a running process.
		process.PriorityClass = ProcessPriorityClass.BelowNormal;
		do
		{
			// DoEvents keeps the caller's UI pumping messages during the poll. Both pipes are read
			// in the same loop, so output from the two streams is interleaved line by line.
			Application.DoEvents();
			if (process.StandardOutput.Peek() != -1)
			{
				sLine = process.StandardOutput.ReadLine();
				// Both streams go into one buffer with CRLF endings, and the getters' '\r\n' end
				// markers depend on that.
				output.Append(sLine).Append("\r\n");
			}
			if (process.StandardError.Peek() != -1)
			{
				sLine = process.StandardError.ReadLine();
				output.Append(sLine).Append("\r\n");
			}
		}
		while (!process.HasExited);
		// Lines still buffered when the process exits are drained here, stdout first and then
		// stderr, so the end of the report is kept.
		while (!process.StandardOutput.EndOfStream)
		{
			sLine = process.StandardOutput.ReadLine();
			output.Append(sLine).Append("\r\n");
		}
		while (!process.StandardError.EndOfStream)
		{
			sLine = process.StandardError.ReadLine();
			output.Append(sLine).Append("\r\n");
		}
		process.WaitForExit();
		process.Close();
		return output.ToString();
	}
}
