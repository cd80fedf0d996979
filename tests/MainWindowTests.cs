/*
 * Checks that the window opens visible and that Logger lines from the test thread and from a
 * worker thread both reach the log in order.
 */
using System.Threading;
using Xunit;

public class MainWindowTests
{
	[Fact]
	public void StartOpensWindowAndLoggerAddsLinesFromAnyThread()
	{
		Assert.True(MainWindow.Open().Visible);
		Utils.Logger("first line");
		Thread tWorker = new Thread(() => Utils.Logger("from a worker"));
		tWorker.Start();
		tWorker.Join();
		Assert.Contains("first line\r\nfrom a worker\r\n", MainWindow.LogText());
	}
}
