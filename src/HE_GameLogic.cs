using UnityEngine;

/// <summary>
/// Coco Chaos: customers walk down the tables towards the bar, the server sends mugs down the rows,
/// customers who drank may send the mug back to be caught. A round ends once all its customers are
/// handled and no returned mug is on the way; the game ends after the last round or at
/// m_MaxErrors errors. The score is the number of customers served.
/// </summary>
public class HE_GameLogic : MiniGameBase
{
	public Texture2D m_SplashScreen = null;
	public Texture2D HowToPlayScreen = null;
	public Texture2D ResultsBackgroundImage = null;
	public GUISkin m_GUISkin = null;
	
	public GameObject m_GUIPositionsPrefab;
	public GameObject HowToPlayPositionsPrefab;
	public GameObject m_StoreMenuPrefab;
	public GameObject m_ResultsMenuPrefab;
	
	// In Difficulty enum order.
	public HE_DifficultyTable[] m_DifficultyTables;
	
	public HE_Server m_Server;
	
	// Row i runs from m_Rows[i] (the bar end, where the server stands and mugs start) to
	// m_TableEnds[i] (where its customers come in).
	public Transform[] m_Rows;
	public Transform[] m_TableEnds;
	
	public GameObject m_CustomerPrefab;
	public GameObject m_ServeMugPrefab;
	
	// Customer facing while coming in and while leaving.
	public Vector3 LeftRotation = new Vector3(0f, -90f, 0f);
	public Vector3 RightRotation = new Vector3(0f, 90f, 0f);
	
	public float m_StartRoundTime = 1.5f;
	public float m_RoundOverTime = 3f;
	
	public AudioClip sfx_BreakSound;
	public AudioClip sfx_CatchSound;
	public AudioClip sfx_CollectMug;
	public AudioClip sfx_MissedMug;
	public AudioClip sfx_NotServedSound;
	public AudioClip sfx_gulp;
	
	[HideInInspector]
	public bool m_Initialzed = false;
	// Runs between rounds and after the game is over; customers send no mug back meanwhile.
	[HideInInspector]
	public float NextRoundDelay = 0f;
	// Returned mugs on their way back to the bar.
	[HideInInspector]
	public int Collected_Food = 0;
	// Customers of this round served, and served or gone unserved.
	[HideInInspector]
	public int m_CustomersServed = 0;
	[HideInInspector]
	public int m_CustomersHandled = 0;
	
	bool IntroModeActive = false;
	bool m_GameOver = false;
	bool m_ResultsActive = false;
	
	float m_StartRoundDuration = 0f;
	float m_SpawnTimer = 0f;
	
	int m_Round;
	int m_CustomersThisRound;
	int m_CustomersSpawned;
	int m_ServedBefore;
	int m_Errors;
	
	private enum Controls
	{
		CenteredAnnouncement
	}
	
	HE_DifficultyTable Table
	{
		get { return m_DifficultyTables[(int)m_CurrentDifficulty]; }
	}
	
	void Start()
	{
		m_GameScript = FindObjectOfType(typeof(GameScript)) as GameScript;
		
		useGUILayout = false;
		m_Initialzed = true;
		
		IntroModeActive = true;
	}
	
	void ShowDifficultyScreen()
	{
		IntroHowToPlayMenuActive = false;
		IntroShowingDifficulty = true;
		
		MinigameDifficulty difficultySetup = new MinigameDifficulty();
		
		difficultySetup.GameName = L("HE_Game_Name");
		difficultySetup.CallbackObjectName = gameObject.name;
		difficultySetup.difficulties = new DifficultyItem[3];
		
		difficultySetup.difficulties[0] = new DifficultyItem();
		difficultySetup.difficulties[0].Name = L("Minigame_Difficulty_Easy");
		difficultySetup.difficulties[0].Desc = L("HE_Difficulty_Easy_Desc");
		
		difficultySetup.difficulties[1] = new DifficultyItem();
		difficultySetup.difficulties[1].Name = L("Minigame_Difficulty_Medium");
		difficultySetup.difficulties[1].Desc = L("HE_Difficulty_Medium_Desc");
		
		difficultySetup.difficulties[2] = new DifficultyItem();
		difficultySetup.difficulties[2].Name = L("Minigame_Difficulty_Hard");
		difficultySetup.difficulties[2].Desc = L("HE_Difficulty_Hard_Desc");
		
		GameObject prefab = Instantiate(m_StoreMenuPrefab) as GameObject;
		prefab.SendMessage("Setup", difficultySetup);
	}
	
	void Callback_StoreItemChosen(int idx)
	{
		IntroModeActive = false;
		
		// 0 is Easy, 1 is Medium, any other index Hard.
		m_CurrentDifficulty = idx == 0 ? MiniGameShared.Difficulty.Easy :
			(idx == 1 ? MiniGameShared.Difficulty.Medium : MiniGameShared.Difficulty.Hard);
		
		m_Round = 0;
		m_ServedBefore = 0;
		m_Errors = 0;
		StartRound();
	}
	
	void StartRound()
	{
		m_CustomersThisRound = Table.m_CustomersPerRound + m_Round * Table.m_CustomersAddedPerRound;
		m_CustomersSpawned = 0;
		m_CustomersServed = 0;
		m_CustomersHandled = 0;
		m_SpawnTimer = 0f;
		m_StartRoundDuration = m_StartRoundTime;
	}
	
	public bool IsGameActive()
	{
		return !IntroModeActive && m_StartRoundDuration <= 0f && !m_GameOver;
	}
	
	void Update()
	{
		if(IntroModeActive || m_ResultsActive)
			return;
		
		if(m_StartRoundDuration > 0f)
		{
			m_StartRoundDuration = Mathf.Max(m_StartRoundDuration - Time.deltaTime, 0f);
			return;
		}
		
		if(NextRoundDelay > 0f)
		{
			NextRoundDelay = Mathf.Max(NextRoundDelay - Time.deltaTime, 0f);
			
			if(NextRoundDelay <= 0f)
			{
				m_Round++;
				
				if(m_GameOver || m_Round >= Table.m_Rounds)
					ShowResults();
				else
					StartRound();
			}
			return;
		}
		
		if(m_CustomersSpawned < m_CustomersThisRound)
		{
			m_SpawnTimer -= Time.deltaTime;
			
			if(m_SpawnTimer <= 0f)
				SpawnCustomer();
		}
	}
	
	void SpawnCustomer()
	{
		int row = Random.Range(0, m_Rows.Length);
		
		GameObject customer = Instantiate(m_CustomerPrefab, m_TableEnds[row].position, Quaternion.Euler(LeftRotation)) as GameObject;
		customer.GetComponent<HE_Customer>().Respawn(m_Rows[row]);
		
		m_CustomersSpawned++;
		m_SpawnTimer = Random.Range(Table.m_SpawnInterval[0], Table.m_SpawnInterval[1]);
	}
	
	public void OnMakeError()
	{
		if(m_GameOver)
			return;
		
		m_Errors++;
		
		if(m_Errors >= Table.m_MaxErrors)
		{
			m_GameOver = true;
			NextRoundDelay = m_RoundOverTime;
		}
	}
	
	public void CheckRoundOver()
	{
		// A missed returned mug calls this twice (before and after Collected_Food drops), so a round
		// already over is left alone.
		if(m_GameOver || NextRoundDelay > 0f || m_CustomersHandled < m_CustomersThisRound || Collected_Food > 0)
			return;
		
		m_ServedBefore += m_CustomersServed;
		m_CustomersServed = 0;
		NextRoundDelay = m_RoundOverTime;
	}
	
	public int GetScore()
	{
		return m_ServedBefore + m_CustomersServed;
	}
	
	void ShowResults()
	{
		m_ResultsActive = true;
		m_GameOver = true;
		
		// This ID and game name are passed to Check_Victory and the results menu.
		m_minigameID = "5c0c0a11-3e2b-4c1a-9d7e-0c0c0c4a05e5";
		m_gameType = GameScript.minigames.CocoChaos;
		m_score = GetScore();
		m_GameName = "Coco Chaos";
		Check_Victory();
		
		GameObject prefab = Instantiate(m_ResultsMenuPrefab) as GameObject;
		prefab.SendMessage("Setup", new object[]{m_minigameID, m_score, m_reward.Difficulty, m_reward.Rating, m_reward.Bells, m_reward.Exp, IsPractice, ResultsBackgroundImage, null, false});
	}
	
	void OnGUI()
	{
		GUI.skin = m_GUISkin;
		GameUtil.SetControlPrefab(m_GUIPositionsPrefab);
		
		if(IntroModeActive)
		{
			if(IntroHowToPlayMenuActive)
			{
				MiniGameShared.DrawHowToPlayScreen(HowToPlayScreen, m_Prefix, HowToPlayPositionsPrefab, this, IsPractice);
			}
			else if(!IntroShowingDifficulty)
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_SplashScreen, ScaleMode.StretchToFill);
				
				MiniGameShared.DrawIntroScreen(GameScript.minigames.CocoChaos, m_GameLockedMinutes, gameObject, m_Prefix);
			}
			return;
		}
		
		if(m_ResultsActive)
			return;
		
		GUI.Label(new Rect(10, 10, 300, 30), L("HE_Round") + " " + (m_Round + 1) + "/" + Table.m_Rounds);
		GUI.Label(new Rect(10, 40, 300, 30), L("HE_Served") + " " + GetScore());
		GUI.Label(new Rect(10, 70, 300, 30), L("HE_Errors") + " " + m_Errors + "/" + Table.m_MaxErrors);
		
		if(m_StartRoundDuration > 0f)
			GameUtil.DrawControl(Controls.CenteredAnnouncement, L("HE_Start"));
		else if(m_GameOver)
			GameUtil.DrawControl(Controls.CenteredAnnouncement, L("HE_Game_Over"));
		else if(NextRoundDelay > 0f)
			GameUtil.DrawControl(Controls.CenteredAnnouncement, L("HE_Round_Over"));
	}
	
	public void Play(AudioClip clip)
	{
		m_GameScript.PlaySound(clip, Camera.main.transform.position, 1, 1, false);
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
