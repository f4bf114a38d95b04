using UnityEngine;

/// <summary>
/// The results screen on each mini-game's m_ResultsMenuPrefab. Setup pays the reward once, and the
/// button goes back to the village.
/// </summary>
public class MiniGameResultsMenu : MonoBehaviour
{
	GameScript m_GameScript;
	
	string m_GameName;
	int m_Score;
	string m_Difficulty;
	string m_Rating;
	int m_Bells;
	int m_Exp;
	bool m_IsPractice;
	Texture2D m_Background;
	
	/// <summary>
	/// results: game id, score, difficulty name, rating, bells, exp, practice, background texture.
	/// Entries 8 (null) and 9 (a flag the games set differently) are not shown here.
	/// </summary>
	void Setup(object[] results)
	{
		m_GameScript = FindObjectOfType(typeof(GameScript)) as GameScript;
		MiniGameBase game = FindObjectOfType(typeof(MiniGameBase)) as MiniGameBase;
		m_GameName = game ? game.m_GameName : string.Empty;
		
		string gameID = (string)results[0];
		m_Score = (int)results[1];
		m_Difficulty = (string)results[2];
		m_Rating = (string)results[3];
		m_Bells = (int)results[4];
		m_Exp = (int)results[5];
		m_IsPractice = (bool)results[6];
		m_Background = results[7] as Texture2D;
		
		if(!m_IsPractice)
		{
			m_GameScript.m_SaveData.m_bells += m_Bells;
			m_GameScript.grantXP(m_Exp);
		}
		
		// The village checks "PlayMiniGame" quest objectives against "<id>:<score>" when it loads.
		m_GameScript.m_LastMinigameResult = gameID + ":" + m_Score;
		m_GameScript.Save();
	}
	
	void OnGUI()
	{
		Rect box = new Rect(Screen.width / 2f - 200f, Screen.height / 2f - 170f, 400f, 340f);
		
		if(m_Background)
			GUI.DrawTexture(box, m_Background);
		
		float x = box.x + 40f;
		GUI.Label(new Rect(x, box.y + 15f, 320f, 30f), m_GameName);
		GUI.Label(new Rect(x, box.y + 50f, 320f, 30f), L("Minigame_Difficulty_" + m_Difficulty));
		GUI.Label(new Rect(x, box.y + 80f, 320f, 30f), L("Minigame_Results_Score") + " " + m_Score);
		GUI.Label(new Rect(x, box.y + 110f, 320f, 30f), L("Minigame_Results_Rating") + " " + m_Rating);
		
		if(m_IsPractice)
		{
			GUI.Label(new Rect(x, box.y + 140f, 320f, 30f), L("Minigame_Practice"));
		}
		else
		{
			GUI.Label(new Rect(x, box.y + 140f, 320f, 30f), L("Minigame_Results_Bells") + " " + m_Bells);
			GUI.Label(new Rect(x, box.y + 170f, 320f, 30f), L("Minigame_Results_Exp") + " " + m_Exp);
		}
		
		if(GUI.Button(new Rect(box.x + 120f, box.y + box.height - 70f, 160f, 50f), L("Minigame_Results_Continue"), "button"))
		{
			m_GameScript.PlaySound(m_GameScript.sfx_menuMove, Camera.main.transform.position, 1f, 1f, false);
			
			// As the mini-games' GoBack: level 1 here loads the village scene.
			m_GameScript.loadLevel = 1;
			m_GameScript.changeState(GameScript.gameStates.loadLevel);
		}
	}
	
	private static string L(string identifier)
	{
		return GameUtil.GetString(identifier);
	}
}
