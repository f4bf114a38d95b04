/*
 * Runs one minigame round from start to finish. Start hides the player and the three level objects
 * and records the camera's starting size and offset. OnGUI shows intro screens until the
 * difficulty menu's choice reaches Callback_StoreItemChosen, which starts the round. StartRound
 * activates the chosen level, places the player and sets a one-second countdown that Update turns
 * into a StartMoving message. When the player passes the end zone it calls RoundOver, which scores
 * the run and starts a four-second delay; after it Update calls Check_Victory and opens the
 * results menu. During play, Update follows the player with the camera and chooses its animation.
 */
using UnityEngine;

[System.Serializable]
public class RFS_ScoreTable
{
  /// <summary>
  /// In GetScore, a run that collects more than half the items and finishes under BestTime seconds
  /// gets one extra point.
  /// </summary>
  public float BestTime;
  public float WorstTime;
};

[System.Serializable]
public class RFS_DifficultyTable
{
  public int Test;
}

public class RFS_GameLogic : MiniGameBase
{
  public Texture2D m_SplashScreen = null;
  public Texture2D HowToPlayScreen = null;
  public Texture2D ResultsBackgroundImage = null;

  public GameObject[] m_LevelPrefabs = null;
  public int Score = 0;
  public GUISkin m_GUISkin = null;
  
  /// <summary>
  /// Seconds left before results appear; while above zero Player skips its physics step and OnGUI
  /// shows the RFS_Done announcement.
  /// </summary>
  [HideInInspector]
  public float m_RoundOverDelay = 0;
  /// <summary>
  /// Seconds left in the start countdown; while positive Player stays idle, and reaching zero sends
  /// StartMoving.
  /// </summary>
  [HideInInspector]
  public float m_StartRoundDuration = 0;
  [HideInInspector]
  public bool m_Initialzed = false;
  
  Player Player;
  
  public RFS_ScoreTable[] m_ScoreTables;
  
  public Transform TheCamera;

  public GameObject m_GUIPositionsPrefab;
  public GameObject m_StoreMenuPrefab;
  public GameObject m_ResultsMenuPrefab;
  MinigameDifficulty m_GameDifficulty;
  bool IntroModeActive = false;
  bool m_ResultsActive = false;

  public AudioClip sfx_collectItem;
  public AudioClip sfx_land;
  public AudioClip sfx_takeOff;
  public AudioClip[] sfx_feet;
  
  Vector3 CamStartOffset;
  float CamStartSize;
  
  public int JumpAnimHeight = 10;
  public float FlyingAnimHeight = 270f;
  public float ZoomOutMultiplier = 0.8f;
  public float ZoomOutSpeed = 0.95f;
  float CurrentCamDist;
  
  GameObject[] AllLevels;
  
  System.DateTime StartTime;

  int ItemsCollected;
  int TotalItems;
  
  public EndZone LevelEndZone;

  public bool grounded;
  float Saved_Timer_Value;
  
    ///////////////////////////////////
    // How To Play Screen Stuff
      
  public GameObject HowToPlayPositionsPrefab = null;

  private enum Controls
  {
    CenteredAnnouncement
  }
    ///////////////////////////////////

  void Start()
  {
    m_GameScript = FindObjectOfType(typeof(GameScript)) as GameScript;
    Player = FindObjectOfType(typeof(Player)) as Player;
    Player.gameObject.SetActive(false);

    // StartRound activates the entry whose index equals (int)m_CurrentDifficulty, and GetScore
    // indexes m_ScoreTables the same way, so each index must match the difficulty with that int
    // value.
    AllLevels = new GameObject[3] {GameObject.Find("Level - Easy"), GameObject.Find("Level - Medium"), GameObject.Find("Level - Hard") };
    for (int i = 0; i < AllLevels.Length; i++)
    {
      AllLevels[i].SetActive(false);
    }

    Score = 0;

    useGUILayout = false; // this makes the GUI function more performant.
    m_Initialzed = true;
    
    IntroModeActive = true;
    
    CamStartSize = TheCamera.GetComponent<Camera>().orthographicSize;   
    // Measured before StartRound moves the player to a spawn, then raised 15 units; Update adds it
    // to the player's position each frame.
    CamStartOffset = TheCamera.position - Player.transform.position;
    CamStartOffset.y += 15.0f;
  }

  void ShowDifficultyScreen()
  {
    IntroHowToPlayMenuActive = false;

    IntroShowingDifficulty = true;
    MinigameDifficulty difficultySetup = new MinigameDifficulty();

    difficultySetup.GameName = L("RFS_Game_Name");
    difficultySetup.CallbackObjectName = gameObject.name;
    // The order of these items fixes the indexes Callback_StoreItemChosen receives: 0 easy, 1
    // medium, 2 hard.
    difficultySetup.difficulties = new DifficultyItem[3];
    difficultySetup.difficulties[0] = new DifficultyItem();
    difficultySetup.difficulties[0].Name = L("Minigame_Difficulty_Easy");
    difficultySetup.difficulties[0].Desc = L("RFS_Difficulty_Easy_Desc");

    difficultySetup.difficulties[1] = new DifficultyItem();
    difficultySetup.difficulties[1].Name = L("Minigame_Difficulty_Medium");
    difficultySetup.difficulties[1].Desc = L("RFS_Difficulty_Medium_Desc");

    difficultySetup.difficulties[2] = new DifficultyItem();
    difficultySetup.difficulties[2].Name = L("Minigame_Difficulty_Hard");
    difficultySetup.difficulties[2].Desc = L("RFS_Difficulty_Hard_Desc");

    GameObject prefab = Instantiate(m_StoreMenuPrefab) as GameObject;
    prefab.SendMessage("Setup", difficultySetup);
  }

	void Callback_StoreItemChosen(int idx)
	{
    IntroModeActive = false;
    
		// Index 0 maps to Easy, 1 to Medium and any other value to Hard.
		m_CurrentDifficulty = idx == 0 ?
            MiniGameShared.Difficulty.Easy : 
          ( idx == 1 ?
            MiniGameShared.Difficulty.Medium : 
              MiniGameShared.Difficulty.Hard);
    StartRound();
	}

  public bool IsGameActive()
  {
    return m_StartRoundDuration <= 0f && m_RoundOverDelay <= 0f;
  }

  void OnGUI()
  {
    GUI.skin = m_GUISkin;
    GameUtil.SetControlPrefab(m_GUIPositionsPrefab);

    // just drawing the splash screen for the intro mode
    if (IntroModeActive)
    {
      if (IntroHowToPlayMenuActive)
      {
        MiniGameShared.DrawHowToPlayScreen(HowToPlayScreen, m_Prefix, HowToPlayPositionsPrefab, this, IsPractice);
      }
      else if (!IntroShowingDifficulty)
      {
        GUI.DrawTexture( new Rect(0, 0, Screen.width, Screen.height), m_SplashScreen, ScaleMode.StretchToFill );

        MiniGameShared.DrawIntroScreen(GameScript.minigames.RedsFlightSchool, m_GameLockedMinutes, gameObject, m_Prefix);
      }

        return;
    }
      
      if (m_RoundOverDelay > 0)
      {
        GameUtil.DrawControl(Controls.CenteredAnnouncement, L("RFS_Done"));
      }
      else
      {
        // The timer advances only while no round-over delay runs, so the displayed time freezes at
        // the finish.
        Saved_Timer_Value = (float)(System.DateTime.Now - StartTime).TotalSeconds;
      }

      GUIStyle TextStyle = m_GameScript.textStyle;
      TextStyle.normal.textColor = Color.white;
      Rect TimerPosition = new Rect(Screen.width/2.0f + 50, 0, 100, 100);
      // Formats the time as tens, units and tenths: 23.47 gives Tens 2, Seconds 3, Dec 4 and the
      // text 23.4. Under ten seconds the tens digit is left out and the label shifts 10 pixels
      // right.
      int Tens = (int)(Saved_Timer_Value / 10);
      int Seconds = (int)(Saved_Timer_Value) - Tens * 10;
      int Dec = (int)(Saved_Timer_Value * 10) - Tens * 100 - Seconds * 10;
      string TheString = string.Empty;
      if (Tens > 0)
      {
        TheString += Tens;
      }
      else
      {
        TimerPosition.x += 10;
      }
      if (Seconds > 0)
      {
        TheString += Seconds.ToString();
      }
      else
      {
        TheString += "0";
      }

      if (Dec > 0)
      {
        TheString += "."+Dec.ToString();
      }
      else
      {
        TheString += ".0";
      }

      GUI.Label(TimerPosition, TheString, TextStyle);

      Rect CounterPosition = new Rect(Screen.width/2.0f - 100, 0, 100, 100);

      string Counter = string.Empty;

      // The counter reuses Tens and Seconds for each count: 7 of 12 reads 7 / 12, and the label
      // shifts 10 pixels right for the missing tens digit of 7.
      Tens = ItemsCollected / 10;
      Seconds = (ItemsCollected) - Tens * 10;

      if (Tens > 0)
      {
        Counter += Tens;
      }
      else
      {
       CounterPosition.x += 10;
      }

      if (Seconds > 0)
      {
        Counter += Seconds.ToString();
      }
      else
      {
        Counter += "0";
      }        

      Counter += " / ";
      
      Tens = TotalItems / 10;
      Seconds = (TotalItems) - Tens * 10;

      if (Tens > 0)
      {
        Counter += Tens;
      }
      else
      {
       CounterPosition.x += 10;
      }

      if (Seconds > 0)
      {
        Counter += Seconds.ToString();
      }
      else
      {
        Counter += "0";
      }      

      GUI.Label(CounterPosition, Counter, TextStyle);
      
      Rect DukeS_Rect = new Rect(Screen.width/2.0f - 150, 0, 32, 32);
      GUI.Label(DukeS_Rect,counter_icon_texture);

      if (m_StartRoundDuration > 0)
      {
        GameUtil.DrawControl(Controls.CenteredAnnouncement, L("RFS_Start"));
      }
  }

  public Texture2D counter_icon_texture;

  void Update()
  {
    if (m_RoundOverDelay > 0)
    {
      // Clamped to exactly zero so the == 0 camera test below passes again once the delay ends.
      m_RoundOverDelay = Mathf.Max(m_RoundOverDelay - Time.deltaTime, 0);
      if (m_RoundOverDelay <= 0)
      {
        // The result fields are filled only when the delay runs out, and Check_Victory is called
        // before the results menu is set up with m_reward's values.
        m_minigameID = "a735d1b0-7def-465b-acd0-b4d79a5b0d1a";
        m_gameType = GameScript.minigames.RedsFlightSchool;
        m_score = Score;
        m_GameName = "Reds Flight School";
        Check_Victory();  

        GameObject prefab = Instantiate(m_ResultsMenuPrefab) as GameObject;
        prefab.SendMessage("Setup", new object[]{m_minigameID, m_score, m_reward.Difficulty, m_reward.Rating, m_reward.Bells, m_reward.Exp, IsPractice, ResultsBackgroundImage, null, false});
      }
    }

    if (m_StartRoundDuration > 0)
    {
      m_StartRoundDuration = Mathf.Max(m_StartRoundDuration - Time.deltaTime, 0);
      if (m_StartRoundDuration <= 0)
      {
        Player.SendMessage("StartMoving");
      }
    }
    
    // Camera and animation updates run only during play and pause for the whole round-over delay.
    if (!IntroModeActive && m_RoundOverDelay == 0)
    {
      RaycastHit Hit;
      if (Physics.Raycast(Player.transform.position, -Vector3.up, out Hit))
      {
        // Zoom eases toward ZoomOutMultiplier times the height above ground. With the defaults, at
        // 100 units up the target is 80, and at 50 frames per second each frame closes about 1.9%
        // of the gap.
        float WantedCamDist = Hit.distance * ZoomOutMultiplier;
        CurrentCamDist = Mathf.Lerp(CurrentCamDist, WantedCamDist, Time.deltaTime * ZoomOutSpeed);
    
        TheCamera.GetComponent<Camera>().orthographicSize = CamStartSize + CurrentCamDist;

        Player.CurrentHeight = Hit.distance;
        bool WasGrounded = grounded;
        // With the defaults, more than 270 units up plays fly02, more than 10 plays fly01, and
        // anything lower plays run and counts as grounded. Landing and take-off sounds play only
        // when grounded flips.
        if (Hit.distance > FlyingAnimHeight)
        {
          Player.DesiredAnim = "fly02";
          grounded = false;
        }
        else if (Hit.distance > JumpAnimHeight)
        {
          Player.DesiredAnim = "fly01";
          grounded = false;
        }
        else
        {
          Player.DesiredAnim = "run";
          grounded = true;
        }

        if (grounded != WasGrounded)
        {
          if (grounded)
          {
            m_GameScript.PlaySound(sfx_land, Camera.main.transform.position, 1, 1, false);
          }
          else
          {
            m_GameScript.PlaySound(sfx_takeOff, Camera.main.transform.position, 1, 1, false);
          }
        }
      }
      else
      {
        // With nothing below, fly01 plays and grounded keeps its last value.
        Player.DesiredAnim = "fly01";
      }
  
      // Higher flight moves the camera right by 0.8 and down by 1.2 times the zoom distance,
      // relative to its starting offset.
      TheCamera.localPosition = Player.transform.position + CamStartOffset + Vector3.right * CurrentCamDist * 0.8f + -Vector3.up * CurrentCamDist * 1.2f;
    }
  }
  
  void EndPrevRound()
  {
  }

  void StartRound()
  {
    // Only the level whose index equals the difficulty is activated, and the player is moved to
    // that level's 0Spawn child.
    for (int i = 0; i < AllLevels.Length; i++)
    {
      if (i == (int)m_CurrentDifficulty)
      {
        AllLevels[i].SetActive(true);
        Player.transform.position = AllLevels[i].transform.FindChild("0Spawn").position;
        break;
      }
    }

    Player.gameObject.SetActive(true);

    m_StartRoundDuration = 1.0f;
    StartTime = System.DateTime.Now;
    // Counted after the level is activated, because FindObjectsOfType skips inactive objects, so
    // only the active level's presents are counted.
    TotalItems = FindObjectsOfType(typeof(Present)).Length;
    
    LevelEndZone = FindObjectOfType(typeof(EndZone)) as EndZone;
  }
  
  void CollectedItem ()
  {
    Play(sfx_collectItem);
    // Capped at TotalItems, so an extra trigger cannot push the count past the total.
    ItemsCollected = Mathf.Min(ItemsCollected + 1, TotalItems);
  }

  public void RoundOver()
  {
    // Practice runs always score 0.
    Score = 0;

    if (!IsPractice)
    {
        Score = GetScore();
    }

    m_RoundOverDelay = 4;
  }
  
  int GetScore ()
  {
    RFS_ScoreTable ScoreTable = m_ScoreTables[(int)m_CurrentDifficulty];
    
    int Score = 0;
    // Collecting all items gives 4, or 5 under BestTime; more than 75% gives 3 or 4; more than 50%
    // gives 2 or 3; anything else gives 1. For example, 8 of 10 items in 40 seconds with BestTime
    // 45 scores 4.
    float ItemPercentage = (float)ItemsCollected / (float)TotalItems;
    float ElapsedTime = (float)(System.DateTime.Now - StartTime).TotalSeconds;
    
    if (ItemPercentage == 1.0f)
    {
      if (ElapsedTime < ScoreTable.BestTime)
      {
        Score = 5;
      }
      else
      {
        Score = 4;
      }
    }
    else if (ItemPercentage > 0.75f)
    {
      if (ElapsedTime < ScoreTable.BestTime)
      {
        Score = 4;
      }
      else
      {
        Score = 3;
      }
    }
    else if (ItemPercentage > 0.5f)
    {
      if (ElapsedTime < ScoreTable.BestTime)
      {
        Score = 3;
      }
      else
      {
        Score = 2;
      }
    }
    else
    {
      Score = 1;
    }
    
    return Score;
  }

  public void Play(AudioClip clip)
  {
      m_GameScript.PlaySound(clip, Camera.main.transform.position, 1, 1, false);
  }

  public void Play(AudioClip[] clip)
  {
    // Random.Range with ints excludes the upper bound, so any element of the array can be chosen.
    m_GameScript.PlaySound(clip[Random.Range(0, clip.Length)], Camera.main.transform.position, 1, 1, false);
  }

  void GoBack()
  {
      m_GameScript.loadLevel = 1;
      m_GameScript.changeState(GameScript.gameStates.loadLevel);
  }

  // localize a string
  private static string L(string identifier)
  {
    return GameUtil.GetString(identifier);
  }
}
