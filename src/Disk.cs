public class Disk
{
	/// <summary>
	/// A byte count as short readable text, for example 22 gives "22 B" and 300000 gives "292.97 KB".
	/// </summary>
	public static string PrettySize(long lBytes)
	{
		string[] sUnits = new string[] { "B", "KB", "MB", "GB", "TB" };
		double dSize = lBytes;
		int iUnit = 0;
		while (dSize >= 1024 && iUnit < sUnits.Length - 1)
		{
			dSize /= 1024;
			iUnit++;
		}
		if (iUnit == 0)
		{
			return lBytes + " B";
		}
		return dSize.ToString("0.00") + " " + sUnits[iUnit];
	}
}
