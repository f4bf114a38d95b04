using UnityEngine;

/// <summary>
/// What the main menu scene gives GameScript for its options and help screens.
/// </summary>
public class MainMenuAssets : MonoBehaviour
{
	public GUISkin OptionsSkin;
	public GameObject HowToPlayMenu;
	// Holds the GUIPositions of the options screens.
	public GameObject OptionsControls;
}
