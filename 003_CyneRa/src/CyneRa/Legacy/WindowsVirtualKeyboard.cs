namespace CyneRa.Legacy
{
	/// <summary>
	/// The Windows touch keyboard, shown while a text field is edited on a touch device. It is an
	/// operating-system program that is not started here, so showing and hiding it do nothing.
	/// </summary>
	public static class WindowsVirtualKeyboard
	{
		public static bool IsShown { get; private set; }

		public static void ShowTouchKeyboard()
		{
			IsShown = true;
		}

		public static void HideTouchKeyboard()
		{
			IsShown = false;
		}
	}
}
