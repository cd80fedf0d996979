/*
 * Checks the string helpers in Utils: marker chopping, splitting, proper casing and conversions,
 * and then the fallbacks each gives for absent markers, null or unparsable input.
 */
using Xunit;

public class TextTests
{
	[Fact]
	public void ChoppersSplittersAndConvertersWork()
	{
		Assert.Equal("1", Utils.Chopper("a=1;b", "a=", ";"));
		// The extra 1 steps past the = that follows the marker a.
		Assert.Equal("1", Utils.Chopper("a=1;b", "a", ";", 1));
		Assert.Equal("1;b", Utils.ChopperBlank("a=1;b", "a=", string.Empty));
		Assert.Equal(new string[] { "a", "b" }, Utils.SubStrings("a,,b", ","));
		// Unlike SubStrings, the Dups form keeps the empty piece between the two commas.
		Assert.Equal(new string[] { "a", "", "b" }, Utils.SubStringsDups("a,,b", ","));
		Assert.Equal("Hello World.Again 1st", Utils.ProperCase("hELLO wORLD.aGAIN 1ST"));
		Assert.Equal("HELLo", Utils.ProperCase("hELLo", false));
		Assert.Equal(42, Utils.CInt(" 42 "));
		Assert.Equal(1.5, Utils.CDbl("1.5"));
		Assert.Equal("abc", Utils.CStr(Utils.CByteASCII("abcdef"), 3));
	}

	[Fact]
	public void MissingAndUnreadableInputsGiveTheirDefaults()
	{
		Assert.Equal("a=1;b", Utils.Chopper("a=1;b", "c=", ";"));
		Assert.Equal(string.Empty, Utils.ChopperBlank("a=1;b", "c=", ";"));
		Assert.Equal(-1, Utils.CInt(null));
		Assert.Equal(0, Utils.CInt("abc"));
		Assert.Equal(-1, Utils.CDbl(null));
		// A null string still gives one zero byte, and reading 5 bytes from a 1-byte array gives
		// empty text.
		Assert.Equal(new byte[] { 0 }, Utils.CByteASCII(null));
		Assert.Equal(string.Empty, Utils.CStr(new byte[] { 65 }, 5));
	}
}
