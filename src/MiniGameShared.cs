/*
 * Draws the shared intro and how-to-play screens for every minigame and computes rewards from
 * grouped data rows. DrawIntroScreen runs as immediate-mode GUI code on each frame. It reads the
 * game's unlock time from save data and either shows a countdown with a star-spend button, or just
 * Play and Exit. It reports clicks both through its return value and by SendMessage to the caller
 * object. AquireSharedAssets must run before drawing, because each Controls value is an index into
 * the shared controls prefab it selects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MiniGameReward
{
	public string Difficulty;
	public string Rating;
	public int Bells;
	public int Exp;
}

[Serializable]
public class MiniGameShared
{
	/// <summary>
	/// Set only inside DrawIntroScreen, so DrawHowToPlayScreen needs DrawIntroScreen to have run
	/// once first.
	/// </summary>
	private static GameScript Game;

	public struct localizedtext 
	{
		public string PlayButtonPlay;
		public string PlayButtonPractice;
		public string UseStarsButtonText;
		public string LockedDesc;
		public string UnlockedDesc;	
	}

	/// <summary>
	/// Filled once, when PlayButtonPlay is still null. The two description strings therefore come
	/// from the prefix of the first DrawIntroScreen call.
	/// </summary>
	public static localizedtext m_SharedMinigameLocalizedText;
	
	
	public enum Difficulty{
		Easy,
		Medium,
		Hard
	};

	private static string MiniGamePrefix;

	public static GUISkin GUISkin = null;
	public static GameObject GUIControlsPrefab = null;

	/// <summary>
	/// The order of these values must match the control positions in the shared controls prefab,
	/// because each value is cast to an int index.
	/// </summary>
	private enum Controls
	{
		Start,
		
		BackBoard,
		DescText,
		ProgressBarBKGRND,
		ProgressBar,
		ProgressText,
		TimeLeft,
		UseStarsButtonBKGRND,
		UseStarsButton,
		UseStarsButtonStar,
		UseStarsButtonText1,

		Exit
	};
	
	private enum HowToPlayControls
	{
		FullScreenBackground,
		HowToPlayText,
		PlayButton,
		BackButton
	};

	private static GameObject GUIHowToPlayControls = null;
	
	static string L (string identifier) 
	{
		return GameUtil.GetString (identifier);
	}

	/// <summary>
	/// Picks the row for this difficulty with the highest Required Score that the score still
	/// reaches. With thresholds 0, 100 and 200 and a score of 150, the 100 row wins. If no row
	/// qualifies, Rating stays null and Bells and Exp stay 0.
	/// </summary>
	public static MiniGameReward GetMinigameReward(string gameID, Difficulty difficulty, int score, bool isPractice)
	{

		List<SubCategory> RewardBracket = GenericEditor.GetGroup ("Group_MinigameRewards:Minigame:" + gameID);

		// Any row threshold above -5000 can replace this starting value. An unparseable Required
		// Score parses as 0.
		int higestScore = -5000;
		MiniGameReward reward = new MiniGameReward ();
		reward.Difficulty = difficulty.ToString ();

		foreach (SubCategory miniGame in RewardBracket)
		{
			string difficultyID = string.Empty;
			switch ( difficulty )
			{
			case Difficulty.Easy:
				difficultyID = "02fe62ca-a662-4c58-95fa-1f17ade56b1e";
				break;
			case Difficulty.Medium:
				difficultyID = "78da720d-d4ae-4784-bd9a-0f2fb21edff9";
				break;
			case Difficulty.Hard:
				difficultyID = "3e295b38-adfb-4148-814d-cfef83d636aa";
				break;
			}

			// Rows are matched by comparing their Difficulty property to the fixed id chosen for
			// the requested difficulty.
			if(miniGame.GetProp ("Difficulty") != difficultyID)
			{
				continue;
			}
			
			int valueToCheck;
			int.TryParse(miniGame.GetProp("Required Score"), out valueToCheck);

			if(score >= valueToCheck)
			{
				if( valueToCheck > higestScore )
				{
					reward.Rating = miniGame.GetProp ("Rating");

					// Practice runs still get a Rating but keep Bells and Exp at 0.
					if(!isPractice)
					{
						int.TryParse(miniGame.GetProp ("Bell Reward"), out reward.Bells);
						int.TryParse(miniGame.GetProp ("Exp Reward"), out reward.Exp);
						reward.Exp = (int)((float)reward.Exp * 1f);
						reward.Bells = (int)((float)reward.Bells * 1f);
					}

					higestScore = valueToCheck;
				}
			}
		}

		return reward;
	}

	/// <summary>
	/// Returns 0 when nothing was clicked, 1 when stars were spent, 2 for Play and 3 for Exit or
	/// back. Cases 1 to 3 also message callbackObject.
	/// </summary>
	public static int DrawIntroScreen ( GameScript.minigames miniGame, float lockedMinutes, GameObject callbackObject, string prefix)
	{
		AquireSharedAssets ();
		MiniGamePrefix = prefix;

		int ReturnValue = 0;



		if( Game == null ){
			Game = UnityEngine.Object.FindObjectOfType( typeof(GameScript) ) as GameScript;
		}

		if(m_SharedMinigameLocalizedText.PlayButtonPlay == null  )
		{
			m_SharedMinigameLocalizedText.PlayButtonPlay = L("General_Play");
			m_SharedMinigameLocalizedText.PlayButtonPractice = L("General_Practice");
			m_SharedMinigameLocalizedText.UseStarsButtonText = L("Minigame_UseStarButton");
			m_SharedMinigameLocalizedText.LockedDesc = L(MiniGamePrefix + "_Locked_Desc");
			m_SharedMinigameLocalizedText.UnlockedDesc = L(MiniGamePrefix + "SF_Unlocked_Desc");
		}

		DateTime until;
		// An unparseable or empty save string leaves until at DateTime.MinValue. This gives a
		// negative time left, which is clamped to zero below, so the game counts as unlocked.
		DateTime.TryParse(Game.m_SaveData.MiniGameAvailable[(int)miniGame], out until);
		TimeSpan timeleft = until - DateTime.Now;

		if(timeleft.TotalSeconds < 1) timeleft = TimeSpan.Zero;

		if ( timeleft.TotalSeconds >= 1 )
		{	
			// Back Board
			GameUtil.DrawControl((int)Controls.BackBoard);

			// Description
			string MainBodyText = timeleft.TotalSeconds >= 1 ? m_SharedMinigameLocalizedText.LockedDesc : m_SharedMinigameLocalizedText.UnlockedDesc;
			GameUtil.DrawControl((int)Controls.DescText, MainBodyText);

			// Progress bar
			float darkness = 0.2f;
			GUI.color = new Color(darkness, darkness, darkness);
			GameUtil.DrawControl((int)Controls.ProgressBarBKGRND);
			GUI.color = Color.white;
			
			// Fraction of the lock already elapsed. For example, lockedMinutes 60 with 15 minutes
			// left gives 1 - 900/3600 = 0.75, shown as "75%".
			float value = 1.0f - (float)timeleft.TotalSeconds / (float)new TimeSpan(0, (int) lockedMinutes, 0).TotalSeconds;
			string ProgressBarText = value.ToString("0%");
			
			// Clips the bar texture to the fraction's width inside the background rectangle that
			// was just drawn.
			GUI.BeginGroup (new Rect (GameUtil.m_LastRect.xMin, GameUtil.m_LastRect.yMin, GameUtil.m_LastRect.width * value, GameUtil.m_LastRect.height));
			GUI.DrawTexture (new Rect (0f, 0f, GameUtil.m_LastRect.width, GameUtil.m_LastRect.height), GameUtil.m_AllPositions [(int)Controls.ProgressBar].image);
			GUI.EndGroup ();

			GameUtil.DrawControl((int)Controls.ProgressText, ProgressBarText);

			string ProgressBarTime = string.Format("{0:D2}:{1:D2}:{2:D2}", timeleft.Hours, timeleft.Minutes, timeleft.Seconds);
			GameUtil.DrawControl((int)Controls.TimeLeft, ProgressBarTime);

			// Unlock with
			if( Game.m_SaveData.m_stars < 1 || timeleft.TotalSeconds < 1 )
				GUI.enabled = false;

			GameUtil.DrawControl((int)Controls.UseStarsButtonBKGRND);


			if ( GameUtil.DrawControl((int)Controls.UseStarsButton) )
			{
				ReturnValue = 1;

				// One star unlocks the game at once. The pending unlock notification under the
				// same prefix is cancelled, and the unlock time is set to now.
				Game.m_SaveData.m_stars--;
				METRIC.SEND("minigame|fast_track|"+prefix);
				
				PUSH.unscheduleLocalNotification (prefix);

				// lets unlock the game here 
				Game.m_SaveData.MiniGameAvailable[(int)miniGame] = System.DateTime.Now.ToString();
				
				callbackObject.SendMessage("ShowHowToPlayScreen", false );
			}
			GameUtil.DrawControl((int)Controls.UseStarsButtonText1, m_SharedMinigameLocalizedText.UseStarsButtonText);
			GameUtil.DrawControl((int)Controls.UseStarsButtonStar);
			GUI.enabled = true;			
		}
		
		
		// While the game is locked, the main button offers practice. The bool sent with
		// ShowHowToPlayScreen marks that run as practice.
		string PlayButtonText = timeleft.TotalSeconds >= 1 ? m_SharedMinigameLocalizedText.PlayButtonPractice : m_SharedMinigameLocalizedText.PlayButtonPlay;
		
		GameUtil.ForceTextSize = 2;
		if ( GameUtil.DrawControl((int)Controls.Start, PlayButtonText ) )
		{
			Game.PlaySound(Game.sfx_menuMove, Vector3.zero, 1f, 1f, false, null, 5);
			
			// play button
			ReturnValue = 2;
			
			callbackObject.SendMessage("ShowHowToPlayScreen", timeleft.TotalSeconds >= 1 );
		}
		GameUtil.ForceTextSize = 0;
		
		if ( GameUtil.DrawControl((int)Controls.Exit) || Game.BackButtonPressed () )
		{
			Game.PlaySound(Game.sfx_menuBack, Vector3.zero, 1f, 1f, false, null, 5);
			ReturnValue = 3;
			
			callbackObject.SendMessage("GoBack");
		}

		return ReturnValue;
	}
	
	/// <summary>
	/// Draws the full-screen how-to-play layer, then switches to the caller's controls prefab. Each
	/// Label position there gets its text localized as prefix + "_HowToPlay_" + the position's
	/// text, and other control types get empty text.
	/// </summary>
	public static void DrawHowToPlayScreen( Texture2D howToPlayTexture, string prefix, GameObject controls, MonoBehaviour callbackScript, bool isPractice)
	{
		AquireSharedAssets ();
		
		GameUtil.SetControlPrefab( GUIHowToPlayControls );	// the prefab we are using for now
		
		GameUtil.DrawControl(HowToPlayControls.FullScreenBackground, howToPlayTexture );
		
		if( GameUtil.DrawControl(HowToPlayControls.PlayButton, !isPractice ? L("General_Play") : L("Minigame_Practice") ) )
		{
			Game.PlaySound( Game.sfx_menuMove, Camera.main.transform.position, 1f, 1f, false, null, 5 );
			// play button
			callbackScript.SendMessage("ShowDifficultyScreen");
		}
		
		if( GameUtil.DrawControl(HowToPlayControls.BackButton )|| Game.BackButtonPressed () )
		{
			Game.PlaySound( Game.sfx_menuMove, Camera.main.transform.position, 1f, 1f, false, null, 5 );
			callbackScript.SendMessage("GoBackToTitleScreen");
		}

		// Leaves the caller's prefab selected after this method returns.
		GameUtil.SetControlPrefab( controls );
		GUIPositions guiPositions = controls.GetComponent<GUIPositions> ();
		for(int i =0 ; i < guiPositions.m_Positions.Length; i++)
		{
			string text = string.Empty;
			if(guiPositions.m_Positions[i].type == GameUtil.ControlType.Label)
				text = L(prefix+"_HowToPlay_"+guiPositions.m_Positions[i].text);

			GameUtil.DrawControl(i, text);
		}
	}

	/// <summary>
	/// Loads each asset once. GUI.skin and the control prefab are reassigned on every call, because
	/// DrawHowToPlayScreen switches the prefab.
	/// </summary>
	public static void AquireSharedAssets()
	{
		if(GUISkin == null)
		{
			GUISkin  = Resources.Load( "Minigame Shared Skin" ) as GUISkin;
		}
		if(GUIControlsPrefab == null)
		{
			GUIControlsPrefab = Resources.Load( "Minigame Shared Controls" ) as GameObject;
		}
		if(GUIHowToPlayControls == null)
		{
			GUIHowToPlayControls = Resources.Load( "Minigame HowToPlay Controls" ) as GameObject;
		}

		GUI.skin = GUISkin;
		GameUtil.SetControlPrefab( GUIControlsPrefab );
	}

	/// <summary>
	/// Clearing these makes the next AquireSharedAssets call load them again.
	/// </summary>
	public static void ReleaseSharedAssets()
	{
		GUISkin = null;
		GUIControlsPrefab = null;
	}

}
