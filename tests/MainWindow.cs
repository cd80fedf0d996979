using System;
using System.Threading;
using MP3RaidRaider;

// Opens the program's main window once, through its own start, on a thread of its own.
static class MainWindow
{
	public static frmMain Open()
	{
		if (frmMain.ext() == null)
		{
			Thread tStart = new Thread(() => typeof(frmMain).Assembly.EntryPoint.Invoke(null, null));
			tStart.SetApartmentState(ApartmentState.STA);
			tStart.IsBackground = true;
			tStart.Start();
		}
		for (int i = 0; i < 200 && (frmMain.ext() == null || !frmMain.ext().IsHandleCreated); i++)
		{
			Thread.Sleep(50);
		}
		return frmMain.ext();
	}

	public static string LogText()
	{
		frmMain oMain = Open();
		return (string)oMain.Invoke(new Func<string>(() => oMain.Controls[0].Text));
	}
}
