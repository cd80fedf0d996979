/*
 * Writes a setting and reads it back, then expects an empty value to delete the name from the
 * registry key rather than store it.
 */
using Xunit;

public class SettingsTests
{
	[Fact]
	public void ASettingIsReadBackAndAnEmptyValueRemovesIt()
	{
		Utils.SetAppSetting("LastFolder", "/music/raid");
		Assert.Equal("/music/raid", Utils.GetAppSetting("LastFolder"));
		Utils.SetAppSetting("LastFolder", string.Empty);
		Assert.Equal(string.Empty, Utils.GetAppSetting("LastFolder"));
		Assert.DoesNotContain("LastFolder", Utils.AppSettingKey.GetValueNames());
	}
}
