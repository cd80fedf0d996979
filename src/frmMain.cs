using System;
using System.Windows.Forms;

namespace MP3RaidRaider
{
	public class frmMain : Form
	{
		private static frmMain oMain;

		private TextBox txtLog = new TextBox();

		[STAThread]
		static void Main()
		{
			Application.Run(new frmMain());
		}

		public frmMain()
		{
			oMain = this;
			Text = "MP3RaidRaider";
			txtLog.Multiline = true;
			txtLog.ReadOnly = true;
			txtLog.ScrollBars = ScrollBars.Vertical;
			txtLog.Dock = DockStyle.Fill;
			Controls.Add(txtLog);
		}

		public static frmMain ext()
		{
			return oMain;
		}

		public void Logger(string sText)
		{
			// Calls from another thread, such as a download, are passed to the window's own thread.
			if (InvokeRequired)
			{
				Invoke(new Action<string>(Logger), sText);
				return;
			}
			txtLog.AppendText(sText + "\r\n");
		}
	}
}
