using UnityEngine;

public static class ScreenDimensions
{
	/// <summary>
	/// A text size that keeps its share of the screen: 24 on a 768 pixel high screen.
	/// </summary>
	public static int getFontSize()
	{
		return Screen.height / 32;
	}
}
