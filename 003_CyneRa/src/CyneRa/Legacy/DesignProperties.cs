namespace CyneRa.Legacy
{
	/// <summary>
	/// Unit conversions for design sizes shown in millimetres or inches.
	/// </summary>
	public static class DesignProperties
	{
		public const float InchToMm = 25.4f;
		public const float MmToInch = 1f / 25.4f;
	}
}
