/*
 * A Unity component for one building placed on the village grid. Each frame it runs a state
 * machine covering construction by a hired elf, workshop toy cycles with create and collect
 * timers, timed "tappable" interactions, and a mini-game availability icon. ONsetup, called from
 * Start, links it to the scene's VillageScript and that script's GameScript, whose m_SaveData
 * holds the shared player progress. The public entry points OnPlaceBuilding, OnMoveBuilding,
 * OnBuildToy and Tapped put the building into a state, and Update advances timers and hires idle
 * elves through the village. ChangeState applies each state's entry side effects, such as floating
 * icons and the workshop flag.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
#pragma warning disable 0219, 0162
public class GridMapObject : MonoBehaviour
{
    /// <summary>
    /// Achievement key passed to GPGController every time workShopActive is set to true.
    /// </summary>
    const string ACH_BUSINESS_BOY_ID = "ACHIEVEMENT_ID_PLACEHOLDER";
    /// <summary>
    /// Grid footprint in cells along with length; OnPlaceBuilding copies both to the construction
    /// placeholder and uses them to scale it.
    /// </summary>
    public int width = 1;
    public int length = 1;
    public Transform Tappable_Object;	//optional placeholder to mark where tappables should be positioned/scaled/rotated
    public GameObject turnMeOnObj;
    /// <summary>
    /// Bit index into m_SaveData.m_unlock, tested as (1 &lt;&lt; lockArea); for example lockArea 3
    /// tests mask 8. Any nonzero value makes ONsetup destroy the object, unless lockAreaFloodFill
    /// is set, in which case the first Update handles it.
    /// </summary>
    public int lockArea = 0;
    public bool lockAreaFloodFill = false;
    public int bridgeLock = 0;               //area number created when magic bridge built (this item becomes instant)
    public int ignoreLock = 0;               //don't create world copy of this object if area unlocked
    public bool pivotTopLeft = false;
    public bool roadpath = false;            //use when building is a path, now uses magic carpet movement over it
    public bool groundLayer = true;             // the MAP dictates this now
    public bool walkable = true;              // is this tile walkable?
    public Color matColor = Color.white;
    /// <summary>
    /// Rolled in ONsetup from 0x8000 up to but not including 0x10000, then handed to NPCs as
    /// targetIgnoreBID and copied to the construction placeholder.
    /// </summary>
    [HideInInspector] public int myID = -1;
    [HideInInspector] public bool finishNow = false;    //special case to complete a buildings timer and instantly pop it up
    public int menu_id = -1;           //what id number in the menu to activate after the build completes.
    public bool workShop = false;
    [HideInInspector]
    private bool _workShopActive = false;
    public int miniGame_level = -1;    //1 - shipyard, 2 - taffy, 3 - silver

	/// <summary>
	/// Countdown in seconds for the tappable state. While it is positive, a tap opens the status
	/// menu; at zero the shake starts; it keeps falling until it reaches tappableFailure.
	/// </summary>
	public float tappableTime;
	public float tappableFailure;	// extra time to hold the duration of time before you have failed the tappable.
	/// <summary>
	/// Index into tappableRankPrefabs. CreateTappableObject spawns the prefab at rank + 1, and
	/// rank-ups in Tapped keep it at or below Length - 2.
	/// </summary>
	public int tappableRank;
	public int tappableExp;
	/// <summary>
	/// Experience threshold for the current rank, read from the exp table by CreateTappableObject;
	/// Tapped ranks up only when tappableExp strictly exceeds it.
	/// </summary>
	public int tappableExpNext;
	public GameObject[] tappableRankPrefabs;

    /// <summary>
    /// Seconds of construction. A positive value makes OnPlaceBuilding start a build; it is set
    /// back to 0 when the build finishes, so later moves treat the building as complete.
    /// </summary>
    public float constructTime = 0;

    [HideInInspector]
    public float constructTimeTotal = 0;

    public int height = 0;
    /// <summary>
    /// Number of elves spawned once by setupNPCs. ONsetup turns a value of 1 into 3, with no build
    /// time, when the player has no elves yet.
    /// </summary>
    public int elves_awarded = -1;
    /// <summary>
    /// Key used for every GenericEditor lookup under Group_Items, and matched against fixed IDs in
    /// TapShake and setupNPCs.
    /// </summary>
    public string toolBuildingID = "-1";
    public int cost = 0;
    // workshop active
    public bool workShopActive
    {
        get { return _workShopActive; }
        set
        {
            _workShopActive = value;
            if (_workShopActive && !GPGController.i().IsAchievementComplete(ACH_BUSINESS_BOY_ID))
            {
                GPGController.i().AddAchievementProgress(ACH_BUSINESS_BOY_ID, 100.0f);
            }
        }
    }
    public string toyToolID = "";
    [HideInInspector]
    public int toyID = -1;
    [HideInInspector]
    public float timePassed = 0;
    [HideInInspector]
    public bool toyStolen = false;	//running out of time distraction
    /// <summary>
    /// timerCreate counts down only in toy_worker_creating and timerCollect only in toy_completed;
    /// OnBuildToy sets both, with timerCollect at least 300 seconds.
    /// </summary>
    public float timerCreateTotal = 0;
    public float timerCreate = 0;
    public float timerCollect = 0;
    /// <summary>
    /// The elf hired for the current build or toy. It is set when an unemployed elf is found and
    /// cleared when that elf is released.
    /// </summary>
    private GameObject _constructElf = null;
    public GameObject constructElf
    {
        get { return _constructElf; }
        set { _constructElf = value; }
    }
    [HideInInspector]
    public GameObject floater;
    [HideInInspector]
    public GameObject myNPC;
    [HideInInspector]
    public villageNPC myNPCscr;
    [HideInInspector]
    public int awardBells = 0;
    [HideInInspector]
    public int awardXP = 0;
    [HideInInspector]
    public int orientation = 0;
    [HideInInspector]
    public bool grantedElf = false;
    /// <summary>
    /// Set only at the end of a complete ONsetup, so it blocks repeat setup only after a full run.
    /// </summary>
    private bool setup = false;
    VillageScript village;
    [HideInInspector]
    public float timerConstruct = 0;
    /// <summary>
    /// Placeholder instance shown during construction; it is destroyed when construction completes.
    /// </summary>
    private GameObject constructObj;
    public enum buildingState
    {
        undefined,
        normal,
        waiting_for_builder,
        approaching_builder,
        under_construction,
        construction_completed,
        toy_waiting_for_worker,
        toy_worker_approaching,
        toy_worker_creating,
        toy_completed,
        toy_stolen,
        setWalkOk,
		tappable,
    }
    public buildingState state;
    public StoreItem BuildingStoreInfo;
    [HideInInspector]
    public GameScript gs;
    [HideInInspector]
    public bool Moved = false;      //1 or more changes to building since last save()?
    [HideInInspector]
    public bool Rotated = false;

    [HideInInspector]
    public Vector3 StartPosition = Vector3.zero;
    [HideInInspector]
    public float StartRotation = 0.0f;

    /// <summary>
    /// Forces an elf search on the next Update instead of waiting for the 64-frame poll.
    /// </summary>
    bool checkNow = false;
    /// <summary>
    /// Delay after construction completes before the finished building is revealed; ChangeState
    /// resets it to 0.5 each time construction completes.
    /// </summary>
    float timerWait = 0.5f;      //allow kinect to walk into place!
    /// <summary>
    /// Throttles checkMiniIcon to one full check per second.
    /// </summary>
    float checkMiniIconTimer = 0.0f;
    // persistent GUID
    public string GUID;

    /// <summary>
    /// Keeps the TapShake coroutine running while true; Tapped and CreateTappableObject clear it,
    /// which ends the coroutine on its next frame.
    /// </summary>
    public bool TAP_SHAKE;

    /// <summary>
    /// gs is assigned inside ONsetup, so it must run before checkSmallTex.
    /// </summary>
    void Start()
    {
        ONsetup(true);
        gs.checkSmallTex(gameObject);
    }
    /// <summary>
    /// Links the building to the village, applies the first-elf bonus, and settles the initial
    /// state. Every return before the last line leaves setup false, so a later call runs the whole
    /// method again and rolls a new myID and GUID.
    /// </summary>
    public void ONsetup(bool isStartCall)
    {
        if (setup) return;

        myID = UnityEngine.Random.Range(0x8000, 0x10000);
        GUID = System.Guid.NewGuid().ToString();
        constructTimeTotal = constructTime;
        GameObject villageObj = GameObject.Find("VillageScript");
        if (villageObj == null)
        {
            Debug.Log("ERROR, couldnt find VillageScript object");
            return;
        }
        village = villageObj.GetComponent(typeof(VillageScript)) as VillageScript;
        if (village == null)
        {
            Debug.Log("ERROR, couldnt find VillageScript.cs");
            return;
        }
        gs = village.gs;
        // First building while the player owns no elves: it grants three elves and is built
        // instantly.
        if (elves_awarded == 1)
        {
            if (village.gs.m_SaveData.m_elfNumber == 0)
            {
                elves_awarded = 3;
                constructTime = 0;
            }
        }
        if (turnMeOnObj != null)
        {
            turnMeOnObj.SetActive(false);
        }
        // Passes through undefined, which has no side effects, so the state has a defined value
        // before the normal check below.
        ChangeState(buildingState.undefined);
        // Instant items created before the map has loaded go straight to normal. If their
        // lock-area bit is still clear in m_unlock, the object is passed to GridMap_setClearObj
        // first; for example, lockArea 2 with m_unlock 0 gives (0 & 4) == 0.
        if (constructTime <= 0.0f && !village.MapLoaded)
        {
            if (!lockAreaFloodFill && lockArea > 0)
            {
                if ((gs.m_SaveData.m_unlock & (1 << lockArea)) == 0)
                {
                    village.GridMap_setClearObj(gameObject, true);
                }
            }
            ChangeState(buildingState.normal);
        }
        // Objects in any lock area are removed here. Flood-fill ones are kept, without setup being
        // set, so the first Update can flood the lock from their position.
        if (lockArea != 0)
        {
            if (lockAreaFloodFill)
            {
                return;
            }
            Destroy(gameObject);
            return;
        }
        setup = true;
    }
    /// <summary>
    /// True only for the three construction states before the timer ends; construction_completed is
    /// excluded.
    /// </summary>
    public bool underConstruction()
    {
        if (state == buildingState.waiting_for_builder || state == buildingState.approaching_builder || state == buildingState.under_construction)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// True for the three toy states before the toy is finished; toy_completed and toy_stolen are
    /// excluded.
    /// </summary>
    public bool buildingToy()
    {
        if (state == buildingState.toy_waiting_for_worker || state == buildingState.toy_worker_approaching || state == buildingState.toy_worker_creating)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Runs the entry effects for newState and assigns state only at the end, so the effects still
    /// see the previous state. States without a case, such as undefined or tappable, change only
    /// the stored value.
    /// </summary>
    public void ChangeState(buildingState newState)
    {
        switch (newState)
        {
            // Every entry into normal clears the workshop flag, removes the icon and calls
            // IncreaseQuestProgress with village.placing_info, including entries from ONsetup,
            // setWalkOk and completed construction.
            case buildingState.normal:
                workShopActive = false;
                if (floater != null)
                {
                    Destroy(floater);
                }
                village.IncreaseQuestProgress(village.placing_info);
                break;
            case buildingState.toy_worker_creating:
                toyStolen = false;
                workShopActive = true;
                if (turnMeOnObj != null)
                {
                    turnMeOnObj.SetActive(true);
                }
                break;
            case buildingState.waiting_for_builder:
                checkNow = true;
                break;
            case buildingState.toy_waiting_for_worker:
                if (turnMeOnObj != null)
                {
                    turnMeOnObj.SetActive(true);
                }
                checkNow = true;
                toyStolen = false;
                workShopActive = true;
                break;
            // Replaces any icon with the toy-ready icon, clears timePassed, and asks the village
            // to show tutorial screens after 0.01 seconds.
            case buildingState.toy_completed:
                workShopActive = true;
                if (turnMeOnObj != null)
                {
                    turnMeOnObj.SetActive(false);
                }
                if (floater != null)
                {
                    Destroy(floater);
                }
                floater = village.createFloatIcon(false, this.gameObject, transform.position, village.icon_toy_here, 0.5f, null, 0, 3000);
                timePassed = 0.0f;
                village.Invoke("ShowTutorialScreens", 0.01f);	//shows workshop instruction if not played
                break;
            case buildingState.toy_stolen:
                // The steal sound plays only when village.waking is zero or below.
                if (village.waking <= 0)
                {
                    gs.PlaySound(village.sfx_grumpkin, transform.position, 1.0f, 1.0f, false, null, 5);
                }
                workShopActive = true;
                toyStolen = true;
                if (floater != null)
                {
                    Destroy(floater);
                }
                floater = village.createFloatIcon(false, this.gameObject, transform.position, village.icon_grumpkin_steal, 0.5f, null, 0, 3000);
                timePassed = 0.0f;
                break;
            case buildingState.construction_completed:
                timerWait = 0.5f;   //allow kinect to walk into place!
                timePassed = 0.0f;
                break;
            default:
                break;
        }
        state = newState;
    }

    /// <summary>
    /// A tap from the map acts only in the tappable state. While the timer is still positive it
    /// opens the right-hand status menu and stops there. Otherwise, and always when called from the
    /// menu, it rolls a new timer from the item's level band and, if gainXP is set, grants rewards
    /// and may raise the rank. TAP_SHAKE is cleared only when the method reaches its end.
    /// </summary>
    public void Tapped(bool from_menu, bool gainXP)
    {
        if (!from_menu)
        {
            Debug.Log ("tapped" + toolBuildingID + " and " + tappableTime.ToString());
			
			if (state != buildingState.tappable)
            {
                return;
            }
            else if (tappableTime > 0f)
            {
                village.changeVillageState (VillageScript.villageStates.menuRight);
                village.menuRt.buildScr = this;
                village.menuRt.changeMenuStateExternal2 (menuRight.menuState.tappableStatusMenu);
                return;
            }	
        }
        
        // An item without a Tappable ID skips the reroll and the rewards, but still clears
        // TAP_SHAKE.
        string tappableID = GenericEditor.GetItemProperty ("Group_Items:UniqueID:" + toolBuildingID, "Tappable ID");
        if (!String.IsNullOrEmpty (tappableID)) {
            Debug.Log ("tappable_id: " + tappableID);
            int curLevel = gs.m_SaveData.m_Level;
            string levelRange;
            // Level bands: 25 gives "21-30", 10 gives "1-10", and anything above 30, including
            // levels above 40, gives "31-40".
            if (curLevel > 30)
            {
                levelRange = "31-40";
            }
            else if (curLevel > 20)
            {
                levelRange = "21-30";
            }
            else if (curLevel > 10)
            {
                levelRange = "11-20";
            }
            else
            {
                levelRange = "1-10";
            }
            string minTime = GenericEditor.GetItemProperty ("Group_TappableInfo:UniqueID:" + tappableID, "Min Tappable Time " + levelRange); 
            string maxTime = GenericEditor.GetItemProperty ("Group_TappableInfo:UniqueID:" + tappableID, "Max Tappable Time " + levelRange);
            if (!String.IsNullOrEmpty (minTime) && !String.IsNullOrEmpty (maxTime)) {
                Debug.Log ("min: " + minTime);
                Debug.Log ("max: " + maxTime);
                TimeSpan p_min;
                bool r = TimeSpan.TryParse (minTime, out p_min);
                // A value that fails to parse returns before the rewards and before TAP_SHAKE is
                // cleared.
                if (!r) {
                    return;		//improper format of data read.
                }
                TimeSpan p_max;
                r = TimeSpan.TryParse (maxTime, out p_max);
                if (!r) {
                    return;		//improper format of data read.
                }

                Debug.Log ("successful parse of time");
                // TimeSpan strings such as "00:01:00" and "00:02:00" give a time between 60 and
                // 120 seconds.
                tappableTime = UnityEngine.Random.Range ((float)p_min.TotalSeconds, (float)p_max.TotalSeconds);
                // Mirroring the timer makes the after-shake window as long as the wait; a roll of
                // 90 counts from 90 to 0 and then on to -90.
                this.tappableFailure = -tappableTime;
                
            }
            
            // A missing or unparsable reward leaves TryParse at 0, so nothing is granted and no
            // icon is shown for it.
            if (gainXP)
            {
                //then award XP and bells to the user here -- 

                string exp = GenericEditor.GetItemProperty ("Group_TappableInfo:UniqueID:" + tappableID, "Reward Exp " + levelRange);
                int expVal = 0;
                Int32.TryParse(exp, out expVal);
                gs.grantXP(expVal );
                this.tappableExp += expVal;
                
                string bells = GenericEditor.GetItemProperty ("Group_TappableInfo:UniqueID:" + tappableID, "Reward Bells " + levelRange);
                int bellsVal = 0;
                Int32.TryParse(bells, out bellsVal);
                gs.m_SaveData.m_bells += bellsVal;
                if (bellsVal > 0)
                {
                    village.createFloatIcon(true, null, this.transform.position, village.menuRt.iconBell, 1.0f, "+ " + bells, 0, 5);
                }
                if (expVal > 0)
                {
					village.createFloatIcon ( true,  null, this.transform.position, null, 1.0f, "XP + " + exp, 0.75f, 5);
                }
                village.Start_Flashing((expVal > 0), (bellsVal > 0));
                // Rank-ups happen only once a rank above zero has been set, as OnPlaceBuilding
                // does for multi-prefab items. With 4 prefabs, rank 1 becomes 2 and spawns prefab
                // 3; a step to 3 is set back to 2 with no new object. Extra experience is
                // discarded.
                if (this.tappableRank > 0 && this.tappableExp > this.tappableExpNext)
                {
                    this.tappableRank++;
                    if (tappableRank < tappableRankPrefabs.Length - 1)
                        this.CreateTappableObject ();
                    else
                        this.tappableRank = tappableRankPrefabs.Length - 2;

                    this.tappableExp = 0;
                }
            }
        }
        TAP_SHAKE = false;
    }


    /// <summary>
    /// Configures a newly placed tappable: it rolls tappableTime for the player's level band,
    /// spawns the rank object and enters the tappable state. It returns true only when the lookup,
    /// both parses and a non-empty prefab array all succeed. Unlike Tapped, it leaves
    /// tappableFailure unchanged.
    /// </summary>
    public bool SetTappable()
    {
        string tappableID = GenericEditor.GetItemProperty ("Group_Items:UniqueID:" + toolBuildingID, "Tappable ID");
        {
            if (!String.IsNullOrEmpty (tappableID))
            {
                int curLevel = gs.m_SaveData.m_Level;
                string levelRange;
                if (curLevel > 30)
                {
                    levelRange = "31-40";
                }
                else if (curLevel > 20)
                {
                    levelRange = "21-30";
                }
                else if (curLevel > 10)
                {
                    levelRange = "11-20";
                }
                else
                {
                    levelRange = "1-10";
                }
                string minTime = GenericEditor.GetItemProperty ("Group_TappableInfo:UniqueID:"
                                                             + tappableID, "Min Tappable Time " + levelRange); 
                string maxTime = GenericEditor.GetItemProperty ("Group_TappableInfo:UniqueID:" 
                                                             + tappableID, "Max Tappable Time " + levelRange);
                if (!String.IsNullOrEmpty (minTime) && !String.IsNullOrEmpty (maxTime))
                {
                    TimeSpan p_min;
                    bool r = TimeSpan.TryParse (minTime, out p_min);
                    if (r)
                    {
                        TimeSpan p_max;
                        r = TimeSpan.TryParse (maxTime, out p_max);
                        if (r)
                        {
                            Debug.Log ("successful parse of time");
                            tappableTime = UnityEngine.Random.Range ((float)p_min.TotalSeconds, (float)p_max.TotalSeconds);

                            //this will create a tappable at the earliest interputable stage it can.. so we can test dolls..
                            if (this.tappableRankPrefabs.Length > 0)
                            {
                                CreateTappableObject ();
                                ChangeState (buildingState.tappable);   //sets stats and spins kinect around..
                                return true;
                            }
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Swaps the rank object. It destroys the current Tappable_Object, spawns prefab rank + 1, or
    /// the last prefab if that index is out of range, and places it at the building's local origin.
    /// For example, rank 0 gives prefab 1, and with 2 prefabs rank 1 also gives prefab 1. It then
    /// loads the experience needed for the current rank, which TryParse sets to 0 when the value is
    /// missing.
    /// </summary>
    public void CreateTappableObject()
    {
        this.TAP_SHAKE = false;
        Destroy (this.Tappable_Object.gameObject);
        if (this.tappableRank < this.tappableRankPrefabs.Length - 1)
            this.Tappable_Object = ((GameObject)Instantiate(tappableRankPrefabs[this.tappableRank + 1])).transform;
        else
            this.Tappable_Object = ((GameObject)Instantiate(tappableRankPrefabs[tappableRankPrefabs.Length - 1])).transform;
        this.Tappable_Object.parent = this.transform;
        this.Tappable_Object.localPosition = Vector3.zero;
        this.Tappable_Object.localRotation = Quaternion.identity;
        string expRequired = GenericEditor.GetItemProperty ("Group_GrandTreeExpTable:Level:" + this.tappableRank, "Experience Required for Next Level");
        Int32.TryParse(expRequired, out this.tappableExpNext);
    }

    public IEnumerator TapShake()		// Shake back and forth until tapped to mark it as tappable.
    {
        // Chooses which icon_tappable entry to show; two fixed toolBuildingIDs select indices 1
        // and 2, and every other ID uses 0.
        int float_index = 0;
        switch (toolBuildingID)
        {
            case "0d01a3b7-ab48-46bf-8d56-b46559b9957d":
                float_index = 1;
                break;
            case "b":
                float_index = 2;
                break;
        }
        floater = village.createFloatIcon(false, this.gameObject, transform.position, village.icon_tappable[float_index], 0.5f, null, 0, 3000);
        // Multi-prefab items stay still and only wait for the tap.
        if (this.tappableRankPrefabs.Length > 1)    //sweep it away then instantiate a new one..
        {
            while (TAP_SHAKE) 	// wait till it's hit..	
            {
                yield return null;
            }
        }
        else
        {
            // Single-prefab items rock on X by 1.5 degrees per frame. Starting at 0, they reach 9
            // after six frames, flip direction, run down to -9, and flip again. The flips can test
            // exact equality because multiples of 1.5 are exact floats.
            float mod = 1.5f;
            float cur_x = 0.0f;
            while (TAP_SHAKE)
            {
                if (cur_x == 9 || cur_x == -9)
                {
                    mod = -mod;
                }
                cur_x += mod;
                this.Tappable_Object.eulerAngles = new Vector3(cur_x, 0, 0);
                yield return null;
            }
            this.Tappable_Object.eulerAngles = new Vector3(0, 0, 0);        //reset it
        }
        // The icon is removed once the tap clears TAP_SHAKE.
        Destroy (floater);
    }

    /// <summary>
    /// Shows the mini-game icon when the game's availability time has passed and the building is
    /// idle. Only levels 2 and up are handled, and the check runs at most once per second.
    /// </summary>
    void checkMiniIcon()
    {
        if (miniGame_level < 2)
            return;

        checkMiniIconTimer -= Time.deltaTime;
        if (checkMiniIconTimer > 0.0f)
        {
            return;
        }
        checkMiniIconTimer = 1.0f;

        bool displayIt = true;
        // Levels outside icon_mini_game return early and leave the current floater untouched.
        if (miniGame_level < village.icon_mini_game.Length)
        {
            DateTime parsedDate;
            int miniGameIndex = gs.getMiniFromLevel(miniGame_level);
            // An unparsable date leaves parsedDate at DateTime.MinValue, so the difference is
            // negative and the icon is shown.
            DateTime.TryParse(gs.m_SaveData.MiniGameAvailable[miniGameIndex], out parsedDate);
            
            TimeSpan dif = parsedDate - DateTime.Now;
            // The icon is hidden while at least one second remains before the game becomes
            // available.
            if (dif.TotalSeconds >= 1.0)
            {
                displayIt = false;
            }
        }
        else
            return;

        // In any state other than normal the icon is hidden, and the branch below removes whatever
        // floater is present, including icons set by ChangeState.
        if (state != buildingState.normal)
        {
            displayIt = false;
        }

        if (displayIt)
        {
            if (floater == null && village.icon_mini_game[miniGame_level] != null)
            {
                floater = village.createFloatIcon(false, this.gameObject, transform.position, village.icon_mini_game[miniGame_level], 0.5f, null, 0, 3000);
            }
        }
        else
        {
            if (floater)
            {
                Destroy(floater);
                floater = null;
            }
        }
    }


    /// <summary>
    /// Sends constructElf to the building's workerPos child, or to the building's own position if
    /// there is none, to make a toy. constructElf must be set before this is called. The elf's next
    /// state is makingToy, and targetIgnoreBID lets its path search ignore this building.
    /// </summary>
    void startWorkerOnToy()
    {
        ChangeState(buildingState.toy_worker_approaching);
        villageNPC npc = constructElf.GetComponent(typeof(villageNPC)) as villageNPC;
        npc.employed = true;
        npc.employerBuilding = gameObject;
        Transform workPos = this.transform.FindChild("workerPos");
        if (workPos == null)
        {
            workPos = this.transform;
        }
        npc.target = npc.finalTarget = workPos.position;
        npc.nextState = villageNPC.MyState.makingToy;
        npc.targetFace = workPos.forward;
        npc.targetIgnoreBID = myID;
        npc.changeMyState(villageNPC.MyState.findPath_to_point);
    }
    void Update()
    {
        // Flood-fill lock objects last a single frame. The first Update floods the lock from their
        // position if the area is still locked, then always destroys them.
        if (lockAreaFloodFill)
        {
            if ((gs.m_SaveData.m_unlock & (1 << lockArea)) == 0)
            {
                village.GridMap_FloodFillLock(gameObject.transform.position, lockArea);
            }
            Destroy(gameObject);
            return;
        }

        // Runs on every frame while village.waking equals 1, not just once.
        if (this.bridgeLock > 0 && village.waking == 1)
        {
            village.GridMap_setClearObj(gameObject, true);
            Debug.Log("unlocking bridge." );
        }

        checkMiniIcon();
        // Toy states jump straight to creating with a zero timer, so the switch below finishes the
        // toy on this same frame. Every other state, including normal, becomes under_construction
        // with a zero timer and then runs the completion path. The state is assigned directly, so
        // ChangeState's entry effects are skipped.
        if (finishNow)
        {	//FINISH DEVELOPER OPTION
            finishNow = false;
            Debug.Log("FINISH EARLY !");
            switch (state)
            {
                case buildingState.toy_waiting_for_worker:
                case buildingState.toy_worker_approaching:
                case buildingState.toy_worker_creating:			// can't instantly finish workshops because they accrue bells while complete
                    state = buildingState.toy_worker_creating;
                    timerCreate = 0.0f;
                    break;
                default:
                    state = buildingState.under_construction;
                    timerConstruct = 0;
                    break;
            }
        }

        switch (state)
        {
            case buildingState.tappable:
                // Example with tappableTime 60: after 60 seconds the shake starts, then the timer
                // keeps falling to -60, where it stops.
                if (this.tappableTime > 0)
                {
                    tappableTime -= Time.deltaTime;
                }
                else
                {
                    if (!TAP_SHAKE) 	// turn it on 1st time round
                    {
						TAP_SHAKE = true;
						StartCoroutine (TapShake ());
                    }
                    else
                    {
                        if (tappableTime > tappableFailure)
                        {
                            tappableTime -= Time.deltaTime;
                        }
                    }
                }
                break;
            case buildingState.setWalkOk:
                village.GridMap_setClearObj(gameObject, true);
                ChangeState(buildingState.normal);
                break;
            case buildingState.toy_waiting_for_worker:
                // A positive timePassed with m_grumpNumber above zero clears timePassed and skips
                // the rest of this frame's Update.
                if (timePassed > 0 && gs.m_SaveData.m_grumpNumber > 0)
                {
                    timePassed = 0;
                    return;
                }
                // A toy with no creation time left needs no worker; it goes straight to completed,
                // or to creating, which finishes on its next frame.
                if (timerCreate <= 0.0f)
                {
                    if (timerCollect <= 0.0f)
                    {
                        ChangeState(buildingState.toy_completed);
                    }
                    else
                    {
                        ChangeState(buildingState.toy_worker_creating);
                    }
                }
                else if ((Time.frameCount & 0x3f) == 0x3f || checkNow)
                {
                    checkNow = false;
                    constructElf = village.getUnemployedElf(true, transform.position);
                    if (constructElf != null)
                    {
                        startWorkerOnToy();
                    }
                }
                break;
            case buildingState.toy_worker_approaching:
                if (timePassed > 0 && gs.m_SaveData.m_grumpNumber > 0)
                {
                    timePassed = 0;
                    return;
                }
                // After timePassed is set, the approaching elf is teleported to its final target
                // and its path is dropped.
                if (timePassed > 0 && constructElf != null)
                {
                    villageNPC npc = constructElf.GetComponent(typeof(villageNPC)) as villageNPC;
                    constructElf.transform.position = npc.finalTarget;
                    npc.target = npc.finalTarget;
                    npc.gotPath = false;
                    timePassed = 0.0f;
                }
                if (timerCreate <= 0.0f)
                {
                    if (timerCollect <= 0.0f)
                    {
                        ChangeState(buildingState.toy_completed);
                    }
                    else
                    {
                        ChangeState(buildingState.toy_worker_creating);
                    }
                }
                break;
            case buildingState.toy_worker_creating:
                timerCreate -= Time.deltaTime;
                if (timerCreate <= 0.0f)
                {
                    Debug.Log("creating Toy complete :" + gameObject.name);
                    timerCreate = 0.0f;
                    gs.m_SaveData.m_toysBuilt++;
                    // The elf is released and walks 3 units back along its flattened facing before
                    // going idle.
                    if (constructElf != null)
                    {
                        village.elfRedundant(constructElf);
                        villageNPC npc = constructElf.GetComponent(typeof(villageNPC)) as villageNPC;
                        Vector3 forward = constructElf.transform.forward;
                        forward.y = 0;
                        forward.Normalize();
                        npc.target = constructElf.transform.position - forward * 3.0f;
                        npc.nextState = villageNPC.MyState.idle;
                        npc.changeMyState(villageNPC.MyState.move_to_point);
                        npc.employerBuilding = null;
                        npc.employed = false;
                        npc.gmo = null;
                        npc.targetIgnoreBID = myID;
                        constructElf = null;
                    }
                    village.gs.PlaySound(village.gs.sfx_menuMove, village.listener.transform.position, 1.0f, 1.0f, false, village.listener, 5);
                    ChangeState(buildingState.toy_completed);
                }
                break;
            case buildingState.toy_completed:
                // Collection window: a make time of 120 gives 300 seconds here, and 600 gives 600,
                // before the toy becomes stolen.
                timerCollect -= Time.deltaTime;
                if (timerCollect <= 0.0f)
                {
                    timerCreate = 0.0f;
                    timerCollect = 0.0f;
                    ChangeState(buildingState.toy_stolen);
                }
                break;
            case buildingState.toy_stolen:
                // Update performs no work in the stolen state.
                break;
            case buildingState.waiting_for_builder:
                // Same 64-frame poll as the toy worker. Here the grump check runs only on polling
                // frames.
                if ((Time.frameCount & 0x3f) == 0x3f || checkNow)
                {
                    if (timePassed > 0 && gs.m_SaveData.m_grumpNumber > 0)
                    {
                        timePassed = 0;
                        return;
                    }
                    checkNow = false;
                    constructElf = village.getUnemployedElf(true, transform.position);
                    if (constructElf != null)
                    {
                        ChangeState(buildingState.approaching_builder);
                        villageNPC npc = constructElf.GetComponent(typeof(villageNPC)) as villageNPC;
                        npc.employed = true;
                        npc.employerBuilding = gameObject;
                        npc.target = npc.finalTarget = transform.position;
                        npc.targetIgnoreBID = myID;
                        npc.nextState = villageNPC.MyState.building;
                        npc.changeMyState(villageNPC.MyState.findPath_to_point);
                    }
                }
                break;
            case buildingState.approaching_builder:
                if (timePassed > 0 && gs.m_SaveData.m_grumpNumber > 0)
                {
                    timePassed = 0;
                    return;
                }
                if (timePassed > 0 && constructElf != null)
                {
                    villageNPC npc = constructElf.GetComponent(typeof(villageNPC)) as villageNPC;
                    Debug.Log(" TIME PASSED, TELEPORTING BUILDER, from " + constructElf.transform.position + " To " + npc.finalTarget);
                    constructElf.transform.position = npc.finalTarget;
                    npc.target = npc.finalTarget;
                    npc.gotPath = false;
                    timePassed = 0.0f;
                }
                break;
            // This countdown starts only once state is under_construction; timerConstruct was set
            // by OnPlaceBuilding.
            case buildingState.under_construction:
                timerConstruct -= Time.deltaTime;
                if (timerConstruct <= 0.0f)
                {
                    ChangeState(buildingState.construction_completed);
                }
                break;
            case buildingState.construction_completed:
                // After the 0.5-second wait the real mesh is shown, the placeholder removed, and
                // the elf released 5 units ahead of its facing. Then residents are set up, the
                // building goes to GridMap_setClearObj, and the state becomes normal.
                timerWait -= Time.deltaTime;
                if (timerWait <= 0.0f)
                {
                    constructTime = 0;
                    gameObject.GetComponent<Renderer>().enabled = true;
                    Destroy(constructObj);
                    if (constructElf != null)
                    {
                        village.elfRedundant(constructElf);
                        villageNPC npc = constructElf.GetComponent(typeof(villageNPC)) as villageNPC;
                        if (npc == null)
                        {
                            Debug.Log("Error, missing VillageNPC script on NPC prefab");
                        }
                        else
                        {
                            Vector3 forward = constructElf.transform.forward;
                            forward.y = 0;
                            forward.Normalize();
                            npc.target = constructElf.transform.position + forward * 5.0f;
                            npc.nextState = villageNPC.MyState.idle;
                            npc.changeMyState(villageNPC.MyState.move_to_point);
                            npc.employerBuilding = null;
                            npc.employed = false;
                            npc.gmo = null;
                        }
                        constructElf = null;
                    }
                    setupNPCs();
                    village.GridMap_setClearObj(gameObject, true);
                    ChangeState(buildingState.normal);
                }
                break;
            case buildingState.normal:
            default:
                break;
        }
    }

    /// <summary>
    /// Spawns the building's NPCs. Award elves are spawned once, guarded by grantedElf, and the
    /// save's elf count rises only for spawns that succeed. It can be called repeatedly, for
    /// example from OnMoveBuilding, without spawning the award elves again.
    /// </summary>
    public void setupNPCs()
    {
        if (elves_awarded > 0 && !grantedElf)
        {
            grantedElf = true;
            for (int ii = 0; ii < elves_awarded; ii++)
            {
                if (village.npcSpawn(gameObject, Resources.Load("Characters/elf-normal") as GameObject))
                {
                    village.gs.m_SaveData.m_elfNumber++;
                    village.elfNumFree++;
                }
            }
        }
        bool ok = true;
        // For one fixed toolBuildingID, the resident is allowed only once a fixed quest is Started
        // or later, and a quest-giver is spawned as a child if the building has no villageNPC
        // child yet.
        if (toolBuildingID == "37b7b775-03d7-4fbe-9128-53f13e78b749")
        {
            QuestStatus.status curQ = gs.GetQuestStatus("9c18738c-c205-487b-94f4-260330f92aa1");
            ok = (curQ >= QuestStatus.status.Started);
            if (!this.GetComponentInChildren<villageNPC>())
            {
                GameObject npc = village.npcSpawn(gameObject, Resources.Load("Characters/knuknu questgiver") as GameObject);
                npc.transform.parent = this.transform;
                villageNPC vnpc = npc.GetComponent<villageNPC>();
                vnpc.parentBuilding = gameObject;
            }
        }
        string character = GenericEditor.GetItemProperty("Group_Items:UniqueID:" + toolBuildingID, "Character");
        // "None" is matched case-insensitively and means no resident. A resident is spawned only
        // while the building has none, so repeated calls do not duplicate it.
        if (!String.IsNullOrEmpty(character) && String.Compare(character, "None", true) != 0
                                               && ok && !myNPCscr)
        {
            GameObject npc = village.npcSpawn(gameObject, Resources.Load("Characters/" + character) as GameObject);
            myNPC = npc;
            myNPCscr = myNPC.GetComponent(typeof(villageNPC)) as villageNPC;
            myNPCscr.parentBuilding = gameObject;
        }
    }

    /// <summary>
    /// Starts a toy order. Both timers get makeToyTime, and collect is raised to at least 300
    /// seconds: 90 gives create 90 and collect 300. Orders with no time or a negative item are
    /// rejected and the state is not changed.
    /// </summary>
    public void OnBuildToy(int item, float makeToyTime, int bells, int xp, string toolID)
    {
        if (makeToyTime > 0 && item >= 0)
        {
            timerCreate = timerCreateTotal = makeToyTime;
            timerCollect = timerCreate;
            if (timerCollect < 5 * 60)
            {
                timerCollect = 5 * 60;
            }
            toyID = item;
            awardBells = bells;
            awardXP = xp;
            toyToolID = toolID;
            ChangeState(buildingState.toy_waiting_for_worker);
        }
        else
        {
            Debug.LogError("BAD TOY CREATION PARAMS OnBuildToy()");
        }
    }

    //called after placing item on map but before adopting position values
    public void OnMoveBuilding()
    {
        // Complete buildings rerun setupNPCs and flag Moved and Rotated by comparing StartPosition
        // and StartRotation with the placing object; the rotation check uses the y component of
        // its rotation quaternion.
        if (constructTime <= 0.0f)
        {
            this.setupNPCs();
            Rotated = this.StartRotation != village.placing.transform.rotation.y;
            Moved = this.StartPosition != village.placing.transform.position;
        }
        switch (state)
        {
            // A toy in progress sends its elf to the new worker position, or, with no elf, returns
            // to waiting so a new one is hired.
            case buildingState.toy_worker_approaching:
            case buildingState.toy_worker_creating:
                if (constructElf != null)
                {
                    startWorkerOnToy();
                }
                else
                {
                    ChangeState(buildingState.toy_waiting_for_worker);
                }
                break;
            // A build with no elf goes back to waiting so the poll hires one.
            case buildingState.approaching_builder:
            case buildingState.under_construction:
                if (constructElf == null)
                {
                    ChangeState(buildingState.waiting_for_builder);
                }
                break;
            default:
                break;
        }
    }

    //called at end of adopting map position - might be after placing toy/build workshop or reward inventory item
    public void OnPlaceBuilding(bool new_building)
    {
        // Starts a build. It schedules a local notification keyed by GUID after constructTime
        // seconds, truncated to whole seconds (90.7 gives 90). It hides the real mesh and shows a
        // scaled placeholder. The construction prefab must carry a GridMapObject, as its fields
        // are set directly.
        if (constructTime > 0.0f)
        {
            if (!String.IsNullOrEmpty(BuildingStoreInfo.Name))
            {
                PUSH.scheduleLocalNotification(GUID, BuildingStoreInfo.Name + " is complete!", (int)constructTime);
            }
            ChangeState(buildingState.waiting_for_builder);
            timerConstruct = constructTime;
            constructObj = Instantiate(village.constructionPrefab, transform.position, transform.rotation) as GameObject;
            gameObject.GetComponent<Renderer>().enabled = false;
            constructObj.transform.parent = transform;
            // Example with width 3, length 2, height 4: scale x is 2.3, z is 1.3 and y is 3.5;
            // footprints below 1.7 cells are clamped to 1.
            float avg = (width + height) / 2.0f;
            float xx = width;
            float zz = length;
            xx = Mathf.Max(1.0f, xx - 0.7f);
            zz = Mathf.Max(1.0f, zz - 0.7f);
            constructObj.transform.localScale = new Vector3(xx, avg, zz);
            GridMapObject gmo = constructObj.GetComponent(typeof(GridMapObject)) as GridMapObject;
            gmo.width = width;
            gmo.length = length;
            gmo.walkable = true;
            gmo.orientation = orientation;
            gmo.myID = myID;
            gmo.GUID = GUID;
            village.GridMap_setClearObj(constructObj, true);
        }
        else if (new_building && this.SetTappable())
        {
            if (tappableRankPrefabs.Length > 1)
            {
                tappableRank = 1;
            }

        }
        else
        {
            ChangeState(buildingState.normal);
            setupNPCs();
        }
    }

    /// <summary>
    /// Returns the renderer used to tint the object while it is being placed. The construction
    /// placeholder takes priority, then the object's own MeshRenderer, then the first one among its
    /// children. The current colour is stored in matColor when the material has a _Color property,
    /// and null is returned when no renderer is found.
    /// </summary>
    public MeshRenderer getPlacingMesh()
    {
        MeshRenderer meshRenderer = null;
        GameObject obj;
        if (constructObj != null)
        {
            obj = constructObj;
        }
        else
        {
            obj = gameObject;
        }
        meshRenderer = obj.GetComponent(typeof(MeshRenderer)) as MeshRenderer;
        if (meshRenderer == null)
        {
            meshRenderer = obj.GetComponentInChildren(typeof(MeshRenderer)) as MeshRenderer;
            if (meshRenderer == null)
            {
                Debug.Log("warning, placed object as no Mesh component, so cant tint it");
                return null;
            }
        }
        if (meshRenderer.material.HasProperty("_Color"))
        {
            matColor = meshRenderer.material.color;
        }
        return meshRenderer;
    }

}
