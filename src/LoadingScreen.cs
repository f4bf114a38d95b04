using UnityEngine;

/// <summary>
/// Covers the screen while the village loads, until CloseMenu.
/// </summary>
public class LoadingScreen : MonoBehaviour
{
	void OnGUI()
	{
		GUI.depth = -5;
		GUI.Box(new Rect(0, 0, Screen.width, Screen.height), "Loading...", "box");
	}

	public void CloseMenu()
	{
		Destroy(gameObject);
	}
}
