public enum CloudRegionCode
{
	eu = 0,
	us = 1,
	asia = 2,
	jp = 3,
	au = 5,
	usw = 6,
	sa = 7,
	cae = 8,
	kr = 9,
	/// <summary>
	/// The @ is needed because in is a C# keyword. The name itself is in.
	/// </summary>
	@in = 10,
	ru = 11,
	rue = 12,
	/// <summary>
	/// none is 4, which falls between jp and au rather than after rue. Code that iterates or
	/// compares by number must allow for this.
	/// </summary>
	none = 4
}
