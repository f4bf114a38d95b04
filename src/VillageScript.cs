using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

public class VillageScript : MonoBehaviour
{
	//  TWEAKS
	public float tweak_cam_range_min = 5.0f;
	public float tweak_cam_range_default = 9.0f;
	public float tweak_cam_range_max = 10.0f;
	public float tweak_toy_collect_time = 30.0f;

	public DefaultVillage m_DefaultVillage;

	//  DEBUG
	public bool showMeTheMoney;

	public float TWEAKS_END_HERE_TWEAKS_END_HERE;

	public GameObject grumpkin;
	public GameObject presentPrefab;
	public GameObject constructionPrefab;

	public int waking = 3;

	public List<StoreItem> m_StoreItems_Buildings = null;
	public List<StoreItem> m_StoreItems_Decorations = null;
	public List<StoreItem> m_StoreItems_Premium = null;
	public List<StoreItem> m_StoreItems_StarStore = null;
	public List<StoreItem> m_StoreItems_Diffuculty = null;

	//  ART ASSETS
	public GameObject blobShadowPrefab;

	public GameObject snowEffectPrefab;

	public float snowLifeTime = 10.0f;
	public GameObject purple_puff;

	public GameObject collectFX; 

	private float snowyTimer;
	private float snowCount = 0.0f;

	private GameObject snowObj;

	//  SOUNDS
	public AudioClip [] sfx_construct;
	public AudioClip [] sfx_makeToy;
	public AudioClip sfx_buildingPlace;
	public AudioClip sfx_buildingGrab;
	public AudioClip sfx_grumpkin;
	public AudioClip sfx_QuestCompleted;
	public AudioClip sfx_QuestRewarded;
	public AudioClip sfx_QuestLevelup;

	//  HUD
	public GUIStyle toyNameSmall;
	public GUIStyle toyNameLarge;
	public GUIStyle fontHudSmall;
	public GUIStyle fontHudLarge;

	public GameObject [] impactEffectPrefab;

	public Texture icon_bar_full = null;
	public Texture icon_toy_here = null;
	public Texture[] icon_tappable = null;
	public Texture [] icon_mini_game = null;

	//  HUD
	public Texture button_exit = null;
	public Texture button_shop = null;
	public Texture button_shop_on = null;
	public Texture button_accept = null;
	public Texture button_rotate = null;
	public Texture button_cancel = null;
	public Texture button_no_entry = null;
	public Texture button_move = null;
	public Texture button_move_on = null;
	public Texture icon_info_Panel = null;
	public Texture icon_levelBar = null;
	public Texture icon_grumpkin_steal = null;
	public Texture button_play = null;
	public Texture button_play_on = null;

	public GameObject gridPrefab;
	private GameObject gridMesh;

	public Transform StoreMenuPrefab;

	public GameObject m_QuestMenuPrefab;

	public GameObject[] TutorialControls;

	[HideInInspector]
	public int daysTillXmas = 0;

	[HideInInspector]
	public int elfHouses = 0;

	[HideInInspector]
	public int workshops = 0;

	[HideInInspector]
	public int specialBuildings = 0;

	[HideInInspector]
	public int roads = 0;

	[HideInInspector]
	public int decorations = 0;

	private Color Bar_Color = Color.white;

	[HideInInspector]
	public string bracketRank;

	[HideInInspector]
	public int bracketRanki = 0;

	[HideInInspector]
	public Vector3 placingScaleStore = Vector3.zero;

	[HideInInspector]
	public Vector3 placingScale = Vector3.zero;

	[HideInInspector]
	public Vector3 placingOldPos = Vector3.zero;

	[HideInInspector]
	public Quaternion placingOldRot = Quaternion.identity;

	[HideInInspector]
	public int placingOldOrientation;

	[HideInInspector]
	public int placingFingerID = -1;

	[HideInInspector]
	public Vector3 placingPos = Vector3.zero;

	[HideInInspector]
	public GameObject placing = null;

	[HideInInspector]
	public bool placingMoving = false;

	[HideInInspector]
	public MeshRenderer placing_mesh = null;

	[HideInInspector]
	public GridMapObject placing_info = null;

	//  check if we are dragging an object ?	
	[HideInInspector]
	public bool placingDragging = false;

	public enum villageStates
	{
		playing,
		edit_object,
		inventory,
		shop,
		placing_object,
		menuRight,
		levelup,
		exiting,
		storybook,
		LanriTraAD
	}

	public villageStates villageState;
	public villageStates oldVillageState;

	public bool ShowLevelUp;

	//  other camera mode - Focus on NPC
	public GameObject camFocusNPC = null;

	private bool placingIsOK = false;

	private bool DeleteIsOK =  true;

	//  OTHER AUDIO
	[HideInInspector]
	public GameObject soundContainer = null;

	//  ELVES STUFF
	[HideInInspector]
	public int elfNumFree = 0;

	GameObject manager = null;

	[HideInInspector]
	public GameScript gs = null;

	[HideInInspector]
	public menuRight menuRt = null;

	//  camera config stuff
	private Camera cameraMain;

	private Vector3 camLook = new Vector3(-1,-1,-1);
	private Vector3 camLookHome = new Vector3(-1,-1,-1);

	[HideInInspector]
	public GameObject listener = null;

	[HideInInspector]
	public GameObject mapContainer = null;

	[HideInInspector]
	public GameObject characterContainer = null;

	//  check for screen orientation/reso changes	
	private int screenW;
	private int screenH;

	private GameObject musicObj;

	public int m_Store_Last_SelectedTab;
	public float m_Store_Last_Ang;

	//  create 120*120 grid for village world
    public class GridObj
    {
        public bool walkable = true;
        public bool occupied;
        public int uniqueBID = -1;

        public int lockID;
        
        public bool roadPath;

        public int pathID = -1;
        public float costToTarg;
        public float cost;
        public bool deadEnd;
    }

	GridObj [,] GridMap = new GridObj[120,120];
	
	int gridMid = 60; //  origin of grid array
	float mapLim = 34;

	[HideInInspector]
	public GUIStyle textStyle = GUIStyle.none;

	float camSizeHome = 10;
	float pulseScale = 1;

	private float XP_Color = 1;
	private float Bell_Color = 0;

	private float Bell_Mod = -0.1f;
	private float XP_Mod = 0.1f;
	private int Bell_Flashes = 0;
	private int XP_Flashes = 0;

	public GUIStyle Bell_Style_Small;
	public GUIStyle Bell_Style_Large;
	private GUIStyle Bell_Text_Style;

	void Awake ()
    {
        waking = 3;
        ScreenDimensions.getFontSize();
		GridMap_init();

		screenW = Screen.width;
		screenH = Screen.height;
		
		soundContainer = GameObject.Find ("soundContainer");

		manager = GameObject.FindGameObjectWithTag("manager");
		if(manager != null)
		{
			gs = manager.GetComponent(typeof(GameScript)) as GameScript;
			if(gs == null)
				Debug.LogError("ERROR! Couldn't find GameScript on gameManager");
		}
		else
			Debug.Log("WARNING! Couldn't find game manager" );

		
		//START VILLAGE SOUND VERY LOW UNTIL LOADED
		gs.m_SaveData.storeSoundVol = gs.m_SaveData.option_soundVol;
		gs.m_SaveData.option_soundVol = 0.0f;

		gs.village = this;
		
		gs.m_SaveData.m_elfNumber = 0;
		gs.getRemission();

        InvokeRepeating("ReScheduleNotifications", 0.0f, 10.0f);
	}

    void ReScheduleNotifications()
    {
		PUSH.REFRESH(true);
    }
	
	void OnApplicationPause( bool didPause )
	{
		if (didPause)
		{
			GridMap_save(true);
		}else{
			ShowGarraRo();
		}
	}

    IEnumerator Start ()
    {
		screenW = Screen.width;
		screenH = Screen.height;

		camSizeHome = Camera.main.orthographicSize;

		listener = GameObject.Find("listener");
		if(listener == null)
		{
			listener = new GameObject("listener");
			listener.transform.position = gs.m_SaveData.m_camTarg;
		}

		mapContainer = GameObject.Find("GridMapContainer");
		if(mapContainer == null)
			mapContainer = new GameObject("GridMapContainer");

		characterContainer = GameObject.Find("CharacterContainer");
		if(characterContainer == null)
			characterContainer = new GameObject("CharacterContainer");

		if(gridPrefab == null)
		{
			Debug.LogError("ERROR NULL gridPrefab");
			yield break;
		}

		if(gridMesh == null)
		{
			gridMesh = Instantiate(gridPrefab) as GameObject;
			gridMesh.GetComponent<Renderer>().enabled = false;
		}

		cameraMain = Camera.main;
		menuRt = GetComponent(typeof(menuRight)) as menuRight;

		if(menuRt == null)
			Debug.LogError("ERROR! Couldn't find menuRight on village");

		Camera.main.orthographicSize = tweak_cam_range_default;

        textStyle = GUIStyle.none;

        if (GameUtil.m_MobilePhoneBig)
        {
            textStyle = fontHudLarge;
            Bell_Text_Style = Bell_Style_Large;
            originalFontSize = 28;
        }
        else
        {
            textStyle = fontHudSmall;
            Bell_Text_Style = Bell_Style_Small;
            originalFontSize = 14;
        }

        LoadingScreenScript = (Instantiate(Resources.Load("LoadingScreen_Prefab")) as GameObject).GetComponent<LoadingScreen>();
        Debug.Log("VillageScript.Start: About to load: " + gs.m_SaveData.m_mapList.Count + " buildings...");
        yield return StartCoroutine( GridMap_load());
        Debug.Log("VillageScript.Start: Finished loading: " + mapContainer.transform.childCount + " buildings...");
		if (gs.m_SaveData.m_mapList.Count != mapContainer.transform.childCount) {
			Debug.LogError("!!!!BUILDING DISCREPAENCY!!!!!! SaveFile: "+gs.m_SaveData.m_mapList.Count + " Loaded In Map: " +mapContainer.transform.childCount);
		}

		while( villageState == villageStates.storybook )
			yield return null;

		if (gs.ResetShowGarraRo)
		{
			ShowGarraRo();
			gs.ResetShowGarraRo = false;
		}

		while( villageState == villageStates.LanriTraAD )
			yield return null;

		changeVillageState( villageStates.playing );
		
		gs.m_SaveData.option_soundVol = gs.m_SaveData.storeSoundVol;

        // Fix for "discover" quest-specific play minigame button not going away
        MiniGameShared.m_SharedMinigameLocalizedText.PlayButtonPlay = null;
		
		if(!string.IsNullOrEmpty(gs.m_LastMinigameResult))
		{
			foreach(QuestStatus qSatus in gs.m_SaveData.m_QuestStatusList)
			{
				if (qSatus.Status == QuestStatus.status.Started)
				{
					SubCategory qCategory = GenericEditor.GetSingleItem("Group_Quests:UniqueID:"+ qSatus.QuestID);
					
					if (qCategory)
					{
						SubCategory qobject = GenericEditor.GetSingleItem("Group_QuestObjectives_"+qCategory.UniqueID);

						if (qobject && qobject.GetProp("Objective") == "PlayMiniGame")
						{
							IncreaseQuestProgress(gs.m_LastMinigameResult);
						}
					}
				}
				yield return null;
			}
			gs.m_LastMinigameResult = string.Empty;
		}

		yield return null;
		
		List<SubCategory> allItemsGroup = new List<SubCategory>(GenericEditor.GetGroup("Group_Items:Type:"+StoreItem.ItemType.Building.ToString()).ToArray());
		allItemsGroup.AddRange(GenericEditor.GetGroup("Group_Items:Type:"+StoreItem.ItemType.Decoration.ToString()).ToArray());
		allItemsGroup.AddRange(GenericEditor.GetGroup("Group_Items:Type:Star Package").ToArray());
		allItemsGroup.AddRange(GenericEditor.GetGroup("Group_Items:Type:Bell Package").ToArray());

		string pwTitle = "Store_StarPurchaseWarning_iOS";
		#if UNITY_ANDROID
			pwTitle = "Store_StarPurchaseWarning_Droid";
		#endif
		string purchaseWarning = GameUtil.GetString(pwTitle);
		
		// GENERATE STORE ITEMS 
		foreach(SubCategory toolItem in allItemsGroup)
		{
			StoreItem item = new StoreItem();

			if (toolItem.UniqueID == "e62dfed2-ff04-42ed-a385-b0b3491745e2")
				continue;

			item.ToolID = toolItem.UniqueID;
			
			toolItem.Assign("Display Name", item, "Name" );
			toolItem.Assign("Description", item, "Desc" );
			toolItem.Assign("Bell Cost", item );
			toolItem.Assign("Star Cost", item );
			toolItem.Assign("Prefab", item, "PrefabName" );
			toolItem.Assign("Build time (HH:MM:SS)", item, "BuildTime" );
			
			// Use the path in the bundle name as the path to the icon (The store icon is the bundle name)
			item.icon = Resources.Load("ShopItems/" + toolItem.GetProp("Store Icon")) as Texture2D;
			
			
			if(!item.icon)
			{
				Debug.LogWarning("MISSING ICON: Resources/ShopItems/" + toolItem.GetProp("Store Icon"));
			}
			
			bool isPremium = false;
			
			item.DisplayDesc = item.Name+"\n\n"+item.Desc;
			
			switch(toolItem.GetProp("Type"))
			{
			case "Building":
				item.Type = StoreItem.ItemType.Building;
				
				if( item.StarCost <= 0 )
					m_StoreItems_Buildings.Add(item);
				else
					isPremium = true;
				
				toolItem.Assign("Unique Building", item, "IsUnique");
				break;
				
			case "Decoration":
				item.Type = StoreItem.ItemType.Decoration;
				
				if( item.StarCost <= 0 )
					m_StoreItems_Decorations.Add(item);
				else
					isPremium = true;

				toolItem.Assign("Unique Building", item, "IsUnique");
				break;
				
			case "Star Package":
				toolItem.Assign("Stars Given", item, "StarCost" );
				toolItem.Assign("MicroTrans Cost", item );
				item.Type = StoreItem.ItemType.StarPackage;
				m_StoreItems_StarStore.Add(item);
				item.DisplayDesc = item.Name+"\n\n"+string.Format(item.Desc,purchaseWarning);
				break;
				
			case "Bell Package":
				isPremium = true;
				toolItem.Assign("Bells Given", item, "BellsGranted" );
				toolItem.Assign("Star Cost", item );
				item.Type = StoreItem.ItemType.BellPackage;
				break;
			}

			toolItem.Assign("Level Required for Unlock", item, "RequiredLevel" );

			if( isPremium )
				m_StoreItems_Premium.Add(item);
			
			yield return null;
		}
    }
	
	private int originalFontSize;
	
    public void UnloadResources()
    {
        CancelInvoke("UnloadResources_forreal");
        Invoke("UnloadResources_forreal", 0.5f);
    }

	void UnloadResources_forreal()
	{
		Resources.UnloadUnusedAssets();
	}

	public GameObject getUnemployedElf(bool getClosest, Vector3 posn)
	{	
		GameObject elf = null;
		GameObject elfChoose = null;
		float distEnd = 1000000; 
		float distElf = 0;
		Vector3 distLine;
		
		foreach (Transform child in characterContainer.transform) 
		{
			elf = child.gameObject;
			
			villageNPC elfScript = elf.GetComponent(typeof(villageNPC)) as villageNPC;
			if(elfScript != null && elfScript.type_elf)
			{
				if(elfScript.employed == false && elfScript.panic == false)
				{
					distLine = elf.transform.position - posn;
					
					distElf = distLine.sqrMagnitude;
					
					if(distElf < distEnd)
					{
						distEnd = distElf;
						elfChoose = elf;
					}
				}
			}
		}
		
		if(elfChoose != null)
		{
			elfNumFree--;
			return elfChoose;
		}
		
		return null;
	}
	
	public void elfRedundant(GameObject elf)
	{	
		if(elf == null)
		{
			Debug.Log("ERROR, elfRedundant(NULL)");
			return;
		}
		villageNPC elfScript = elf.GetComponent(typeof(villageNPC)) as villageNPC;
		if(elfScript == null)
		{
			Debug.Log("ERROR, couldnt find villageNPC.cs on elf");
			return;
		}
		elfNumFree++;
		elfScript.employed = false;
		elfScript.changeMyState( villageNPC.MyState.idle );
	}
	
	public GameObject npcSpawn(GameObject fromBuilding, GameObject npc)
	{	
		if (gs == null) {
			Debug.LogError("gs is null, can't do npcSpawn()");
			return null;
		}
		if (gs.m_SaveData == null) {
			Debug.LogError("gs.m_SaveData is null, can't do npcSpawn()");
			return null;
		}
		Vector3 pos = gs.m_SaveData.m_camTarg;
		
		if(npc == null)
		{
			Debug.LogError("ERROR, missing character prefab in villagescript");
			return null;
		}

		GridMapObject gridScript = null;
		if(fromBuilding != null)
		{
			gridScript = fromBuilding.GetComponent(typeof(GridMapObject)) as GridMapObject;
			if(gridScript == null)
			{
				Debug.LogError("ERROR, building parameter is not a building, or missing script");
				return null;
			}
			pos = fromBuilding.transform.position;

			Vector3 doorPos = fromBuilding.transform.forward;
			doorPos.y = 0;
			doorPos.Normalize();
			
			float doorDist = Mathf.Min(2, gridScript.length / 2f);
			doorDist += 1.0f;

			if(npc.name.Contains("Santas_List"))
			{
				doorDist = 1.0f;

				if(!GPGController.i().IsAchievementComplete("ACHIEVEMENT_ID_PLACEHOLDER"))
				{
					GPGController.i().AddAchievementProgress("ACHIEVEMENT_ID_PLACEHOLDER", 100);
				}
			}
			
			pos += doorPos * doorDist;

			if(npc.name.Contains("elf-normal"))
			{
				//  offset a little bit for normal elves
				pos.x += UnityEngine.Random.Range(-1.0f,1.0f);
				pos.z += UnityEngine.Random.Range(-1.0f,1.0f);
			}
		}
		
		GameObject go_npc = Instantiate(npc,pos, Quaternion.identity) as GameObject;
		if(go_npc ==null)
			return null;

		if (gridScript != null)
			gridScript.myNPC = go_npc;
		
		if (characterContainer == null) {
			characterContainer = GameObject.Find("CharacterContainer");
			if (characterContainer == null)
				characterContainer = new GameObject("CharacterContainer");
		}
		go_npc.transform.parent = characterContainer.transform;
		gs.checkSmallTex(go_npc);

		if(fromBuilding != null)
			go_npc.transform.forward = fromBuilding.transform.forward;

		return go_npc;
	}
	
	public bool npcDelete(GameObject npc)
	{
		return true;
	}
	
	public bool elfDeleteRandom()
	{	
		return false;
	}
	
	public void GridMap_unlock( int areaID )
	{
		int setBit = 1 << areaID;
		int checkBit = ~setBit;

		Debug.Log("unlock area = " + areaID + " bit=" + checkBit);

		if(areaID >= 0 && areaID < 32)
		{
			gs.m_SaveData.m_unlock |= setBit;
			checkBit = ~gs.m_SaveData.m_unlock;
		}
		else
		{
			Debug.LogError("ERROR trying to unlock area !");
			return;
		}
		
		//  CLEAR ALL WALKABLE AND LOCKED TILES
		for(uint rr = 0; rr < 120; rr++)
		{
			for(uint cc = 0; cc < 120; cc++)
			{
				if((GridMap[cc,rr].lockID & setBit) != 0)
				{
					GridMap[cc,rr].lockID = GridMap[cc,rr].lockID & checkBit;
					GridMap[cc,rr].walkable = true;
					GridMap[cc,rr].occupied = false;
				}
			}
		}

		//  search all map contents for unlockable object trigger
		GameObject mapObj = GameObject.Find("TheEmptyVillage");
		if( mapObj != null )
		{
			foreach (Transform child in mapObj.transform) 
			{
				unlockObject uScript = child.gameObject.GetComponent(typeof(unlockObject)) as unlockObject;
				
				if( uScript != null )
				{
					uScript.OnUnlock(gs.m_SaveData.m_unlock);
				}
			}
		}
	}

	public string getRankText(bool longVer)
	{
		if(!longVer)
			return "Rank: " +bracketRank;
		
		int upper = (gs.m_SaveData.m_Level-1)/5;
		if(upper > 8) upper = 8;
		if(upper == 8)
			return "Level 40+ Rank: " +bracketRank;

		upper = (upper * 5) + 1;
		int lower = upper + 4;
		return "Level "+upper + "-" + lower+" Rank: " +bracketRank;
	}

	public void GridMap_stats()
	{
		daysTillXmas = 0;
		elfHouses = 0;
		workshops = 0;
		specialBuildings = 0;
		roads = 0;
		decorations = 0;
		bracketRank = "E";

		foreach (Transform child in mapContainer.transform) 
		{
			GridMapObject grid = child.gameObject.GetComponent(typeof(GridMapObject)) as GridMapObject;
			if(grid != null)
			{
				if(grid.name.Contains("house-4x4"))
				{
					elfHouses++;
				}
				else if(grid.name.Contains("toyWorkshop"))
				{
					workshops++;
				}
				else if(grid.myNPC != null && grid.elves_awarded == 0)
				{
					specialBuildings++;
				}
				else if(grid.name.Contains("road"))
				{
					roads++;
				}
				else
				{
					decorations++;
				}
				
			}
		}
	
		
		int target_BuildHouse = (gs.m_SaveData.m_Level+5) / 5;
		int target_BuildShops = target_BuildHouse*2;
		int target_BuildPark = target_BuildHouse*2;
		int target_BuildSpecial = target_BuildHouse*3;
		int target_BuildRoads = target_BuildHouse*5;
		int target_BuildDeco = target_BuildHouse*5;


		int lev = (gs.m_SaveData.m_Level-1) / 5;
		if(lev > 7) lev = 7;
		target_BuildHouse = gs.rankNumHouse[lev];
		target_BuildShops = gs.rankNumShop[lev];
		target_BuildSpecial = gs.rankNumSpecial[lev];
		target_BuildRoads = gs.rankNumRoads[lev];
		target_BuildDeco = gs.rankNumDeco[lev];



		bool hasNoRoads = false;
		if(target_BuildRoads == 0)
			hasNoRoads = true;

		target_BuildHouse = Mathf.Max(1,target_BuildHouse);
		target_BuildShops = Mathf.Max(1,target_BuildShops);
		target_BuildSpecial = Mathf.Max(1,target_BuildSpecial);
		target_BuildRoads = Mathf.Max(1,target_BuildRoads);
		target_BuildDeco = Mathf.Max(1,target_BuildDeco);

		float met_house = (float)elfHouses / (float)target_BuildHouse;
		float met_shops = (float)workshops / (float)target_BuildShops;
		float met_other = (float)specialBuildings / (float)target_BuildSpecial;
		float met_roads = (float)roads / (float)target_BuildRoads;
		float met_deco = (float)decorations / (float)target_BuildDeco;

		met_house = Mathf.Min(met_house,1.0f);
		met_shops = Mathf.Min(met_shops,1.0f);
		met_other = Mathf.Min(met_other,1.0f);
		met_roads = Mathf.Min(met_roads,1.0f);
		met_deco = Mathf.Min(met_deco,1.0f);


		float div = 5;
		if(hasNoRoads) div = 4;
		
		float U = (met_house+met_shops+met_other+met_roads+met_deco)/div;
		
		
		U = Mathf.Clamp(U,0.0f,0.9999f)*10;

		int val = (int)(U);
		
		string[] brackets = new string[] { "D", "D+", "C-", "C",
			"C+", "B-", "B", "B+",
			"A-", "A"};
		
		bracketRank = brackets[val];

		bracketRanki = val;
	}
	
	private void SaveDelayed()
	{
		GridMap_save(true);
	}

	public void GridMap_save(bool instant)
	{
		Debug.Log("GridMap_save " + (instant ? "Instant" : "Delayed"));

		if(!instant && mapContainer.transform && mapContainer.transform.childCount > 1 && gs.m_SaveData.m_mapList.Count <= 1)
		{
			Debug.LogWarning( "Special Case: Save instantly on first building" );
			instant = true;
		}

		// Should we do a delayed save or save the MapList instantly ?
		if( !instant )
		{
			CancelInvoke("SaveDelayed");
			Invoke( "SaveDelayed", 2 );
			return;
		}
		
		// Don't bother doing anything if the map hasn't been loaded successfully (so we don't mark the file as updated when it's not necessarily)
		if(!MapLoaded)
		{
			return;
		}
		
		// Try to parse the Games mapcontainer into a savable map list
		if( GridMap_parse() )
		{
			// If it went through okay, save the file
			gs.Save();
		}
	}
	
	public bool GridMap_parse()
	{
        Debug.Log("Village.GridMap_parse() " + (MapLoaded ? "LOADED" : "NOT LOADED"));
		if(!MapLoaded)
			return false;

        GridMap_stats();

		SaveData saver = gs.m_SaveData;
		//  save GRID MAP DATA

		saver.m_saveTime = DateTime.Now.ToString();

		List<SaveData.MiniBuildInfo> newList = new List<SaveData.MiniBuildInfo>();

		foreach (Transform child in mapContainer.transform)
		{
			GameObject obj = child.gameObject;
			GridMapObject mapObj = obj.GetComponent(typeof(GridMapObject)) as GridMapObject;
			
			if(mapObj == null)
				continue;
			
			SaveData.MiniBuildInfo mb = new SaveData.MiniBuildInfo();
			mb.toolID = mapObj.toolBuildingID;
			mb.orientation = mapObj.orientation;
			mb.state = (int)mapObj.state;
			mb.pos = child.position;
			mb.tappableRank = mapObj.tappableRank;
			mb.tappableExp = mapObj.tappableExp;
			mb.tappableFailure = mapObj.tappableFailure;
			mb.tappableTime = mapObj.tappableTime;
			
			//  save timers
			mb.timerCollect = mapObj.timerCollect;
			mb.timerConstruct = mapObj.timerConstruct;
			mb.timerCreate = mapObj.timerCreate;
			mb.timerCreateTotal = mapObj.timerCreateTotal;
			mb.constructTime = mapObj.constructTime;
			
			//  custom obj
			mb.toyID = mapObj.toyID;
			mb.toyToolID = mapObj.toyToolID;
			mb.awardBells = mapObj.awardBells;
			mb.awardXP = mapObj.awardXP;
			
			mb.GUID = mapObj.GUID;

			newList.Add(mb);
		}

		if(newList.Count > 1)
		{
			// Set The MapList
			gs.m_SaveData.m_mapList = newList;
			return true;
		}
		
		Debug.Log("WARNING not saving map, <=1 mapobjs found, or list/mem error");
		return false;
	}
	
	public void subtractTime(GridMapObject mapObj, float timePassed)
	{
		if(timePassed < 0)
		{
			Debug.LogError("ERROR, timePassed cannot be -ve !!!");
			return;
		}
		
		if( mapObj.timerConstruct > 0 )
			mapObj.timerConstruct -= timePassed;
		
		if(mapObj.tappableTime > mapObj.tappableFailure)
			mapObj.tappableTime -= timePassed;
		
		//  if still making toy ?
		if(mapObj.timerCreate > 0)
		{
			mapObj.timerCreate -= timePassed;
			if( mapObj.timerCreate <= 0.0f && mapObj.timerCollect > 0.0f)
			{
				mapObj.timerCollect += mapObj.timerCreate;
				mapObj.timerCreate = 0;
				if(mapObj.timerCollect < 0) mapObj.timerCollect = 0;
			}
		}
		else
		{
			mapObj.timerCollect -= timePassed;
			if(mapObj.timerCollect < 0)
				mapObj.timerCollect = 0;
		}
	}
	
	public void GridMap_LostTime(float timePassed)
	{
		int obcount = 0;
		
		foreach (Transform child in mapContainer.transform) 
		{
			GameObject obj = child.gameObject;
			GridMapObject mapObj = obj.GetComponent(typeof(GridMapObject)) as GridMapObject;
			
			if(mapObj != null)
			{
				subtractTime(mapObj, timePassed);
				obcount++;
			}
		}
	}
	
	public void reclaimAllToys(bool reclaim)
	{
		if(reclaim)
		{
			METRIC.SEND("toy|reclaim");
			Debug.Log("Reclaiming all stolen grumpkin toys for 1 star");
		}
		else
		{
			METRIC.SEND("toy|abandon");
			Debug.Log("Abandoning all stolen grumpkin toys");
		}
		
		
		int count = 0;
		
		foreach (Transform child in mapContainer.transform) 
		{
			GameObject obj = child.gameObject;
			GridMapObject mapObj = obj.GetComponent(typeof(GridMapObject)) as GridMapObject;

			if(mapObj != null && mapObj.toyStolen)
			{
				if(reclaim)
					collectToy(obj,mapObj);

				mapObj.ChangeState(GridMapObject.buildingState.normal);
				mapObj.toyStolen = false;
				count++;
			}
		}
		Debug.Log("stolen grumpkin toys apdated = " + count);
	}
	
	public IEnumerator GridMap_load()
	{
		MapLoaded = false;
		float timePassed = 0;

		// Do The Buildings:
		try
		{
			DateTime lastTime = DateTime.Now;
			if( DateTime.TryParse( gs.m_SaveData.m_saveTime, out lastTime ) )
			{
				TimeSpan diff = DateTime.Now - lastTime;
				timePassed = (float)diff.TotalSeconds;
			}


			gs.m_SaveData.m_elfNumber = 0;
			elfNumFree = gs.m_SaveData.m_elfNumber;
			gs.m_SaveData.grumpkinAttackCountdown -= timePassed;

			if (gs.m_SaveData.m_mapList.Count <= 0) {
				// New Player - Set Up Their Village
				Debug.Log("New Player: Setting default village");
				gs.m_SaveData.m_mapList = m_DefaultVillage.Default_Map;
				gs.Save();
			}
		}
		catch (Exception e)
		{
			Debug.Log("Exception in GridMap_Load() (T): "+e.ToString());
		}
		
		// Load the buildings
		foreach(SaveData.MiniBuildInfo mini in gs.m_SaveData.m_mapList)
		{
			try
			{
				if (string.IsNullOrEmpty(mini.toolID))
					continue;

				// Find the building's prefab name
				string prefabName = GenericEditor.GetItemProperty("Group_Items:UniqueID:"+mini.toolID, "Prefab");
				
				GameObject objPrefab = Resources.Load("TownParts/"+prefabName) as GameObject;
				if(!objPrefab)
					continue;
				
				
				GameObject mapOb = Instantiate(objPrefab) as GameObject;
				GridMapObject mapObjScr = mapOb.GetComponent(typeof(GridMapObject)) as GridMapObject;
				
				if(mapObjScr != null)
				{
					mapOb.transform.position = mini.pos;
					mapOb.transform.parent = mapContainer.transform;
					mapOb.transform.Rotate(0,90*mini.orientation,0);
					
					//  level, orientation and tool data
					mapObjScr.toolBuildingID = mini.toolID;
					
					//  time
					GridMapObject.buildingState stt = (GridMapObject.buildingState) mini.state;
					
					//  fiddle with times temporarily so we can reposition any assets
					if(stt == GridMapObject.buildingState.under_construction || stt == GridMapObject.buildingState.waiting_for_builder || stt == GridMapObject.buildingState.approaching_builder)
					{
						mapObjScr.constructTime = mini.constructTime;
						
						if (mapObjScr.constructTime <= 0) {
							mapObjScr.constructTime = 20;
						}
						
						mapObjScr.ONsetup(false);
						mapObjScr.OnPlaceBuilding(false);
					}
					else
					{
						mapObjScr.constructTime = 0;
						mapObjScr.ONsetup(false);
						mapObjScr.OnPlaceBuilding(false);
						mapObjScr.ChangeState(stt);
					}
					
					mapObjScr.constructTime = mini.constructTime;
					
					mapObjScr.orientation = mini.orientation;
					
					mapObjScr.ChangeState((GridMapObject.buildingState) mini.state);
					
					
					mapObjScr.timerCollect = mini.timerCollect;
					mapObjScr.timerConstruct = mini.timerConstruct;
					mapObjScr.timerCreate = mini.timerCreate;
					mapObjScr.timerCreateTotal = mini.timerCreateTotal;
					
					//  custom obj
					mapObjScr.toyID = mini.toyID;
					mapObjScr.toyToolID = mini.toyToolID;
					mapObjScr.awardBells = mini.awardBells;
					mapObjScr.awardXP = mini.awardXP;
					
					if (mini.GUID == "")
						mini.GUID = System.Guid.NewGuid().ToString();

					mapObjScr.GUID = mini.GUID;
					
					mapObjScr.tappableRank = mini.tappableRank;
					mapObjScr.tappableExp = mini.tappableExp;
					mapObjScr.tappableTime = mini.tappableTime;
					mapObjScr.tappableFailure = mini.tappableFailure;



					if (mini.tappableRank > 0) {
						mapObjScr.CreateTappableObject();
					}
					
					subtractTime(mapObjScr, timePassed);
					
					GridMap_setClearObj(mapOb, true);
				}
				else
				{
					Debug.LogError("ERROR instantiating map object from save file");
					continue;
				}
			}
			catch (Exception e)
			{
				Debug.Log("[BUILDING LOST!]: "+e.ToString());
			}
			
			yield return null;
		}

        // Now do the NPCs:
        foreach (Transform child in mapContainer.transform)
        {
            try
            {
                GameObject obj = child.gameObject;
                GridMapObject mapObjScr = obj.GetComponent(typeof(GridMapObject)) as GridMapObject;

                if (mapObjScr != null)
                {
                    //  now play any animations etc
                    switch (mapObjScr.state)
                    {
                        case GridMapObject.buildingState.waiting_for_builder:
                        case GridMapObject.buildingState.approaching_builder:
                        case GridMapObject.buildingState.under_construction:
                            mapObjScr.ChangeState(GridMapObject.buildingState.waiting_for_builder);
                            mapObjScr.timePassed = timePassed;
                            break;
                        case GridMapObject.buildingState.toy_waiting_for_worker:
                        case GridMapObject.buildingState.toy_worker_approaching:
                        case GridMapObject.buildingState.toy_worker_creating:
                            mapObjScr.ChangeState(GridMapObject.buildingState.toy_waiting_for_worker);
                            mapObjScr.timePassed = timePassed;
                            break;
                    }

                }
            }
            catch (Exception e)
            {
                Debug.Log("[NPC/ELF LOST!]: " + e.ToString());
            }

            yield return null;
        }

        // Spawn the quest items from the saved data
        try {
			SpawnQuestItems(null, Vector3.zero, gs.m_SaveData.m_QuestObjects);
			Invoke ("ShowTutorialScreens", 0.01f);
		}
		catch (Exception e)
		{
			Debug.Log("Exception in GridMap_Load() (B): "+e.ToString());
		}
		MapLoaded = true;

        GridMap_stats();
        if (LoadingScreenScript)
            LoadingScreenScript.CloseMenu();
    }
    LoadingScreen LoadingScreenScript;

	internal bool MapLoaded;

	private GameObject newObject;
	private float oldTime;
	private Vector3 oldAcc;
	private Vector3 oldCamPos;
	private Quaternion oldCamRot;
	private float oldCamSize;
	private int OldCullingMask;

	public int GetSystemTimeInSeconds()
	{
		int ut = System.DateTime.Now.Second;
		ut += System.DateTime.Now.Minute * 60;
		ut += System.DateTime.Now.Hour * 3600;
		ut += System.DateTime.Now.DayOfYear* 60*60*24;
		ut += (System.DateTime.Now.Year - 2011) * 60*60*24*365;

		return ut;
	}
	
	//  --------------------------------------------GRID MAP QUERYING----------------------------------


	
	private void GridMap_init()
	{
		for(int rr = 0; rr < 120; rr++)
		{
			for(int cc = 0; cc < 120; cc++)
			{
				if( GridMap[cc,rr] == null )
					GridMap[cc,rr] = new GridObj();
				
				GridMap[cc,rr].walkable = true;
				GridMap[cc,rr].occupied = false;
				GridMap[cc,rr].roadPath = false;
				GridMap[cc,rr].lockID = 0;
			}
		}
	}
	
	public bool GridMap_checkEmpty(GameObject gm_obj)
	{
		if(gm_obj.transform.position.y != 0)
			return true;
		
		return GridMap_setCheck(gm_obj, false, true);
	}
	
	public void GridMap_FloodFillLock(Vector3 pos, int lockID)
	{
		pos = getSnapPos(pos);
		
		if(lockID <= 0)
		{
			return;
		}
		
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 2 || GridIX > 117 || GridIZ < 2 || GridIZ > 117)
		{
			return;
		}

		int lockItBit = 1 << lockID;
		
		if(GridMap[GridIX,GridIZ].lockID != 0)
			return;
		
		int countfill = 0;
		
		bool cont = true;
		
		while(GridMap[GridIX,GridIZ].lockID == 0 && cont)
		{
			GridMap[GridIX,GridIZ].lockID |= lockItBit;
			GridMap[GridIX,GridIZ].occupied = true;
			
			countfill++;
			
			GridIZ++;
			if(GridIZ > 118)
				cont = false;
		}
		
		GridIZ = (int)(pos.z) + gridMid - 1;
		
		cont = true;
		while(GridMap[GridIX,GridIZ].lockID == 0 && cont)
		{
			GridMap[GridIX,GridIZ].lockID |= lockItBit;
			GridMap[GridIX,GridIZ].occupied = true;
			
			countfill++;
			
			GridIZ--;
			if(GridIZ < 1)
				cont = false;
		}
		
		pos.x += 1;
		GridMap_FloodFillLock(pos, lockID);
		pos.x -= 2;
		GridMap_FloodFillLock(pos, lockID);
		return;
	}

	public void GridMap_writeOccupied(Vector3 pos, bool setIt)
	{
		pos = getSnapPos(pos);
		
		int pivotX = (int)(pos.x) + gridMid;
		int pivotZ = (int)(pos.z) + gridMid;
		
		if(pivotX < 0 || pivotX > 119 || pivotZ < 0 || pivotZ > 119)
		{
			return;
		}

		GridMap[pivotX, pivotZ].occupied = setIt;
	}
	
	public void GridMap_writeLocked(Vector3 pos, int id)
	{
		int lockItBit = 1 << id;
		
		pos = getSnapPos(pos);
		
		int pivotX = (int)(pos.x) + gridMid;
		int pivotZ = (int)(pos.z) + gridMid;
		
		if(pivotX < 0 || pivotX > 119 || pivotZ < 0 || pivotZ > 119)
		{
			return;
		}
		
		GridMap[pivotX, pivotZ].lockID |= lockItBit;
	}
	
	public void GridMap_setClearObj(GameObject gm_obj, bool setIt)
	{
		GridMap_setCheck(gm_obj, setIt, false);
		
		GridMapObject gmObj = gm_obj.GetComponent(typeof(GridMapObject)) as GridMapObject;
		
		if(gmObj == null)
		{
			Debug.LogError("ERROR, Grid Map Object is Missing Script");
			return;
		}
		
		if(!setIt)
		{
			//  check for npcs with special places
			if(gmObj.myNPC != null)
			{
				gmObj.myNPC.SendMessage("DeallocateGridSpace");

				if(gmObj.elves_awarded == 0)
					Destroy(gmObj.myNPC);

				gmObj.myNPC = null;
			}
		}
	}
	
	public float GridMap_checkPathWeight(Vector3 pos)
	{
		pos = getSnapPos(pos);
		
		int pivotX = (int)(pos.x) + gridMid;
		int pivotZ = (int)(pos.z) + gridMid;
		
		if(pivotX < 0 || pivotX > 119 || pivotZ < 0 || pivotZ > 119)
		{
			return 1.0f;
		}
		
		if(GridMap[pivotX, pivotZ].roadPath)
			return 0.6f;
		
		return 1.0f;
	}
	
	public float GridMap_pathCostMul(Vector3 start, Vector3 end, int dx, int dz, int pathID)
	{
		float mul = 1.0f;
		
		if(!nodeInBounds(start) || !nodeInBounds(end))
			return 1.0f;
		
		mul = GridMap_checkPathWeight(start);
		mul *= GridMap_checkPathWeight(end);
		
		return mul;
	}
	
	//  check movement between two tiles
	//  back out if checks are invalid
    public bool GridMap_clearStep(Vector3 start, Vector3 end, int dx, int dz, int pathID)
    {
		if(!nodeInBounds(start) || !nodeInBounds(end))
			return false;


		bool diag = false;
		
		if(dx != 0 && dz != 0)
			diag = true;

		
		if(diag)
		{
			Vector3 newp = end;
			
			if(start.x < end.x)
				newp.x = start.x;
			
			if(start.z < end.z)
				newp.z = start.z;

			return GridMap_checkWalk(newp);
		}
		else
		{
			if(dx != 0)
			{
				Vector3 newp = end;
				
				if(start.x < end.x)
					newp.x = start.x;
				
				Vector3 newp2 = newp;

				newp2.z -= 1;
				
				if(GridMap_checkWalk(newp))
					return true;
				
				if(GridMap_checkWalk(newp2))
					return true;
			}
			else
			{
				Vector3 newp = end;
				
				if(start.z < end.z)
					newp.z = start.z;
				
				Vector3 newp2 = newp;

				newp2.x -= 1;
				
				
				if(GridMap_checkWalk(newp))
					return true;
				
				if(GridMap_checkWalk(newp2))
					return true;
			}
		}
		
		return false;
    }
    
	public bool nodeInBounds(Vector3 pos)
	{
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return false;
		}
		
		return true;
	}
	
	public bool visitedNode(Vector3 pos, int uniquePathID)
	{
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return false;
		}
		
		if(GridMap[GridIX,GridIZ].pathID == uniquePathID)
			return true;
		else
			return false;
	}

	public float readNodeCost(Vector3 pos, int uniquePathID)
	{
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return -1;
		}
		
		return GridMap[GridIX,GridIZ].cost;
	}
	
	public int readNodeBid(Vector3 pos)
	{
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return -1;
		}
		
		return GridMap[GridIX,GridIZ].uniqueBID;
	}
    
    public void writeNodeCost(Vector3 pos, float nodeCost, int uniquePathID)
    {
        int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return;
		}
		
		if(nodeCost < 0)
		{
			Debug.Log("Error, invalid nodecost <0");
			return;
		}
		
		if(uniquePathID >= 0)
		{
			if(GridMap[GridIX,GridIZ].pathID == uniquePathID)
			{
				if(nodeCost < GridMap[GridIX,GridIZ].cost)
					GridMap[GridIX,GridIZ].cost = nodeCost;
			}

			else
				GridMap[GridIX,GridIZ].cost = nodeCost;
			
			GridMap[GridIX,GridIZ].pathID = uniquePathID;
		}
		else
		{
			GridMap[GridIX,GridIZ].cost = nodeCost;
		}
		
    }
	
	public void writeNodeDeadEnd(Vector3 pos, int uniquePathID)
	{
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return;
		}
		
		GridMap[GridIX,GridIZ].pathID = uniquePathID;
		GridMap[GridIX,GridIZ].deadEnd = true;
	}
	
	public bool readNodeDeadEnd(Vector3 pos, int uniquePathID)
	{
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return true;
		}
		
		
		if(GridMap[GridIX,GridIZ].pathID == uniquePathID)
		{
			return GridMap[GridIX,GridIZ].deadEnd;
		}
		
		return true;
	}

	public bool GridMap_checkWalk(Vector3 pos)
	{
		pos = getSnapPos(pos);
		
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return false;
		}
		
		if(GridMap[GridIX,GridIZ].walkable && GridMap[GridIX,GridIZ].lockID == 0)
		{
			return true;
		}

		if(ignoreBID == GridMap[GridIX,GridIZ].uniqueBID)  //  ignore locks made by the previous building
		{
			return true;
		}

		
		return false;
	}
    
	public int ignoreBID = -2;

	public bool GridMap_checkLocked(Vector3 pos, int ignoreLock)
	{
		int unlockBit = 1 << ignoreLock;

		pos = getSnapPos(pos);
				
		int GridIX = (int)(pos.x) + gridMid;
		int GridIZ = (int)(pos.z) + gridMid;
		
		if(GridIX < 0 || GridIX > 119 || GridIZ < 0 || GridIZ > 119)
		{
			return true;
		}
		
		if(GridMap[GridIX,GridIZ].lockID == 0)
			return false;

		int checker = GridMap[GridIX,GridIZ].lockID & (~unlockBit);
		if(checker == 0)
			return false;

		
		return true;
	}
	
	//   set or clear mapcells that match game objects
	//   warning, gridobjects ignore block out rendering subtree's - please draw yourself !
	private bool GridMap_setCheck(GameObject gm_obj, bool setItTo, bool checkFreeSpot)
	{
		GridMapObject gmObj = gm_obj.GetComponent(typeof(GridMapObject)) as GridMapObject;
		
		if(gmObj == null)
		{
			Debug.LogError("ERROR, Grid Map Object is Missing Script");
			return false;
		}
		
		//  x and z
		int w = gmObj.width;
		int l = gmObj.length;
		
		if((gmObj.orientation & 1) == 1)
		{
			w = gmObj.length;
			l = gmObj.width;
		}
		
		Vector3 pos = getSnapPos(gmObj.transform.position);
		
		int pivotX = gridMid;
		int pivotZ = gridMid;
		
		if(gmObj.pivotTopLeft)
		{
			pivotX = (int)(pos.x) + gridMid;
			pivotZ = (int)(pos.z) + gridMid;
			
			if(pivotX < 0 || pivotX > 119 || pivotZ < 0 || pivotZ > 119)
			{
				Debug.LogError("out of map array bounds !!!");
			}
			
			pivotX = Mathf.Clamp(pivotX,0,119);
			pivotZ = Mathf.Clamp(pivotZ,0,119);
			
			
			
			//  x and z may be swapped for any given orientation, so just get the quadrant right
			switch(gmObj.orientation)
			{
			case 3:
				pivotX -= w;
				break;
			case 2:
				pivotX -= w;
				pivotZ -= l;
				break;
			case 1:
				pivotZ -= l;
				break;
				
			default:
				break;
			}
		}
		else
		{
			pivotX = gridMid + (int)(pos.x) - (w/2);
			pivotZ = gridMid + (int)(pos.z) - (l/2);
			
		}
		
		if(checkFreeSpot)
		{			
			//  check if area is not walked and not occupied  -  use this to check when building or moving
			//  however, bridges need checking inside gap area
			
			if(gmObj.bridgeLock > 0)
			{
				int bridgeCheckBit = 1 << gmObj.bridgeLock;
				int ignoreBit = 1 << gmObj.ignoreLock;
				
				for(int rr = pivotZ; rr< pivotZ + l;rr++)
				{
					for(int cc = pivotX;cc< pivotX + w;cc++)
					{
						if(cc < 0 || cc > 119 || rr < 0 || rr > 119)
						{
							Debug.Log("ERROR out of map array bounds !!!");
							return false;
						}
						
						if(GridMap[cc,rr].lockID != 0)
						{
							if((GridMap[cc,rr].lockID & bridgeCheckBit) != bridgeCheckBit)
							{
								if(gmObj.ignoreLock == 0)
									return false;
								else if((GridMap[cc,rr].lockID & ignoreBit) == 0)
									return false;
							}
						}
					}
				}
				
				pivotX = gridMid + (int)(pos.x);
				pivotZ = gridMid + (int)(pos.z);
				
				if((GridMap[pivotX ,pivotZ ].lockID & bridgeCheckBit) == bridgeCheckBit)
					return true;
				
				return false;
			}
			else
			{
				for(int rr = pivotZ; rr< pivotZ + l;rr++)
				{
					for(int cc = pivotX;cc< pivotX + w;cc++)
					{
						if(cc < 0 || cc > 119 || rr < 0 || rr > 119)
						{
							Debug.Log("ERROR out of map array bounds !!!");
							return false;
						}
						
						if(GridMap[cc,rr].occupied)
						{
							return false;
						}
					}
				}
				
				return true;
			}
		}
		
		//  Set or clear

		for(int rr = pivotZ; rr< pivotZ + l; rr++)
		{
			for(int cc = pivotX;cc< pivotX + w; cc++)
			{
				bool objWalkable = gmObj.walkable;
				bool objRoadPath = gmObj.roadpath;
				
				//  range check map
				if(cc < 0 || cc > 119 || rr < 0 || rr > 119)
					continue;

				if(setItTo)
				{
					if(gmObj.bridgeLock > 0)
					{
						//  lock the place away from blocks - bridges must be CENTERED !!!!!!  or use 2 bits
						//  check for lockID return 0 - means tile unlocked
						
						// only do lock method first time global gs checks
						if(waking <= 1)
						{
							GridMap[cc,rr].lockID = 0;
							
							if(rr != pivotZ && rr != pivotZ + l - 1)
							{
								GridMap[cc,rr].walkable = objWalkable;
								GridMap[cc,rr].occupied = setItTo;
								GridMap[cc,rr].lockID = 0;
							}
							else
							{
								GridMap[cc,rr].walkable = false;
								GridMap[cc,rr].occupied = setItTo;
								GridMap[cc,rr].lockID = gmObj.bridgeLock;
							}
						}
					}
					else
					{
						GridMap[cc,rr].walkable = objWalkable;
						GridMap[cc,rr].occupied = setItTo;
						GridMap[cc,rr].roadPath = objRoadPath;
						
						//  set the lock to one area, this will build up masks over time
						
						if( gmObj.lockArea > 0 )
							GridMap[cc,rr].lockID |= 1 << (gmObj.lockArea&31);
						else
							GridMap[cc,rr].lockID = 0;  // clear locks for this tile
					}
					GridMap[cc,rr].uniqueBID = gmObj.myID;
				}
				else
				{
					GridMap[cc,rr].walkable = true;
					GridMap[cc,rr].occupied = false;
					GridMap[cc,rr].roadPath = false;
					GridMap[cc,rr].lockID = 0;
					GridMap[cc,rr].uniqueBID = -1;
				}
			}
		}
		return false;
	}
	
	public Vector3 getSnapPos(Vector3 pos)
	{
		// snaps to grid reference.
		Vector3 val = pos;
		val.y = 0;
		val.x = Mathf.Ceil(val.x);
		val.z = Mathf.Ceil(val.z);
		
		return val;
	}
	
	public void onMessagePlaceObjectID(StoreItem selectedItem)
	{
		GameObject obj = Resources.Load("TownParts/"+selectedItem.PrefabName) as GameObject;
		if(!obj)
		{
		    return;
		}
		
		onMessagePlaceObject(obj, true, (float)selectedItem.BuildTime.TotalSeconds, selectedItem.ToolID); 
		
		if(placing_info)
		{
			placing_info.BuildingStoreInfo = selectedItem;
		}
    }
	//  may be a new object or moved object, pass in object local param and do a right-container check!
	private void onMessagePlaceObject(GameObject obj, bool makeNew, float constructTime, string toolID)
	{
		if(obj != null)
		{
			if(makeNew)
			{
				placing = Instantiate(obj) as GameObject;
				
				if(placing == null)
				{
					Debug.Log("ERROR instantiating placeable object");
					return;
				}
				
				placing.transform.parent = mapContainer.transform;
				
				placing.transform.position = getSnapPos(gs.m_SaveData.m_camTarg);
				
				newObject = placing;
				
				placing.transform.position -= cameraMain.transform.forward *  10;
				placingMoving = false;
			}
			else
			{
				placing = obj;
				placingMoving = true;
			}
			
			
			placing_info = placing.GetComponent(typeof(GridMapObject)) as GridMapObject;
			if(placing_info != null)
			{
				placing_info.constructTime = constructTime;
				placing_info.ONsetup(false);
				if (string.IsNullOrEmpty(toolID) == false)
					placing_info.toolBuildingID = toolID;

				placingOldPos = placing.transform.position;
				placingOldRot = placing.transform.rotation;
				placingOldOrientation = placing_info.orientation;
				
				//  sound
				if(makeNew)
				{
					gs.PlaySound(sfx_buildingPlace, transform.position, 1.0f,1.0f,false,null);
					DeleteIsOK = true;
				}
				else
				{
					gs.PlaySound(sfx_buildingGrab , transform.position, 1.0f,1.0f,false,null);
					
					if(placing_info.elves_awarded > 0)
						DeleteIsOK = false;
					else
						DeleteIsOK = true;
				}

				SubCategory item = GenericEditor.GetSingleItem("Group_Items:UniqueID:"+placing_info.toolBuildingID);
				
				bool check;
				bool.TryParse(item.GetProp("Unique Building"), out check);
				if(check &&  placingMoving) 
					DeleteIsOK = false;
				
				//  whats the scaling situation ?
				placingScaleStore = placing.transform.localScale;
				placingScale = placingScaleStore;

				if(!makeNew)
				{
					GridMap_setClearObj(placing, false);
				}
				
				//  get the mesh so we can color it red or green-ish
				placing_mesh = placing_info.getPlacingMesh();
				changeVillageState( villageStates.placing_object );
			}
			else
			{
                GameObject.Destroy(placing);
				Debug.Log("ERROR missing script GridMapObject from placeable object");
			}
		}
		else
		{
			Debug.Log("ERROR null placeable object");
		}
	}
	
	
	//  create and handle floaters if they have not been sent to other objects, ie. structures
	public GameObject createFloatIcon(bool floatUp, GameObject parent, Vector3 startPos, Texture icon, float scl, string text, float startDelay, float lifeTime)
	{
		GameObject floatObj;
		
		floatObj = new GameObject ("afloater");
		if(floatObj != null)
		{
			FloatIcon fiScr = (FloatIcon)floatObj.AddComponent(typeof(FloatIcon));
			if(fiScr != null)
			{
				floatObj.transform.position = startPos;
				fiScr.Setup(floatUp, parent, startPos, icon,scl,text,startDelay,lifeTime);
				return floatObj;
			}
			else
			{
				Destroy(floatObj);
			}
		}

		Debug.Log("ERROR failed to create float obj");

		return null;
	}
	
	void checkTapMapObj(bool placingMode)
	{
		// Don't allow base interaction when a popup requires attention
		if (PopupDialog.PopupActive)
		{
			return;
		}
		
		if (gs.ManipulatedCamera && !placingMode)
		{
			return;
		}

		Ray ray = Camera.main.ScreenPointToRay(gs.touchTapPos);
		RaycastHit hit = new RaycastHit ();
		
		bool foundSomethingElf = false;
		
		if(gs.m_SaveData.m_grumpNumber > 0)
			foundSomethingElf = true;
		
		//  first check collectables
		if(Physics.Raycast (ray, out hit, 300, (1 << LayerMask.NameToLayer("collectable"))))
		{
			GameObject gotObj = hit.transform.gameObject;
				
			gs.PlaySound(sfx_buildingGrab, listener.transform.position, 1.0f, 1.0f, false, null);
			Instantiate(collectFX, gotObj.transform.position, Quaternion.identity);
			
			if( gotObj.transform.parent != null )
			{
				gotObj = gotObj.transform.parent.gameObject;
			}

            IncreaseQuestProgress(gotObj);
				
			GridMap_setClearObj(gotObj, false);
			Destroy(gotObj);
		}
		else if(Physics.Raycast(ray, out hit,300, ( 1 + (1 << LayerMask.NameToLayer("terrain") ) ) ) )
		{
			Vector3 newP = hit.point;
			newP.y = 0;
			placingPos = newP;
			
			string type = hit.transform.tag;
			
			GameObject hitgo = hit.transform.gameObject;
			
			//  if hit child, use parent
			
			if(type == "npc" || type == "elfworker")
			{
				hitgo.SendMessage("OnTapMe");
			}
			else if(!foundSomethingElf && type == "mapObj")
			{
				placing_info = hitgo.GetComponent(typeof(GridMapObject)) as GridMapObject;
				if(placing_info == null)
				{
                    GameObject par = hitgo.transform.parent ? hitgo.transform.parent.gameObject : null;
                    if(par == null )
                    {
                        return;
                    }

					placing_info = par.GetComponent(typeof(GridMapObject)) as GridMapObject;
										
					if(placing_info == null)
					{
                        return;
                    }

                    hitgo = par;
                }

                if (hitgo.transform.tag != "mapObj")
                    return;
				
				if(placingMode)
				{
					if(placing_info.underConstruction())
					{
						// Can't move buildings under construction
						gs.PlaySound(gs.sfx_menuNoWay, hitgo.transform.position, 1.0f,1.0f,false,null);
						return;
					}

					onMessagePlaceObject(hitgo, false, 0, string.Empty);

					// Don't do these things if we just bought the object (so the cost is still deducted)
					if( placing && placing_info ) {
						placing_info.StartPosition = placing.transform.position;
						placing_info.StartRotation = placing.transform.rotation.y;
                    }
                }
				else
				{
					if(placing_info.underConstruction())
					{
						changeVillageState(villageStates.menuRight);
						menuRt.changeMenuStateExternal(menuRight.menuState.buildingStatusMenu, hitgo, placing_info, -1, 0);
					}
					else if(placing_info.miniGame_level > 1)
					{
						if( placing_info.state == GridMapObject.buildingState.normal )
						{
							changeVillageState(villageStates.menuRight);
							Debug.Log("launching mini game menu right");
							menuRt.changeMenuStateExternal(menuRight.menuState.launchMiniGame, hitgo, placing_info, -1, 0);
						}
					}
					else if( placing_info.toolBuildingID == "37b7b775-03d7-4fbe-9128-53f13e78b749" && placing_info.GetComponentInChildren<villageNPC>() )
					{
						// Hacky case for SirSnowball
						placing_info.GetComponentInChildren<villageNPC>().OnTapMe();
					}
					else if(placing_info.myNPCscr != null)
					{
						placing_info.myNPCscr.OnTapMe();
					}
					else if(placing_info.workShop)
					{
						if(placing_info.workShopActive)
						{

							if( placing_info.state == GridMapObject.buildingState.toy_completed )
							{
								collectToy(hitgo, placing_info);
							}
							else if(placing_info.state == GridMapObject.buildingState.toy_stolen)
							{
								changeVillageState(villageStates.menuRight);
								menuRt.changeMenuStateExternal(menuRight.menuState.toyStolenMenu, hitgo, placing_info, placing_info.toyID, placing_info.timerCreate);
							}
							else
							{
								//  back to normal, display toy, time remaining etc

								changeVillageState(villageStates.menuRight);
								menuRt.changeMenuStateExternal(menuRight.menuState.toyStatusMenu, hitgo, placing_info, placing_info.toyID, placing_info.timerCreate);
							}
						}
						else
						{
							if(elfNumFree > 0)
							{
								changeVillageState(villageStates.menuRight);

                                menuRt.changeMenuStateExternal(menuRight.menuState.buildToyMenu, hitgo, placing_info, -1, 0);
							}
							else
							{
								PopupState = PopupStateEnum.Informational;
								PopupDialog.Open(GameUtil.GetString("General_NoElvesAvailableForToys"), PopupDialog.Types.OK, this);                           
                            }
						}
					}
					else
					{
						//  play any generic animations
						placing_info.Tapped(false, true);
					}
				}
			}
			
		}
	}
	
	public void collectToy(GameObject hitObj, GridMapObject placing_info)
    {
        gs.grantXP(placing_info.awardXP);
        gs.m_SaveData.m_bells += placing_info.awardBells;
        gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1.0f, 1.0f, false, null);
        Vector3 from = hitObj.transform.position;
        createFloatIcon(true, null, from, menuRt.iconBell, 1.0f, "+ " + placing_info.awardBells.ToString(), 0.0f, 5);
        createFloatIcon(true, null, from, null, 1.0f, "XP + " + placing_info.awardXP.ToString(), 0.75f, 5);

        Start_Flashing(true, true);

        placing_info.ChangeState(GridMapObject.buildingState.normal);
        if (placing_info.floater != null)
        {
            Instantiate(collectFX, placing_info.floater.transform.position, Quaternion.identity);
            Destroy(placing_info.floater);
            placing_info.floater = null;
        }

        IncreaseQuestProgress(placing_info.toyToolID);
    }

	private void exitOldState(villageStates newState)
	{
		switch(villageState)
		{
		case villageStates.playing:
			break;
		case villageStates.placing_object:
			gridMesh.GetComponent<Renderer>().enabled = false;
			break;
		case villageStates.shop:
			Camera.main.cullingMask = OldCullingMask;
			break;
		case villageStates.menuRight:
		default:
			if(camFocusNPC != null)
				camExitNPCfocus();
			break;
		}
    }
    
    public void changeToOldVillageState() 
    {
        changeVillageState( oldVillageState );
    }

	public void changeVillageState(villageStates newState)
	{
        oldVillageState = villageState;
		
		exitOldState(newState);
		
		gs.delayTouch();

		switch(newState)
		{
		case villageStates.playing:
			CheckPlacementQuests();
			UpdateNPCs();
			if (MapLoaded)
				Invoke("ShowTutorialScreens", 0.01f);
			if(camFocusNPC != null)
				camExitNPCfocus();
			placingDragging = false;
			break;
		case villageStates.edit_object:
			Invoke("ShowTutorialScreens", 0.01f);
			break;
		case villageStates.placing_object:
			Invoke("ShowTutorialScreens", 0.01f);
			gridMesh.GetComponent<Renderer>().enabled = true;
			break;
		case villageStates.exiting:
			ShowTutorialScreens2(true);
			
			GridMap_save(true);
			
			if(musicObj != null)
			{
				Destroy(musicObj);
				musicObj = null;
			}
			PUSH.REFRESH(false);
			break;
		case villageStates.levelup:
			TutorialDialog.Close();
			break;
		case villageStates.shop:
			// Save the Culling Mask and set it to nothing to save performance (so it can't render anything)
			OldCullingMask = Camera.main.cullingMask;
			Camera.main.cullingMask = 0;
			break;
		default:
			//  do nothing
			break;
		}
		villageState = newState;
	}

	internal bool TutorialBlockShop = false;
	internal bool Tutorial3DArrowActive = false;
	[HideInInspector]
	public bool TutorialInvert2DArrow = false;
	private Vector3 Tutorial3DArrowPosition;

	public GameObject LanriTraADPrefab;

	public void ShowTutorialScreens()
	{
		ShowTutorialScreens2( false );
	}

	public void ShowTutorialScreens2( bool exiting )
	{
		TutorialDialog.Close();

		QuestStatus.status currentQuest = QuestStatus.status.NotStarted;
		Tutorial3DArrowActive = false;
		TutorialInvert2DArrow = false;
		string ThingToPointAt = "snowball_house(Clone)";

		if (PopupDialog.PopupActive || exiting)
			return;

		if( villageState == villageStates.playing )
		{
			// Quest: Try Out the Store:
			if ((currentQuest = gs.GetQuestStatus("60b551ef-5c83-4ef1-9240-64251903620b")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Welcome"), Resources.Load("Tutorial Popups/Welcome To Santas Village") as GameObject );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				TutorialDialog.Open( L("TUTORIAL_Click_Store_Icon"), TutorialControls[0] );
			}
			else if(currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}
			// Quest: Bob's Construction (create your first construction)
			else if ((currentQuest = gs.GetQuestStatus("91fd08f2-edd0-487e-ad2d-96ec3df30b3b")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				TutorialInvert2DArrow = true;
				TutorialDialog.Open( L("TUTORIAL_Tap_Move_Icon"), Resources.Load("Tutorial Popups/Click BuildingMove Icon") as GameObject );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: A Large Project
			else if ((currentQuest = gs.GetQuestStatus("66145d39-da60-4123-9342-f0dd891b5d73")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				TutorialInvert2DArrow = true;
				TutorialDialog.Open( L("TUTORIAL_Tap_Move_Icon"), Resources.Load("Tutorial Popups/Click BuildingMove Icon") as GameObject );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Relax in the Ice Castle
			else if ((currentQuest = gs.GetQuestStatus("53e67dc1-767e-414a-b2d8-60eddd0f95a0")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				TutorialDialog.Open( L("TUTORIAL_Click_Store_Icon"), TutorialControls[0] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Become the master
			else if ((currentQuest = gs.GetQuestStatus("b4bc0925-33c9-440b-8a72-983a65a62466")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				Tutorial3DArrowActive = true;
				ThingToPointAt = "toyWorkshop(Clone)";
				TutorialDialog.Open( L("TUTORIAL_Tap_Workshop"), TutorialControls[1] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Toymaker I
			else if ((currentQuest = gs.GetQuestStatus("81dcb971-e36f-474d-ade5-c184e1ea269b")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				Tutorial3DArrowActive = true;
				ThingToPointAt = "toyWorkshop(Clone)";
				string msg = L("TUTORIAL_Tap_Workshop");
                int which = 1;

				SubCategory quest = GenericEditor.GetSingleItem("Group_Quests:UniqueID:81dcb971-e36f-474d-ade5-c184e1ea269b");
				SubCategory objective = GenericEditor.GetSingleItem("Group_QuestObjectives_"+quest.UniqueID);
				
				string toolID = GenericEditor.GetItemProperty("Group_ToyRequirement_"+objective.UniqueID, "Name");
				
				GridMapObject[] gmos = FindObjectsOfType( typeof(GridMapObject) ) as GridMapObject[];
				if( gmos != null )
				{
					foreach( GridMapObject gmo in gmos )
					{
						if( !string.IsNullOrEmpty( gmo.toyToolID ) && gmo.toyToolID == toolID)
						{
							if( gmo.state >= GridMapObject.buildingState.toy_waiting_for_worker && gmo.state < GridMapObject.buildingState.toy_completed )
							{
								msg = L("TUTORIAL_Building_Toy");
								which = 4;
							}
							else if( gmo.state == GridMapObject.buildingState.toy_completed )
							{
								msg = L("TUTORIAL_Toy_Completed");
								which = 1;
							}
							break;
						}
					}
				}

				TutorialDialog.Open( msg, TutorialControls[which] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Santa's House
			else if ((currentQuest = gs.GetQuestStatus("dafb1fbb-d369-4c56-813e-30a71aa4eaf0")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				TutorialDialog.Open( L("TUTORIAL_Click_Store_Icon"), TutorialControls[0] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Santa's Little Helper
			else if ((currentQuest = gs.GetQuestStatus("404c5f25-77c4-4346-9073-c2714adea6a1")) == QuestStatus.status.NotStarted)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				Tutorial3DArrowActive = true;
				ThingToPointAt = "house-santa(Clone)";
				TutorialDialog.Open( L("TUTORIAL_Tap_Santas_House"), TutorialControls[1] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Santa's Ice Castle
			else if ((currentQuest = gs.GetQuestStatus("e0af585f-7932-4035-bb52-faf19c05dabb")) == QuestStatus.status.NotStarted)
			{
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				TutorialDialog.Open( L("TUTORIAL_Click_Store_Icon"), TutorialControls[0] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Royal Subject
			else if ((currentQuest = gs.GetQuestStatus("32ece0ef-8116-4ffb-b0b6-fe0813d86cd9")) == QuestStatus.status.NotStarted)
			{
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				Tutorial3DArrowActive = true;
				ThingToPointAt = "house-ice-castle(Clone)";
				TutorialDialog.Open( L("TUTORIAL_Tap_Ice_Castle"), TutorialControls[1] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}

			// Quest: Prove Yourself Worthy (Yours is better)
			else if ((currentQuest = gs.GetQuestStatus("6a55b3b1-126f-4542-a3d1-da08ab61fd75")) == QuestStatus.status.NotStarted)
			{
				TutorialDialog.Open( L("TUTORIAL_Speak_To_SirSnowball"), TutorialControls[1] );
			}
			else if(currentQuest == QuestStatus.status.Started)
			{
				Tutorial3DArrowActive = true;
				ThingToPointAt = "house-ice-castle(Clone)";
				TutorialDialog.Open( L("TUTORIAL_Tap_Ice_Castle"), TutorialControls[1] );
			}
			else if( currentQuest == QuestStatus.status.Finished)
			{
				Tutorial3DArrowActive = true;
				TutorialDialog.Open( L("TUTORIAL_Finish_The_Quest"), TutorialControls[1] );
			}
		}

		// Show How to place buildings tutorials
		else if(villageState == villageStates.placing_object)
		{
			// Quest: Discovery
			if( gs.GetQuestStatus( "8f9990f1-7dc2-48e5-9a2d-9e672828aab0" ) == QuestStatus.status.Started )
			{
				TutorialDialog.Open( L("TUTORIAL_Show_Bridge_Area"), TutorialControls[1] );
			}
			else if ((currentQuest = gs.GetQuestStatus("91fd08f2-edd0-487e-ad2d-96ec3df30b3b")) == QuestStatus.status.Started)
			{
				TutorialDialog.Open( L("TUTORIAL_Move_Elf_House"), TutorialControls[1] );
			}
			else if ((currentQuest = gs.GetQuestStatus("66145d39-da60-4123-9342-f0dd891b5d73")) == QuestStatus.status.Started)
			{
				TutorialDialog.Open( L("TUTORIAL_Rotate_Elf_House"), Resources.Load("Tutorial Popups/Rotate Building") as GameObject );
			}

		}
		// Show How to handle making buildings tutorials
		else if(villageState == villageStates.edit_object)
		{
			// Quest: Bob's Construction (create your first construction)
			if ( gs.GetQuestStatus("91fd08f2-edd0-487e-ad2d-96ec3df30b3b") == QuestStatus.status.Started ||
				gs.GetQuestStatus("66145d39-da60-4123-9342-f0dd891b5d73") == QuestStatus.status.Started)
			{
				Tutorial3DArrowActive = true;
				ThingToPointAt = "house-4x4(Clone)";
				TutorialDialog.Open( L("TUTORIAL_Tap_Elf_House"), TutorialControls[1] );
			}

			// Quest: A Large Project
			else if (
				gs.GetQuestStatus("91fd08f2-edd0-487e-ad2d-96ec3df30b3b") == QuestStatus.status.Rewarded ||
				gs.GetQuestStatus("66145d39-da60-4123-9342-f0dd891b5d73") == QuestStatus.status.Rewarded)
			{
				TutorialDialog.Open( L("TUTORIAL_Move_Finish"), TutorialControls[1] );
			}
		}
		TutorialBlockShop = false;
		if( gs.GetQuestStatus("6a55b3b1-126f-4542-a3d1-da08ab61fd75") < QuestStatus.status.Finished)
		{
			TutorialBlockShop = true;
			TutorialDialog diaMenu = FindObjectOfType( typeof(TutorialDialog) ) as TutorialDialog;
			if( diaMenu && diaMenu.GUIControls == TutorialControls[0].GetComponent<GUIPositions>() )
			{
				TutorialBlockShop = false;
			}
		}

		if( Tutorial3DArrowActive )
		{
			GameObject goal = GameObject.Find( ThingToPointAt );
			if( goal )
			{
				Tutorial3DArrowPosition = goal.transform.position;
			}
		}
	}

	public Texture2D Tutorial3DArrow;


    void Update ()
    {
  		//  extra initialization because crapy unity gui label/button hack means we change object id's evevry load
		if(waking > 0)
		{
            if (waking == 1)
            {
			    if(gs.m_SaveData.m_grumpNumber > 0)
				    startGrumpkinAttack(true, gs.m_SaveData.m_grumpNumber);
            }
		
			waking--;
		}
		else
		{
			float elapsed = GetSystemTimeInSeconds() - oldTime;
			if(elapsed > 2.0f)
			{
				GridMap_LostTime(elapsed);
			    METRIC.SEND("game|paused|"+elapsed.ToString());
				PUSH.REFRESH(true);
                gs.m_SaveData.grumpkinAttackCountdown -= elapsed;
            }
            else if (Time.deltaTime < 2.0f) //  if it takes a frame longer than 2 secs it probably isnt real time and is only a few seconds
            {
                gs.m_SaveData.grumpkinAttackCountdown -= Time.deltaTime;

                if (gs.m_SaveData.grumpkinAttackCountdown <= 0 && gs.m_SaveData.m_Level >= 5)
                {
                    gs.m_SaveData.grumpkinAttackCountdown = gs.getGrumpCoolDown();
                    if (gs.m_SaveData.m_grumpNumber <= 0)
                        startGrumpkinAttack(false, gs.getGrumpNumSpawn());
                }
            }
            
		}
		
		oldTime = GetSystemTimeInSeconds();
		
		if(waking == 2)
		{
			if((gs.m_SaveData.m_unlock & 2) != 0)
			{
				GridMap_unlock(1);
			}
			if((gs.m_SaveData.m_unlock & 4) != 0)
			{
				GridMap_unlock(2);
			}
		}
		
	
		if(snowyTimer > 0)
		{
			snowyTimer -= Time.deltaTime;
			if(snowyTimer <= 0)
			{
				Debug.Log("stopping snow emit");
				
				if(snowObj != null)
				{
					ParticleEmitter em = snowObj.GetComponentInChildren(typeof(ParticleEmitter)) as ParticleEmitter;
					if(em != null)
					{
						em.emit = false;
					}
				}
			}
		}
		
		pulseScale = 1.0f + 0.05f*Mathf.Sin(Time.realtimeSinceStartup *8);
		
		
		//  just work out functions by state really
		switch(villageState)
		{
		case villageStates.edit_object:
			
			updateVillageCamDrag();
			
			if(gs.touchTapUp)
			{
				if(gs.touchTapTime < 0.2f)
				{
					checkTapMapObj(true);
				}
			}

			break;
			
		case villageStates.playing:

			if (ShowLevelUp) {
				ShowLevelUp = false;
				gs.SaveGameHistory();
				gs.ShowLevelUp = false;
				Instantiate(gs.m_Levelup_Prefab);
                GridMap_stats();
				gs.PlaySound(sfx_QuestLevelup, transform.position, 1.0f, 1.0f, false, null);
            }
            else if (GarraRo.DisplayedPicture && !FindObjectOfType(typeof(GarraRo))) {
                Instantiate(LanriTraADPrefab);
            }

			updateVillageCamDrag();
			
			if(gs.touchTapUp)
			{
				if(gs.touchTapTime < 0.2f)
				{
					checkTapMapObj(false);
				}
			}
			
			checkKeyboardHacks();
			checkSnowShake();
			

			if (gs.BackButtonPressed())
            {
                if(FindObjectOfType(typeof(PopupDialog)))
                    break;
                if (FindObjectOfType(typeof(StoreMenu)))
                    break;
                gs.PlaySound(gs.sfx_menuMove, Vector3.zero, 1.0f, 1.0f, false, null);
				changeVillageState(villageStates.exiting);
	
				gs.loadLevel = 0;
				//  load level
				gs.changeState(GameScript.gameStates.loadLevel);
            }
            
			break;
		case villageStates.placing_object:
			updatePlaceGridObject();
			updateVillageCamDrag();
			break;
			
		case villageStates.menuRight:
			updateNPCcam();
			break;
		case villageStates.shop:
			break;
		case villageStates.storybook:
		case villageStates.LanriTraAD:
			break;	
		default:
			updateVillageCamDrag();
			break;
		}
    }
	
	void updatePlaceGridObject()
	{
		placing.transform.localScale = placingScale*pulseScale;
		Vector3 vpos = placing.transform.position;
		
		vpos.x -= 8.0f;
		vpos.z -= 8.0f;
		vpos.y += 0.03f;
		
		gridMesh.transform.position = vpos;
		
		placingIsOK = GridMap_checkEmpty(placing);
		if(placingIsOK)
		{
			gridMesh.GetComponent<Renderer>().material.SetColor("_Color", Color.green);
			gridMesh.GetComponent<Renderer>().material.SetColor("_Emission", Color.green);
			
			if(placing_mesh != null)
				placing_mesh.material.SetColor("_Color", placing_info.matColor);
		}
		else
		{
			gridMesh.GetComponent<Renderer>().material.SetColor("_Color", Color.red);
			gridMesh.GetComponent<Renderer>().material.SetColor("_Emission", Color.red);
			
			if(placing_mesh != null)
				placing_mesh.material.SetColor("_Color", Color.red);
		}
	}
	
	void addSnow()
	{
		if(snowEffectPrefab != null && snowyTimer <= 0)
		{
			if(snowObj != null)
				Destroy(snowObj);
			
			Debug.Log("adding snow effect to main camera ");
			snowObj = Instantiate(snowEffectPrefab, gs.m_SaveData.m_camTarg, Quaternion.identity) as GameObject;
			snowyTimer = snowLifeTime;
		}
	}
	
	void checkSnowShake()
	{
		Vector3 nowAcc = Input.acceleration;
		
		if(nowAcc.sqrMagnitude > 1.2f)
		{
			bool change = false;
			if(Mathf.Sign(nowAcc.x) != Mathf.Sign(oldAcc.x))
				change = true;
			
			if(Mathf.Sign(nowAcc.y) != Mathf.Sign(oldAcc.y))
				change = true;
			
			if(Mathf.Sign(nowAcc.z) != Mathf.Sign(oldAcc.z))
				change = true;
			
			if(change)
			{
				oldAcc = nowAcc;
				snowCount++;
			}
		}
		
		if(snowCount > 0)
		{
			//  decay
			if(snowCount > 3)
			{
				snowCount = 0;
				addSnow();
			}
			else
			{
				snowCount -= Time.deltaTime;
			}
		}
		else
		{
			snowCount = 0.301f;
		}
	}
	
	void startGrumpkinAttack(bool loading, int number)
	{
		Debug.Log("startGrumpkinAttack()" + number);
		
		gs.playGrumpkinMusic();
		
		if(grumpkin != null)
		{
			GameObject spawnPoint = GameObject.Find("grumpkin_cave");
			
			if(spawnPoint != null)
			{
				for(int bb = 0; bb < number; bb ++)
				{
					//  instantiate a new grumpkin
					GameObject grumpInst = Instantiate(grumpkin, spawnPoint.transform.position, spawnPoint.transform.rotation) as GameObject;
					
					if(grumpInst != null)
					{
						if(characterContainer != null)
						{
							grumpInst.transform.parent = characterContainer.transform;
						}
						
						villageNPC grumpScript = grumpInst.GetComponent(typeof(villageNPC)) as villageNPC;
						if(grumpScript != null)
						{
							// if this is a new grumpkin attack, add
							if(loading == false)
							{
								gs.m_SaveData.m_grumpNumber ++;
							}
						}
						else
						{
							Debug.Log("ERROR, starting grumpkin attack, but cant find script on grumpkin");
							Destroy(grumpInst);
						}
						
					}
					else
					{
						Debug.Log("ERROR, starting grumpkin attack, but failed to instantiate grumpkin");
					}
				}
			}
			else
			{
				Debug.Log("ERROR, starting grumpkin attack, but cant find grumpkin_cave");
			}
		}
		else
		{
			Debug.Log("ERROR, starting grumpkin attack, but prefab not assigned");
		}
	}
	
	void checkKeyboardHacks()
	{
		if (!GLOBAL.DEBUGMODE) return;
		showLocked();

		if(Input.GetKeyDown(KeyCode.U))
		{	
			if(gs.m_SaveData.m_unlock == 0)
			{
				GridMap_unlock(1);
			}
			else
			{
				GridMap_unlock(2);
			}
		}    
		
		if(Input.GetKeyDown(KeyCode.S))
		{
			addSnow();
		}
		

		if(Input.GetKeyDown(KeyCode.A))
		{	
			startGrumpkinAttack(false, 5);
		}    
	}
	
	void resetCamera()
	{
		Camera.main.orthographicSize = camSizeHome; 
		camLook = camLookHome;
		cameraMain.transform.position = gs.m_SaveData.m_camTarg - camLook * 20;
		cameraMain.transform.forward = camLook;
	}

	void updateVillageCamDrag()
	{
		if(gs.touchRot && placingDragging == false)
		{
			cameraMain.transform.Rotate(Vector3.up, gs.dragRotate);
            Debug.Log("cameraMain.transform.rotation: " + cameraMain.transform.rotation);
            Debug.Log("cameraMain.transform.position: " + cameraMain.transform.position);
            Debug.Log("cameraMain.transform.forward: " + cameraMain.transform.forward);
            camLook = new Vector3(cameraMain.transform.forward.x,-0.6f,cameraMain.transform.forward.z);
			camLook = camLook.normalized;
		}
		if(gs.touchScale)
		{
			float size = Camera.main.orthographicSize;

			size -= gs.touchScaled;
			
            if (!GLOBAL.DEBUGMODE)
    			size = Mathf.Clamp(size,tweak_cam_range_min, tweak_cam_range_max * 1.5f);
            else
    			size = Mathf.Clamp(size,tweak_cam_range_min, tweak_cam_range_max * 2f);

			Camera.main.orthographicSize = size;
		}
		else if(gs.touchDrag)
		{
			if(placingDragging == false)
			{
				float camMul = Camera.main.orthographicSize;
				camMul = 1;
				Vector3 camSpeedNew;
				Vector3 camPosNew = gs.m_SaveData.m_camTarg;
				
				camSpeedNew = (-Camera.main.transform.right.normalized) * camMul * gs.dragLeftRight;
				
				Vector3 intoScreen = Camera.main.transform.forward.normalized;
				intoScreen.y = 0;
				intoScreen.Normalize();
				
				camSpeedNew -= intoScreen * camMul * gs.dragUpDown;
				
				camPosNew += camSpeedNew;
				
				camPosNew.x = Mathf.Clamp(camPosNew.x, -mapLim, mapLim);
				camPosNew.z = Mathf.Clamp(camPosNew.z, -mapLim, mapLim);
				
				gs.m_SaveData.m_camTarg = camPosNew;
			}
		}
		
		cameraMain.transform.position = gs.m_SaveData.m_camTarg - camLook * 40;
		cameraMain.transform.forward = camLook;
		
		
		if(snowObj != null)
		{
			Vector3 prepos = gs.m_SaveData.m_camTarg;
			prepos.y += 16;
			snowObj.transform.position = prepos;
		}
		
		if(listener != null)
		{
			listener.transform.position = gs.m_SaveData.m_camTarg;
		}
		listener.transform.forward = Camera.main.transform.forward;
	}

	void updateNPCcam()
	{
		if(camFocusNPC != null)
		{
			Vector3 targPos = camFocusNPC.transform.position;
			villageNPC focusedNPC = camFocusNPC.GetComponent<villageNPC>();
			
			targPos.y += focusedNPC.myHeight;
			
			cameraMain.transform.position = targPos + camFocusNPC.transform.forward * 1.9f - cameraMain.transform.right * 0.6f;
			
			Vector3 targDir = (camFocusNPC.transform.position  - camFocusNPC.transform.right * 0.7f- cameraMain.transform.position).normalized;
			targDir.y = 0;
			cameraMain.transform.forward = targDir;
		}
	}
	
	
	public void camFocusOnNPC(GameObject npcObj)
	{
		if(npcObj != null)
		{
			camFocusNPC = npcObj;
			
			//  hangon to any important details
			oldCamPos = Camera.main.transform.position;
			oldCamRot = Camera.main.transform.rotation;
			Camera.main.orthographic = false;
			UpdateNPCs();
		}
		
		updateNPCcam();
	}
	
	public void camExitNPCfocus()
	{
		camFocusNPC.SendMessage("OnExitCamFocus");
		camFocusNPC = null;
		
		Camera.main.transform.position = oldCamPos;
		Camera.main.transform.rotation = oldCamRot;
		Camera.main.orthographic = true;

		UpdateNPCs();
	}


	void drawGrumpAttack()
	{
		int xpos = 0;
		int ypos = 3;
		int width = screenW * 3/2;
		int height = 40;
		
		// flash this thang
		Color defCol = textStyle.normal.textColor;
		int flasher = (int)(Time.timeSinceLevelLoad * 4.0f);
		
		if ((1 & flasher) == 1)
			textStyle.normal.textColor = Color.black;
		else
			textStyle.normal.textColor = Color.red;
		
		xpos = screenW * 14 /32;
		string str = "GRUMPKIN ATTACK!";
		GUI.Label(new Rect(xpos, ypos, width, height), str,  textStyle);
		
		// Change back to original font color
		textStyle.normal.textColor = defCol;
		
		ypos += screenH/20;
		xpos = screenW * 15 /32;
		str = string.Empty + gs.m_SaveData.m_grumpNumber + " Remaining";
		GUI.Label(new Rect(xpos, ypos, width, height), str,  textStyle);
	}
	

    void drawStats()
    {
		GUI.depth = 1;
		gs.borderSize = 0;
		int ugly_tex_fx = 1; 
		if(GameUtil.m_MobilePhoneBig)
			ugly_tex_fx = 1;
		else
			ugly_tex_fx = 2;
		
		int x = 0;
		int y = 0;
		
		int tw = (int)(icon_info_Panel.width*gs.butScale);  
		int th = (int)(icon_info_Panel.height*gs.butScale);

		GUI.DrawTexture(new Rect(x,y,tw,th),icon_info_Panel);
		int ss = gs.checkTouch(x,Screen.height - (y+th),tw,th,5);
		
		if((ss & 1) == 1)
		{
			gs.PlaySound(gs.sfx_menuMove, transform.position, 1.0f, 1.0f, false, null);
			resetCamera();
			gs.delayTouch();
		}

		GUI.color = Color.white;
		
		int w = 200 / ugly_tex_fx;
		int h = 40 / ugly_tex_fx;
		int ax = 42 / ugly_tex_fx;
		int ay = 28 / ugly_tex_fx;

		ax = 28 / ugly_tex_fx;
		ay = 60 / ugly_tex_fx;
		float frac = (float)gs.m_SaveData.m_Exp/(float)gs.m_SaveData.m_xpNextLevel;
		renderBar(x + ax, y + ay, 1.0f/ugly_tex_fx, false, frac);
		
		ax = 39 / ugly_tex_fx;
		ay = 28 / ugly_tex_fx;
		
		string lvl = "Lvl:"+gs.m_SaveData.m_Level;
		textStyle.fontSize = (int)(originalFontSize * gs.butScale);
		GUI.Label(new Rect((x+ax)*gs.butScale,(y+ay)*gs.butScale,w*gs.butScale,h*gs.butScale), lvl, textStyle);

		ax = 135 / ugly_tex_fx;
		ay = 28 / ugly_tex_fx;

		frac = Mathf.Clamp01(frac);
		
		int percent = (int)(100*frac);

		percent = Mathf.Clamp(percent,0,99);
		string perc = string.Empty + percent + "%";
		GUI.Label(new Rect((x+ax)*gs.butScale,(y+ay)*gs.butScale,w*gs.butScale,h*gs.butScale), perc, textStyle);

		ax = 70 / ugly_tex_fx;
		ay = 80/ ugly_tex_fx;
		
		GUI.Label(new Rect((x+ax)*gs.butScale,(y+ay)*gs.butScale,w*gs.butScale,h*gs.butScale), " "+elfNumFree+"/"+gs.m_SaveData.m_elfNumber, textStyle);
		
		
		ax = 70 / ugly_tex_fx;
		ay = 114/ ugly_tex_fx;

		int cappedCount = Mathf.Min(999999,gs.m_SaveData.m_stars);

		GUI.Label(new Rect((x+ax)*gs.butScale,(y+ay)*gs.butScale,w*gs.butScale,h*gs.butScale), " "+cappedCount, textStyle);

		ax = 70 / ugly_tex_fx;
		ay = 148/ ugly_tex_fx;

		cappedCount = Mathf.Min(999999,gs.m_SaveData.m_bells);

		GUI.Label(new Rect((x+ax)*gs.butScale,(y+ay)*gs.butScale,w*gs.butScale,h*gs.butScale), " "+cappedCount, textStyle);


		gs.borderSize = 3;
	}

    public void Start_Flashing(bool flash_XP, bool flash_Bell)
    {
        if (flash_XP && XP_Flashes == 0)
        {
            XP_Flashes += 2;
            Invoke("FlashXPBar", 0.1f);
        }
        if (flash_Bell && Bell_Flashes == 0)
        {
            Bell_Flashes += 2;
            Invoke("FlashBells", 0.1f);
        }
    }
    void FlashBells()
    {
        if (Bell_Flashes < 0)
        {
            Bell_Flashes = 0;
            Bell_Color = 0;
            Bell_Mod = -0.1f;

            Bell_Text_Style.normal.textColor = Color.black;

            return;
        }

        if(Bell_Color >= 1 || Bell_Color <= 0)
        {
            Bell_Mod = -Bell_Mod;
            Bell_Flashes--;
        }

        Bell_Color += Bell_Mod;

        Bell_Text_Style.normal.textColor = new Color(Bell_Color, Bell_Color, Bell_Color, 1);

        Invoke("FlashBells", 0.01f);
    }
    void FlashXPBar()
    {
        if (XP_Flashes < 0)
        {
            XP_Flashes = 0;
            XP_Mod = 0.1f;

            Bar_Color = Color.white;

            return;
        }

        if (XP_Color >= 1 || XP_Color <= 0)
        {
            XP_Mod = -XP_Mod;
            XP_Flashes--;
        }

        XP_Color += XP_Mod;

        Bar_Color = new Color(XP_Color, XP_Color, XP_Color);

        Invoke("FlashXPBar", 0.01f);
    }

	public void renderBar(int x, int y, float scl, bool center, float full)
	{
		int w = (int)(icon_bar_full.width*scl);  
		int h = (int)(icon_bar_full.height*scl);  

		full = Mathf.Clamp01(full);

		if(center)
		{
			x -= w/2;
			y -= h/2;
		}
		
		GUI.color = Color.grey;
        GUI.DrawTexture(new Rect(x*gs.butScale,y*gs.butScale,w*gs.butScale,h*gs.butScale),  icon_bar_full);
		
		GUI.color = Bar_Color;
		
		float vis = full*w;
      
		GUI.BeginGroup(new Rect(x*gs.butScale,y*gs.butScale,(int)vis*gs.butScale,h*gs.butScale));
		GUI.DrawTexture(new Rect(0,0,w*gs.butScale,h*gs.butScale), icon_bar_full);
		GUI.EndGroup();
		
		GUI.color = Color.white;
	}

	void drawExit()
	{
		
	}

    void OnGUI ()
    {
		if(gs == null)
		{
			GUI.color = Color.red;
			GUI.Label(new Rect(screenW/2 - 50,screenH/4,300,30), "Error! please run game from loader scene :p");
			GUI.color = Color.white;
			return;
		}

		GUI.depth = 5;
		
		int buts = 0;
		float scl = 0.5f;
		
		GUI.color = Color.white;
		
		//      ----     BUTTONS + HUD ----
		switch(villageState)
		{
		case villageStates.edit_object:
			scl = 0.7f;
			scl *= pulseScale;
			buts = gs.quickButHold(button_move, button_move_on, 0, screenH, scl, scl, true, true, true);
			if((buts & 4) == 4 || gs.BackButtonPressed())
			{
				changeVillageState(villageStates.playing);
				gs.PlaySound(gs.sfx_menuMove, transform.position, 1.0f, 1.0f, false, null);
			}
			
			drawExit();
			drawStats();

			break;
			
		case villageStates.playing:
			drawExit();
			drawStats();

			if(gs.m_SaveData.m_grumpNumber > 0)
			{
				drawGrumpAttack();
			}
			
			scl = 0.7f;


			string str = getRankText(false);
			
			int width = screenW/8;
			int height = screenW/16;
			if (GUI.Button(new Rect(screenW-width, 0, width,height), str, gs.butStyle ))
			{	
				gs.PlaySound(gs.sfx_menuMove, transform.position, 1.0f, 1.0f, false, null);
				changeVillageState(villageStates.menuRight);
				menuRt.changeMenuStateExternal2(menuRight.menuState.townStatusMenu);
			}

			// debug extra xp button && stars
			if(GLOBAL.DEBUGMODE)
			{
				str = "free XP";
				if (GUI.Button(new Rect(screenW-width*3, 0, width,height), str, gs.butStyle ))
				{	
					gs.PlaySound(gs.sfx_menuMove, transform.position, 1.0f, 1.0f, false, null);
					gs.m_SaveData.m_stars += 5;
					gs.m_SaveData.m_bells += 100;

					gs.grantXP(20 + gs.m_SaveData.m_xpNextLevel);
				}

				
				if (GUI.Button(new Rect(screenW-width*2, 0, width,height), "100 Stars", gs.butStyle ))
				{	
					gs.PlaySound(gs.sfx_menuMove, transform.position, 1.0f, 1.0f, false, null);
					gs.m_SaveData.m_stars += 100;
				}
			}
			
			if(menuRt.state == menuRight.menuState.menuOff)
			{

				scl = 0.7f;
				buts = gs.quickButHold(button_move, button_move_on, 0, screenH, scl, scl, true, true, true);
				if((buts & 12) == 12)
				{
					gs.PlaySound(gs.sfx_menuMove, transform.position, 1.0f, 1.0f, false, null);
					changeVillageState(villageStates.edit_object);
				}
				else
				{
					if( TutorialBlockShop )
					{
						GUI.color = Color.gray;
					}

					//  execute the shop menu if "store" key pressed or touches and releases
					buts = gs.quickButHold(button_shop, button_shop_on, screenW, screenH,0.7f, 0.7f, true, true, true);
					
					GUI.color = Color.white;
					if((buts & 12) == 12 && TutorialBlockShop == false)
					{
						Instantiate(StoreMenuPrefab);

						changeVillageState(villageStates.shop);
						gs.delayTouch();
						gs.PlaySound(gs.sfx_menuMove, transform.position, 1.0f,1.0f,false,null);
					}
				}
			}
			break;
			
			
		case villageStates.menuRight:
			if(camFocusNPC == null)
				drawStats();
			break;
			
		case villageStates.placing_object:
			drawStats();
            if(placing == null)
            {
                changeVillageState(villageStates.playing);
                break;
            }
			
			Vector3 pPos = placing.transform.position;
			Vector3 scp = cameraMain.WorldToScreenPoint(pPos);
			float upoff = scp.y;
			
			scp.y = screenH - scp.y;
				
				
			float ww = (Screen.width/8f) * gs.butScale;
			float hh = ww;
				
			float scw = placing_info.width;
			if(placing_info.length > placing_info.width)
				scw = placing_info.length;
			
			float shh = placing_info.height;
			if(shh < 2)
				shh = scw;
			Vector3 scp2 = Camera.main.transform.position + Camera.main.transform.forward * 100.0f;
				
			scp2 += Camera.main.transform.right * scw;
			scp2 += Camera.main.transform.up * shh;
				
			Vector3 scp3 = Camera.main.WorldToScreenPoint(scp2);
				
			scp3.x -= screenW/2;
			scp3.y -= screenH/2 ;
			
			ww = scp3.x;
			hh = scp3.y;
				
			if(gs.touchDrag == false && gs.touchTap == false)
			{
				if(placingDragging)
				{
					placing.transform.position = getSnapPos(placingPos);
				}
				
				placingDragging = false;
				placingFingerID = -1;
			}

			

			float prh = ww * 0.25f;

			buts = gs.checkTouch( scp.x - (ww*0.5f), (upoff - prh), ww, hh, 3);
			
			if(buts == 1)
			{
				placingFingerID = gs.touchTapFingerID;
				placingDragging = true;
				

				if(placing == newObject && newObject != null)
				{
					newObject = null;
					placing.transform.position += cameraMain.transform.forward *  10;
				}

				
				placingPos = placing.transform.position;
			}

			if(gs.touchTap || gs.touchDrag)
			{
				if(placingDragging)
				{
					if( gs.dragFingerID == placingFingerID )
					{
						Ray ray = Camera.main.ScreenPointToRay(gs.touchDragPos);
						RaycastHit hit = new RaycastHit ();
						
						if(Physics.Raycast(ray, out hit, 3000, (1 << LayerMask.NameToLayer("terrain")) ))
						{
							Vector3 newP = hit.point;
							newP.y = 0;
							newP.x = Mathf.Clamp(newP.x, -mapLim, mapLim);
							newP.z = Mathf.Clamp(newP.z, -mapLim, mapLim);
							
							placingPos = newP;
							
							newP = getSnapPos(newP);
							
							placing.transform.position = newP;
						}
					}
					else
					{
						if(placingDragging)
						{
							placing.transform.position = getSnapPos(placingPos);
						}
						
						placingDragging = false;
						placingFingerID = -1;
					}
				}
			}
			
			scl = 0.5f;
			float butS = button_accept.width*scl*gs.butScale;
			float shift = butS * 1.25f;
			scp.y += shift;
				
			float sx = scp.x - shift;
			float sy = scp.y + shift*0.05f;
				
				
			if(placingIsOK && newObject == null) 
			{
				buts = gs.quickBut(button_accept, sx, sy, scl, scl,true,true);
			}
			else
			{
				GUI.color = new Color(0.9f,0.0f,0.0f,0.5f);
				buts = gs.quickBut(button_accept, sx, sy, scl, scl,true,true);
				if(buts == 1)
				{
					gs.PlaySound(gs.sfx_menuNoWay, transform.position, 1.0f, 0.7f, false, null);
				}
				GUI.color = Color.white;
				buts = 0;					
			}
			
			if( buts == 1 )  //  accept
			{
				gs.delayTouch();
				
				gs.PlaySound(sfx_buildingPlace, transform.position, 1.0f, 1.0f, false, null);
				
				if(placingMoving)
				{
					changeVillageState( villageStates.edit_object );
				}
				else
				{
					changeVillageState( villageStates.playing );
				}
				placing.transform.localScale = placingScale;
				placing.isStatic = true;
				placingDragging = false;

				if(placingMoving)
				{
					placing_info.OnMoveBuilding();
				}
				else
				{
					placing_info.OnPlaceBuilding(true);
					
					gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1.0f,1.0f,false,null);

					try
					{
						int cost = placing_info.BuildingStoreInfo.BellCost;
						if(cost > 0)
						{
							gs.m_SaveData.m_bells -= cost;
							METRIC.SEND("store|bells|building|"+placing_info.BuildingStoreInfo.ToolID);
						}
					}
					catch
					{
					}

					try
					{
						int cost = placing_info.BuildingStoreInfo.StarCost;
						if(cost > 0)
						{
							gs.m_SaveData.m_stars -= cost;
							METRIC.SEND("store|stars|building|"+placing_info.BuildingStoreInfo.ToolID);
						}
					}
					catch
					{
					}
				}

				if(placing_info.constructTime <= 0)
				{
					GridMap_setClearObj(placing, true);
				}
				else
				{
					bool wasWalkable = placing_info.walkable;
					placing_info.walkable = true;
					GridMap_setClearObj(placing, true);
					placing_info.walkable = wasWalkable;
				}
				if( placing_info.name.Replace("(Clone)", string.Empty) == "Bridge" && placingMoving == false)
				{
					GridMap_unlock(2);
					PopupState = PopupStateEnum.Informational;
					PopupDialog.Open( L("Unlocked_Bridge") , PopupDialog.Types.OK, this);
				}
				
				GridMap_save(false);
				placing = null;
				
				gs.touchTap = false;

				foreach(QuestStatus qSatus in gs.m_SaveData.m_QuestStatusList)
				{
					if (qSatus.Status != QuestStatus.status.Started)
						continue;
					SubCategory qCategory = GenericEditor.GetSingleItem("Group_Quests:UniqueID:"+ qSatus.QuestID);
					if (!qCategory)
						continue;
					SubCategory qobject = GenericEditor.GetSingleItem("Group_QuestObjectives_"+qCategory.UniqueID);
					if (!qobject)
						continue;
					if (qobject.GetProp("Objective") != "Buy and Place Objects" && qobject.GetProp("Objective") != "Manipulate Building")
						continue;
					// One call counts the placement for every started quest.
					IncreaseQuestProgress(placing_info);
					break;
				}
			}
			
			scl = 0.5f;
			shift = butS + butS*0.25f;
			sx += shift;
			
			if(placing_info.bridgeLock > 0)
			{
				GUI.color = new Color(0.5f,0.5f,0.5f,0.5f);
				buts = gs.quickBut(button_rotate, sx, sy, scl, scl,true,false);
			}
			else
			{
				buts = gs.quickBut(button_rotate, sx, sy, scl, scl,true,true);
			}
			if(buts == 1)
			{
				gs.delayTouch();
				
				gs.PlaySound(gs.sfx_menuRotate, transform.position, 1.0f, 1.0f, false, null);
				placing.transform.Rotate(0,90,0);
				placing_info.orientation ++;
				placing_info.orientation = placing_info.orientation & 3;
			}
			
			sx += shift;
			
			GUI.color = Color.white;
			if(DeleteIsOK)
			{
				buts = gs.quickBut(button_cancel, sx, sy, scl, scl,true,true);
			}
			else
			{
				buts = gs.quickBut(button_no_entry, sx, sy, scl, scl,true,true);			
			}
			if(buts == 1 || gs.BackButtonPressed())  //  cancel	
			{
				gs.delayTouch();
				
				if(DeleteIsOK)
				{	
					gs.PlaySound(gs.sfx_menuCancel, transform.position, 1.0f, 1.0f, false, null);
					
					if(placingMoving)
					{
						// Check if we should get money for this object back
						SubCategory item = GenericEditor.GetSingleItem("Group_Items:Prefab:" + placing_info.name.Replace("(Clone)",string.Empty));
						int bells = 0;
						int stars = 0;
						int.TryParse(item.GetProp("Bell Cost"), out bells);
						int.TryParse(item.GetProp("Star Cost"), out stars);
						
						string sellMsg = L("Village_Confirm_Sell");
						
						if( bells != 0 ) {
							sellMsg +=  "  You will receive " + bells.ToString() + " bells";
							if( stars != 0 )
								sellMsg += " And " + stars.ToString()+" stars." ;
							else
								sellMsg += "."; 
						}
						else if( stars != 0 ) {
							sellMsg +=  "  You will receive " + stars.ToString()+" stars.";
						}
						
						PopupState = PopupStateEnum.ConfirmSell;
						PopupDialog.Open( sellMsg, PopupDialog.Types.YesNo, this);
						return;
					}
					else
					{
						StopPlacingObject();
					}                    
				}
				else
				{
					gs.PlaySound(sfx_buildingPlace, transform.position, 1.0f, 1.0f, false, null);
					
					placing.transform.position = placingOldPos;
					placing.transform.rotation = placingOldRot;
					placing_info.orientation = placingOldOrientation;
					
					if(placing_mesh != null)
						placing_mesh.material.SetColor("_Color", Color.white);
					placing_info.setupNPCs();
					
					GridMap_setClearObj(placing, true);
					GridMap_save(false);
				}
				changeVillageState(villageStates.playing);
				
				gs.touchTap = false;
			}

			sx += shift;
			break;
		case villageStates.shop:
			drawStats();
			break;
		default:
			break;
		}


        // Tutorial Arrows
		if( Tutorial3DArrowActive )
		{
			// Y Axis is flipped
			Vector3 arrowScreenPos = Camera.main.WorldToScreenPoint(Tutorial3DArrowPosition + Camera.main.transform.right * 3.6f + Vector3.up * 2.2f);
			Vector2 blackArrowSize = new Vector2( Tutorial3DArrow.width* (Screen.width / 1024f), Tutorial3DArrow.height* (Screen.height / 768f) );

			Rect imgPos = new Rect( arrowScreenPos.x + blackArrowSize.x, Screen.height - arrowScreenPos.y, blackArrowSize.x, blackArrowSize.y );
			
			Matrix4x4 oldMatrix = GUI.matrix;

			GUIUtility.ScaleAroundPivot( new Vector2(-1,1),new Vector2 (imgPos.xMin, imgPos.yMin));
			GUI.DrawTexture( imgPos,Tutorial3DArrow);

			
			GUI.matrix = oldMatrix;
		}

        if (TutorialDialog.Menu)
			TutorialDialog.Menu.OnGUICall();
    }


    public void UpdateNPCs() 
	{
		villageNPC[] vNPCs = FindObjectsOfType( typeof(villageNPC) ) as villageNPC[];

		foreach( villageNPC vNPC in vNPCs )
		{
			vNPC.UpdateOverheadIcons();
		}
	}

	private PopupStateEnum PopupState = PopupStateEnum.None;
	private enum PopupStateEnum
	{
		ConfirmSell,
		Informational,
		None, 
		Bridge,
	}

	public bool IncreaseQuestProgress(object checkData)
	{
		bool questAffected = false;
		
		string toolID = checkData as string;
		if( toolID == null )
			toolID = string.Empty;
		
		foreach(QuestStatus qSatus in gs.m_SaveData.m_QuestStatusList)
		{
			if (qSatus.Status != QuestStatus.status.Started)
				continue;
			
			SubCategory qCategory = GenericEditor.GetSingleItem("Group_Quests:UniqueID:"+ qSatus.QuestID);
			if (!qCategory)
				continue;
			
			List<SubCategory> questObjectives = GenericEditor.GetGroup("Group_QuestObjectives_"+qCategory.UniqueID);
			
			int ObjectivesComplete = 0;
			
			// Make Toys,  Discover, PlayMiniGame, Buy and Place Objects, Use Stars, Manipulate Building
			for(int i=0;i<questObjectives.Count;i++)
			{
				SubCategory itemtocheck = questObjectives[i];
				int amt = qSatus.AmtDone2[i] + 1;
                bool updateItemCount = false;
				switch(itemtocheck.GetProp("Objective"))
				{
				case "Make Toys":
					
					SubCategory toyObject = GenericEditor.GetSingleItem("Group_ToyRequirement_"+itemtocheck.UniqueID);
					if(toyObject)
					{
						int.TryParse(toyObject.GetProp("Amount"), out amt);
						if(toyObject.GetProp("Name") == toolID)
						{
							updateItemCount = true;
							TutorialDialog.Close();
						}
					}
					break;
					
				case "Discover":
					if( checkData is GameObject )
					{
						GameObject go = checkData as GameObject;
						if(go && itemtocheck.GetProp("Item to collect") == go.name)
						{
							//  remove it from the object list
							foreach( QuestObject qos in gs.m_SaveData.m_QuestObjects )
							{
								Vector3 offset = qos.Position - go.transform.position;
								
								if(offset.sqrMagnitude <= 1.0f)
								{
									gs.m_SaveData.m_QuestObjects.Remove(qos);
									break;
								}
							}
							
							int.TryParse(itemtocheck.GetProp("Amount to collect"), out amt);
							updateItemCount = true;
						}
					}
					break;
					
				case "PlayMiniGame":

					if(string.IsNullOrEmpty(toolID) == false)
					{
						string[] minigameResult = toolID.Split(new char[] {':'});

						if(itemtocheck.GetProp("Minigame to play") == minigameResult[0] && minigameResult.Length > 1)
						{
							int score = 0;
							int.TryParse( minigameResult[1], out score );
							// Score Required
							int requiredScore = 0;
							int.TryParse( itemtocheck.GetProp("Score Required"), out requiredScore );
							amt = 1;
							updateItemCount = score >= requiredScore;
						}
					}
					break;
					
				case "Buy and Place Objects":
					
					string placeItemID = GenericEditor.GetItemProperty("Group_PlaceItems_"+itemtocheck.UniqueID, "Item");
					string placePrefabName = GenericEditor.GetItemProperty("Group_Items:UniqueID:"+placeItemID, "Prefab");
					
					GridMapObject placedBuilding = checkData as GridMapObject;
					if(placedBuilding)
					{
						string buildingName = placedBuilding.name.Replace("(Clone)", string.Empty);
						if(placePrefabName == buildingName && placing != placedBuilding.gameObject)
						{
							int.TryParse(itemtocheck.GetProp("Amount to collect"), out amt);
							
							updateItemCount = true;
						}
					}
					
					break;
					
				case "Use Star":
					string starBuildingID = itemtocheck.GetProp("Building to Complete");
					string starPrefabName = GenericEditor.GetItemProperty("Group_Items:UniqueID:"+starBuildingID, "Prefab");
					
					GridMapObject starBuilding = checkData as GridMapObject;
					if(starBuilding)
					{
						string buildingName = starBuilding.name.Replace("(Clone)", string.Empty);
						if(starPrefabName == buildingName && starBuilding.underConstruction() == false)
						{
							
							amt = 1;
							updateItemCount = true;
						}
					}
					
					break;
					
				case "Manipulate Building":
					
					string manipulateBuildingID = itemtocheck.GetProp("Building to Manipulate");
					string manipulatePrefabName = GenericEditor.GetItemProperty("Group_Items:UniqueID:"+manipulateBuildingID, "Prefab");
					
					GridMapObject manipulatedBuilding = checkData as GridMapObject;
					if(manipulatedBuilding)
					{
						string buildingName = manipulatedBuilding.name.Replace("(Clone)", string.Empty);
						if(manipulatePrefabName == buildingName && manipulatedBuilding.underConstruction() == false)
						{
							string manipulateAction = itemtocheck.GetProp("Manipulate Action");
							
							bool actionDone = (manipulateAction.Contains("Move") && manipulatedBuilding.Moved) || (manipulateAction.Contains("Rotate") && manipulatedBuilding.Rotated);
							if( actionDone )
							{
								amt = 1;
								updateItemCount = true;
							}
						}
					}
					
					break;
				}
				
				if(updateItemCount)
				{
					// Add progress on this quest objective
					questAffected = true;
					qSatus.AmtDone2[i] = Mathf.Min( qSatus.AmtDone2[i] + 1, amt );
				}
				
				if( qSatus.AmtDone2[i] >= amt )
				{
					// This objective item is complete
					ObjectivesComplete++;
				}
			}
			
			if(ObjectivesComplete >= questObjectives.Count)
			{
                qSatus.Status = QuestStatus.status.Finished;

                if (qCategory.UniqueID == "9c18738c-c205-487b-94f4-260330f92aa1")
                {
                    foreach (Transform child in mapContainer.transform)
                    {
                        GridMapObject building = child.GetComponent<GridMapObject>();

                        if (building != null && building.toolBuildingID == "37b7b775-03d7-4fbe-9128-53f13e78b749")
                        {
                            if (building.myNPCscr != null)
                            {
                                building.myNPCscr.OnTapMe();
                            }

                            building.Invoke("setupNPCs", 0.1f);
                            break;
                        }
                    }
                }

                questAffected = true;

				gs.PlaySound( sfx_QuestCompleted, listener.transform.position, 1.0f, 1.0f, false, null, 2 );
			}
		}
		
		// If we had success advancing
		if( questAffected )
		{
			UpdateNPCs();
			GridMap_save(false);
			Invoke("ShowTutorialScreens",0.01f);
		}

		return questAffected;
	}
	
	public void SpawnQuestItems(SubCategory objective, Vector3 sourcePos, List<QuestObject> questsFromSave)
	{
		int questChecks = 1;
		
		if( questsFromSave != null )
		{
			questChecks = questsFromSave.Count;
		}
		else 
		{
			// This objective (brought in from the NPCs) is how many items we expect to spawn
			int.TryParse(objective.GetProp("Amount to collect"), out questChecks);
		}
		
		for(int i=0;i<questChecks;i++)
		{
			string toSpawn = string.Empty;
			QuestObject questData = questsFromSave == null ? null : questsFromSave[i];
			if( questData == null )
			{
				toSpawn = objective.GetProp("Item to collect");
			}
			else 
			{
				toSpawn = questData.PrefabName;
			}
			
			GameObject newItem = Instantiate(Resources.Load("ExploreCollect/"+toSpawn)) as GameObject;
			newItem.name = newItem.name.Replace("(Clone)",string.Empty);
			
			GridMapObject gridScript = newItem.AddComponent<GridMapObject>();
			
			gridScript.width = 1;
			gridScript.length = 1;
			gridScript.height = 1;
			gridScript.toolBuildingID = string.Empty;
			
			if( questData == null )
			{
				float minDist = 20.0f;
				float.TryParse(objective.GetProp("Minimum distance from Quest Giver"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out minDist);
				minDist *= minDist;
				
				int sanity = 600;
				
				do
				{
					float mapExtea = 28.0f;
					
					newItem.transform.position = new Vector3(UnityEngine.Random.Range(-mapExtea, mapExtea),0,UnityEngine.Random.Range(-mapExtea, mapExtea));							
					
					sanity --;
				}
				while( sanity > 0 && (!GridMap_checkWalk( newItem.transform.position ) || ( ( sourcePos - newItem.transform.position ).sqrMagnitude < minDist ) ));
				
				// Add Item to Save Data
				QuestObject qo = new QuestObject();
				qo.Position = newItem.transform.position;
				qo.PrefabName = toSpawn;
				
				gs.m_SaveData.m_QuestObjects.Add(qo);
			}
			else
			{
				newItem.transform.position = questData.Position;
			}
			
			GridMap_setClearObj(newItem, true);
		}
	}

	private void CheckPlacementQuests()
	{
		// Quick Check to see if any quests need placeables to be found
		bool checkNow = false;
		
		foreach(QuestStatus qSatus in gs.m_SaveData.m_QuestStatusList)
		{
			if (qSatus.Status != QuestStatus.status.Started)
				continue;
			
			SubCategory qCategory = GenericEditor.GetSingleItem("Group_Quests:UniqueID:"+ qSatus.QuestID);
			if (!qCategory)
				continue;
			
			SubCategory questObjective = GenericEditor.GetSingleItem("Group_QuestObjectives_"+qCategory.UniqueID);							
			if (questObjective)
			{
				bool oStars = questObjective.GetProp("Objective") == "Use Star";
				bool oBuild = questObjective.GetProp("Objective") == "Buy and Place Objects"; 
				
				if( oStars || oBuild )
				{
					checkNow = true;
				}
			}
		}
		
		
		
		if( checkNow )
		{
			GridMapObject[] build = FindObjectsOfType( typeof(GridMapObject) ) as GridMapObject[]; 
			
			if( build != null )
			{
				foreach(GridMapObject grid in build)
				{
					if( IncreaseQuestProgress(grid) )
					{
						// Update the tutorial closing (only closes of finished)
						TutorialDialog.Close();
					}
				}
			}
		}
	}
	
	
	
	void PopupResult(PopupDialog.Result result)
	{
		switch(PopupState)
		{
		case PopupStateEnum.Informational:
			//  Do nothing, just as a heads up
			break;
		case PopupStateEnum.Bridge:
			if(gs.GetQuestStatus("8f9990f1-7dc2-48e5-9a2d-9e672828aab0") == QuestStatus.status.Finished)
			{
				Invoke ("ShowTutorialScreens", 0.001f);
			}
			
			break;
		case PopupStateEnum.ConfirmSell:
			if(result == PopupDialog.Result.Yes)
			{     
				SubCategory item = GenericEditor.GetSingleItem("Group_Items:Prefab:" + placing_info.name.Replace("(Clone)",string.Empty));

				// Free up the elf
				elfRedundant(placing_info.constructElf);
				
				// Get my price reset
				int bells = 0;
				int stars = 0;
				int.TryParse(item.GetProp("Bell Cost"), out bells);							
				int.TryParse(item.GetProp("Star Cost"), out stars);
				
				Debug.LogError("I SOLD A STRUCTURE");

				gs.m_SaveData.m_bells += bells;
				gs.m_SaveData.m_stars += stars;
				
				StopPlacingObject();
			}
			else
			{
				gs.PlaySound(sfx_buildingPlace, transform.position, 1.0f, 1.0f, false, null);
				
				placing.transform.position = placingOldPos;
				placing.transform.rotation = placingOldRot;
				placing_info.orientation = placingOldOrientation;
				
				if(placing_mesh != null)
					placing_mesh.material.SetColor("_Color", Color.white);
				placing_info.setupNPCs();
				
				GridMap_setClearObj(placing, true);
				GridMap_save(false);
				changeVillageState(villageStates.playing);
				
				gs.touchTap = false;
			}
			break;
		}
		
		PopupState = PopupStateEnum.None;
	}
	
	private void StopPlacingObject()
	{
		DestroyImmediate(placing);
		placing = null;

		GridMap_save(false);
		
		if(villageState == villageStates.placing_object)
			changeVillageState(villageStates.playing);
	}
	
	public static string L( string identifier )
	{
		return GameUtil.GetString(identifier);
	}
	
	//  ALL THIS IS DEBUG, TO SEE OUR GRID MAP
	public void showLocked()
	{
		if(Input.GetKeyDown(KeyCode.G))
		{
			Debug.Log("show locked map");
			GameObject cube;
			Vector3 posn = Vector3.zero;
			GUI.color = new Color(1.0f,0.0f,0.0f,0.5f);
			
			
			//  get middle section of map
			Vector3 srcPos = gs.m_SaveData.m_camTarg;
			srcPos.y = 0;
			int mapRad = 25;
			
			srcPos = getSnapPos(srcPos);
			
			int xx;
			int xmin = (int)(srcPos.x) - mapRad;
			int zmin = (int)(srcPos.z) - mapRad;
			int xmax = (int)(srcPos.x) + mapRad;
			int zmax = (int)(srcPos.z) + mapRad;
			xmin = Mathf.Clamp(xmin, -58, 58);
			zmin = Mathf.Clamp(zmin, -58, 58);
			xmax = Mathf.Clamp(xmax, -58, 58);
			zmax = Mathf.Clamp(zmax, -58, 58);

			int onwhat = 0;
			for(int zz = zmin; zz < zmax; zz++)
			{
				for(xx = xmin; xx < xmax; xx++)
				{
					int array_xx = xx + gridMid;
					int array_zz = zz + gridMid;
					
					posn.x = xx;
					posn.y = 0.1f;
					posn.z = zz;
					
					if(GridMap[array_xx, array_zz].lockID == 0)
						onwhat = 0;
					else
						onwhat = 1;

					if(GridMap[array_xx, array_zz].occupied)
						onwhat += 2;
					
					if(onwhat == 0)
						continue;
					
					Color newCol;
					
					if((onwhat & 1) == 1)
					{
						newCol = new Color(1.0f,0.0f,0.0f,0.5f);
					}
					else if(GridMap[array_xx, array_zz].roadPath)
					{
						newCol = new Color(1.0f,1.0f,0.0f,0.5f);
					}
					else
					{
						newCol = new Color(0.0f,0.0f,1.0f,0.5f);
					}
					
					//  visit the grid and make some tiles
					cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
					cube.transform.position = posn;
					cube.transform.localScale = new Vector3(0.8f,0.1f,0.8f);
					
					cube.GetComponent<Renderer>().material.color = newCol;
					
					Destroy(cube,3);
				}
			}
		}
	}
	
	
	//  draw bounds for unlock map
	void OnDrawGizmos()
	{
		Gizmos.color = new Color(1.0f,0.0f,0.0f, 0.5f);

		Vector3 position =  Vector3.zero;

		Vector3 dimensions = new Vector3(2, 0.15f, 2);
		
		Gizmos.DrawWireCube(position, dimensions);
	}

	void ShowGarraRo()
	{
		Debug.Log("ShowAd: " + gs.m_SaveData.ServedGarraRo);
		if (gs.m_SaveData.ServedGarraRo <= 0)
		{
			if (GarraRo.MostRecentlyDownloadedPicture)
			{
				GarraRo.DisplayedPicture = GarraRo.MostRecentlyDownloadedPicture;
				GarraRo.MostRecentlyDownloadedPicture = null;
			}
			StartCoroutine(METRIC.m.SendJSON());
			gs.m_SaveData.ServedGarraRo++;
		}else{
			gs.m_SaveData.ServedGarraRo = 0;
		}
	}
}
