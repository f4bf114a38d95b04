/*
 * Holds a minigame's shared state and menu callbacks. The intro screens in MiniGameShared reach
 * the private ShowHowToPlayScreen and GoBackToTitleScreen by name through SendMessage, and those
 * callbacks toggle the practice and how-to-play flags. Check_Victory turns the final score into a
 * reward. For a non-practice run it also locks the game for m_GameLockedMinutes.
 */
using System;
using UnityEngine;
using PreviewLabs;

public class MiniGameBase : MonoBehaviour
{
	protected bool IsPractice;
	protected bool IntroShowingDifficulty;
	protected bool IntroHowToPlayMenuActive;

	public string m_minigameID = string.Empty;

	public string m_Prefix = string.Empty;
	public string m_GameName = string.Empty;

	public GameScript.minigames m_gameType;
	public GameScript m_GameScript;
	
	public MiniGameShared.Difficulty m_CurrentDifficulty;

	public float m_GameLockedMinutes;

	public MiniGameReward m_reward;

	public int m_score;

	void ShowHowToPlayScreen(bool practice)
	{
		IsPractice = practice;
		IntroHowToPlayMenuActive = true;
		m_GameScript.PlaySound(m_GameScript.sfx_menuMove, Camera.main.transform.position, 1f, 1f, false, null, 1);
	}
	
	void GoBackToTitleScreen()
	{
		IntroHowToPlayMenuActive = false;
	}

	void Callback_Store_BackPressed()
	{
		IntroShowingDifficulty = false;
		IntroHowToPlayMenuActive = true;
	}
	
	public void Check_Victory()
	{
		// Reads m_score, m_CurrentDifficulty and IsPractice, so these must be set before the call.
		m_reward = MiniGameShared.GetMinigameReward( m_minigameID, m_CurrentDifficulty, m_score, IsPractice);

		if( !IsPractice )
		{
			METRIC.SEND("minigame|play|"+m_CurrentDifficulty.ToString()+"|"+m_reward.Rating+"|"+m_minigameID);
			// The notification key is m_Prefix, so DrawIntroScreen can cancel the same
			// notification when stars unlock the game early.
			PUSH.scheduleLocalNotification ( m_Prefix, m_GameName + " is now available!", (int)( m_GameLockedMinutes * 60f ) );

			// Stores the unlock time as a string per game type. DrawIntroScreen parses it back to
			// drive its countdown, so both sides must agree on the DateTime string format.
			m_GameScript.m_SaveData.MiniGameAvailable[(int)m_gameType] = ( System.DateTime.Now + TimeSpan.FromMinutes(m_GameLockedMinutes)).ToString();		
		}else{
			METRIC.SEND("minigame|practice|"+m_minigameID);
		}
	}
}
