/*
 * Shows a scrollable help screen. Start splits the localized help text into bold and normal
 * blocks, Update turns touch drags into a vertical scroll offset, and OnGUI draws the background
 * and OK button through GameUtil's positioned controls around a GUILayout scroll view of the
 * blocks. Pressing OK or back returns to the main menu and destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class HowToPlayMenu : MonoBehaviour {
	public GameObject		m_GUIControlsPrefab;
	public GUISkin			GUISkin;
	public Color			TextColor;
	public Vector2			ScrollAmt;
	
	float					m_LastPos;
	GUIPositions			m_Controls;
	
	GameScript				Game;
	
	/// <summary>
	/// Declaration order gives each control's index into the prefab's position list, e.g. Button_OK
	/// is 3.
	/// </summary>
	enum controls{
		Image_Background,
		Frame_HowToPlayText,
		Label_HowToPlayText,
		Button_OK,
		Normal,
		Bold
	}

	public float Height;
	public Rect ScrollViewRect;
	public Rect ScrollViewViewable;
	public Vector2 ScreenScale;
	public float[] BorderSpacing;
	
	public class FormattedText {
		public string Text;
		public string Style;
	}
	
	List<FormattedText> AllText = new List<FormattedText>();
	
	// Use this for initialization
	void Start () {
		
		Game = FindObjectOfType(typeof(GameScript)) as GameScript;
		m_Controls = m_GUIControlsPrefab.GetComponent<GUIPositions>();
		
		var text = L("HowToPlay_Text");
		// Each line starting with ">" or "<" begins its own bold block, while consecutive plain
		// lines merge into one normal block ending in newlines.
		var paras = text.Split('\n');
		// This starting block is never added to AllText, so leading plain lines open a fresh one.
		// For example, "Intro", "more", ">Tips", "body" as lines give Normal "Intro\nmore\n", then
		// Bold "Tips", then Normal "body\n".
		var block = new FormattedText();
		block.Style = "Normal";
		foreach (var item in paras) {
			var finalText = item;
			var newLine = "\n";
			if (item.StartsWith(">")) {
				block = new FormattedText();
				AllText.Add(block);
				block.Style = "Bold";
				finalText = item.Substring(1);
				newLine = string.Empty;
			} else if (item.StartsWith("<")) {
				block = new FormattedText();
				AllText.Add(block);
				block.Style = "Bold";
				finalText = item.Substring(1);
				newLine = string.Empty;
			} else {
				if (block.Style != "Normal" || AllText.Count == 0) {
					block = new FormattedText();
					AllText.Add(block);
					block.Style = "Normal";
				}
			}
			block.Text += finalText + newLine;
		}
		
		// Factors from a 1024 by 768 layout to the current screen, used to scale BorderSpacing.
		ScreenScale = new Vector2(Screen.width / 1024f, Screen.height / 768f);
	}
	
	// Update is called once per frame
	void Update () {
		if (Game.touchDrag) {
			// Zero marks that no drag is in progress, so the first frame of a drag only records
			// its start and adds no scroll.
			if (m_LastPos == 0) {
				m_LastPos = Game.touchDragPos.y;
			}
			float delta = m_LastPos - Game.touchDragPos.y;
			// Converts screen pixels to native-resolution units, e.g. a 100-pixel drag on a
			// 1536-pixel-high screen with native height 768 scrolls 50.
			delta *= m_Controls.m_NativeResolution.y / Screen.height;
			ScrollAmt.y -= delta;
			m_LastPos  = Game.touchDragPos.y;
		} else {
			m_LastPos = 0;
		}
	}
	
	void OnGUI(){
		// Fonts are reassigned on every pass on the skin's Normal and Bold styles, which match the
		// Style names given to the text blocks.
		GUISkin.GetStyle("Normal").font = GameUtil.m_MobilePhoneBig ? Game.m_MedFont : Game.m_SmallFont;
		GUISkin.GetStyle("Bold").font = GameUtil.m_MobilePhoneBig ? Game.m_BigFont : Game.m_MedFont;
		
		// Background Image
		GUI.skin = GUISkin;
		// Must come before DrawControl, which looks controls up in this prefab.
		GameUtil.SetControlPrefab(m_GUIControlsPrefab);
		GameUtil.DrawControl((int)controls.Image_Background);
		
		// USING LAYOUT HERE
		GUILayout.BeginHorizontal();
			// BorderSpacing needs four entries: the left, top, bottom and right margins.
			GUILayout.Space(BorderSpacing[0] * ScreenScale.x);	// LEFT
		
			GUILayout.BeginVertical();
			GUILayout.Space(BorderSpacing[1] * ScreenScale.y);	// TOP
			
			ScrollAmt = GUILayout.BeginScrollView(ScrollAmt, false, true);
			GUI.color = TextColor;
			foreach (var item in AllText) {
				GUILayout.Label(item.Text, item.Style);
			}
			GUILayout.EndScrollView();
			
			GUILayout.Space(BorderSpacing[2] * ScreenScale.y);	// BOTTOM
			GUILayout.EndVertical();

			GUILayout.Space(BorderSpacing[3] * ScreenScale.x);	// RIGHT
		GUILayout.EndHorizontal();

		// Reset so that the tint applies only to the help text.
		GUI.color = Color.white;
		
		if (GameUtil.DrawControl((int)controls.Button_OK) || Game.BackButtonPressed()) {
			Game.changeState(GameScript.gameStates.mainMenu);
			Game.PlaySound(Game.sfx_menuBack, transform.position, 1.0f, 1.0f, false);
			Destroy(this.gameObject);
		}

		// Opens the support form in the browser, with the device's unique identifier in the
		// subject line.
		if (Game != null && GUI.Button(new Rect(25, Screen.height - 95, 250, 95), "Contact Support", Game.butStyle)) {
			
			Application.OpenURL("https://support.example/customer/portal/emails/new?interaction[name]=&interaction[email]=&email[subject]=" +
					"Santa%27s%20Village%20(UUID=" + SystemInfo.deviceUniqueIdentifier + ")" +
					"&email[body]=");
		}
	}
	
	private static string L(string identifier) {
		return GameUtil.GetString(identifier);
	}
}
