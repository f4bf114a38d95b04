/*
 * Runs a catch-the-falling-toys minigame. After a difficulty is chosen from a store-style menu,
 * the scene builds a row of droppers and plans a timeline of pending good, bad and bonus items.
 * Each frame it then releases pending items from droppers whose cooldowns have run out, moves them
 * down and tests them against the bag. Per-difficulty tweak arrays are indexed by the difficulty
 * cast to int (0 easy, 1 medium, 2 hard), and ApplyDifficultyTweaks must run before StartDropWave
 * so the speed ranges and game-over limits are set. Counters of missed good toys, caught bad toys
 * and caught bonuses feed the game-over checks, the HUD icons and the 1–5 rating shown by
 * LevelEnded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// m_CurrentDifficulty, m_GameScript, IsPractice, the intro flags and the reward and score fields
/// are inherited from MiniGameBase.
/// </summary>
public class NaughtyOrNiceScene : MiniGameBase
{
    public GUISkin m_GUISkin;
	public Texture2D m_SplashScreen;
	public Texture2D HowToPlayScreen;
    public Rect m_StartButton;
    public GameObject m_GUIPositionsPrefab;
    public GameObject m_StoreMenuPrefab;
    public GameObject m_ResultsMenuPrefab;
    public GameObject m_VFXMissPrefab;
    public GameObject m_VFXCoughtBonusPrefab;
    public GameObject m_VFXCoughtGoodPrefab;
    public GameObject m_VFXCoughtBadPrefab;
	public AudioClip m_DropToySound;
    public AudioClip m_BonusCoughtSound;
    public AudioClip m_GoodToyCoughtSound;
    public AudioClip m_BadToyCoughtSound;
    public AudioClip m_BonusMissSound;
    public AudioClip m_GoodToyMissSound;
    public AudioClip m_BadToyMissSound;
    public Texture2D m_ResultsBackgroundImage;
    private bool IntroModeActive;
 
    
    /// <summary>
    /// Keys for GUI positions passed to GameUtil.DrawControl; in this class only Popup_Text is
    /// drawn.
    /// </summary>
    enum Controls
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
        Exit,
        Popup_Text,
    };

    public enum Difficulty
    {
        Easy,
        Medium,
        Hard,
    }

    /// <summary>
    /// The type decides what a catch does in updateCollision and which sound plays on a miss in
    /// updateMovementItem.
    /// </summary>
    public enum ItemType
    {
        None,
        GoodToy,
        BadToy,
        Bonus,
    }

    public struct localizedtext
    {
        public string PlayButtonPlay;
        public string PlayButtonPractice;
        public string UseStarsButtonText;

        public string LockedDesc;
        public string UnlockedDesc;
    }
    
    localizedtext localized;

    [HideInInspector]
    public float m_NextRoundDelay=0;

    [HideInInspector]
    public float m_StartRoundDuration=0;

    public Texture2D tweak_GoodToyMissIcon;
    public Texture2D tweak_BadToyCoughtIcon;

    public GameObject _toyBag;
    public List<GameObject> funnelList;
    public List<GameObject> goodToyList;
    public List<GameObject> badToyList;
    public List<GameObject> bonusRewardList;
    private List<GameObject> _itemList;
    private List<GameObject> _toyDropperList;
    /// <summary>
    /// Dropper count per difficulty; it must not exceed 6, the length of pipeCoolDownTimer and the
    /// per-dropper cooldown arrays that are indexed by dropper number.
    /// </summary>
    public int[] tweak_numFunnels = { 3, 5, 6 };
    private int numberFunnels;

    /// <summary>
    /// Timeline length per difficulty, split evenly across items: easy gives 1000 / 8 = 125 steps
    /// per good slot and 1000 / 10 = 100 per bad slot.
    /// </summary>
    private int[] tweak_numWavesLevelDuration = { 1000, 1000, 10000 };


    public int[] tweak_numberGoodToys = { 8, 16, 20 };
    public int[] tweak_numberBadToys = { 10, 20, 30 };
    public int[] tweak_numberBonusRewards = { 2, 4, 7 };

    public int[] tweak_numberGoodToysAddPerLevel = { 0,3,6 };
    public int[] tweak_numberBadToysAddPerLevel = { 0,4,8 };
    public int[] tweak_numberBonusAddPerLevel = { 0,1,2 };

    /// <summary>
    /// Added to every randomly drawn fall speed for the current difficulty.
    /// </summary>
    public float[] tewak_addSpeedPerLevel = { 0, 0.1f, 0.3f };

    /// <summary>
    /// Speed ranges as {min, max}; speeds are drawn in hundredths with the max excluded and applied
    /// as units per second downward.
    /// </summary>
    public float[] tweak_easyGoodToysSpeed = {6 ,8};
    public float[] tweak_easyBadToysSpeed = {3 ,5};
    public float[] tweak_easyRewardSpeed = { 6,6 };

    public float[] tweak_mediumGoodToysSpeed = {6 ,8};
    public float[] tweak_mediumBadToysSpeed = {3 ,5};
    public float[] tweak_mediumRewardSpeed = { 6,6 };

    public float[] tweak_hardGoodToysSpeed = {6 ,8};
    public float[] tweak_hardBadToysSpeed = {3 ,5};
    public float[] tweak_hardRewardSpeed = { 6,6 };

    public int tweak_goodToyPoints = 10;
    public int tweak_badToyPoints = -15;
    public int tweak_bonusToyPoints = 20;

    /// <summary>
    /// Minimum gap between consecutive planned times; it is added rounded with Mathf.Round, so 1.5
    /// adds 2.
    /// </summary>
    public float[] tweak_minSpawnTimeBetweenToys = { 1.5f, 1.5f, 1.5f };

    /// <summary>
    /// Seconds a dropper stays busy after use, one entry per dropper number.
    /// </summary>
    public float[] tweak_EasyPipesCoolDownSec = {1,1,1,1,1,1 };
    public float[] tweak_MediumPipesCoolDownSec= {1,1,1,1,1,1 };
    public float[] tweak_HardPipesCoolDownSec = {1,1,1,1,1,1 };

    /// <summary>
    /// Range {min, max} in seconds for the shared wait between any two releases.
    /// </summary>
    public float[] tweak_EasyGlobalCoolDownSecMinMax = { 1, 1};
    public float[] tweak_MediumGlobalCoolDownSecMinMax = { 1,1 };
    public float[] tweak_HardGlobalCoolDownSecMinMax = { 1,1 };

    /// <summary>
    /// Seconds left per dropper; 0 or below means ready, and updatePipeCoolDown counts them down
    /// each frame.
    /// </summary>
    private float[] pipeCoolDownTimer = new float[6];
    private float pipeGlobalCoolDownTimer = 0;

    public int tweak_EasyGoodToyMissesGameOver = 3;
    public int tweak_MediumGoodToyMissesGameOver = 3;
    public int tweak_HardGoodToyMissesGameOver = 3;
    
    public int tweak_EasyBadToyCoughtGameOver = 3;
    public int tweak_MediumBadToyCoughtGameOver = 3;
    public int tweak_HardBadToyCoughtGameOver = 3;
    
    private int numGoodToysMissesGameOver = 0;
    private int numBadToysCoughtGameOver = 0;
    /// <summary>
    /// Assigned by reference to the tweak arrays in ApplyDifficultyTweaks, so editing a tweak array
    /// during play changes these too.
    /// </summary>
    private float[] goodToysSpeed = {0 , 0};
    private float[] badToysSpeed = {0 , 0};
    private float[] rewardSpeed = {0 , 0};

    /// <summary>
    /// numGoodToyMissed and numBadToyInTheBag drive game over, the HUD icon rows and the score; a
    /// caught bonus lowers one of them.
    /// </summary>
    private int numGoodToyMissed;
    private int numGoodToyInTheBag;
    private int numBadToyInTheBag;
    private int numBonusInTheBag;
    /// <summary>
    /// Distinct indexes into the good/bonus timeline that become bonus items instead of good toys.
    /// </summary>
    private int[] BonusSpawnInx;
    private bool gameOver = false;
    private System.Random _r = new System.Random();

    private GameObject manager;
    private GameScript gs;	

	public GameObject HowToPlayPositionsPrefab;
    
    //create the toy droppers for the current difficulty
    public void InitFunels()
    {
        // Droppers sit 5 units apart at height 18, centred on x 0 using integer maths: 3 droppers
        // give 15/2 - 5/2 = 7 - 2 = 5, so x = -5, 0, 5; 6 droppers give 15 - 2 = 13, so x = -13,
        // -8, -3, 2, 7, 12.
        int height = 18;
        int index = 0;
        int pipeDifference = 5;
        Debug.Log("Number Funels : " + this.numberFunnels);
        int funnelPrefabCount = funnelList.Count;
        // Old droppers are removed first so a new wave does not stack droppers on top of the last
        // wave's.
        DestroyToyDroppers();
        numberFunnels = tweak_numFunnels[(int)m_CurrentDifficulty];


        for (int i = 0; i < numberFunnels; i++)
        {
                // Prefabs are reused in turn: with 2 prefabs and 5 droppers the order is 0, 1, 0,
                // 1, 0. An empty funnelList makes the modulo divide by zero.
                GameObject funnel = (GameObject)GameObject.Instantiate(funnelList[i % funnelPrefabCount]);
			funnel.transform.position = new Vector3( index -Mathf.Round((numberFunnels * pipeDifference)/2 - (pipeDifference/2)) +( pipeDifference *i), height, 0);
                // Names start at 1 and must stay contiguous, because DestroyToyDroppers finds
                // droppers by these names and stops at the first gap.
                funnel.name = "ToyDropper" + (i + 1);
                funnel.transform.Rotate(Vector3.up, 90);
                _toyDropperList.Add(funnel);
		}
    }
   
    //Start a drop wave
    public void StartDropWave() 
    {
        InitFunels();
		int numberGoodToys = 0;
		int numberBadToys = 0;
		int numberBonusRewards = 0;
		int funnelIndex = _r.Next(0, numberFunnels);
		float minSpawnTimeBetweenToys = tweak_minSpawnTimeBetweenToys[(int)m_CurrentDifficulty];
		numberGoodToys = tweak_numberGoodToys[(int)m_CurrentDifficulty];
		numberBadToys = tweak_numberBadToys[(int)m_CurrentDifficulty];
		numberBonusRewards = tweak_numberBonusRewards[(int)m_CurrentDifficulty];
    	// Slot width per item: easy good 1000 / 8 = 125, hard good 10000 / 20 = 500, hard bad
    	// 10000 / 30 = 333.3, rounded to 333.
    	var goodClickerdInterval =(int)Math.Round((float)tweak_numWavesLevelDuration[(int)m_CurrentDifficulty] / (float)numberGoodToys) ;
    	var badClickerdInterval = (int)Math.Round((float)tweak_numWavesLevelDuration[(int)m_CurrentDifficulty] / (float)numberBadToys);
    	int lastTime = 0;
		// Holds both good and bonus times; which slots become bonuses is picked after this loop.
		int[] spawnTimes = new int[numberGoodToys + numberBonusRewards];

		string spawnTimeliSt = string.Empty;
		Debug.Log ("Num Good Toys :" + numberGoodToys);

		string spawnString = string.Empty;
    	for (int i = 0; i < numberGoodToys + numberBonusRewards; i++)
    	{
    		int spawnInSec = 0;
    		// Each time is drawn from [lastTime, width × (i + 1)), so times never go down. If a
    		// draw lands too close to the previous one it is pushed on by 2: from lastTime 40, a
    		// draw of 41 becomes 43, and a first draw of 0 or 1 becomes 2 or 3, so no planned time
    		// is 0 with the default gap.
    		spawnInSec = _r.Next(lastTime, goodClickerdInterval * (i + 1));
    		if (spawnInSec - lastTime < minSpawnTimeBetweenToys ) {
    			spawnInSec += (int)Mathf.Round (minSpawnTimeBetweenToys);
			}
    		lastTime = spawnInSec;
    		funnelIndex = _r.Next(0, numberGoodToys) % numberFunnels;
    		spawnTimes[i] = spawnInSec;
			spawnString += " - " + spawnInSec;

    	}
		Debug.Log ("Good Toy Spawn Time " + spawnString + "Number Good Toyes" + numberGoodToys);

		Debug.Log ("Spawn Time : " + spawnTimeliSt);
    	int[] badToySpawnTimes = new int[numberBadToys];

    	lastTime = 0;

		string spawnS = string.Empty;

    	// Bad toys get their own timeline built the same way with the bad slot width.
    	for (int j = 0; j < numberBadToys; j++) {
    		int spawnInSec = 0;
    		spawnInSec = _r.Next(lastTime, badClickerdInterval * (j + 1));
			if (spawnInSec - lastTime < minSpawnTimeBetweenToys ) {
				spawnInSec += (int)Mathf.Round (minSpawnTimeBetweenToys);
			}
			lastTime = spawnInSec;
			badToySpawnTimes[j] = spawnInSec;
			spawnS += " - " + spawnInSec;
    	}

		Debug.Log (" !!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!       Bad Toy Spawn Time " + spawnS + "Number Bad Toyes" + numberBadToys);

    	funnelIndex = 0;
    	// Rebuilt per wave so SpawnBonus only matches this wave's slots.
    	BonusSpawnInx = new int[numberBonusRewards];
		string bonusSpawnStrList = string.Empty;
    	for (int k = 0; k < numberBonusRewards; k++) {
    		// An index already drawn is drawn again, so there are numberBonusRewards distinct bonus
    		// slots.
    		do {
    			BonusSpawnInx [k] = _r.Next (0, numberGoodToys + numberBonusRewards);
    		} while (Array.IndexOf (BonusSpawnInx, BonusSpawnInx [k], 0, k) >= 0);
			bonusSpawnStrList += BonusSpawnInx [k] + "----"; 
    	}

		Debug.Log (" BonusSpawnInxLog " + bonusSpawnStrList);



    	// Walks every timeline step up to 10000, or up to the last good or bonus time if later, and
    	// turns matching spawn times into pending items. A time of 0 is skipped because the
    	// checks below need a value above zero.
    	for (int m = 0; m < 10000 || m <= spawnTimes [spawnTimes.Length - 1]; m++) {
    		int goodToySpawnedInSec = 0;
			int badToySpawnedInSec = 0;
			float speed = 0;
			int i;
			
			// The first bad time equal to m is taken; with the minimum gap applied the bad times
			// are distinct, so at most one matches.
			for (i = 0; i < numberBadToys; i++) {
				if (badToySpawnTimes[i] == m) {
					badToySpawnedInSec = m;
					Debug.Log ("Bad Toy Spawned");
					break;
				}
			}

    		// After this loop i is the matched slot, or numberGoodToys + numberBonusRewards when
    		// none matched; SpawnBonus(i) uses it, and the no-match value never equals a drawn
    		// bonus index.
    		for (i=0;i<numberGoodToys + numberBonusRewards; i++) {
    			if (spawnTimes[i] == m) {
    				goodToySpawnedInSec = m; 
    				break;
    			}
			}

			// A random preferred dropper for this step; GetFunelToySpawPos may swap it for another
			// free one.
			funnelIndex = _r.Next (0, numberFunnels);
			speed = (_r.Next((int)(rewardSpeed[0]*100f), (int)(goodToysSpeed[1]*100f)) / 100f) + tewak_addSpeedPerLevel[(int)m_CurrentDifficulty];
				
			// When a good or bonus time and a bad time fall on the same step, both items are
			// created, and the bad one prefers the next dropper number.
			if (goodToySpawnedInSec > 0 && badToySpawnedInSec > 0) {
				speed = _r.Next((int) (goodToysSpeed[0] * 100), (int) (goodToysSpeed[1] * 100)) / 100f + tewak_addSpeedPerLevel[(int)m_CurrentDifficulty];
				
				ItemType itemType = SpawnBonus(i) ? ItemType.Bonus : ItemType.GoodToy;
				
				if (itemType == ItemType.Bonus) {
					// Besides picking a position, GetFunelToySpawPos starts the chosen dropper's
					// cooldown now. The stored position and dropper are replaced when
					// updateSpawnItem later releases the item.
					Vector3 spawnPos = GetFunelToySpawPos(ref funnelIndex,itemType);
					_itemList.Add(CreateItem2(speed, bonusRewardList[_r.Next(0, bonusRewardList.Count)], itemType, goodToySpawnedInSec, spawnPos, funnelIndex));
				}
				
				else {
					Vector3 spawnPos = GetFunelToySpawPos(ref funnelIndex,itemType);
					_itemList.Add(CreateItem2(speed, goodToyList[_r.Next(0, goodToyList.Count)], itemType, goodToySpawnedInSec, spawnPos, funnelIndex));
				}
				// Moves the preference to the next dropper; GetFunelToySpawPos wraps numbers past
				// the dropper count back to 0.
				funnelIndex ++;
				speed = _r.Next((int) (badToysSpeed[0] * 100), (int) (badToysSpeed[1] * 100)) / 100f + tewak_addSpeedPerLevel[(int)m_CurrentDifficulty];
				Vector3 spawnPos1 = GetFunelToySpawPos(ref funnelIndex,itemType);
				_itemList.Add(CreateItem2(speed, badToyList[_r.Next(0, badToyList.Count)], ItemType.BadToy, badToySpawnedInSec, spawnPos1, funnelIndex));
				funnelIndex ++;
			}
			else if (goodToySpawnedInSec > 0) {
				ItemType itemType = SpawnBonus(i) ? ItemType.Bonus : ItemType.GoodToy;
				speed = _r.Next((int) (goodToysSpeed[0] * 100), (int) (goodToysSpeed[1] * 100)) / 100f + tewak_addSpeedPerLevel[(int)m_CurrentDifficulty];

				if (itemType == ItemType.Bonus) {
					Vector3 spawnPos = GetFunelToySpawPos(ref funnelIndex,itemType);
					_itemList.Add(CreateItem2(speed, bonusRewardList[_r.Next(0, bonusRewardList.Count)], itemType, goodToySpawnedInSec, spawnPos, funnelIndex));
				}
				
				else {
					Vector3 spawnPos = GetFunelToySpawPos(ref funnelIndex,itemType);
					_itemList.Add(CreateItem2(speed, goodToyList[_r.Next(0, goodToyList.Count)], itemType, goodToySpawnedInSec, spawnPos, funnelIndex));
				}
				funnelIndex ++;
			}
			else if (badToySpawnedInSec > 0) {
				speed = _r.Next((int) (badToysSpeed[0] * 100), (int) (badToysSpeed[1] * 100)) / 100f + tewak_addSpeedPerLevel[(int)m_CurrentDifficulty];
				Vector3 spawnPos1 = GetFunelToySpawPos(ref funnelIndex,ItemType.BadToy);
				_itemList.Add(CreateItem2(speed, badToyList[_r.Next(0, badToyList.Count)], ItemType.BadToy, badToySpawnedInSec, spawnPos1, funnelIndex));
				funnelIndex ++;
			}
    	}
    }
    
    //check whether the spawn index is reserved for a bonus

    private bool SpawnBonus(int inx)
    {
        // Linear search of the few bonus indexes; true when inx is one of them.
        for (int i = 0; i < BonusSpawnInx.Length; i++)
        {
            if (BonusSpawnInx[i] == inx)
            {
                return true;
            }
        }
        return false;
    }
    
    //create an item holder object;  <speed, obj, type, spawnInSec>
    public GameObject CreateItem2(float speed, GameObject model, ItemType itemType, float spawnInSec, Vector3 spawnPos, int funnelNo)
    {
        // Builds a data holder named with a fresh GUID so each name is unique. The model is not
        // instantiated here; NNItem keeps the prefab until updateSpawnItem releases the item.
        GameObject go = new GameObject(System.Guid.NewGuid().ToString());
        go.AddComponent<NNItem>();
        NNItem nnitem = (NNItem)go.GetComponent("NNItem");
        nnitem.NNItemSet2(speed, model, itemType, spawnInSec, spawnPos, funnelNo);
        return go;
    }
    //remove all toy dropers form scene for start
    public void DestroyToyDroppers()
    {
        // Finds droppers by name starting at ToyDropper1 and stops at the first missing number;
        // returns at once when there are none.
        int i = 1;
        GameObject go = GameObject.Find("ToyDropper" + i);
        if (go == null)
            return;
        while(go != null)
        {
            i++;
            _toyDropperList.Add(go);
            Destroy(go);
            go = GameObject.Find("ToyDropper" + i);
        }
        _toyDropperList.Clear();
    }

    //choose a toyDroper randomly
    public Vector3 GetToySpawnPos()
    {
	 Vector3 vec;
    vec.z = 0f;
    // x and y come from the same dropper, any of them.
    int dropper = _r.Next(_toyDropperList.Count);
    vec.x = _toyDropperList[dropper].transform.position.x ;
    vec.y = _toyDropperList[dropper].transform.position.y + 0.5f;
    return vec;
    }

    private bool checkPipeBadToySpawned(int funelNo){
        // True when a released bad toy still in the list is assigned to this dropper; deleted
        // items leave the list at the end of updateMovementItem, so the block lasts only while the
        // bad toy is live.
        for (int i = _itemList.Count - 1; i >= 0; i--)
        {
         	NNItem item = (NNItem)_itemList[i].GetComponent("NNItem");
        	if (item.spawned && item.funnelNo == funelNo && item.itemType == ItemType.BadToy)
        	{
          		return true;
        	}
        }
        return false;
    }
    //select a funnel to drop the item from
    public Vector3 GetFunelToySpawPos(ref int funnelNum, ItemType spawnType)
    {
     	Vector3 vec;
	  	// Starts from the easy per-dropper cooldowns and replaces them for medium or hard.
	  	float[] coolDown = tweak_EasyPipesCoolDownSec;
	  	bool selected = false;

	  	if (m_CurrentDifficulty == MiniGameShared.Difficulty.Medium) {
			coolDown = tweak_MediumPipesCoolDownSec;
	  	}
      	if (m_CurrentDifficulty == MiniGameShared.Difficulty.Hard) {
			coolDown = tweak_HardPipesCoolDownSec;
	  	}
	  	// Wraps an out-of-range preference: with 5 droppers, number 5 becomes 0.
	  	if (funnelNum >= tweak_numFunnels [(int)m_CurrentDifficulty]) {
			funnelNum = 0;
		}
	    // The preferred dropper is used if its cooldown is over. Only good toys are kept off a
	    // dropper that holds a live bad toy; bad toys and bonuses ignore that check.
	    if (pipeCoolDownTimer [funnelNum] <= 0) {
	     	if (!checkPipeBadToySpawned (funnelNum) || spawnType != ItemType.GoodToy) {
				pipeCoolDownTimer [funnelNum] = coolDown [funnelNum];
				selected = true;
	    	}
	  	}

	  	// Otherwise the lowest-numbered ready dropper that passes the same check is taken.
	  	if (!selected) {
		  	for (int i = 0; i < tweak_numFunnels[(int)m_CurrentDifficulty]; i++) { 
		    	if (pipeCoolDownTimer [i] <= 0) {
		      		if (!checkPipeBadToySpawned (i) || spawnType != ItemType.GoodToy) {
						selected = true;
						funnelNum = i;
						pipeCoolDownTimer [funnelNum] = coolDown [funnelNum];
						break;
		      		}
		    	}
		  	}
	  	}

	  	vec.z = 0;
	  	// z of -4 tells callers that nothing was free; updateSpawnItem skips the item on any
	  	// nonzero z, while StartDropWave does not check it.
	  	if (!selected) {
	    	vec.z = -4;
	    	Debug.Log ("CAN NOT SPAWN (Not an error)");
	  	}
	  		
    	// When nothing was selected, x and y come from the wrapped preferred dropper.
    	vec.x = _toyDropperList [funnelNum].transform.position.x;
    	vec.y = _toyDropperList [funnelNum].transform.position.y + 1.5f;

    	return vec;
    }

 
    void ApplyDifficultyTweaks()
    {
		// Easy values are loaded first and then replaced for medium or hard.
		float[] globalCoolDownSecMinMax;
        globalCoolDownSecMinMax =tweak_EasyGlobalCoolDownSecMinMax;
		
		numGoodToysMissesGameOver = tweak_EasyGoodToyMissesGameOver;
		numBadToysCoughtGameOver = tweak_EasyBadToyCoughtGameOver;
		goodToysSpeed = tweak_easyGoodToysSpeed;
		badToysSpeed = tweak_easyBadToysSpeed;
        rewardSpeed = tweak_easyRewardSpeed;
        if(m_CurrentDifficulty == MiniGameShared.Difficulty.Medium)
        {
			numGoodToysMissesGameOver = tweak_MediumGoodToyMissesGameOver;
			numBadToysCoughtGameOver = tweak_MediumBadToyCoughtGameOver;
            globalCoolDownSecMinMax = tweak_MediumGlobalCoolDownSecMinMax;
			goodToysSpeed = tweak_mediumGoodToysSpeed;
			badToysSpeed = tweak_mediumBadToysSpeed;
			rewardSpeed = tweak_mediumRewardSpeed;
        }
        if(m_CurrentDifficulty == MiniGameShared.Difficulty.Hard)
        {
			numGoodToysMissesGameOver = tweak_HardGoodToyMissesGameOver;
			numBadToysCoughtGameOver = tweak_HardBadToyCoughtGameOver;
            globalCoolDownSecMinMax = tweak_HardGlobalCoolDownSecMinMax;
			goodToysSpeed = tweak_hardGoodToysSpeed;
			badToysSpeed = tweak_hardBadToysSpeed;
			rewardSpeed = tweak_hardRewardSpeed;
        }
        // The first shared wait is drawn in hundredths; with {1, 1}, Next(100, 100) returns 100,
        // giving 1 second.
        pipeGlobalCoolDownTimer = _r.Next ((int)(globalCoolDownSecMinMax [0] * 100), (int)(globalCoolDownSecMinMax [1] * 100)) / 100f;
    }

    void Start()
    {
        // The item and dropper lists are created here; Update reads _itemList, so Start must run
        // before the first Update.
        IntroModeActive = true;
        m_GameScript = (GameScript)FindObjectOfType(typeof(GameScript));
        useGUILayout = false;
        gameOver = false;
        localized.PlayButtonPlay = L("General_Play");
        localized.PlayButtonPractice = L("General_Practice");
        localized.UseStarsButtonText = L("Minigame_UseStarButton");

        localized.LockedDesc = L("NN_Locked_Desc");
        localized.UnlockedDesc = L("NN_Unlocked_Desc");

        _itemList = new List<GameObject>();
        _toyDropperList = new List<GameObject>();

    }

    //spawn item as time passes
    public void updateSpawnItem()
    {
	  foreach (GameObject go in _itemList)
	  {
	    NNItem item = (NNItem)go.GetComponent("NNItem");

	    // A pending item is tried only once the shared wait is over.
	    if ((!item.spawned) && ( pipeGlobalCoolDownTimer <= 0))
	    {
	      int funnel_no = item.funnelNo;
	      float[] globalCoolDownSecMinMax;
	      globalCoolDownSecMinMax = tweak_EasyGlobalCoolDownSecMinMax;
	      if (m_CurrentDifficulty == MiniGameShared.Difficulty.Medium) {
			globalCoolDownSecMinMax = tweak_MediumGlobalCoolDownSecMinMax;
	      }
	      if (m_CurrentDifficulty == MiniGameShared.Difficulty.Hard) {
			globalCoolDownSecMinMax = tweak_HardGlobalCoolDownSecMinMax;
	      }

	      // The shared wait restarts before the dropper check. With a minimum above 0, at most one
	      // release is tried per frame, and a refused try also waits a full cooldown.
	      pipeGlobalCoolDownTimer = _r.Next ((int)(globalCoolDownSecMinMax [0] * 100), (int)(globalCoolDownSecMinMax [1] * 100)) / 100f;

	      // Items are tried in list order, which is the timeline order from StartDropWave. This
	      // loop does not compare planned times, so pacing comes from the cooldowns.
	      Vector3 pos = GetFunelToySpawPos (ref funnel_no, item.itemType);
	      if (pos.z != 0)
	      	continue;

	      
	      m_GameScript.PlaySound (m_DropToySound, Camera.main.transform.position, 1f, 0.65F, false, null, 1);
	      item.spawned = true;
	      // Replaces the stored prefab reference with a live instance of it.
	      item.obj = (GameObject)Instantiate (item.obj);
	      item.obj.AddComponent<SphereCollider> ();
	      // Adds 1.4 to each scale axis, so a unit-scale model becomes 2.4.
	      item.obj.transform.localScale += new Vector3 (1.4f, 1.4f, 1.4f);
	      // Each axis gets a random whole number from 0 to 4; updateMovementItem applies it as
	      // degrees per frame at 60 fps.
	      item.rotate = (Vector3.up * _r.Next (5) + Vector3.right * _r.Next (5) + Vector3.forward * _r.Next (5));
	      item.funnelNo = funnel_no;
	      item.spawnPos = pos;
	      go.transform.position = item.spawnPos;
	      item.obj.transform.position = item.spawnPos;
	      // Parenting to the holder means destroying the holder also removes the model.
	      item.obj.transform.parent = go.transform;
	      item.prevPos = item.obj.transform.position;
	    }
	  }
    }
       
    public void pushToy(GameObject go, float offset)
    {
    	// Only the x position changes, and only for released items that have a model.
    	NNItem item = (NNItem)go.GetComponent("NNItem");
    	if(item.obj != null && item.spawned)
		{
    		item.obj.transform.position = new Vector3(offset, item.obj.transform.position.y, item.obj.transform.position.z); 
    	}
	}
	
    //update toy cought and missed
    public void updateCollision(GameObject obj, GameObject item)
    {
	  NNItem itemDt = (NNItem)item.GetComponent("NNItem");
	  // Relies on scene objects named Outside and toysack, the latter with a BagController.
	  GameObject bagBottom = GameObject.Find ("Outside");
	  GameObject bag = GameObject.Find ("toysack");
	  BagController bagCont = bag.GetComponent<BagController>();
	  float left, right;
	  left = bagBottom.transform.position.x - 4;
	  right = bagBottom.transform.position.x + 4;
	  // The catch zone is bag bottom x ± 4, stretched back to the bag's previous x so fast moves
	  // between frames still count. With the bottom at 10 and the previous x at 6: left 2, right
	  // 14.
	  if (bagCont.prevPos.x < bagBottom.transform.position.x) {
	  	left = bagCont.prevPos.x - 4;
	  	right = bagBottom.transform.position.x + 4;
	  } else if (bagCont.prevPos.x > bagBottom.transform.position.x) {
	  	left = bagBottom.transform.position.x - 4;
	  	right = bagCont.prevPos.x + 4;
	  }	

	  // The inner catch band is 2 units narrower on each side: 4 to 12 in the example above. Toys
	  // in the band must also be below y 2.
	  float bagCenter_left = left + 2;
	  float bagCenter_right = right - 2;
	  if(obj.transform.position.x >= bagCenter_left && obj.transform.position.x <= bagCenter_right){
	    if(obj.transform.position.y < 2)
	    {
	    // A caught toy is snapped to the bag's x.
	    pushToy(item, bagBottom.transform.position.x);
	      switch(itemDt.itemType)
	      {
	        case ItemType.GoodToy:
	          // Items already flagged deleted are skipped, so each toy counts once.
	          if(itemDt.deleted) break;
	              numGoodToyInTheBag++;
	          if(m_GoodToyCoughtSound != null)
		          	m_GameScript.PlaySound(m_GoodToyCoughtSound, Camera.main.transform.position,1f,1f);
	          GameObject vfxGoodtoyCoughit = (GameObject)Instantiate(m_VFXCoughtGoodPrefab);
	          vfxGoodtoyCoughit.transform.position = new Vector3(bagBottom.transform.position.x, bagBottom.transform.position.y + 1, bagBottom.transform.position.z);
	          vfxGoodtoyCoughit.transform.parent = bag.transform;
	          itemDt.deleted = true;
	          itemDt.cought = true;
	          break;
	        case ItemType.BadToy:
	          if(itemDt.deleted) break;
	            	numBadToyInTheBag++;
	          if(m_BadToyCoughtSound != null)
		           	m_GameScript.PlaySound(m_BadToyCoughtSound, Camera.main.transform.position,1f,1f);
	          GameObject vfxBadToyCought = (GameObject)Instantiate(m_VFXCoughtBadPrefab);
	          vfxBadToyCought.transform.position = new Vector3(bagBottom.transform.position.x, bagBottom.transform.position.y + 1, bagBottom.transform.position.z);
	          vfxBadToyCought.transform.parent = bag.transform;
	          itemDt.deleted = true;
	          // Catching the limit of bad toys ends the round.
	          if(numBadToyInTheBag >= numBadToysCoughtGameOver){
			  	gameOver = true;
			  }
	          break;
	        case ItemType.Bonus:
	          if(itemDt.deleted) break;
	            	numBonusInTheBag++;
	          // A bonus cancels one missed good toy first, or else one caught bad toy, which
	          // lowers both the HUD icons and the score penalty.
	          if(numGoodToyMissed > 0){
	            numGoodToyMissed--;
	          }else if(numBadToyInTheBag > 0){
	            numBadToyInTheBag--;
	          }
	          if(m_BonusCoughtSound != null)
		          	m_GameScript.PlaySound(m_BonusCoughtSound, Camera.main.transform.position,1f,1f);
	          GameObject vfxBonus = (GameObject)Instantiate(m_VFXCoughtBonusPrefab);
	          vfxBonus.transform.position = new Vector3(bagBottom.transform.position.x, bagBottom.transform.position.y + 1, bagBottom.transform.position.z);
	          vfxBonus.transform.parent = bag.transform;
	            itemDt.deleted = true;
	          break;
	          }
	      // A caught toy skips the rim push below.
	      return;
	    }
	  }

	  //push toys that land on the rim of the bag outside of it
	  if (obj.transform.position.x >= left && obj.transform.position.x <= right) {
	    if (obj.transform.position.y < 2) {
	       
	       float newOffset = 0;
	       // Pushes out along the bag's direction of motion; if the bag has not moved, out on the
	       // toy's side of the bag.
	       Vector3 v = Vector3.Normalize(bagBottom.transform.position - new Vector3(bagCont.prevPos.x, bagBottom.transform.position.y, bagBottom.transform.position.z));
	       if (v == Vector3.zero) v = new Vector3(obj.transform.position.x < bagBottom.transform.position.x ? -1 : 1, 0, 0);
	       // 4.1 places the toy just past the bag's half-width of 4: a bag moving right with its
	       // bottom at x 10 puts the toy at 14.1.
	       Vector3 posOffsetOut = bagBottom.transform.position + v * 4.1f;
	       newOffset = posOffsetOut.x;

	       pushToy(item, newOffset);
		    }
		}
    }

    //update the items location and check if the item are with the bag
    public void updateMovementItem()
    {    	
    // This early return also stops LevelEnded from being called again on later frames once the
    // list is empty.
    if (_itemList.Count == 0) return;
    foreach (GameObject go in _itemList)
    {      
       NNItem item = (NNItem)go.GetComponent("NNItem");
       if (item.obj != null && item.spawned)
       {  	  
		  item.prevPos = item.obj.transform.position;
          // Falls at speed units per second.
          item.obj.transform.position = item.obj.transform.position + new Vector3(0, -item.speed, 0) * Time.deltaTime;

          item.obj.transform.Rotate(item.rotate * Time.deltaTime * 60);

          updateCollision(item.obj, go);

          // Dropping below y 0 counts as a miss once. Caught items are already flagged deleted, so
          // they are not counted again.
          if(item.obj.transform.position.y < 0 && !item.deleted){
            item.deleted = true;
            GameObject vfx = (GameObject)Instantiate(m_VFXMissPrefab);
            vfx.transform.position = item.obj.transform.position;

            // Only a missed good toy adds to a counter; missed bad toys and bonuses just play a
            // sound.
            if(item.itemType == ItemType.GoodToy){
                    numGoodToyMissed++;
                    m_GameScript.PlaySound(m_GoodToyMissSound, Camera.main.transform.position, 1f, 1f);
            }else if(item.itemType == ItemType.Bonus){
                m_GameScript.PlaySound(m_BonusMissSound, Camera.main.transform.position, 1f, 1f);
            }else{
                m_GameScript.PlaySound(m_BadToyMissSound, Camera.main.transform.position,1f,1f);
            }

            if(numGoodToyMissed >= numGoodToysMissesGameOver){
                  gameOver = true;
            }
          }
       }

     }

    //remove item from the list
    for (int i = _itemList.Count - 1; i >= 0; i--)
    {      
       NNItem item = (NNItem)_itemList[i].GetComponent("NNItem");
       if (item.deleted || gameOver)
       {
         Destroy(_itemList[i]);
         _itemList.RemoveAt(i);
         // Unreleased items have no instance, so only released ones have a parent to destroy.
         if(item.spawned)
        	Destroy(item.obj.transform.parent.gameObject);
       }
    }

    // The round ends when the last item is removed or a game-over limit is hit.
    if (_itemList.Count == 0 || gameOver)
    {
       LevelEnded();               
    }

    }

    public void DestroyItem(GameObject go)
    {
      // Returns if Start has not created the list yet. go is expected to be a model whose parent
      // is the holder stored in the list.
      if (_itemList == null) {
      	return;
      }
      	_itemList.Remove(go.transform.parent.gameObject);
		Destroy(go.transform.parent.gameObject);
	}
    


     
	void Update()
	{
		// The manager object and its GameScript are looked up lazily; OnGUI uses gs to draw the
		// HUD icons.
		if (manager == null) {
			manager = GameObject.FindGameObjectWithTag ("manager");
		}
		
		if (gs == null) {
			gs = (GameScript)manager.GetComponent (typeof(GameScript));
		}
		
        updateSpawnItem();
        updateMovementItem();
        updatePipeCoolDown();

        // Counts the round-start popup down and stops it at 0.
        if (m_StartRoundDuration > 0)
        {
            m_StartRoundDuration = Mathf.Max(m_StartRoundDuration - Time.deltaTime, 0.0f);
        }
	}

    private void ShowDifficultyScreen()
    {
		IntroHowToPlayMenuActive = false;
        IntroShowingDifficulty = true;

        MinigameDifficulty difficultySetup = new MinigameDifficulty();
        
        difficultySetup.GameName = L("NN_Game_Name");
        difficultySetup.CallbackObjectName = this.gameObject.name;

        // Entries are ordered easy, medium, hard; Callback_StoreItemChosen maps index 0, 1 and
        // anything else to those three in the same order.
        difficultySetup.difficulties = new DifficultyItem[3];

        difficultySetup.difficulties[0] = new DifficultyItem();
        difficultySetup.difficulties[0].Name = L("Minigame_Difficulty_Easy");
        difficultySetup.difficulties[0].Desc = L("NN_Difficulty_Easy_Desc");

        difficultySetup.difficulties[1] = new DifficultyItem();
        difficultySetup.difficulties[1].Name = L("Minigame_Difficulty_Medium");
        difficultySetup.difficulties[1].Desc = L("NN_Difficulty_Medium_Desc");

        difficultySetup.difficulties[2] = new DifficultyItem();
        difficultySetup.difficulties[2].Name = L("Minigame_Difficulty_Hard");
        difficultySetup.difficulties[2].Desc = L("NN_Difficulty_Hard_Desc");

        GameObject go = (GameObject)Instantiate(m_StoreMenuPrefab);
        go.SendMessage("Setup", difficultySetup);
    }

    
    private void GoBack()
    {
    	m_GameScript.loadLevel = 1;
			m_GameScript.changeState (GameScript.gameStates.loadLevel);
    }

    private void Callback_StoreItemChosen(int idx)
    {
        IntroModeActive = false;
        m_StartRoundDuration = 2.0f;
        // Difficulty must be set before ApplyDifficultyTweaks and StartDropWave, which both index
        // tweak arrays by it.
        m_CurrentDifficulty = (idx == 0) ? MiniGameShared.Difficulty.Easy : ((idx==1) ? MiniGameShared.Difficulty.Medium : MiniGameShared.Difficulty.Hard);
        ApplyDifficultyTweaks();
        numGoodToyInTheBag = 0;
        numBadToyInTheBag = 0;
        numBonusInTheBag = 0;

		GameObject bag = GameObject.Find ("toysack");
		// The bag is recentred at x 0 before the new wave is planned.
		bag.transform.position = new Vector3(0, bag.transform.position.y, bag.transform.position.z);
        StartDropWave();
    }
    private void Callback_Store_BackPressed()
    {		
		// Returns to the splash screen rather than the how-to-play screen.
		IntroModeActive = true;
		IntroShowingDifficulty = false;
    }
    

    private string L(string identifier)
    {
        return GameUtil.GetString(identifier);
    }

    void OnGUI()
    {
        GUI.skin = m_GUISkin;

        // The positions prefab is set on every GUI pass before any DrawControl call.
        GameUtil.SetControlPrefab(m_GUIPositionsPrefab);

        if (IntroModeActive)
        {
			// The intro shows the how-to-play screen first, then the splash screen while the
			// difficulty menu is not up.
			if (IntroHowToPlayMenuActive) {
				MiniGameShared.DrawHowToPlayScreen(HowToPlayScreen, m_Prefix, HowToPlayPositionsPrefab, this, IsPractice);
	    	} else {
	    		if (!IntroShowingDifficulty) {
					GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), m_SplashScreen);
					MiniGameShared.DrawIntroScreen(GameScript.minigames.NaughtyOrNice, m_GameLockedMinutes, this.gameObject, m_Prefix);
	    		}
	    	}
        }
        else
        {
            if(m_NextRoundDelay > 0)
            {
                GameUtil.DrawControl(Controls.Popup_Text, string.Empty);
            }

            if(m_StartRoundDuration > 0)
            {
                GameUtil.DrawControl(Controls.Popup_Text, L("NN_Round_Start"));
            }
	        
            if(!gameOver)
            {
	            // HUD rows: one icon per missed good toy at y 5 and one per caught bad toy at y
	            // 45. Spacing is icon width × 1.1 × 0.8, so a 64-pixel icon steps 56 pixels after
	            // truncation.
	            float scale = 0.8f;
	            float offset = tweak_GoodToyMissIcon.width * 1.1f * scale; 
	            int intOffset = (int)offset; 
	            int left = 5;
	            for(int i=0;i < numGoodToyMissed;i++)
	            {
	            	gs.quickBut(tweak_GoodToyMissIcon,left,5,scale,scale,false,false);
	            	left+=intOffset;
	            } 
	            left = 5;  
	            for(int i=0;i<numBadToyInTheBag;i++)
	            {
	            	gs.quickBut(tweak_BadToyCoughtIcon,left,45,scale,scale,false,false);
	            	left+=intOffset;
	            }
        	}
        }
    }

    public void LevelEnded()
    {
        m_minigameID = "4118ae06-cc0f-4dce-8ce4-7c3e212f63d1";
        m_gameType = GameScript.minigames.NaughtyOrNice;
        // The score is set before Check_Victory, and the m_reward values are read after it when
        // building the results menu.
        m_score = GetScore();
        m_GameName = "Naughty Or Nice";

        this.Check_Victory();

        GameObject go = (GameObject)Instantiate(m_ResultsMenuPrefab);
        // The results menu receives its values by position, so this order must match what its
        // Setup reads.
        go.SendMessage("Setup", new object[] {
            m_minigameID,
            m_score,
            m_reward.Difficulty,
            m_reward.Rating,
            m_reward.Bells,
            m_reward.Exp,
            IsPractice,
            m_ResultsBackgroundImage,
            null,
            true
        });
    }

    public int GetScore()
    {
        int negativeScore = numGoodToyMissed;
        int highAccScore = numBadToyInTheBag;
        // Fraction of this difficulty's planned bonuses that were caught: easy plans 2, so 1
        // caught gives 0.5.
        float extraScore = ((float)numBonusInTheBag / (float)tweak_numberBonusRewards[(int)m_CurrentDifficulty]);

        int score;
        // Example: 1 missed good toy and 2 caught bad toys give a worst of 2; with a fraction of
        // 0.5, which is not above 0.5, the rating is 3.
        int maxnegativeScore = Mathf.Max (negativeScore, highAccScore);
        // The rating uses the worse of missed good toys and caught bad toys: 3 or more, 2 and 1
        // are graded, and none is gold.
        if (maxnegativeScore >= 3) {
            if (extraScore == 1) {
                // Bronze
                score = 3;
            } else if (extraScore > 0.25f) {
                // Poor
                score = 2;
            } else {
                // fail
                score = 1;
            }
        } else if (maxnegativeScore == 2) {
	      	if (extraScore > 0.5) {
		  		// Silver
		  		score = 4;
	      	} else {
		  		// Bronze
		  		score = 3;
	      	}
        } else if (maxnegativeScore == 1) {
	      if (extraScore == 1) {
		  		// Gold
		  		score = 5;
	      	} else if (extraScore > 0.5) {
		  		// Silver
		  		score = 4;
           	} else {
		  		// Bronze
		  		score = 3;
	      	}
        } else {
	      // gold
	      score = 5;
        }
        return score;
    }

    public void updatePipeCoolDown() {
	  	for (int i = 0; i < tweak_numFunnels[(int)m_CurrentDifficulty]; i++) {
	    	// Clamped at 0 so the readiness checks, which test for 0 or below, stay true until a
	    	// dropper is used again.
	    	pipeCoolDownTimer [i] = Mathf.Max (pipeCoolDownTimer [i] - Time.deltaTime, 0);  
	  	}
		pipeGlobalCoolDownTimer = Mathf.Max (pipeGlobalCoolDownTimer - Time.deltaTime, 0);
    }

}
