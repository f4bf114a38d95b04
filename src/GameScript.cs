/*
 * Central controller that survives scene loads and runs a state machine in gameState: Update moves
 * it on, and OnGUI draws the screen for each state. updateTouch turns raw touches into shared
 * gesture fields that checkTouch and the quickBut helpers read. The player's SaveData is held
 * here. Start loads it through Load, which reads JSON for the current format and older line-based
 * formats through the reflection readers. Save and SaveGameHistory write it back to
 * PreviewLabs.PlayerPrefs. The options screens post account, upload and restore requests through
 * MFAPI; their callbacks open PopupDialog prompts, and PopupResult handles the answers and picks
 * the next state.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using MiniJSON;
using LitJson;


/// <summary>
/// Attach this script to an empty GameObject, name it something like 'Game' and make it a prefab, which
/// you then instantiate in each level. From any script you can get at it via a static function: e.g. GameScript.i();
/// </summary>

public class GameScript : MonoBehaviour
{
    private const string separator = "|";
    public const int CurrentSaveGameVersion = 4;

    /// <summary>
    /// Singleton reference returned by i(). It is assigned at the top of every Update rather than
    /// in Awake, so i() returns null until this component's first Update has run.
    /// </summary>
    static GameScript _instance = null;

    public VillageScript village;
    /// <summary>
    /// PublicVersion and Version are joined with a dot in the version label on the options screen.
    /// </summary>
    public string PublicVersion;
    public string Version;

    bool _AmazonVersion = false;
    bool iOS_StoreAvailable;
    public bool GoogleMarketAvailable;
    /// <summary>
    /// Queue of history file names in persistentDataPath waiting for upload. setFilesToSave
    /// rebuilds it, saveFileToServer always sends entry 0, and the success callback deletes that
    /// file and rebuilds the list, so the queue drains one file per server round trip.
    /// </summary>
    ArrayList filesToSave;

    /// <summary>
    /// Checked when the village is about to load on December 24 or 25; a true flag stops the comic
    /// scene from loading again that day. Neither flag is set in this class.
    /// </summary>
    [HideInInspector]
    public bool shownEve;
    [HideInInspector]
    public bool shownXmas;

    /// <summary>
    /// True while a login or save-list request is outstanding; renderOptionsAccountExisting hides
    /// its inputs while it is set, and entering optionsAccountExisting clears it.
    /// </summary>
    [HideInInspector]
    bool loging = false;
    /// <summary>
    /// Logged-in account, or null when logged out. Awake rebuilds it with only the email when the
    /// "loggedAccount" key exists. The options screens test it for null to choose between login and
    /// logout and to block save and restore.
    /// </summary>
    [HideInInspector]
    public User dataUser;
    /// <summary>
    /// Set once an upload has been started, so renderOptionsSave, which runs every GUI pass, does
    /// not post the same file again; the upload success callback clears it to allow the next file.
    /// </summary>
    [HideInInspector]
    bool savingGame;
    /// <summary>
    /// Server save summaries filled by onRestoreSaveGamesOk, each a dictionary with idSaveGame,
    /// date (a DateTime), xp and level. The restore screen draws nothing in the loading sub-state
    /// until this list is non-null.
    /// </summary>
    [HideInInspector]
    ArrayList dataGamesRestore;
    /// <summary>
    /// Set when a password recovery request is sent, which hides the redeem form; entering
    /// optionsRedeemPassword clears it.
    /// </summary>
    [HideInInspector]
    bool redeemingPassword;

    /// <summary>
    /// Sub-state of the restore screen; PopupResult reads it to decide what a Yes, No or OK answer
    /// means while gameState is optionsRestore.
    /// </summary>
    private RestoreOptionStates currentRestoreOptionStates = RestoreOptionStates.restoreOptionCreateUser;
    /// <summary>
    /// Save entry chosen from the restore list, held while the confirmation popup is open;
    /// enterOptionRestore clears it on every entry to the screen.
    /// </summary>
    [HideInInspector]
    Dictionary<string, object> dicRestoreFileSelected;

    public AudioClip musicTrackGrumpkin;
    public AudioClip[] musicTracksMiniGames;
    public AudioClip[] musicForMenu;
    public AudioClip musicForVillage;

    public GUIStyle fontHudSmall;
    public GUIStyle fontHudLarge;
    public GUIStyle styleMenuBut;
    public GUIStyle styleMenuButSml;
    public GUIStyle textStyle;
    public GUIStyle butStyle;
    public GUIStyle optionBack;
    public GUIStyle sliderStyle;
    public GUIStyle thumbStyle;

    public Texture icon_checkBox;
    public Texture icon_checkBoxOn;
    public Texture icon_check;
    public Texture2D icon_loading;
    public Texture2D menuWhite;
    public Texture2D menuMainTitle;
    public GUIStyle resultGuiStyle;

    /// <summary>
    /// Steps of the restore flow in order: no user, list shown, confirmation asked, download
    /// running, finished and waiting for OK.
    /// </summary>
    public enum RestoreOptionStates
    {
        restoreOptionCreateUser,
        restoreOptionLoadingFiles,
        restoreOptionAskReplacingFile,
        restoreOptionReplacingFile,
        restoreOptionReplacingFileOk,
    }

    /// <summary>
    /// Members are cast to int and used as indexes into the array from
    /// GameUtil.getCurrentGUIPositions, so their order must match the positions in the options
    /// control prefab; inserting or reordering a member shifts every later index.
    /// </summary>
    enum OptionsControlIDs
    {
        Background,
        Frame,
        Music,
        Sound,
        BackButton,
        ClearVillage,
        ClearVillage2,
        UnlockLevel40,
        Account,
        Save,
        Restore,
        FrameAccount,
        inputEMailCreateAccount,
        labelEMailCreateAccount,
        labelPasswordCreateAccount,
        inputPasswordCreateAccount,
        btnLoginExistingAccount,
        btnCreateAccount,
        FrameAccountExisting,
        btnContinueAccountExisting,
        labelGenericWaiting,
        FrameAccountSave,
        btnLoadGame,
        FrameRestore,
        FrameRedeemPassword,
        btnGoToRedeemPassword,
        btnRedeemPassword,
        labelTitleReedemPassword,
        CheckBox,
    }

    /// <summary>
    /// Worked out from SystemInfo.deviceModel, lowercased, on every read; the _AmazonVersion field
    /// plays no part. In this class it only chooses which of two store pages the review prompt
    /// opens.
    /// </summary>
    public bool AmazonVersion
    {
        get
        {
            if (SystemInfo.deviceModel.ToLower().Contains("amazon")) return true;
            return false;
        }
    }

    /// <summary>
    /// Base interval for getGrumpCoolDown, in hours; that method raises any value at or below 0.5
    /// to 0.5 and stores the raised value back here.
    /// </summary>
    public float tweak_grumpkinAttackTimeHours = 5.0f;
    public int tweak_starting_bells = 999;
    public int tweak_starting_stars = 99;
    public int tweak_XP_to_level2 = 20;
    [HideInInspector]
    public float tweak_touch_dragSpeed = 0.01f;
    /// <summary>
    /// tweak_touch_zoomSpeed scales the pinch distance change and tweak_touch_rotSpeed the twist
    /// angle in updateTouch.
    /// </summary>
    public float tweak_touch_zoomSpeed = 0.1f;
    public float tweak_touch_rotSpeed = 1.0f;

    public float tweak_mouse_dragSpeed = 0.15f;
    public float tweak_mouse_zoomSpeed = 0.1f;
    public float tweak_mouse_wheel_speed = 0.5f;
    public float tweak_mouse_rotSpeed = 0.01f;

    /// <summary>
    /// Minimum gap in pixels that quickBut, and quickButHold or quickButHoldWithText with clamp
    /// set, keep between a button and the screen edges.
    /// </summary>
    [HideInInspector]
    public float borderSize = 3.0f;

    /// <summary>
    /// Returns the instance captured in Update; callers that run before the first Update get null.
    /// </summary>
    public static GameScript i()
    {
        return GameScript._instance;
    }

    //--------------------------------------------------------------------------------------
    public enum gameStates
    {
        /// <summary>
        /// Update and OnGUI both switch on these values; a state with no case in either simply
        /// waits. changeState is the only method that assigns gameState.
        /// </summary>
        gpcScreen,
        pubScreen,
        mainMenu,
        briefing,

        loadLevel,
        waitLoadLevel,

        playing,

        options,
        howToPlay,
        featuredApp,
        optionsAccount,
        optionsAccountExisting,
        optionsSave,
        optionsRestore,
        optionsRedeemPassword,
    }

    /// <summary>
    /// Starts at pubScreen, but Start calls changeState before the first Update, moving it to
    /// mainMenu or, in the editor shortcut, to playing.
    /// </summary>
    [HideInInspector]
    public gameStates gameState = gameStates.pubScreen;

    /// <summary>
    /// Builds December 24 of the current year and compares its day of year with today's, so the
    /// result is true on that one date only.
    /// </summary>
    public bool xmasEve()
    {
        DateTime dt1 = new DateTime(DateTime.Now.Year, 12, 24);
        int dif = dt1.DayOfYear - DateTime.Now.DayOfYear;
        if (dif == 0)
        {
            Debug.Log("its xmas EVE !");
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same check as xmasEve for December 25.
    /// </summary>
    public bool xmasDay()
    {
        DateTime dt1 = new DateTime(DateTime.Now.Year, 12, 25);
        int dif = dt1.DayOfYear - DateTime.Now.DayOfYear;
        if (dif == 0)
        {
            Debug.Log("its XMAS DAY !");
            return true;
        }
        return false;
    }
    //--------------------------------------------------------------------------------------
    public int loadLevel
    {
        // The setter stores value + 1 and the getter returns the stored value, so loadLevel = 1
        // reads back as 2 and loadLevel = 7 reads back as 8. The read-back value is the scene
        // index given to LoadLevelAsync, and Update tests loadLevel == 2 for the village.
        get
        {
            return _loadLevel;
        }
        set
        {
            _loadLevel = value + 1;
        }
    }

    public enum minigames
    {
        SnowballFrenzy,
        Tapper,
        NaughtyOrNice,
        CocoChaos,
        RedsFlightSchool,
        CinnamonBakery
    }

    /// <summary>
    /// Maps a scene number to a minigames value as an int. Scenes 3 to 6 map to their own games,
    /// while scene 2 and every unmatched number, including 7 and above, give SnowballFrenzy. No
    /// input gives Tapper.
    /// </summary>
    public int getMiniFromLevel(int levl)
    {
        minigames mini = minigames.SnowballFrenzy;

        switch (levl)
        {
            case 2:
                mini = minigames.SnowballFrenzy;
                break;
            case 3:
                mini = minigames.CocoChaos;
                break;
            case 4:
                mini = minigames.NaughtyOrNice;
                break;
            case 5:
                mini = minigames.RedsFlightSchool;
                break;
            case 6:
                mini = minigames.CinnamonBakery;
                break;
        }

        return (int)mini;
    }

    //--------------------------------------------------------------------------------------
    int _loadLevel = 1;

    /// <summary>
    /// Order matters: player prefs defaults, the duplicate check, the sound container, then game
    /// data, because ClearVillageSaveData reads starting values from GenericEditor, which
    /// m_GameData.Load must fill first.
    /// </summary>
    void Awake()
    {
        // Sets a Mono runtime environment switch that selects its reflection-based serializer; it
        // is set first so it is in place before any serialization in this process.
        System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
        // Seeds the two keys so later GetInt calls in addStarsPurchased, saveCurrentLevel and the
        // village reset read 0 and 1 on first launch.
        if (!PreviewLabs.PlayerPrefs.HasKey("starsPurchased")) PreviewLabs.PlayerPrefs.SetInt("starsPurchased", 0);
        if (!PreviewLabs.PlayerPrefs.HasKey("currentLevel")) PreviewLabs.PlayerPrefs.SetInt("currentLevel", 1);
        // Obtains the MFAPI instance here, before any options screen posts requests through it.
        MFAPI.GetInstance();

        base.useGUILayout = false;
        // GLOBAL.GAMESCRIPT records that a GameScript already exists, so a copy created when the
        // prefab is placed in another level destroys its own GameObject. Destroy takes effect at
        // the end of the frame, so the rest of Awake still runs on that copy.
        if (GLOBAL.GAMESCRIPT)
        {
            UnityEngine.Object.Destroy(base.gameObject);
        }
        GLOBAL.GAMESCRIPT = true;
        // Keeps this component, with its state and save data, alive across scene loads.
        DontDestroyOnLoad(this);

        // init a sound container that we can use to throw sound objects in
        soundContainer = new GameObject("soundContainer");
        soundContainer.transform.parent = base.gameObject.transform;
        DontDestroyOnLoad(soundContainer);

        bigScreen = false;

        // GenericEditor must sit on the same GameObject; its Load fills the tables that
        // GetItemProperty reads in ResetPlayerValues, CalcNextLevelXP and the reward and rank
        // readers.
        m_GameData = GetComponent<GenericEditor>();
        m_GameData.Load();
        // Fresh SaveData with level 1, starting bells and stars and a new grumpkin countdown;
        // Start resets it again and then tries to load the stored save over it.
        this.ClearVillageSaveData();

        // The login email lives in Unity's PlayerPrefs, a separate store from the
        // PreviewLabs.PlayerPrefs that holds the save data.
        if (PlayerPrefs.HasKey("loggedAccount"))
        {
            dataUser = new User();
            dataUser.email = PlayerPrefs.GetString("loggedAccount");
        }
    }

    /// <summary>
    /// Log callback attached in Start only in debug mode. For each message it opens log.txt for
    /// appending, writes the message, the stack trace and a blank line, then closes the file.
    /// </summary>
    void Logger(string condition, string stacktrace, LogType type)
    {
        if (!GLOBAL.DEBUGMODE) return;

        StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/log.txt",true);
        sw.WriteLine(condition);
        sw.WriteLine(stacktrace);
        sw.WriteLine(string.Empty);
        sw.Close();
    }

    // Use this for initialization
    void Start()
    {
        // In debug mode the previous log.txt is deleted before Logger is attached, so each run
        // starts a new file.
        if (GLOBAL.DEBUGMODE)
        {
            File.Delete(Application.persistentDataPath + "/log.txt");
            Application.logMessageReceived += new Application.LogCallback(this.Logger);
            
            Debug.Log("Currrent Time: " + DateTime.Now.ToString());
        }
        METRIC.SEND("game|run");
        touchTap = false;
        Cursor.lockState = CursorLockMode.None;

        // Must run before the two font sizes below, which use butScale. butScale stays between 1.0
        // and 1.4, so the small font ends up 14 to 19 px and the large one 28 to 39 px.
        SetScalars();

        fontHudSmall.fontSize = (int)(14.0f * butScale);
        fontHudLarge.fontSize = (int)(28.0f * butScale);
        // The options and menu screens read skins and control prefabs from this object; it is null
        // when the current scene has no MainMenuAssets.
        MainMenuAssetsScript = FindObjectOfType(typeof(MainMenuAssets)) as MainMenuAssets;
        GameUtil.m_GameScript = this;

        
        // Resets again so Load starts from defaults; the older line readers fill the existing
        // object field by field, so any field they do not mention keeps these values.
        this.ClearVillageSaveData();

        // The reward and rank arrays are read once here; getGrumpNumSpawn and the other bracket
        // lookups index into them later.
        getGrumpInfo();
        getRankInfo();

        
        // START GAME
        if (Application.isEditor && Application.loadedLevel > 1)
        {
            m_SaveData.m_Level = 40;
            m_SaveData.m_bells = 2000;
            m_SaveData.m_stars = 2000;
            
            changeState(gameStates.playing);
            Debug.Log("Loaded Level" + Application.loadedLevel);
            return;
        } else
        {
            // Load is tried twice. The first failure logs crashlog, restores the PreviewLabs
            // backup and loads again; a second failure only sends a metric and leaves m_SaveData
            // as it was when the exception was thrown.
            IsRealGame = true;
            changeState(gameStates.mainMenu);
            // Cleared here so the log written on failure shows the steps recorded by this run of
            // Load.
            crashlog = string.Empty;
            try
            {
                Load();
            }
            catch
            {
                try
                {
                    Debug.Log("[FAILED TO LOAD SAVEDATA! CRASH LOG:]\n" + crashlog);
                    Debug.Log("[FAILED TO LOAD SAVEDATA!] Attmpting to use v1.3 backup!");
                    PreviewLabs.PlayerPrefs.RestoreBackup();
                    Load();
                }
                catch (Exception e)
                {
                    METRIC.SEND("savedataerror|MAJOR ERROR OLD DATA UNABLE TO BE READ|" + e.ToString());
                }
            }
            
            // The next-level threshold depends on the loaded level, so it is recalculated after
            // loading.
            this.CalcNextLevelXP();

            playMenuMusic();
            ShowLevelUp = false;
        }

        Debug.Log("DeviceName: " + SystemInfo.deviceName);
        Debug.Log("DeviceModel: " + SystemInfo.deviceModel);
    }

    /// <summary>
    /// butScale is width / 960 clamped to 1.0–1.4: 1280 wide gives 1.333, 1920 gives 2.0 and is cut
    /// to 1.4, and 800 gives 0.833 and is raised to 1.0. A height of 480 or more picks the large
    /// text and button styles and a 60 px slider thumb; otherwise the small styles and a 40 px
    /// thumb are used.
    /// </summary>
    public void SetScalars()
    {
        GameUtil.m_MobilePhoneBig = false;
        butScale = Screen.width / 960.0f;
        if (Screen.height >= 480) GameUtil.m_MobilePhoneBig = true;

        if (butScale > 1.4f) butScale = 1.4f;
        // Small iphones leave this at 1! otherwise it kindof freezes.
        if (butScale < 1.0f) butScale = 1.0f;
        
        // textStyle and butStyle are made to refer to the chosen GUIStyle objects, so setting
        // their fontSize also resizes fontHudLarge and styleMenuBut (or the small pair).
        if (GameUtil.m_MobilePhoneBig)
        {
            // Big Phone
            textStyle = fontHudLarge;
            textStyle.fontSize = (int)(28.0f * butScale);
            butStyle = styleMenuBut;
            butStyle.fontSize = (int)(28.0f * butScale);
            thumbStyle.fixedWidth = 60.0f;
            GameUtil.m_MobilePhoneBig = true;
        }
        else
        {
            // Small phone
            textStyle = fontHudSmall;
            textStyle.fontSize = (int)(14.0f * butScale);
            butStyle = styleMenuButSml;
            butStyle.fontSize = (int)(14.0f * butScale);
            thumbStyle.fixedWidth = 40.0f;
            GameUtil.m_MobilePhoneBig = false;
        }
        
    }
    
    // Check Textures for model --------------
	public void checkSmallTex(GameObject obj)
    {
		// Swaps main textures on every MeshRenderer and SkinnedMeshRenderer under obj for a
		// Resources asset at smallTextures/<texture name>. Textures with width or height of at
		// least 128 are replaced; when no such asset exists, the original texture stays.
		int smallSize = 128;

		int origTextSize = 512;

		if (origTextSize < smallSize) { origTextSize = smallSize*2; }

		// Objects named "NO-GO" are left untouched.
		if (obj.name == "NO-GO") return;

        bool checkedForSmallTexture = false;
        // Only screens narrower than 800 px go on to swap textures; because forceSmallTextures is
        // fixed at true, every wider screen returns at the next check.
        if (Screen.width < 800)
        {
            checkedForSmallTexture = true;
        }
        bool forceSmallTextures = true;
        if (checkedForSmallTexture == false && forceSmallTextures) return;


		// Renderer.materials hands back this renderer's own material instances, so the swap
		// affects only this renderer and not other objects sharing the material.
		MeshRenderer[] children = obj.GetComponentsInChildren<MeshRenderer> ();
		if (children.Length > 0) {
			foreach (MeshRenderer child in children) {
				for (int i = 0; i < child.materials.Length; i++) {
					Material mat = child.materials [i];
                    // The texture's own name is the lookup key, so a small version must be stored
                    // under exactly that name in the smallTextures folder.
                    string matName = mat.mainTexture.name;
                    if (checkedForSmallTexture || mat.mainTexture.width >= origTextSize)
                    {
                        if (mat.mainTexture.width >= smallSize || mat.mainTexture.height >= smallSize)
                        {
                            // Load small texture instead
                            string smallPath = "smallTextures/" + matName;
                            Texture tex = Resources.Load(smallPath) as Texture;
                            if (tex != null)
                            {
                                mat.mainTexture = tex;
                            }
                        }
                    }
				}
			}
		}
		SkinnedMeshRenderer[] children2 = obj.GetComponentsInChildren<SkinnedMeshRenderer> ();
		if (children2.Length > 0) {
			foreach (SkinnedMeshRenderer child in children2) {
				for (int i = 0; i < child.materials.Length; i++) {
					Material mat = child.materials [i];
					string matName = mat.mainTexture.name;
					if (checkedForSmallTexture) {
						if (mat.mainTexture.width >= smallSize || mat.mainTexture.height >= smallSize) {
							// Load small texture instead
							string smallPath = "smallTextures/" + matName;
							Texture tex = Resources.Load (smallPath) as Texture;
							if (tex != null) {
								mat.mainTexture = tex;
							}
						}
					}
				}
			}
		}

    }
    // ------------------------------ 


    public void playMenuMusic()
    {   
        // Random.Range with ints excludes the upper bound, so the index runs from 0 to Length - 1.
        int maxMusic = musicForMenu.Length;
        int rndMusic = UnityEngine.Random.Range(0, maxMusic);

        playMusic(musicForMenu[rndMusic], 1.0f);
    }

    /// <summary>
    /// Looks up the "Experience Required for Next Level" property of the current level's row in
    /// Group_ExpTable. int.TryParse always writes its out value, so the 900000000 set first is
    /// replaced, by 0 when the row is missing or not a number, and grantXP treats 0 as no
    /// threshold.
    /// </summary>
    public void CalcNextLevelXP()
    {
        m_SaveData.m_xpNextLevel = 900000000;

        int.TryParse(
            GenericEditor.GetItemProperty("Group_ExpTable:Level:" + (m_SaveData.m_Level), "Experience Required for Next Level"),
            out m_SaveData.m_xpNextLevel);
        
    }

    /// <summary>
    /// Adds XP and levels up repeatedly, carrying the remainder. With Exp 15, a threshold of 20 and
    /// a grant of 30, Exp becomes 45, one level is gained and Exp drops to 25; if the new threshold
    /// is 40, the loop stops there. Each level gives one star, sets ShowLevelUp, sends a metric and
    /// may schedule a review prompt. From level 40 on, calls do nothing.
    /// </summary>
    public void grantXP(int xpBonus)
    {
        if (m_SaveData.m_Level >= 40) return;

        m_SaveData.m_Exp += xpBonus;
        m_SaveData.m_total_xp += xpBonus;
        // The m_xpNextLevel > 0 guard stops the loop when the threshold lookup returned 0.
        while( m_SaveData.m_xpNextLevel > 0 && m_SaveData.m_Exp >= m_SaveData.m_xpNextLevel)
        {
            m_SaveData.m_Exp -= m_SaveData.m_xpNextLevel;
            ShowLevelUp = true;
            m_SaveData.m_stars++;
            m_SaveData.m_Level++;

            // Unlock Level 2 Achievement
            if(m_SaveData.m_Level==2)
                GPGController.i().AddAchievementProgress("YOUR_ACHIEVEMENT_ID_1", 100.0f);
            UnityEngine.Debug.Log("Levelled UP ! -> " + m_SaveData.m_Level);

            // On every fifth level the review popup opens ten seconds later, until the player has
            // accepted it once (reviewed).
            if (!m_SaveData.reviewed && m_SaveData.m_Level % 5 == 0)
            {
                Debug.Log("Checking Reviewed");
                Invoke("AskUserToReview", 10);
            }

            METRIC.SEND("level|" + m_SaveData.m_Level.ToString());
            // Below level 40 the next threshold is loaded. At 40 the leftover Exp is taken back
            // out of the total and zeroed, so the loop's condition fails with the old threshold
            // still in place.
            if (m_SaveData.m_Level < 40)
            {
                this.CalcNextLevelXP();
            }
            else
            {
                // Max level, cancel all bad stuff
                m_SaveData.m_total_xp -= m_SaveData.m_Exp;
                m_SaveData.m_Exp = 0;
            }
        }
    }

	/// <summary>
	/// Opened through Invoke from grantXP. A Yes answer reaches the final branch of PopupResult,
	/// where ConfirmDialogState is 0, and there the game is marked reviewed and a store page opens.
	/// </summary>
	void AskUserToReview()
	{
		PopupDialog.Open(GameUtil.GetString("Options_ReviewGame"), PopupDialog.Types.NowLater, this);
	}

	float limit180(float ang)
	{
		if (ang >= Mathf.PI)
			ang -= Mathf.PI * 2.0f;

		if (ang <= -Mathf.PI)
			ang += Mathf.PI * 2.0f;

		return ang;
	}
	
	float limit360(float ang)
	{
		if (ang >= Mathf.PI * 2.0f)
			ang -= Mathf.PI * 2.0f;

		if (ang < 0.0f)
			ang += Mathf.PI * 2.0f;

		return ang;
	}

    /// <summary>
    /// Does nothing when no minigame tracks are assigned; otherwise it plays a random one.
    /// </summary>
    public void playRandomGameMusic()
    {
        if (musicTracksMiniGames.Length > 0)
        {
            AudioClip music = musicTracksMiniGames[UnityEngine.Random.Range(0, musicTracksMiniGames.Length)];
        
			playMusic(music, 1.0f);
        }
    }
    
    public void playGrumpkinMusic()
    {
        playMusic(musicTrackGrumpkin, 1.0f);
    }

    /// <summary>
    /// Called by Unity after each scene load with the scene index. Scene 1 is the main menu and
    /// scene 2 the village (village music, or menu music when none is set). Scenes 3 to 7 enter
    /// playing with a random minigame track. Only scene 1, scene 2 and unlisted scenes update
    /// currentLevel.
    /// </summary>
    public void OnLevelWasLoaded(int level)
    {
        // Undoes the Low priority set when the load started in Update.
        Application.backgroundLoadingPriority = ThreadPriority.Normal;

        switch (level)
        {
            default:
                currentLevel = level;
                break;
            case 1:
                currentLevel = level;
                changeState(gameStates.mainMenu);
                Debug.Log("LOADED MAIN MENU");
                if (musicForMenu != null)
                {
                    playMenuMusic();
                }
                break;

            case 2:
                currentLevel = level;
                changeState(gameStates.playing);
                if (musicForVillage != null)
                {
                    playMusic(musicForVillage, 1.0f);
                }
                else if (musicForMenu != null)
                {
                    playMenuMusic();
                }
                break;
            
            case 3:
                // Scene 3 reports the achievement through GPGController only while it is not
                // complete, then sets up like scenes 4 to 7.
                if(!GPGController.i().IsAchievementComplete("YOUR_ACHIEVEMENT_ID_2"))
                    GPGController.i().AddAchievementProgress("YOUR_ACHIEVEMENT_ID_2", 100.0f);
                
            changeState(gameStates.playing);
        
            playRandomGameMusic();
            break;
                
            case 4:
                changeState(gameStates.playing);
                
                playRandomGameMusic();
                break;
                
            case 5:
                changeState(gameStates.playing);
                
                playRandomGameMusic();
                break;
                
            case 6:
                changeState(gameStates.playing);
                
                playRandomGameMusic();
                break;
            case 7:
                changeState(gameStates.playing);

                playRandomGameMusic();
                break;
        }
    }

    /// <summary>
    /// Opens a 0.21 second window in which Update skips updateTouch and checkTouch returns 0, and
    /// clears every gesture flag, so a touch that changed screens cannot also press a control on
    /// the new screen.
    /// </summary>
    public void delayTouch()
    {
        timerTouchDelay = 0.21f;    // delay point for new touches
        touchTap = false;
        touchTapUp = false;
        touchDrag = false;
        touchScale = false;
        touchRot = false;
        dragLeftRight = 0;
        dragUpDown = 0;
        dragRotate = 0;
    }

    /// <summary>
    /// Every transition resets the touch state, starts the 0.1 s block timer and zeroes
    /// timerInState, then runs the new state's entry action. gameState is assigned last, so
    /// anything the entry actions call still sees the previous state.
    /// </summary>
    public void changeState(gameStates newState)
    {
        timerBlockStateChange = 0.10f;
        delayTouch();

        switch (newState)
        {
            case gameStates.gpcScreen:
            case gameStates.pubScreen:
                // The splash screens lock the cursor; the main menu unlocks it.
                Cursor.lockState = CursorLockMode.Locked;
                break;
            case gameStates.mainMenu:
                // ResetShowGarraRo is raised for other scripts, and MainMenuAssets is looked up
                // again because a newly loaded menu scene holds a new instance.
                ResetShowGarraRo = true;
                MainMenuAssetsScript = FindObjectOfType(typeof(MainMenuAssets)) as MainMenuAssets;
                Cursor.lockState = CursorLockMode.None;
                break;
            case gameStates.loadLevel:
                
                break;
            case gameStates.playing:
                // Menu assets are dropped on entering play; the options and help screens
                // dereference MainMenuAssetsScript, so they rely on having come from the main
                // menu.
                MainMenuAssetsScript = null;
                break;
            case gameStates.options:

                break;
            case gameStates.optionsSave:
                // Clearing these busy flags on entry lets each options screen accept input again
                // after a previous request.
                savingGame = false;
                enterOptionSave();
                break;
            case gameStates.optionsAccount:
                logOuting = false;
                enterOptionsAccount();
                creatingAccount = false;
                break;
            case gameStates.optionsAccountExisting:

                enterOptionsAccountExisting();
                loging = false;
                break;
            case gameStates.optionsRestore:
                enterOptionRestore();
                break;
            case gameStates.howToPlay:
                // Creates the help overlay only when the prefab is assigned; the howToPlay state
                // itself draws nothing.
                if(MainMenuAssetsScript.HowToPlayMenu)
                    Instantiate(MainMenuAssetsScript.HowToPlayMenu);
                break;
            case gameStates.optionsRedeemPassword:
                redeemingPassword = false;
                break;
            case gameStates.featuredApp:
				FeatureAppCountdown = 2.0f; // at least 2 seconds -> allow to view the ad
				// renderMenus compares this count against 5 to decide whether Play shows the
				// featured app again within the same 24 hours.
				m_SaveData.FeatureAppRequests++;
				break;
        }
        timerInState = 0.0f;
        gameState = newState;
    }
    internal bool ResetShowGarraRo = false;

    /// <summary>
    /// Seconds spent in the current state; the splash screens advance after 5.
    /// </summary>
    float timerInState;
    /// <summary>
    /// Counts down from 0.1 after each changeState; the loadLevel state waits for it to reach zero
    /// before starting the load, so the loading screen is drawn first.
    /// </summary>
    float timerBlockStateChange;
	/// <summary>
	/// Touch quiet period set by delayTouch; while positive, touches are not read and checkTouch
	/// reports nothing.
	/// </summary>
	[HideInInspector]
    public float timerTouchDelay;
    /// <summary>
    /// Reset at the start of each Update and set by the first BackButtonPressed call that sees
    /// Escape, so only one handler per frame acts on a single press.
    /// </summary>
    bool CaughtBackButton = false;

    public AudioClip sfx_menuMove;
    public AudioClip sfx_menuBack;
    public AudioClip sfx_menuCancel;
    public AudioClip sfx_menuPurchase;
    public AudioClip sfx_menuRotate;
    public AudioClip sfx_menuCreate;
    public AudioClip sfx_menuCheckBox;
    public AudioClip sfx_menuTap;
    public AudioClip sfx_menuTab;
    public AudioClip sfx_menuComplete;
    public AudioClip sfx_menuNoWay;

    /// <summary>
    /// Audio is the looping music source used by playMusic and the options volume slider; audioMenu
    /// plays one-shot menu sounds in playMenuSound.
    /// </summary>
    public AudioSource Audio;
    public AudioSource audioMenu;

    public Font m_SmallFont;
    public Font m_MedFont;
    public Font m_BigFont;

    public bool FeatureAppLoaded;
    /// <summary>
    /// Set when Create Account is pressed; the account screen then shows only a waiting label until
    /// the state is entered again, which clears it.
    /// </summary>
    bool creatingAccount;

    // Update is called once per frame
    void Update()
    {
        // Refreshed every frame so i() returns the surviving instance.
        _instance = this;

        int wid = Screen.width;
        int hi = Screen.height;
        
        // Cleared first so this frame's Escape press can be claimed once.
        CaughtBackButton = false;
        timerInState += Time.deltaTime;
        if (timerBlockStateChange > 0)
        {
            timerBlockStateChange -= Time.deltaTime;
        }
        // While the quiet period lasts, updateTouch is skipped, so the gesture flags keep the
        // cleared values delayTouch set.
        if (timerTouchDelay > 0)
        {
            timerTouchDelay -= Time.deltaTime;
        }
        else
        {
            updateTouch();
        }
        switch (gameState)
        {
            case gameStates.pubScreen:
                // Splash order is pubScreen, then gpcScreen, then mainMenu; each advances on a
                // touch that begins anywhere on screen (bit 1) or after 5 seconds.
                if (checkTouch(0, 0, wid, hi, 0) == 1 || timerInState > 5.0f)
                {
                    changeState(gameStates.gpcScreen);
                    PlaySound(sfx_menuMove, transform.position, 1.0f, 1.0f, false, null, 5);
                }
                break;
            case gameStates.gpcScreen:
                if (checkTouch(0, 0, wid, hi, 0) == 1 || timerInState > 5.0f)
                {
                    changeState(gameStates.mainMenu);
                    PlaySound(sfx_menuMove, transform.position, 1.0f, 1.0f, false, null, 5);
                }
                break;

            case gameStates.mainMenu:
                // Escape on the main menu sends a quit metric and closes the application.
                if (BackButtonPressed())
                {
                    METRIC.SEND("game|quit");
                    Application.Quit();
                    return;
                }
                break;

            case gameStates.loadLevel:
                // Switching to waitLoadLevel first makes this branch run once per load, after the
                // block timer has run out.
                if (timerBlockStateChange <= 0)
                {
                    changeState(gameStates.waitLoadLevel);
                    // Low background loading priority spends less of each frame on the async load,
                    // so the loading screen keeps drawing smoothly.
                    Application.backgroundLoadingPriority = ThreadPriority.Low;

                    bool showComic = false;
                    // When the village is next (loadLevel reads 2) on December 24 or 25 and that
                    // day's shown flag is false, the ComicScreens scene loads instead.
                    if (xmasEve() && !shownEve) showComic = true;
                    if (xmasDay() && !shownXmas) showComic = true;

                    //comic shown, goes to village after
                    if (loadLevel == 2 && showComic)
                    {
						Application.LoadLevelAsync("ComicScreens");
                    }
                    else
                    {
                        // Leaving the village stores a history snapshot through SaveGameHistory
                        // before the next scene starts loading.
                        if (Application.loadedLevelName == "village") { SaveGameHistory(); }
                        Application.LoadLevelAsync(loadLevel);
                    }
                }
                break;

            case gameStates.waitLoadLevel:
                break;

            case gameStates.playing:
                UpdateInGame();
                break;

            case gameStates.options:
                break;
            case gameStates.howToPlay:
                break;

			case gameStates.featuredApp:
				if(BackButtonPressed())
					LoadVillage();
				else
				{
				    // The featured screen stays for at least the 2 seconds set on entry, clamped
				    // at 0; Escape or the countdown running out both go to LoadVillage.
				    FeatureAppCountdown = Mathf.Max(FeatureAppCountdown - Time.deltaTime, 0);
					if(FeatureAppCountdown <= 0.0f)
						LoadVillage();
				}
				break;
        }
    }

    /// <summary>
    /// X or C toggles the cursor lock during play. This object follows the main camera, so a scene
    /// in the playing state needs Camera.main. While ShowLevelUp is set it is passed to
    /// VillageScript every frame, if one exists; this method does not clear it.
    /// </summary>
    void UpdateInGame()
    {
        if (Input.GetKeyDown(KeyCode.X) || Input.GetKeyDown(KeyCode.C))
        {
            if (Cursor.lockState == CursorLockMode.None)
                Cursor.lockState = CursorLockMode.Locked;
            else
                Cursor.lockState = CursorLockMode.None;
        }

        transform.position = Camera.main.transform.position;

        if (ShowLevelUp)
        {
           VillageScript villageScript = FindObjectOfType(typeof(VillageScript)) as VillageScript;

           if (villageScript)
           {
               villageScript.ShowLevelUp = true;
           }
        }
    }
    
    /// <summary>
    /// touchTap is true in a frame where a touch began and touchTapUp in one where a touch ended;
    /// updateTouch resets both each frame it runs.
    /// </summary>
    [HideInInspector]
    public bool touchTap;
    [HideInInspector]
    public bool touchTapUp;
    /// <summary>
    /// Seconds between the last press and this frame's release, measured with realtimeSinceStartup;
    /// 10000 means nothing was released this frame.
    /// </summary>
    [HideInInspector]
    public float touchTapTime = 10000.0f;
    [HideInInspector]
    public Vector3 touchTapPos = Vector3.zero;
    [HideInInspector]
    public Vector3 touchDownPos = Vector3.zero;
    [HideInInspector]
    public Vector3 touchDragPos = Vector3.zero;
    [HideInInspector]
    public bool touchDrag;
    /// <summary>
    /// True when the release landed within 20 px of the press position, the test used to tell a tap
    /// from a drag.
    /// </summary>
    [HideInInspector]
    public bool touchSame;
    [HideInInspector]
    public bool touchScale;
    [HideInInspector]
    public bool touchRot;
    [HideInInspector]
    public int touchTapFingerID;
    /// <summary>
    /// Pinch amount for this frame: the change in finger gap times tweak_touch_zoomSpeed; it is
    /// only valid when touchScale is true.
    /// </summary>
    [HideInInspector]
    public float touchScaled;
    [HideInInspector]
    public float dragLeftRight;
    [HideInInspector]
    public float dragUpDown;
    [HideInInspector]
    public Vector3 dragRaw = Vector3.zero;
    [HideInInspector]
    public float dragRotate;
    [HideInInspector]
    public int dragFingerID;
    /// <summary>
    /// Real time of the most recent touch start, used to measure touchTapTime.
    /// </summary>
    float touchTimer;
    /// <summary>
    /// Rebuilds all gesture fields each frame from Input.touches. The first moving or stationary
    /// touch gives a one-finger drag scaled by 0.07, so a 30 px move gives 2.1. A second such touch
    /// cancels the drag and produces pinch and twist values from the two fingers instead. Further
    /// touches do not change the results.
    /// </summary>
    void updateTouch()
    {
        touchTap = false;
        touchTapUp = false;
        touchTapTime = 10000.0f;
        touchDrag = false;
        touchScale = false;
        touchRot = false;
        touchSame = false;
        dragLeftRight = 0;
        dragUpDown = 0;
        dragRotate = 0;

        int dragTouchCount = 0;
        Vector2 pos0 = Vector2.zero,
                delta0 = Vector2.zero;
        foreach (Touch touch in Input.touches)
        {
            if (touch.phase == TouchPhase.Began)
            {
                touchTap = true;
                touchTapPos = touch.position;
                touchTapFingerID = touch.fingerId;
                touchDownPos = touchTapPos;
                touchTimer = Time.realtimeSinceStartup;
            }
            if (touch.phase == TouchPhase.Ended)
            {
                touchTapUp = true;
                touchTapPos = touch.position;
                touchTapFingerID = touch.fingerId;
                Vector3 diff = touchDownPos - touchTapPos;
                // Compared squared to avoid a square root: a move of under 20 px counts as the
                // same spot.
                if (diff.sqrMagnitude < 20.0f * 20.0f)
                {
                    touchSame = true;
                }

                // Measured from the most recent Began of any finger, so overlapping touches share
                // one timer.
                touchTapTime = Time.realtimeSinceStartup - touchTimer;
            }

            if (touch.phase == TouchPhase.Moved ||
                touch.phase == TouchPhase.Stationary)
            {
                // Only the first active finger drives the single-finger drag values.
                if (dragTouchCount == 0)
                {
                    touchDrag = true;
                    touchDragPos = touch.position;
                    dragFingerID = touch.fingerId;
                    float scale = 0.07f;
                    dragLeftRight = touch.deltaPosition.x * scale;
                    dragUpDown = touch.deltaPosition.y * scale;
                    dragRaw = new Vector3(touch.deltaPosition.x, touch.deltaPosition.y, 0.0f);
                }
                dragTouchCount++;

                // Two fingers: the drag is cancelled and pinch and twist are worked out from the
                // finger stored as pos0 and this touch.
                if (dragTouchCount == 2)
                {
                    touchDrag = false; dragLeftRight = dragUpDown = 0.0f; dragRaw = Vector3.zero;
                    // oldDist is the current gap between the two fingers and curDist that gap
                    // shifted by both deltas; for gaps of 200 and 230 px and a zoom speed of 0.1,
                    // touchScaled is 3.
                    float oldDist = (touch.position - pos0).magnitude;
                    float curDist = (touch.position + touch.deltaPosition - (pos0 + delta0)).magnitude;
                    this.touchScaled = (curDist - oldDist) * tweak_touch_zoomSpeed;
                    touchScale = true;

                    double rot_screen_degs;
                    Vector2 oldVect = (touch.position - pos0).normalized;
                    Vector2 newVect = (touch.position + touch.deltaPosition - (pos0 + delta0)).normalized;
                    // Vector2.Angle gives an unsigned angle in degrees. The z of the cross product
                    // of the two unit vectors is the sine of the signed angle and supplies the
                    // direction. A 10 degree twist gives 0.1745 rad × sin 10° ≈ 0.0303, × 300 ≈
                    // 9.09, with rotSpeed 1.
                    rot_screen_degs = Vector2.Angle(oldVect, newVect);
                    Vector3 oldNorm = new Vector3(oldVect.x, oldVect.y, 0);
                    Vector3 newNorm = new Vector3(newVect.x, newVect.y, 0);

                    newNorm.Normalize();
                    oldNorm.Normalize();

                    touchRot = true;

                    UnityEngine.Debug.Log("touchRot: " + touchRot);
                    this.dragRotate = (float)(rot_screen_degs * tweak_touch_rotSpeed * Mathf.Deg2Rad);
                    UnityEngine.Debug.Log("dragRotate: " + dragRotate);
                    this.dragRotate *= Vector3.Cross(oldNorm, newNorm).z * 300;
                    UnityEngine.Debug.Log("dragRotate 2: " + dragRotate);
                }
                else
                {
                    // The first finger's position and delta are stored so the second finger can be
                    // compared against them.
                    delta0 = touch.deltaPosition;
                    pos0 = touch.position;
                }
            }
        }

        // A twist, or a drag beyond TouchMovementThreshold, marks the camera as being handled. In
        // the first frame this happens the drag deltas are zeroed, so the starting jump is not
        // applied. The flag clears only in a frame with no tap, release, drag or twist.
        if(touchRot || (touchDrag && (Mathf.Abs(dragLeftRight) > TouchMovementThreshold || Mathf.Abs(dragUpDown) > TouchMovementThreshold)))
        {
            if(!ManipulatedCamera)
            {
                dragLeftRight = dragUpDown = 0;
            }

            ManipulatedCamera = true;
        }
        else if(!touchTap && !touchTapUp && !touchDrag && !touchRot)
        {
            ManipulatedCamera = false;
        }
    }

    /// <summary>
    /// With the default 0, any non-zero drag counts as moving the camera.
    /// </summary>
    public float TouchMovementThreshold = 0.0f;
    /// <summary>
    /// While true, checkTouch reports nothing unless called with extra equal to 3, so buttons do
    /// not fire during camera gestures.
    /// </summary>
    public bool ManipulatedCamera = false;


	/// <summary>
	/// Escape is also the key Unity reports for the mobile back button. This returns true at most
	/// once per frame; later calls in the same frame return false.
	/// </summary>
	public bool BackButtonPressed()
	{
		if (CaughtBackButton)
			return false;

		bool hitBackButton = Input.GetKeyDown (KeyCode.Escape);
		CaughtBackButton = hitBackButton;
		return hitBackButton;
	}

    // x,y = bottom-left corner in touch coordinates, wid = width, hi = height
    public int checkTouch(float x, float y, float wid, float hi, float extra)
    {
        // Returns bit flags summed over every touch inside the rectangle, widened by extra on each
        // side: 1 began, 2 moving or stationary, 4 ended, and 8 as well when the end point is
        // within 20 px of touchDownPos. A tap ending 5 px from its start gives 12. The result is 0
        // during the touch quiet period, and while the camera is being handled unless extra is 3.
        if (timerTouchDelay > 0 || (ManipulatedCamera && extra != 3))
        {
            return 0;
        }

        int output = 0;

        foreach (Touch touch in Input.touches)
        {
            if (touch.position.x >= x - extra)
            {
                if (touch.position.x <= x + wid + extra)
                {
                    if (touch.position.y >= y - extra)
                    {
                        if (touch.position.y <= y + hi + extra)
                        {
                            if (touch.phase == TouchPhase.Began)
                            {
                                output |= 1;
                            }
                            if (touch.phase == TouchPhase.Ended)
                            {
                                Vector3 current = touch.position;
                                current.z = 0.0f;
                                // touchDownPos holds the start of the latest touch of any finger,
                                // set in updateTouch.
                                if ((touchDownPos - current).sqrMagnitude < 20.0f * 20.0f)
                                {
                                    output |= (1 << 2) | (1 << 3);
                                }
                                else
                                {
                                    output |= 1 << 2;
                                }
                            }
                            if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                            {
                                output |= 1 << 1;
                            }
                        }
                    }
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Draws "Loading..." at 25/32 of the width and 7/8 of the height, then an icon that spins at
    /// 80 degrees per second around a point at 30/32 and 29/32 of the screen. The GUI matrix is
    /// saved and restored so the rotation does not affect later GUI drawing.
    /// </summary>
    public void drawLoadingIcon()
    {
        int wid = Screen.width;
        int hi = Screen.height;

		GUI.color = Color.black;
		GUI.Label (new Rect (wid * 25 / 32,
		                     hi * 7 / 8,
		                     200, 40),
		           "Loading...", textStyle);
		GUI.color = Color.white;

		float spinSize = 80.0f * butScale;
		Matrix4x4 m = GUI.matrix;
		float angle = Time.realtimeSinceStartup * 80.0f;
		Vector2 iconPivot = new Vector2 (wid * 30 / 32, hi * 29 / 32);
		GUIUtility.RotateAroundPivot (angle, iconPivot);
		GUI.DrawTexture (new Rect (iconPivot.x - spinSize / 2.0f, iconPivot.y - spinSize / 2.0f, spinSize, spinSize), icon_loading);
		GUI.matrix = m;
    }

    /// <summary>
    /// Immediate-mode drawing for each state, called by Unity one or more times per frame. The
    /// featured-app and loading states draw the title image full screen at depth -1, above other
    /// GUI, with the spinner on top.
    /// </summary>
    void OnGUI()
    {
        int wid = Screen.width;
        int hi = Screen.height;

        switch (gameState)
        {
            case gameStates.pubScreen:
                break;
            case gameStates.gpcScreen:
                break;
            case gameStates.mainMenu:
                renderMenus();
                break;
            case gameStates.playing:
                GUI.depth = 2;
                break;

            case gameStates.featuredApp:
            case gameStates.loadLevel:
            case gameStates.waitLoadLevel:
                GUI.depth = -1;

                GUI.DrawTexture(new Rect(0.0f,
                                        0.0f,
                                        (float)wid, (float)hi),
                                menuMainTitle);

                drawLoadingIcon();

                break;


            case gameStates.options:
                renderOptions();
                break;
            case gameStates.optionsAccount:
                renderOptionsAccount();
                break;
            case gameStates.optionsAccountExisting:
                renderOptionsAccountExisting();
                break;
            case gameStates.optionsSave:
                renderOptionsSave();
                break;
            case gameStates.optionsRestore:
                renderOptionsRestore();
                break;
            case gameStates.optionsRedeemPassword:
                renderOptionsRedeemPassword();
                break;
            case gameStates.howToPlay:
                break;
        }
    }

    /// <summary>
    /// Options page. Controls are laid out relative to GameUtil.m_LastRect, the rectangle of the
    /// previous DrawControl, so the drawing order fixes where the checkboxes and sliders go.
    /// screenScale converts from a 1024×768 reference; on a 2048 wide screen, the 150 unit checkbox
    /// offset becomes 300 px.
    /// </summary>
    void renderOptions()
    {
        // While a reset confirmation is in progress the whole page is drawn disabled.
        if(ConfirmDialogState > 0)
        {
            GUI.enabled = false;
            GUI.color = new Color(1,1,1,2);
        }

        GUISkin oldSkin = GUI.skin;
        GUI.skin = MainMenuAssetsScript.OptionsSkin;

        var screenScale = new Vector2(1024.0f / Screen.width, 768.0f / Screen.height);
        var vertOffset = new Vector2(0, 120.0f * screenScale.y);

        GameUtil.SetControlPrefab(MainMenuAssetsScript.OptionsControls);

        GameUtil.DrawControl(OptionsControlIDs.Background);
        GameUtil.DrawControl(OptionsControlIDs.Frame);

        GameUtil.DrawControl(OptionsControlIDs.Music, vertOffset);
        float sliderMargin = 0.6f;

		float sliderSc = 0.1f;
        // The checkbox takes 10% of the music row's width and sits 150 reference units from the
        // row's left edge.
        Rect sliderLoc = GameUtil.m_LastRect;
		float boxWid = sliderLoc.width * sliderSc;
        sliderLoc.x += 150.0f / screenScale.x;
        sliderLoc.width = boxWid;
        //checkbox
		bool wasOn = m_SaveData.option_musicON;
		m_SaveData.option_musicON = GUI.Toggle (sliderLoc, m_SaveData.option_musicON, GUIContent.none, "Slider CheckBox");
        if (m_SaveData.option_musicON)
        {
            GUI.Box(sliderLoc, GUIContent.none, "Slider CheckBox2");
        }
        
        // Turning music on starts a random menu track and turning it off pauses the music source;
        // playMusic refuses to play while music is off, which is why the restart happens here.
        if (wasOn != m_SaveData.option_musicON)
        {
            Debug.Log("option_musicON=  " + m_SaveData.option_musicON);
            playMenuSound(sfx_menuCheckBox, 1.0f);

			if (m_SaveData.option_musicON) {
                playMenuMusic();
            }
			else {
                Audio.Pause();
            }
        }

        // The volume slider fills the right 60% of the row; the volume is written to the music
        // source on every GUI pass.
        Rect musicSliderLoc = GameUtil.m_LastRect;
        boxWid = musicSliderLoc.width * sliderMargin;
        musicSliderLoc.x = musicSliderLoc.xMax - boxWid;
        musicSliderLoc.width = boxWid;

		m_SaveData.option_musicVol = GUI.HorizontalSlider(musicSliderLoc, m_SaveData.option_musicVol, 0.0f, 1.0f, sliderStyle, thumbStyle);

        Audio.volume = m_SaveData.option_musicVol;
        
        GameUtil.DrawControl(OptionsControlIDs.Sound, vertOffset);

        musicSliderLoc = GameUtil.m_LastRect;
        boxWid = musicSliderLoc.width * sliderMargin;
        musicSliderLoc.x = musicSliderLoc.xMax - boxWid;
        musicSliderLoc.width = boxWid;

        float newSoundVol = GUI.HorizontalSlider(musicSliderLoc, m_SaveData.option_soundVol, 0.0f, 1.0f, sliderStyle, thumbStyle);
        // A sound volume change starts a 0.35 second timer only when none is running, and a
        // preview sound plays when it expires, so dragging the slider does not play a sound on
        // every change.
        if (newSoundVol != m_SaveData.option_soundVol)
        {
            m_SaveData.option_soundVol = newSoundVol;
            if (clickTimer <= 0)
            {
                clickTimer = 0.35f;
            }
        }
        if (clickTimer > 0)
        {
            clickTimer -= Time.deltaTime;
            if (clickTimer <= 0)
            {
                playMenuSound(sfx_menuCreate, 1.0f);
            }
        }

        // The sound checkbox reuses the music checkbox's rectangle, moved to the sound row's y.
        sliderLoc.y = GameUtil.m_LastRect.y;
        wasOn = m_SaveData.option_soundON;
        m_SaveData.option_soundON = GUI.Toggle(sliderLoc, m_SaveData.option_soundON, GUIContent.none, "Slider CheckBox");
        if (m_SaveData.option_soundON)
        {
            GUI.Box(sliderLoc, GUIContent.none, "Slider CheckBox2");
        }
        
        if (wasOn != m_SaveData.option_soundON)
        {
            Debug.Log("option_soundON=  " + m_SaveData.option_soundON);
            playMenuSound(sfx_menuCheckBox, 1.0f);
        }
        
        // Leaving options writes the whole save, which also stores the audio settings.
        if(GameUtil.DrawControl(OptionsControlIDs.BackButton, new Vector2(25.0f * screenScale.x, -25.0f * screenScale.y)) || BackButtonPressed())
        {
            delayTouch();
            playMenuSound(sfx_menuBack, 1.0f);
            Save();
            changeState(gameStates.mainMenu);
        }

        // Tall screens use a separate ClearVillage2 layout entry.
        OptionsControlIDs clearVillageID = OptionsControlIDs.ClearVillage;
        if (Screen.height >= 480) clearVillageID = OptionsControlIDs.ClearVillage2;

        // Setting 2 before the first prompt means one Yes in PopupResult performs the reset. The
        // button is ignored while any confirmation step is active.
        if (ConfirmDialogState == 0 && GameUtil.DrawControl(clearVillageID, vertOffset))
        {
            ConfirmDialogState = 2;
            PopupDialog.Open(GameUtil.GetString("Options_ResetVillage"), PopupDialog.Types.YesNo, this);
        }
        if (GameUtil.DrawControl(OptionsControlIDs.Account, vertOffset))
        {
            // Account, Save and Restore need a network connection; offline, a popup appears and
            // the state is unchanged.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                showPopUpNeedNetworkReachability();
            }
            else
            {
                changeState(gameStates.optionsAccount);
            }
        }
        if(GameUtil.DrawControl(OptionsControlIDs.Save, vertOffset))
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                showPopUpNeedNetworkReachability();
            }
            else
            {
                changeState(gameStates.optionsSave);
            }
        }
        // RESTORE
        if (GameUtil.DrawControl(OptionsControlIDs.Restore, vertOffset))
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                showPopUpNeedNetworkReachability();
            }
            else
            { 
                changeState(gameStates.optionsRestore);
            }
           
        }
        // Debug-only button: level 40, 900000 more bells and stars, and every MiniGameAvailable
        // entry set to an empty string.
        if (GLOBAL.DEBUGMODE && GameUtil.DrawControl(OptionsControlIDs.UnlockLevel40, new Vector2(0, 200)))
        {
            playMenuSound(sfx_menuMove, 1.0f);

            m_SaveData.m_Level = 40; //debug hacks
            m_SaveData.m_bells += 900000; //debug hacks
            m_SaveData.m_stars += 900000; //debug hacks

            for (int i = 0; i < m_SaveData.MiniGameAvailable.Count; i++)
            {
                m_SaveData.MiniGameAvailable[i] = string.Empty;
            }
        }
        
        GUI.skin = oldSkin;
        GUI.enabled = true;
        // Version and device identifier labels are drawn with the previous skin and GUI enabled
        // again.
        GUI.Label(new Rect(Screen.width / 100, Screen.height / 100, Screen.width, Screen.height), "Version " + this.PublicVersion + "." + this.Version, textStyle);
        GUI.TextField(new Rect(0.0f, Screen.height * 0.06f, Screen.width, 30.0f), " CD: " + SystemInfo.deviceUniqueIdentifier,textStyle);
    }

    ///OptionsAccount
    void renderOptionsAccount()
    {        
        // Account screen. The login button's label becomes "Log out" plus the email when a user is
        // set.
        GUI.skin = MainMenuAssetsScript.OptionsSkin;
        
        var screenScale = new Vector2(1024.0f / Screen.width, 768.0f / Screen.height);
        GameUtil.SetControlPrefab(MainMenuAssetsScript.OptionsControls);
                
        GameUtil.DrawControl(OptionsControlIDs.Background);
        GameUtil.DrawControl(OptionsControlIDs.FrameAccount);

        // The texts of the position entries are set before their controls are drawn and read back
        // when the create button is pressed.
        GUIPosition[] positions = GameUtil.getCurrentGUIPositions();
        GUIPosition posLoginExist = positions[(int)OptionsControlIDs.btnLoginExistingAccount];
        if (dataUser == null)
        {
            posLoginExist.text = "Log in with existing account";
        }
        else
        {
            posLoginExist.text = "Log out " + dataUser.email;
        }

        // While a create request is outstanding only the waiting label is drawn.
        if(!creatingAccount)
        {
            if(GameUtil.DrawControl(OptionsControlIDs.BackButton, new Vector2(25.0f * screenScale.x, -25.0f * screenScale.y)) || BackButtonPressed())
            {
                changeState(gameStates.options);
            }
            if(GameUtil.DrawControl(OptionsControlIDs.btnLoginExistingAccount))
            {
                // Logging out goes through the save screen with logOuting set; PopupResult then
                // clears the user and the stored login after that screen's OK.
                if (dataUser == null)
                {
                    changeState(gameStates.optionsAccountExisting);
                }
                else
                {
                    logOuting = true;
                    changeState(gameStates.optionsSave);
                }
            }

            if(dataUser == null)
            {
                GameUtil.DrawControl(OptionsControlIDs.labelEMailCreateAccount);
                GameUtil.DrawControl(OptionsControlIDs.inputEMailCreateAccount);
                GameUtil.DrawControl(OptionsControlIDs.labelPasswordCreateAccount);
                GameUtil.DrawControl(OptionsControlIDs.inputPasswordCreateAccount);
                if(GameUtil.DrawControl(OptionsControlIDs.btnCreateAccount))
                {
                    GUIPosition posEmail = positions[(int)OptionsControlIDs.inputEMailCreateAccount];
                    GUIPosition posPass = positions[(int)OptionsControlIDs.inputPasswordCreateAccount];

                    string email = posEmail.text;
                    string pass = posPass.text;

                    // The inputs are emptied straight after the request is posted, whatever its
                    // result.
                    creatingAccount = true;

                    onCreateAccount(email, pass);
                    
                    posEmail.text = string.Empty;
                    posPass.text = string.Empty;
                }
            }
        }
        else
        {
            GUIPosition posWaiting = positions[(int)OptionsControlIDs.labelGenericWaiting];
            posWaiting.text = "Creating Account";
            GameUtil.DrawControl(OptionsControlIDs.labelGenericWaiting);
        }
    }

    ///OptionsAccountExisting
    void renderOptionsAccountExisting()
    {        
        // Login screen. Its inputs reuse the create-account controls, so their text is shared with
        // that screen.
        GUI.skin = MainMenuAssetsScript.OptionsSkin;
        
        var screenScale = new Vector2(1024.0f / Screen.width, 768.0f / Screen.height);
        GameUtil.SetControlPrefab(MainMenuAssetsScript.OptionsControls);

        GameUtil.DrawControl(OptionsControlIDs.Background);
        GameUtil.DrawControl(OptionsControlIDs.FrameAccountExisting);

        if(!loging)
        {
            if(GameUtil.DrawControl(OptionsControlIDs.BackButton, new Vector2(25.0f * screenScale.x, -25.0f * screenScale.y)) || BackButtonPressed())
            {
                changeState(gameStates.options);
            }
				
            if(GameUtil.DrawControl(OptionsControlIDs.btnGoToRedeemPassword))
            {
                changeState(gameStates.optionsRedeemPassword);
            }
            GameUtil.DrawControl(OptionsControlIDs.labelEMailCreateAccount);
            GameUtil.DrawControl(OptionsControlIDs.inputEMailCreateAccount);
            GameUtil.DrawControl(OptionsControlIDs.labelPasswordCreateAccount);
            GameUtil.DrawControl(OptionsControlIDs.inputPasswordCreateAccount);
            if(GameUtil.DrawControl(OptionsControlIDs.btnContinueAccountExisting))
            {
                GUIPosition[] positions = GameUtil.getCurrentGUIPositions();
                GUIPosition posEmail = positions[(int)OptionsControlIDs.inputEMailCreateAccount];
                GUIPosition posPass = positions[(int)OptionsControlIDs.inputPasswordCreateAccount];

                string email = posEmail.text;
                string pass = posPass.text;
                
                // onLogin sets loging, which hides this form until the state is entered again.
                onLogin(email, pass);
                
                posEmail.text = string.Empty;
                posPass.text = string.Empty;
            }
        }
    }

    ///OptionsSave
    void renderOptionsSave()
    {        
        // Upload screen. While the user is set and files remain, it shows a waiting label and
        // starts one upload per round; onSaveFileToServerOk rebuilds the queue and clears
        // savingGame, so the next GUI pass sends the next file.
        GUI.skin = MainMenuAssetsScript.OptionsSkin;

        GameUtil.SetControlPrefab(MainMenuAssetsScript.OptionsControls);

        GameUtil.DrawControl(OptionsControlIDs.Background);
        GameUtil.DrawControl(OptionsControlIDs.FrameAccountSave);

        if (dataUser != null && filesToSave.Count > 0)
        {
            GUIPosition[] positions = GameUtil.getCurrentGUIPositions();
            GUIPosition posWaiting = positions[(int)OptionsControlIDs.labelGenericWaiting];
            posWaiting.text = "Saving Files . . .";
            GameUtil.DrawControl(OptionsControlIDs.labelGenericWaiting);

            if(!savingGame)
            {                
                saveFileToServer();                               
                savingGame = true;
            }
        }         
    }

    /// <summary>
    /// Builds the upload queue on entry. An empty queue, or no user, leads straight to a popup, and
    /// PopupResult's optionsSave branch answers its OK.
    /// </summary>
    void enterOptionSave()
    {
        if(dataUser != null)
        {
            setFilesToSave();

            if(filesToSave.Count <= 0)
                PopupDialog.Open("Save Finish", PopupDialog.Types.OK, this);
        }
        else
        {
            PopupDialog.Open("You must create an account or login to save your progress on the server", PopupDialog.Types.OK, this);
        }
    }
    void enterOptionsAccount()
    {
    }
    void enterOptionsAccountExisting()
    {
    }
    /// <summary>
    /// No user means a popup and the createUser sub-state; otherwise the list is requested and the
    /// screen waits in the loading sub-state.
    /// </summary>
    void enterOptionRestore()
    {
        dicRestoreFileSelected = null;
        if(dataUser == null)
        {
            PopupDialog.Open("You must create an account or login to restore your progress on the server", PopupDialog.Types.OK, this);
            currentRestoreOptionStates = RestoreOptionStates.restoreOptionCreateUser;
        }
        else
        {
            currentRestoreOptionStates = RestoreOptionStates.restoreOptionLoadingFiles;
            OnRestoreSaveGames(dataUser.email);
        }
        
    }
    /// <summary>
    /// Queues every non-hidden file in persistentDataPath whose name contains "saveGame_" and which
    /// has a non-empty summary under the same key in Unity's PlayerPrefs. SaveGameHistory writes
    /// these, e.g. saveGame_12.txt with "12-340,5000".
    /// </summary>
    void setFilesToSave()
    {
        filesToSave = new ArrayList();
        string dataPath = Application.persistentDataPath;
        DirectoryInfo dirPath = new DirectoryInfo(dataPath);

        FileInfo[] filesPath = dirPath.GetFiles("*.*");
        foreach (FileInfo filePath in filesPath)
        {
            bool hidden = (filePath.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
            if(!hidden)
            {
                if(filePath.Name.Contains("saveGame_"))
                {
                    string value = PlayerPrefs.GetString(filePath.Name);
                    if(!string.IsNullOrEmpty(value))
                    {
                        filesToSave.Add(filePath.Name);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Set when the user chooses to log out and cleared on entering the account screen; PopupResult
    /// checks it on the save screen.
    /// </summary>
    bool logOuting;
    ///OptionRestore
    void renderOptionsRestore()
    {
        // Restore screen. The list, the confirmation wait, the download label and the final OK
        // each follow currentRestoreOptionStates.
        GUI.skin = MainMenuAssetsScript.OptionsSkin;

        var screenScale = new Vector2(1024.0f / Screen.width, 768.0f / Screen.height);
        GameUtil.SetControlPrefab(MainMenuAssetsScript.OptionsControls);

        GameUtil.DrawControl(OptionsControlIDs.Background);
        GameUtil.DrawControl(OptionsControlIDs.FrameRestore);

        // Row height scales with butScale: 35 px at 1.0, 49 px at 1.4.
        int hi = (int)(35 * butScale);
        if (dataUser != null)
        {
            
            switch (currentRestoreOptionStates)
            {
                case RestoreOptionStates.restoreOptionLoadingFiles:
                    if (dataGamesRestore != null)
                    {
                        // The scroll position in scrollViewVector persists between frames; the
                        // content rectangle is taller than the screen so the list can scroll.
                        scrollViewVector = GUI.BeginScrollView(new Rect(0, Screen.height / 2 - Screen.height * 0.1f, Screen.width - Screen.width * 0.1f, Screen.height / 2 - Screen.height * 0.1f), 
                                                            scrollViewVector, 
                                                            new Rect(0, 0, Screen.width - Screen.width * 0.2f, Screen.height + 40 * hi));

                        for (int i = 0; i < dataGamesRestore.Count; i++)
                        {
                            Dictionary<string, object> dataG = (Dictionary<string, object>)dataGamesRestore[i];
                            DateTime dateSave = (DateTime)dataG["date"];
                            
                            
                            string date = String.Format("{0:d}", dateSave);
                            // The level field arrives as "level-xp" because saveFileToServer
                            // splits the summary on the comma. A summary of "12-340,5000" uploads
                            // level "12-340" and xp "5000", and shows here as "lvl 12 ,XP 340
                            // ,Bells 5000". Without a dash the whole value is shown as the level.
                            string[] lvl = dataG["level"].ToString().Split('-');
                            
                            if(lvl.Length == 2)
                                date += " ,lvl " + lvl[0] + " ,XP " + lvl[1] + " ,Bells " + dataG["xp"];
                            else
                                date += " ,lvl " + dataG["level"] + " ,Bells " + dataG["xp"];

                            GUIStyle buttonFont = new GUIStyle(GUI.skin.button);
                            buttonFont.fontSize = (int)(GUI.skin.button.fontSize * butScale);
                            // Choosing a row stores it and asks for confirmation; PopupResult
                            // starts the download on Yes.
                            if(GUI.Button(new Rect(Screen.width / 2 - Screen.width / 4, i * hi, (Screen.width / 2), hi), date, buttonFont))
                            {
                                PopupDialog.Open("Are you sure? All progress will be lost and replaced with the selected save file", PopupDialog.Types.YesNo, this);
                                dicRestoreFileSelected = dataG;
                                currentRestoreOptionStates = RestoreOptionStates.restoreOptionAskReplacingFile;
                            }
                        }
                        GUI.EndScrollView();                        

                        // Back drops the downloaded list so the next visit requests it again.
                        if(GameUtil.DrawControl(OptionsControlIDs.BackButton, new Vector2(25.0f * screenScale.x, -25.0f * screenScale.y)) || BackButtonPressed())
                        {
                            dataGamesRestore.Clear();
                            dataGamesRestore = null;
                            changeState(gameStates.options);
                        }
                    }
                    break;

                case RestoreOptionStates.restoreOptionAskReplacingFile:
                    break;

                // While the chosen save downloads only a waiting label is shown.
                case RestoreOptionStates.restoreOptionReplacingFile:

                    GUIPosition[] positions = GameUtil.getCurrentGUIPositions();
                    GUIPosition posWaiting = positions[(int)OptionsControlIDs.labelGenericWaiting];
                    posWaiting.text = "Restoring File . . .";
                    GameUtil.DrawControl(OptionsControlIDs.labelGenericWaiting);
                    break;

                case RestoreOptionStates.restoreOptionReplacingFileOk:
                    break;
            }
            
        }
    }

    ///OptionRedeemPassword
    void renderOptionsRedeemPassword()
    {
        GUI.skin = MainMenuAssetsScript.OptionsSkin;

        var screenScale = new Vector2(1024.0f / Screen.width, 768.0f / Screen.height);
        GameUtil.SetControlPrefab(MainMenuAssetsScript.OptionsControls);

        GameUtil.DrawControl(OptionsControlIDs.Background);
        GameUtil.DrawControl(OptionsControlIDs.FrameRedeemPassword);
        
        // Recovery form; once a request is sent the form stays hidden until the state is entered
        // again.
        if(!redeemingPassword)
        {
            if(GameUtil.DrawControl(OptionsControlIDs.BackButton, new Vector2(25.0f * screenScale.x, -25.0f * screenScale.y)) || BackButtonPressed())
            {
                changeState(gameStates.options);
            }
            GameUtil.DrawControl(OptionsControlIDs.labelEMailCreateAccount);
            GameUtil.DrawControl(OptionsControlIDs.inputEMailCreateAccount);
            GameUtil.DrawControl(OptionsControlIDs.labelTitleReedemPassword);
            
            if (GameUtil.DrawControl(OptionsControlIDs.btnRedeemPassword))
            {
                GUIPosition[] positions = GameUtil.getCurrentGUIPositions();
                GUIPosition posEmail = positions[(int)OptionsControlIDs.inputEMailCreateAccount];

                string email = posEmail.text;

                OnRedeemPassword(email);                
            }
        }

    }
    bool checkEmail(string email)
    {
        string strRegex = @"\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";
        bool isMatch = Regex.IsMatch(email, strRegex);

        string strReplace = Regex.Replace(email, strRegex,string.Empty);
        
        if (isMatch && strReplace.Length == 0)
        {
            return true;
        }
        return false;
    }   

    /// <summary>
    /// Receives every popup answer for this object and dispatches on gameState. Account, login and
    /// password screens return to the state the callback stored in PopupDialog.data["state"]. The
    /// restore screen acts on its sub-state. Any other state handles the village reset chain and
    /// the review prompt.
    /// </summary>
    void PopupResult(PopupDialog.Result result)
    {
        if(gameState == gameStates.optionsSave)
        {
            if (result == PopupDialog.Result.OK)
            {
                if(logOuting)
                {
                    dataUser = null;
                    PlayerPrefs.DeleteKey("loggedAccount");
                    changeState(gameStates.optionsAccount);
                }
                else
                {
                    changeState(gameStates.options);
                }
            }
        }
        else if(gameState == gameStates.optionsAccount)
        {
            if (result == PopupDialog.Result.OK)
            {
                // The callbacks always clear PopupDialog.data and add "state" before this OK
                // arrives; the value is cast back to gameStates.
                changeState((gameStates)PopupDialog.data["state"]);
            }
        }
        else if(gameState == gameStates.optionsAccountExisting)
        {
            if (result == PopupDialog.Result.OK)
            {
                changeState((gameStates)PopupDialog.data["state"]);
            }
        }
        else if(gameState == gameStates.optionsSave)
        {
            if (result == PopupDialog.Result.OK)
            {
                changeState(gameStates.mainMenu);
            }
        }
        else if(gameState == gameStates.optionsRedeemPassword)
        {
            if (result == PopupDialog.Result.OK)
            {
                changeState((gameStates)PopupDialog.data["state"]);
            }
        }
        else if(gameState == gameStates.optionsRestore)
        {
            // While restoring, the same popup answer means different things per sub-state, which
            // is why the sub-state is set before each popup opens.
            switch(currentRestoreOptionStates)
            {
                case RestoreOptionStates.restoreOptionCreateUser:
                    if (result == PopupDialog.Result.OK)
                    {
                        changeState(gameStates.options);
                    }
                    break;
                case RestoreOptionStates.restoreOptionAskReplacingFile:

                    
                    // Yes moves to the download sub-state and requests the chosen save by its id.
                    if (result == PopupDialog.Result.Yes)
                    {
                        currentRestoreOptionStates = RestoreOptionStates.restoreOptionReplacingFile;
                        if(dicRestoreFileSelected != null)
                        {
                            OnRestoreSaveGame(dataUser.email, dicRestoreFileSelected["idSaveGame"].ToString());
                        }
                    }

                    // No returns to the list, keeping the downloaded entries.
                    if (result == PopupDialog.Result.No)
                    {
                        currentRestoreOptionStates = RestoreOptionStates.restoreOptionLoadingFiles;
                    }
                    break;

                case RestoreOptionStates.restoreOptionReplacingFileOk:

                    // After a successful restore, OK returns to the main menu with the freshly
                    // loaded data.
                    if(result == PopupDialog.Result.OK)
                    {
                        changeState(gameStates.mainMenu);
                    }
                    
                    break;
            }
           
        }
        else
        {
            // Reset chain: state 2 performs the reset and moves to 3; state 3 returns to 0. With
            // state 0, Yes is the review prompt's answer. Any answer other than Yes clears a
            // non-zero state.
            if (result == PopupDialog.Result.Yes)
            {
                if (ConfirmDialogState == 1)
                {
                    ConfirmDialogState = 2;
                    PopupDialog.Open(GameUtil.GetString("Options_ResetVillage2"), PopupDialog.Types.YesNo, this);
                }
                else if (ConfirmDialogState == 2)
                {
                    // PUSH.CLEAR and a metric are sent, then the player data is rebuilt from
                    // defaults; it is not written to storage here.
                    PUSH.CLEAR();
                    METRIC.SEND("game|clear");
                    ClearVillageSaveData();

                    
                    // Stars bought are added back after the reset, so 10 starting stars plus 50
                    // purchased gives 60.
                    int sp = PreviewLabs.PlayerPrefs.GetInt("starsPurchased");

                    m_SaveData.m_stars += sp;

                    if (PreviewLabs.PlayerPrefs.HasKey("advisedCreateAcount")) PreviewLabs.PlayerPrefs.DeleteKey("advisedCreateAcount");

                    // The "done" popup puts the chain at 3, so its answer ends the sequence.
                    ConfirmDialogState = 3;
                    PopupDialog.Open(GameUtil.GetString("Options_ResetDone"), PopupDialog.Types.OK, this);
                }
                else if (ConfirmDialogState == 3)
                {
                    ConfirmDialogState = 0;
                }
                else
                {                    
					// Accepting the review marks it done and saves, so grantXP stops asking;
					// AmazonVersion then picks which of two store pages opens.
					m_SaveData.reviewed = true;
					Save();

                    // Review game link
					if (AmazonVersion)
					{
						Application.OpenURL("http://www.amazon.com/gp/mas/dl/android?p=YOUR_PACKAGE_NAME");
					}
					else
					{
						Application.OpenURL("http://market.android.com/details?id=YOUR_PACKAGE_NAME");
					}
                }
            }
            else
            {
                if (ConfirmDialogState > 0) ConfirmDialogState = 0;
            }
        }
    }

    /// <summary>
    /// Replaces the save with defaults: level 1, starting bells and stars, grumpkin number 0 and a
    /// new attack countdown from getGrumpCoolDown. It does not write anything to storage.
    /// </summary>
    void ClearVillageSaveData()
    {
        this.m_SaveData = new SaveData();
        this.ResetPlayerValues();
        this.m_SaveData.m_grumpNumber = 0;
        this.m_SaveData.grumpkinAttackCountdown = this.getGrumpCoolDown();

    }


    /// <summary>
    /// Main menu with three buttons stacked down from the middle of the screen, right-aligned.
    /// Screens under 600 px tall get 104×44 buttons at half spacing; taller ones 209×89.
    /// </summary>
    void renderMenus()
    {
        int wid = Screen.width;
        int hi = Screen.height;

        float butSc = 0.8f;
        bool but;
        int x, y;
        int w, h;
        float fontSc = 1.0f;

        if (Screen.height < 600)
        {
            w = 104;
            h = 44;
            fontSc = 0.5f;
        }
        else
        {
            w = 209;
            h = 89;
        }
        GUI.DrawTexture(new Rect(0.0f, 0.0f, wid, hi), menuMainTitle);

        hi = hi * 2 / 4;

        // Row spacing: (int)(89 × 0.8 × 1.5) = 106 px on tall screens, 53 px on short ones.
        int spy = (int)(89 * butSc * fontSc * 1.5f);

        // On 1024×768: x = 1024 − 209 − 50 = 765, with Play at y 384, Options at 490 and Help at
        // 596.
        x = (int)(wid - w  - 50.0f*fontSc);
        y = hi + spy * 1;
        but = GUI.Button(new Rect(x, y, w, h), "Options", butStyle);
        if (but)
        {
            delayTouch();
            PlaySound(sfx_menuMove, transform.position, 1.0f, 1.0f, false, null, 5);
            changeState(gameStates.options);
            
            timerBlockStateChange = 0.1f;
        }

        y = hi + spy * 0;
        but = GUI.Button(new Rect(x, y, w, h), "Play", butStyle);
        if (but)
        {
            delayTouch();
            PlaySound(sfx_menuMove, transform.position, 1.0f, 1.0f, false, null, 5);
            // When FeatureAppLastReset does not parse, TryParse leaves DateTime.MinValue, so the
            // hours since then exceed 24 and the counter resets.
            DateTime saveTime = DateTime.MinValue;
			DateTime.TryParse(m_SaveData.FeatureAppLastReset, out saveTime);
            
			double hrs = (DateTime.Now - saveTime).TotalHours;
			Debug.Log("Feature App Requests:" + m_SaveData.FeatureAppRequests);
			Debug.Log("Feature App Last Reset:" + m_SaveData.FeatureAppLastReset + " (" + hrs + " hours)");
			// The featured screen is shown for the first 5 Play presses in each 24 hour window;
			// after 24 hours the count is zeroed and the window restarts now. With 5 already shown
			// that day, Play goes straight to LoadVillage.
			bool showFeatured = (m_SaveData.FeatureAppRequests < 5);
			if(hrs >= 24.0f)
			{
				showFeatured = true;
				m_SaveData.FeatureAppRequests = 0;
				m_SaveData.FeatureAppLastReset = DateTime.Now.ToString();
			}
			if(showFeatured)
			{
				changeState(gameStates.featuredApp);
			}
			else
			{
            	LoadVillage();
			}
        }

        y = hi + spy * 2;
        but = GUI.Button(new Rect(x, y, w, h), "Help", butStyle);
        if (but)
        {
            PlaySound(sfx_menuMove, transform.position, 1.0f, 1.0f, false, null, 5);
            changeState(gameStates.howToPlay);

            timerBlockStateChange = 0.1f;
        }

        GUI.color = Color.white;
    }

    /// <summary>
    /// Scroll position of the restore list, kept across GUI passes.
    /// </summary>
    Vector2 scrollViewVector = Vector2.zero;

	/// <summary>
	/// At level 1 or any multiple of 5 below 40, loadLevel = 7 and scene 8 loads; every other
	/// level, including 40, sets loadLevel = 1 and loads scene 2, the village. Level 10 goes to
	/// scene 8, level 12 to the village.
	/// </summary>
	private void LoadVillage()
	{
		if (m_SaveData.m_Level%5 == 0 || m_SaveData.m_Level == 1)
		{
			if (m_SaveData.m_Level < 40)
			{
				loadLevel = 7;
			}
			else
			{
				loadLevel = 1;
			}
		}
		else
		{
			loadLevel = 1;
		}

		changeState(gameStates.loadLevel);
	}

    /// <summary>
    /// Draws tex scaled by sc and butScale, centred on x,y when center is set; it checks no touch
    /// and returns 0, or 0 straight away for a null texture.
    /// </summary>
    public int quickIcon(Texture tex, float x, float y, float sc, bool center)
    {
        if (tex == null) return 0;

        float wid = tex.width * sc * butScale;
        float hi = tex.height * sc * butScale;

        if (center)
        {
            x -= wid / 2;
            y -= hi / 2;
        }
        GUI.DrawTexture(new Rect(x, y, wid, hi), tex);

        return 0;
    }

    // quickly output a centered icon
    // x,y: center in pixels from top-left
    // tex: texture
    // sx,sy: scale (1.0 = texture displays at normal resolution)
    // center: center the button around x,y (otherwise top left)
    // touchable: can we press?
    // returns bit flags: 0=not pressed, 1=startpress, 2=pressed, 4=released, 8=quickpress
    public int quickBut(Texture tex, float x, float y, float sx, float sy, bool center, bool touchable)
    {
        // The button is kept within borderSize of every edge before drawing. The GUI rectangle's
        // top-down y is changed to the bottom-up touch y as hi − (y + h): on a 768 px screen, y
        // 100 with height 50 becomes 618. The touch area gets a 10 px margin.
        if (tex == null) return 0;

        int wid = Screen.width;
        int hi = Screen.height;

        float extra = 10.0f;

        float w = tex.width * sx * butScale;
        float h = tex.height * sy * butScale;
        if (center)
        {
            x -= w / 2;
            y -= h / 2;
        }

        if (x < borderSize) x = borderSize;
        if (x + w > wid - borderSize) x = wid - (borderSize + w);
        if (y < borderSize) y = borderSize;
        if (y + h > hi - borderSize) y = hi - (borderSize + h);

        GUI.DrawTexture(new Rect(x, y, w, h), tex);

        if (touchable)
        {
            return (checkTouch(x, hi - (y + h), w, h, extra));
        }

        return 0;
    }

    /// <summary>
    /// Same as quickBut, but clamping is optional and the hold texture is drawn while checkTouch
    /// reports a touch that began or is still down (bits 1 or 2). It returns the full bit set from
    /// checkTouch.
    /// </summary>
    public int quickButHold(Texture tex, Texture holdTex, float x, float y, float sx, float sy, bool center, bool touchable, bool clamp)
    {
        if (tex == null) return 0;

        int wid = Screen.width;
        int hi = Screen.height;

        float extra = 10.0f;

        float w = tex.width * sx * butScale;
        float h = tex.height * sy * butScale;
        if (center)
        {
            x -= w / 2;
            y -= h / 2;
        }

        if (clamp)
        {
            if (x < borderSize) x = borderSize;
            if (x + w > wid - borderSize) x = wid - (borderSize + w);
            if (y < borderSize) y = borderSize;
            if (y + h > hi - borderSize) y = hi - (borderSize + h);
        }

        int output = 0;

        if (touchable)
        {
            output = (checkTouch(x, hi - (y + h), w, h, extra));
        }

        if ((output & 3) > 0)
        {
            GUI.DrawTexture(new Rect(x, y, w, h), holdTex);
        }
        else
        {
            GUI.DrawTexture(new Rect(x, y, w, h), tex);
        }

        GUI.color = Color.white;

        return output;
    }

	/// <summary>
	/// quickButHold plus a text label over the button. The label gets 15% padding on each side, so
	/// a 200×80 button gets 30 px left and right and 12 px top and bottom. The style passed in
	/// keeps that padding afterwards.
	/// </summary>
	public int quickButHoldWithText(Texture tex, Texture holdTex, float x, float y, float sx, float sy, bool center, bool touchable, bool clamp,string text,GUIStyle style)
	{
		if (tex == null) return 0;
		
		int wid = Screen.width;
		int hi = Screen.height;
		
		float extra = 10.0f;
		
		float w = tex.width * sx * butScale;
		float h = tex.height * sy * butScale;
		if (center)
		{
			x -= w / 2;
			y -= h / 2;
		}
		
		if (clamp)
		{
			if (x < borderSize) x = borderSize;
			if (x + w > wid - borderSize) x = wid - (borderSize + w);
			if (y < borderSize) y = borderSize;
			if (y + h > hi - borderSize) y = hi - (borderSize + h);
		}
		
		int output = 0;
		
		if (touchable)
		{
			output = (checkTouch(x, hi - (y + h), w, h, extra));
		}
		
		if ((output & 3) > 0)
		{
			GUI.DrawTexture(new Rect(x, y, w, h), holdTex);
		}
		else
		{
			GUI.DrawTexture(new Rect(x, y, w, h), tex);
		}

		int padW = (int)(w * 0.15f);
		int padH = (int)(h * 0.15f);
        style.padding = new RectOffset(padW, padW, padH, padH);
		GUI.Label(new Rect(x, y, w, h), text,style);

		GUI.color = Color.white;
		
		return output;
	}
    
    /// <summary>
    /// Plays a clip on a temporary GameObject. It returns null when sounds are off, the volume is
    /// zero, the clip is null or the clip does not loop. A non-looping object is destroyed 0.15 s
    /// after the clip's length. A looping object is returned, so the caller owns it and must
    /// destroy it.
    /// </summary>
    public GameObject PlaySound(AudioClip sound, Vector3 pos = default(Vector3), float pit = 1.0f, float vol = 1.0f, bool loop = false, GameObject parentObj = null, int pri = 128)
    { 
        if (m_SaveData.option_soundON == false || sound == null) return null;
        if (m_SaveData.option_soundVol <= 0.0f) return null;
        
        GameObject sndObj = new GameObject("Temp (Sound)");
        AudioSource sfxAudio = sndObj.AddComponent<AudioSource>();
        
        // Without a parent the object goes under soundContainer, which persists across scene loads
        // with this object.
        if (!parentObj && soundContainer != null)
        {
            parentObj = soundContainer;
        }
        
        sndObj.name = "Temp (Sound) " + sound.name;
        sfxAudio.minDistance = 1.0f;
        sfxAudio.clip = sound;
        sndObj.transform.position = pos;
        // Effects play at half the sound volume setting: 0.8 gives 0.4.
        sfxAudio.volume = m_SaveData.option_soundVol * 0.5f;
        sfxAudio.pitch = 1.0f;
        sfxAudio.priority = pri;
        sfxAudio.loop = loop;
        
        sfxAudio.Play();
        
        if (parentObj != null)
        {
            sndObj.transform.parent = parentObj.transform;
            this.transform.position = parentObj.transform.position;
        }
        if (!loop)
        {
            Destroy(sndObj, sound.length + 0.15f);
            return null;
        }
        return sndObj;     
    }
	
    
    /// <summary>
    /// One-shot on the menu source at the sound volume setting; it does nothing while sounds are
    /// off or the volume is zero.
    /// </summary>
    public void playMenuSound(AudioClip clip, float vol)
    {
        if (m_SaveData.option_soundON == false ) return;
        if (m_SaveData.option_soundVol <= 0) return;

        audioMenu.PlayOneShot(clip, m_SaveData.option_soundVol);
    }

    
    /// <summary>
    /// Restarts the looping music source with clip at the music volume. It does nothing for a null
    /// clip, with music off, or with zero volume, so callers turning music back on must call it
    /// again.
    /// </summary>
    public void playMusic(AudioClip clip, float vol)
    {
        if (clip == null) return;
        if (m_SaveData.option_musicON == false) return;
        if (m_SaveData.option_musicVol <= 0) return;

        Audio.Stop();
        Audio.loop = true;
        Audio.minDistance = 10.0f;
        Audio.volume = m_SaveData.option_musicVol;
        Audio.clip = clip;
        Audio.ignoreListenerVolume = true;
        Audio.Play();
    }

    /// <summary>
    /// Passes only the clip to playMusic and always returns null.
    /// </summary>
    public GameObject PlayMusicSound(AudioClip sound, Vector3 pos, float pit, float vol, bool loop, GameObject parentObj, int pri)
    {       
        playMusic(sound, vol);       
        return null;
    }

    /// <summary>
    /// First quest entry with this id, or null.
    /// </summary>
    public QuestStatus GetQuestStatusReference(string uniqueID)
    {
        foreach (QuestStatus qs in this.m_SaveData.m_QuestStatusList)
        {
            if (qs.QuestID == uniqueID)
            {
                return qs;
            }
        }
        return null;
    }

    /// <summary>
    /// Reading a status can change it: a repeatable quest that was rewarded more than a day ago is
    /// reset first, so the reset status is returned. Ids not in the list report NotStarted.
    /// </summary>
    public QuestStatus.status GetQuestStatus(string uniqueID)
    {        
        foreach (QuestStatus qs in this.m_SaveData.m_QuestStatusList)
        {
            if (qs.QuestID == uniqueID)
            {
                if (qs.Status == QuestStatus.status.Rewarded && qs.Repeatable )
                {
                    TimeSpan tspan = qs.GetTimeSinceCompleted();
                    if (tspan > TimeSpan.FromDays(1))
                    {
                        qs.ResetQuest();
                    }
                }
                return qs.Status;
            }
        }
        return QuestStatus.status.NotStarted;
    }

    /// <summary>
    /// First quest in list order that is Started or Finished, or null.
    /// </summary>
    public QuestStatus GetQuestActive()
    {        
        foreach (QuestStatus qs in this.m_SaveData.m_QuestStatusList)
        {
            if (qs.Status == QuestStatus.status.Started || qs.Status == QuestStatus.status.Finished)
            {
                return qs;
            }
        }
        return null;
    }
    
    //--------------------------------------------------------------------------------------
    public void ResetPlayerValues()
    {
        // Starting bells and stars come from Layout_Values; TryParse writes 0 when a property is
        // missing. The next-level threshold is then recalculated for level 1.
        m_SaveData.m_Level = 1;
		int.TryParse(GenericEditor.GetItemProperty("Layout_Values", "Starting Bells"), out m_SaveData.m_bells);
		int.TryParse(GenericEditor.GetItemProperty("Layout_Values", "Starting Stars"), out m_SaveData.m_stars);
        CalcNextLevelXP();
    }

    // Check if we own a 'normal' state of a building
    public bool DoesPlayerOwnBuilding(string toolID, bool requiredNormalState = false)
    {        
        // True when any map entry has this toolID; with requiredNormalState, that entry must also
        // be in the normal building state.
        foreach (SaveData.MiniBuildInfo mbi in m_SaveData.m_mapList)
        {
            if (toolID == mbi.toolID)
            {
                if (requiredNormalState == false || mbi.state == (int)GridMapObject.buildingState.normal)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Counts map entries with this toolID, whatever their state.
    /// </summary>
    public int GetAmtOwnedBuilding(string toolID)
    {
        int amt = 0;
        foreach (SaveData.MiniBuildInfo mbi in m_SaveData.m_mapList)
        {
            if (toolID == mbi.toolID)
            {                
                ++amt;
            }
        }
        return amt;
    }

    // Save Game File Functions
    bool Load()
    {
        // A "saveVersion" key means the JSON format: only the value 4 is read, replacing
        // m_SaveData, and any other value returns false without touching the data. Without that
        // key the older formats are tried, and some of their paths return false even after reading
        // data.
        Debug.Log("Begin Loading SaveData...");
        
        crashlog += "start";

        bool result = false;
        if (PreviewLabs.PlayerPrefs.HasKey("saveVersion"))
        {
            int version = PreviewLabs.PlayerPrefs.GetInt("saveVersion");
            if (version == CurrentSaveGameVersion)
            {
                Debug.Log("Load Version 4");
                crashlog += "Load Version 4 Using Save file   ";
                string data = PreviewLabs.PlayerPrefs.GetString("savedata");
                // JsonMapper builds a new SaveData, so references to the old object held elsewhere
                // go stale.
                this.m_SaveData = JsonMapper.ToObject<SaveData>(data);
                crashlog = "m_SaveData: " + this.m_SaveData + "  ";
                crashlog += "End Load Version 4";
                result = true;
            }
            else
            {
                result = false;
            }
            return result;
        }

        // An empty "savedataversion" in PreviewLabs.PlayerPrefs leads to data in Unity's
        // PlayerPrefs: version 1 when Unity's store also lacks that key, otherwise version 2. A
        // non-empty value means version 3.
        if (string.IsNullOrEmpty(PreviewLabs.PlayerPrefs.GetString("savedataversion")))
        {
            if (PlayerPrefs.HasKey("savedata"))
            {
                crashlog += "haskey: savedata   ";

                if (PlayerPrefs.HasKey("savedataversion") == false)
                {
                    Debug.Log("Load Version 1 Savedata");
                    crashlog += "!haskey: savedataversion   ";
                    result = Load_Version1();
                }
                else
                {
                    Debug.Log("Load Version 2 Savedata");
                    crashlog += "haskey: savedataversion   ";
                    string data = PreviewLabs.PlayerPrefs.GetString("savedata");

                    if (GLOBAL.DEBUGMODE)
                    {
                        StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/v1.2 Old SaveData.txt", false);
                        sw.WriteLine("SaveData Size: " + data.Length);
                        sw.WriteLine(data);
                        sw.Close();
                    }

                    StreamReader stream = new StreamReader(new MemoryStream(Encoding.Default.GetBytes(data)));
                    crashlog += "creating object   ";
                    object obj = this.m_SaveData;
                    crashlog += "Load_Read   ";
                    Load_Read(ref obj, stream);
                    crashlog += "result: true   ";
                    result = true;
                }

                crashlog += "Parsing quests   ";
                // Brings quest progress up to date: a missing or empty AmtDone2 list is rebuilt
                // from the single AmtDone value, then padded with zeros up to the number of
                // objectives in that quest's GenericEditor group. AmtDone 3 with 3 objectives
                // becomes [3, 0, 0].
                foreach (QuestStatus questStatus in this.m_SaveData.m_QuestStatusList)
                {
                    crashlog += "quest: " + questStatus.QuestID + "  ";
                    int objectiveCount = GenericEditor.GetGroup("Group_QuestObjectives_" + questStatus.QuestID).Count;
                    if (questStatus.AmtDone2 == null || questStatus.AmtDone2.Count <= 0)
                    {
                        crashlog = "amtDone2 null or count <=0   ";
                        questStatus.AmtDone2 = new List<int>();
                        questStatus.AmtDone2.Add(questStatus.AmtDone);
                    }
                    if (questStatus.AmtDone2.Count < objectiveCount)
                    {
                        crashlog = "amtDone2 count <0   ";
                        Debug.Log("INITIALIZE2 questStatus.AmtDone2.Count < objectiveCount");
                        int[] oldAmtDones = questStatus.AmtDone2.ToArray();
                        questStatus.AmtDone2.Clear();
                        questStatus.AmtDone2.AddRange(oldAmtDones);
                        questStatus.AmtDone2.AddRange(new int[objectiveCount - oldAmtDones.Length]);
                    }
                }
            }
        }
        else
        {
            Debug.Log("Load Version 3 Savedata");
            crashlog += "Using Save file   ";

            string data = PreviewLabs.PlayerPrefs.GetString("savedata");
            StreamReader stream = new StreamReader(new MemoryStream(Encoding.Default.GetBytes(data)));
            crashlog += "creating object   ";
            object obj = this.m_SaveData;
            crashlog += "Load_Read   ";
            Load_Read(ref obj, stream);
        }

        crashlog = "result: " + result + "  ";
        return result;
    }
    /// <summary>
    /// Serializes the whole SaveData with LitJson; Save and SaveGameHistory both store this string
    /// under "savedata".
    /// </summary>
    private string GameDataToJson(SaveData dataToSave)
    {
        return JsonMapper.ToJson(dataToSave);
    }
    /// <summary>
    /// Taken from a "Version" field met by the line readers and written back as "savedataversion"
    /// by Save.
    /// </summary>
    public int SaveGameFileVersion;
    /// <summary>
    /// Opens an error popup, generic text when none is given, and records options as the state to
    /// return to.
    /// </summary>
    void forceErrorPopUp(string error = "")
    {
        if (error == string.Empty)
        {
            PopupDialog.Open("Error Loading Data", PopupDialog.Types.OK, this);
        }
        else
        {
            PopupDialog.Open(error, PopupDialog.Types.OK, this);
        }
        
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.options);
    }
    /// <summary>
    /// Reads a line format into obj's public fields. "name|value" sets a scalar field; "{ name"
    /// starts a list field whose elements follow, each ended by "**"; "}" closes the list. For each
    /// element a new instance of the list's element type is read recursively: "**" returns true and
    /// the element is added, "}" returns false and ends the list. Any exception is logged, shown in
    /// a popup and rethrown so Start can fall back.
    /// </summary>
    bool Load_Read(ref object obj, StreamReader stream)
    {
        try
        {
            FieldInfo[] fields = obj.GetType().GetFields();
            crashlog = "begin stream parse   ";
            while (!stream.EndOfStream)
            {
                string data = stream.ReadLine();
                crashlog = "line: " + data + "  ";
                UnityEngine.Debug.LogWarning("Line: " + data);
                // For example "{ m_QuestStatusList" then "QuestID|q1", "**", "}" reads one quest
                // into that list.
                if (data.StartsWith("{"))
                {
                    string[] argList = data.Split(' ');
                    if (argList.Length >= 2)
                    {
                        foreach (FieldInfo fieldInfo in fields)
                        {
                            if (fieldInfo.Name == argList[1])
                            {
                                Regex r = new Regex("(?<=\\[).+(?=\\])");
                                Debug.LogWarning("FieldName: " + argList[1] + " Type: " + obj + " Field Value: " + fieldInfo.GetValue(obj));
                                Debug.LogWarning("Type: " + fieldInfo.GetValue(obj).GetType().ToString());
                                // The element type is the text between the brackets of the list's
                                // runtime type name: "…List`1[QuestStatus]" gives "QuestStatus".
                                // Type.GetType returns null for names it cannot resolve, and such
                                // lists are skipped with an error log.
                                string typeName = r.Match(fieldInfo.GetValue(obj).GetType().ToString()).Value;
                                Debug.LogWarning("Match: " + typeName);
                                Type type = System.Type.GetType(typeName, false);
                                Debug.LogWarning("type: " + type);
                                if (type != null)
                                {
                                    IList array = fieldInfo.GetValue(obj) as IList;
                                    // Lists of string and int are emptied before reading; lists of
                                    // other types keep their existing items and gain the read
                                    // ones.
                                    if (typeName == "System.String")
                                    {
                                        array.Clear();
                                    }
                                    if(typeName == "System.Int32")
                                    {
                                        array.Clear();
                                    }

                                    while (!stream.EndOfStream)
                                    {
                                        Debug.LogWarning("Array: " + array + " Type: " + array.GetType());
                                        object childObj;
                                        object[] args = null;
                                        if (typeName == "System.String")
                                        {
                                            // Strings start as an empty string and other types
                                            // come from their parameterless constructor, which
                                            // gives 0 for int; a following "PValue|…" line then
                                            // replaces the element itself.
                                            childObj = string.Empty;
                                        }
                                        else
                                        {
                                            childObj = Activator.CreateInstance(type, args);
                                        }
                                        
                                        bool result = Load_Read(ref childObj, stream);
                                        if (result)
                                        {
                                            if(childObj != null)
                                            {
                                                array.Add(childObj);
                                            }                                            
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    Debug.LogError("Couldn't find type: " + typeName);
                                }
                                break;
                            }
                        }
                    }
                }
                else if (data.StartsWith("**"))
                {
                    // "**" ends the current element, returning true to the list loop above.
                    break;
                }
                else if (data.StartsWith("}"))
                {
                    // "}" returns false so the caller's element loop stops without adding
                    // anything.
                    return false;
                }
                else
                {
                    string[] argList = data.Split(new char[] { '|' });
                    if (argList.Length >= 2)
                    {
                        foreach (FieldInfo fieldInfo in fields)
                        {
                            // A "PValue" name matches the first public field the element type
                            // reports, whose field type then sets how the text is converted; the
                            // converted value replaces obj instead of being stored in a field.
                            if (fieldInfo.Name == argList[0] || argList[0] == "PValue")
                            {
                                Debug.LogWarning("Found Field type: " + fieldInfo.FieldType.ToString() + " | Data: " + argList[1]);
                                object value = null;
                                try {
                                    switch (fieldInfo.FieldType.ToString())
                                    {
                                    case "System.String":
                                    case "System.Single":
                                    case "System.Int32":
                                    case "System.Boolean":
                                        // Convert.ChangeType handles the four primitive cases; the
                                        // Version field also sets SaveGameFileVersion.
                                        value = Convert.ChangeType(argList[1], fieldInfo.FieldType);
                                        if (fieldInfo.Name == "Version")
                                        {
                                            this.SaveGameFileVersion = (int)value;
                                        }
                                        break;
                                    case "QuestStatus+status":
                                        value = Enum.Parse(fieldInfo.FieldType, argList[1], true);
                                        break;
                                    case "UnityEngine.Vector3":
                                        // Takes the first three numbers in the text: "(1.0, 2.5,
                                        // -3.0)" gives x 1, y 2.5, z −3. A missing number leaves
                                        // that axis at 0.
                                        Match m = new Regex("-?\\d+(?:.\\d+)?").Match(argList[1]);
                                        Vector3 newValue = Vector3.zero;
                                        float.TryParse(m.Value, out newValue.x);
                                        m = m.NextMatch();
                                        float.TryParse(m.Value, out newValue.y);
                                        m = m.NextMatch();
                                        float.TryParse(m.Value, out newValue.z);
                                        value = newValue;
                                        break;
                                    }
                                }catch(Exception ex)
                                {
                                    Debug.LogError("Got Exception while reading " + argList[0] + "|" + argList[1] + " !!!:\n" + ex.ToString());
                                }
                                if (value != null)
                                {
                                    Debug.LogWarning("Assigning " + fieldInfo.Name + ": " + value + " (" + fieldInfo.FieldType.ToString() + ")");
                                    if (argList[0] == "PValue")
                                    {
                                        obj = value;
                                    }
                                    else
                                    {
                                        fieldInfo.SetValue(obj, value);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            crashlog = "lineparse success   ";
        }
        catch (Exception ex)
        {
            UnityEngine.MonoBehaviour.print("error=" + ex);
            UnityEngine.Debug.Log("Error Loading Data: ");
            UnityEngine.Debug.Log("Error Message: " + ex.Message);
            UnityEngine.Debug.Log("Error StackTrace: " + ex.StackTrace);
            // The popup opens before the rethrow, so it is already showing when Start's catch
            // runs.
            forceErrorPopUp(ex.Message);
            throw;
        }
        return true;
    }
    /// <summary>
    /// Reads the oldest format from Unity's PlayerPrefs "savedata", sends the raw text in a metric,
    /// then parses it; true only when the key exists.
    /// </summary>
    bool Load_Version1()
    {
        this.crashlog = "loading version1   ";
        if (PlayerPrefs.HasKey("savedata"))
        {
            string data = PlayerPrefs.GetString("savedata");
            this.crashlog = "version1 savedata: " + data + "  ";
            METRIC.SEND("savedata|oldversion|" + data);
            StreamReader stream = new StreamReader(new MemoryStream(Encoding.Default.GetBytes(data)));
            object obj = this.m_SaveData;
            this.Load_Read_Version1(ref obj, stream);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Same line format as Load_Read, without its exception handling. Only string lists are cleared
    /// first, and an element value replaces obj only when the matched field is named "Empty".
    /// </summary>
    bool Load_Read_Version1(ref object obj, StreamReader stream)
    {
        this.crashlog = "load read version1  ";
        FieldInfo[] fields = obj.GetType().GetFields();
        while (!stream.EndOfStream)
        {
            string data = stream.ReadLine();
            if (data.StartsWith("{"))
            {
                string[] argList = data.Split(' ');
                if (argList.Length >= 2)
                {
                    foreach (FieldInfo fieldInfo in fields)
                    {
                        if (fieldInfo.Name == argList[1])
                        {
                            Regex r = new Regex("(?<=\\[).+(?=\\])");
                            string typeName = r.Match(fieldInfo.GetValue(obj).GetType().ToString()).Value;
                            Type type = System.Type.GetType(typeName, false);
                            if (type != null)
                            {
                                IList array = fieldInfo.GetValue(obj) as IList;
                                if (typeName == "System.String")
                                {
                                    array.Clear();
                                }

                                while (!stream.EndOfStream)
                                {
                                    object[] args = null;
                                    if (typeName == "System.String")
                                    {
                                        // A string has no parameterless constructor, so it is
                                        // built from a one-character array holding '\0' and
                                        // replaced once its value line is read.
                                        args = new object[] { new char[1] };
                                    }
                                    object childObj = Activator.CreateInstance(type, args);
                                    bool result = this.Load_Read_Version1(ref childObj, stream);
                                    if (result)
                                    {
                                        array.Add(childObj);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                Debug.LogError("Couldn't find type: " + typeName);
                            }
                            break;
                        }
                    }
                }
            }
            else if (data.StartsWith("**"))
            {
                break;
            }
            else if (data.StartsWith("}"))
            {
                return false;
            }
            else
            {
                string[] argList = data.Split(new char[] { '|' });
                if (argList.Length >= 2)
                {
                    foreach (FieldInfo fieldInfo in fields)
                    {
                        if (fieldInfo.Name == argList[0])
                        {
                            object value = null;
                            switch (fieldInfo.FieldType.ToString())
                            {
                                case "System.String":
                                case "System.Single":
                                case "System.Int32":
                                case "System.Boolean":
                                    value = Convert.ChangeType(argList[1], fieldInfo.FieldType);
                                    if (fieldInfo.Name == "Version")
                                    {
                                        this.SaveGameFileVersion = (int)value;
                                    }
                                    break;
                                case "QuestStatus+status":
                                    value = Enum.Parse(fieldInfo.FieldType, argList[1], true);
                                    break;
                                case "UnityEngine.Vector3":
                                    Match m = new Regex("-?\\d+(?:.\\d+)?").Match(argList[1]);
                                    Vector3 newValue = Vector3.zero;
                                    float.TryParse(m.Value, out newValue.x);
                                    m = m.NextMatch();
                                    float.TryParse(m.Value, out newValue.y);
                                    m = m.NextMatch();
                                    float.TryParse(m.Value, out newValue.z);
                                    value = newValue;
                                    break;
                            }
                            if (value != null)
                            {
                                if (fieldInfo.Name == "Empty")
                                {
                                    obj = value;
                                }
                                else
                                {
                                    fieldInfo.SetValue(obj, value);
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }
        this.crashlog = "load read version1 success ";
        return true;
    }
    void Save_Write(object obj, ref StringBuilder output)
    {
        FieldInfo[] fields = obj.GetType().GetFields();
        foreach (FieldInfo field in fields)
        {
            if (field.Name == "MinValue")
            {
                continue;
            }

            string typeName = field.FieldType.ToString();
            if (field.DeclaringType.ToString().StartsWith("System"))
            {
                string objValue = string.Empty;
                if (obj is string)
                {
                    objValue = (string)obj;
                }
                if (obj is int)
                {
                    objValue = Convert.ToString((int)obj);
                }

                if (obj == null || string.IsNullOrEmpty(objValue) || objValue.Contains("\0"))
                {
                    objValue = string.Empty;
                }                

                output.AppendFormat("PValue{0}{1}\n", separator, objValue);
            }
            else
            {
                switch (typeName)
                {
                    case "System.String":
                    case "System.Single":
                    case "System.Int32":
                    case "System.Boolean":
                    case "UnityEngine.Vector3":
                    case "QuestStatus+status":
                        object value = field.GetValue(obj);
                        if(value == null)
                        {
                            value = string.Empty;
                        }
                        output.AppendFormat("{0}{1}{2}\n", field.Name, separator, value.ToString());
                        break;
                }

            }



            if (typeName.Length > 31 && typeName[31] == '`')  //list
            {
                IList array = field.GetValue(obj) as IList;
                if (array != null && array.Count > 0)
                {
                    output.AppendFormat("{{ {0}\n", field.Name);
                    foreach (object childObj in array)
                    {
                        if (childObj != null)
                        {
                            Save_Write(childObj, ref output);
                        }
                        output.Append("**\n");
                    }
                    output.Append("}\n");
                }
            }
        }
    }
    /// <summary>
    /// Writes the JSON save and both version numbers, then flushes. The "saveVersion" key makes the
    /// next Load take the JSON path.
    /// </summary>
    public void Save()
    {
        String save = GameDataToJson(this.m_SaveData);

        PreviewLabs.PlayerPrefs.SetString("savedata", save);
        PreviewLabs.PlayerPrefs.SetInt("savedataversion", this.SaveGameFileVersion);
        PreviewLabs.PlayerPrefs.SetInt("saveVersion", CurrentSaveGameVersion);
        // Flush writes the PreviewLabs store out; the setters above are not written out on their
        // own.
        PreviewLabs.PlayerPrefs.Flush();
    }

    /// <summary>
    /// Writes the same save as Save without flushing it straight away, then records a history
    /// snapshot unless one with the same summary exists. The snapshot's file path goes to
    /// PreviewLabs.PlayerPrefs.FlushHistorySaveGame, and saveFileToServer later reads that file
    /// back.
    /// </summary>
    public void SaveGameHistory()
    {
        String save = GameDataToJson(this.m_SaveData);

        PreviewLabs.PlayerPrefs.SetString("savedata", save);
        PreviewLabs.PlayerPrefs.SetInt("savedataversion", this.SaveGameFileVersion);
        PreviewLabs.PlayerPrefs.SetInt("saveVersion", CurrentSaveGameVersion);

        ArrayList valuesStored = PreviewLabs.PlayerPrefs.getSavedGames();
        bool isNewSave = true;
        // Summary in the form "level-exp,bells": level 12 with 340 XP and 5000 bells gives
        // "12-340,5000".
        string checkSave = this.m_SaveData.m_Level + "-" + this.m_SaveData.m_Exp + "," + this.m_SaveData.m_bells;

        foreach (string storedSave in valuesStored)
        {
            if (storedSave == checkSave)
            {
                isNewSave = false;
                break;
            }
        }

        if(isNewSave)
        {
            // Takes the first free name, checking both the file and the Unity PlayerPrefs key:
            // saveGame_12.txt, then saveGame_12_1.txt, saveGame_12_2.txt and so on.
            string keyName = "saveGame_" + this.m_SaveData.m_Level + ".txt";
            string fileRef = Application.persistentDataPath + "/" + keyName;
            int fcount = 1;
            while (File.Exists(fileRef) || PlayerPrefs.HasKey(keyName))
            {
                keyName = "saveGame_" + this.m_SaveData.m_Level + "_" + fcount + ".txt";
                fileRef = Application.persistentDataPath + "/" + keyName;
                fcount++;
            }
            // The summary is stored in Unity's PlayerPrefs under the file name; setFilesToSave and
            // saveFileToServer look it up by that key.
            PlayerPrefs.SetString(keyName, checkSave);
            PreviewLabs.PlayerPrefs.Flush();
            PreviewLabs.PlayerPrefs.FlushHistorySaveGame(fileRef);
        }
    }

    /// <summary>
    /// Returns seconds until the next grumpkin attack: the hour setting × 3600 plus a random shift
    /// of up to a quarter either way. 5 hours gives 18000 s, so a value from 13500 to 22500.
    /// </summary>
    public float getGrumpCoolDown()
    {
        // Hours to seconds (hrs * 3600). Add a random amount, minus, plus

        if(tweak_grumpkinAttackTimeHours <= 0.5)
        {
            tweak_grumpkinAttackTimeHours = 0.5f;
        }

        float ret = this.tweak_grumpkinAttackTimeHours * 3600.0f;
        // Random.Range on floats includes both ends of the range.
        return ret + UnityEngine.Random.Range(-ret/4,ret/4);
    }
    /// <summary>
    /// One entry per ten-level bracket, filled by getGrumpInfo.
    /// </summary>
    int[] grumpkinNumSpawn;
    int[] grumpkinBellsBonus;
    int[] grumpkinXPBonus;

    /// <summary>
    /// Bracket = (level − 1) / 10, capped at 4: levels 1–10 give 0, 11–20 give 1, 40 gives 3, 41
    /// and up give 4. Integer division rounds toward zero, so level 0 also gives 0.
    /// </summary>
    public int getGrumpNumSpawn()
    {
        int levelReq = (m_SaveData.m_Level - 1) / 10;
        if(levelReq > 4) levelReq = 4;
        return grumpkinNumSpawn[levelReq];
    }
    public int getGrumpBellsBonus()
    {
        int levelReq = (m_SaveData.m_Level - 1) / 10;
        if (levelReq > 4) levelReq = 4;
        return grumpkinBellsBonus[levelReq];
    }
    public int getGrumpXPBonus()
    {
        int levelReq = (m_SaveData.m_Level - 1) / 10;
        if (levelReq > 4) levelReq = 4;
        return grumpkinXPBonus[levelReq];
    }

    /// <summary>
    /// Reads 15 Layout_AttackRewards properties into the three arrays; a missing or non-numeric
    /// property leaves 0.
    /// </summary>
    public void getGrumpInfo()
    {
        grumpkinNumSpawn = new int[5];
        grumpkinBellsBonus = new int[5];
        grumpkinXPBonus = new int[5];

        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "spawns 1-10"),out grumpkinNumSpawn[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "spawns 11-20"), out grumpkinNumSpawn[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "spawns 21-30"), out grumpkinNumSpawn[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "spawns 31-40"), out grumpkinNumSpawn[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "spawns 41-50"), out grumpkinNumSpawn[4]);

        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "bells 1-10"), out grumpkinBellsBonus[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "bells 11-20"), out grumpkinBellsBonus[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "bells 21-30"), out grumpkinBellsBonus[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "bells 31-40"), out grumpkinBellsBonus[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "bells 41-50"), out grumpkinBellsBonus[4]);

        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "xp 1-10"), out grumpkinXPBonus[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "xp 11-20"), out grumpkinXPBonus[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "xp 21-30"), out grumpkinXPBonus[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "xp 31-40"), out grumpkinXPBonus[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_AttackRewards", "xp 41-50"), out grumpkinXPBonus[4]);
    }
    /// <summary>
    /// Village rank limits per building kind, eight brackets of five levels each, filled by
    /// getRankInfo; other scripts index them.
    /// </summary>
    public int[] rankNumHouse;
    public int[] rankNumShop;
    public int[] rankNumSpecial;
    public int[] rankNumRoads;
    public int[] rankNumDeco;
    /// <summary>
    /// 40 Layout_VillageRank reads; missing values become 0 through TryParse.
    /// </summary>
    public void getRankInfo()
    {
        rankNumHouse = new int[8];
        rankNumShop = new int[8];
        rankNumSpecial = new int[8];
        rankNumRoads = new int[8];
        rankNumDeco = new int[8];

        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 1-5"), out rankNumHouse[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 6-10"), out rankNumHouse[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 11-15"), out rankNumHouse[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 16-20"), out rankNumHouse[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 21-25"), out rankNumHouse[4]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 26-30"), out rankNumHouse[5]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 31-35"), out rankNumHouse[6]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "houses 36-40"), out rankNumHouse[7]);

        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 1-5"), out rankNumShop[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 6-10"), out rankNumShop[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 11-15"), out rankNumShop[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 16-20"), out rankNumShop[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 21-25"), out rankNumShop[4]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 26-30"), out rankNumShop[5]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 31-35"), out rankNumShop[6]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "workshops 36-40"), out rankNumShop[7]);

        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 1-5"), out rankNumSpecial[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 6-10"), out rankNumSpecial[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 11-15"), out rankNumSpecial[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 16-20"), out rankNumSpecial[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 21-25"), out rankNumSpecial[4]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 26-30"), out rankNumSpecial[5]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 31-35"), out rankNumSpecial[6]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "special 36-40"), out rankNumSpecial[7]);

        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 1-5"), out rankNumRoads[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 6-10"), out rankNumRoads[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 11-15"), out rankNumRoads[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 16-20"), out rankNumRoads[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 21-25"), out rankNumRoads[4]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 26-30"), out rankNumRoads[5]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 31-35"), out rankNumRoads[6]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "roads 36-40"), out rankNumRoads[7]);

        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 1-5"), out rankNumDeco[0]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 6-10"), out rankNumDeco[1]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 11-15"), out rankNumDeco[2]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 16-20"), out rankNumDeco[3]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 21-25"), out rankNumDeco[4]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 26-30"), out rankNumDeco[5]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 31-35"), out rankNumDeco[6]);
        int.TryParse(GenericEditor.GetItemProperty("Layout_VillageRank", "decorations 36-40"), out rankNumDeco[7]);
    }

    /// <summary>
    /// Stores a history snapshot, flushes the store and detaches the debug logger.
    /// </summary>
    void OnApplicationQuit()
    {
        SaveGameHistory();
        PreviewLabs.PlayerPrefs.Flush();
        Application.logMessageReceived -= this.Logger;
    }

    /// <summary>
    /// Going to the background clears the block timer, draws one black frame through a child camera
    /// if there is one, and refreshes PUSH. Returning while the featured screen is up zeroes its
    /// countdown, so the next Update goes on to the village.
    /// </summary>
    void OnApplicationPause(bool didPause)
{
        // if didPause is true, we're going into the background.
        if (didPause)
        {
            timerBlockStateChange = 0f;
            // Clear screen and render a blank, black frame to prevent some kind of weirdness.
            GL.Clear(true, true, Color.black);
            Camera camera = transform.GetComponentInChildren<Camera>();
            if (camera)
            {
                camera.Render();
            }

            PUSH.REFRESH(false);
            GL.InvalidateState();
        }
		else
		{
			if(gameState == gameStates.featuredApp)
			{
				FeatureAppCountdown = 0;
			}
		}
    }

    
    
    /// <summary>
    /// Running total of bought stars kept outside SaveData, so the village reset can add them back.
    /// </summary>
    public void addStarsPurchased(int amount){
        int spToAdd = PreviewLabs.PlayerPrefs.GetInt("starsPurchased");
        spToAdd += amount;
        PreviewLabs.PlayerPrefs.SetInt("starsPurchased",spToAdd);
    }

    /// <summary>
    /// Keeps only the highest level seen, but reports every call to the server through sendLevel.
    /// </summary>
    public void saveCurrentLevel(int level)
    {
        int savedLevel = PreviewLabs.PlayerPrefs.GetInt("currentLevel");
        if (level > savedLevel)
        {
            PreviewLabs.PlayerPrefs.SetInt("currentLevel",level);
        }

        sendLevel(level);
    }    

    
    
    private void sendPost(string funcName,Dictionary<string,object> dicValues, MFAPI.ResponseDelegate callback){
        
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return;
        
        MFAPI.GetInstance().Post(funcName,
                                 dicValues,
                                 callback);
    }

    
    ///sendLevel
    public void sendLevel(int level)
    {
        
        // Posts the device identifier and level; offline it returns quietly, and both callbacks
        // only log.
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return;
        
        Dictionary<string,object> dicValues = new Dictionary<string,object>();
        
        
        string ud = SystemInfo.deviceUniqueIdentifier;

        dicValues["uid"] = ud;
        dicValues["level"] = level;
        MFAPI.GetInstance().Post("sendLevel",
                                 dicValues,
                                 new MFAPI.ResponseDelegate(onSendLevelOK),
                                 new MFAPI.ResponseDelegate(onSendLevelFail));
    }
    
    public void onSendLevelOK(IResponse res)
    {
        Debug.Log("onSendLevelOK=" + res);
    }
    
    public void onSendLevelFail(IResponse res)
    {
        Debug.Log("onSendLevelFail=" + res);
    }
    
    
    ///getRemission
    public void getRemission()
    {        
        // Asks the server for stars owed to this device; onRemissionOk adds a positive "stars"
        // value and saves at once.
        if (Application.internetReachability == NetworkReachability.NotReachable)
            return;
        
        Dictionary<string, object> dicValues = new Dictionary<string, object>();
        
        
        string ud = SystemInfo.deviceUniqueIdentifier;

        dicValues["uid"] = ud;
        MFAPI.GetInstance().Post("getRemission",
                                 dicValues,
                                 new MFAPI.ResponseDelegate(onRemissionOk),
                                 new MFAPI.ResponseDelegate(onRemissionFail));
    }
    
    void onRemissionOk(IResponse res)
    {
        Dictionary<string,object> dicResponse = res.parsedBody();
        if(dicResponse.ContainsKey("stars"))
        {
            int stars = int.Parse(res.parsedBody()["stars"].ToString());
            if(stars > 0)
            {
                m_SaveData.m_stars += stars;
                Save();
            }            
        }
    }
    
    void onRemissionFail(IResponse res)
    {
        Debug.Log("onRemissionFail=" + res.parsedResponse());
    }
    
    
    /// onCreateAccount
    public void onCreateAccount(string email, string pass)
    {
        
        // The email is lowercased before posting; offline, a popup appears instead and
        // creatingAccount stays set until the account screen is entered again.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showPopUpNeedNetworkReachability();
            return;
        }

        Dictionary<string,object> dicValues = new Dictionary<string,object>();
        
        dicValues["email"] = email.ToLower();
        dicValues["password"] = pass;
        MFAPI.GetInstance().Post("registerUser",
                                 dicValues,
                                 new MFAPI.ResponseDelegate(onCreateAccountOk),
                                 new MFAPI.ResponseDelegate(onCreateAccountFail));
    }
    
    /// <summary>
    /// Server-side errors come back as a successful response carrying errcode and errmsg; the
    /// message is shown and the return state is the account screen. On success local save data is
    /// reset, the returned user is kept and the return state is the main menu.
    /// </summary>
    void onCreateAccountOk(IResponse res)
    {
        Dictionary<string,object> dicResponse = res.parsedBody();
        if(dicResponse.ContainsKey("errcode"))
        {
            PopupDialog.Open(dicResponse["errmsg"].ToString(), PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.optionsAccount);
        }
        else
        {
            ClearVillageSaveData();
            dataUser = new User((Dictionary<string,object>)dicResponse["user"]);
            PopupDialog.Open("Registration Successful.", PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.mainMenu);
        }
        
    }
    
    /// <summary>
    /// Transport failure: generic error, then back to the account screen.
    /// </summary>
    void onCreateAccountFail(IResponse res)
    {
        PopupDialog.Open("Server error.", PopupDialog.Types.OK, this);
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.optionsAccount);
        Debug.Log("onCreateAccountFail=" + res.parsedResponse());
    }
    
    ///onLogin
    public void onLogin(string email, string pass)
    {
        // loging is set before the network check, so the form also hides when offline.
        loging=true;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showPopUpNeedNetworkReachability();
            return;
        }
        
        Dictionary<string,object> dicValues = new Dictionary<string,object>();
        
        dicValues["email"] = email.ToLower();
        dicValues["password"] = pass;
        MFAPI.GetInstance().Post("loginUser",
                                 dicValues,
                                 new MFAPI.ResponseDelegate(onLoginOk),
                                 new MFAPI.ResponseDelegate(onLoginFail));
    }
    
    /// <summary>
    /// On success the user comes from the response, and any stored game file in the user's data
    /// replaces local save data through setGameWithDataGameLoaded. A failure in that step is
    /// printed and the login is still reported as successful.
    /// </summary>
    void onLoginOk(IResponse res)
    {
        Dictionary<string,object> dicResponse = res.parsedBody();
        if(dicResponse.ContainsKey("errcode"))
        {
            PopupDialog.Open(dicResponse["errmsg"].ToString(), PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.optionsAccountExisting);
        }
        else
        {
            dataUser = new User((Dictionary<string,object>)dicResponse["user"]);
            try
            {
                Dictionary<string,object> dataGame = (Dictionary<string, object>)dataUser.data["game"];
                if(dataGame != null)
                {
                    setGameWithDataGameLoaded(dataGame["file"].ToString());
                }
            }
            catch (Exception e)
            {
                MonoBehaviour.print("error=" + e);
            }
            PopupDialog.Open("Login Successful.", PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.mainMenu);
        }
        
    }
    
    /// <summary>
    /// Transport failure returns to the login screen after the popup.
    /// </summary>
    void onLoginFail(IResponse res)
    {
        PopupDialog.Open("Server error.", PopupDialog.Types.OK, this);
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.optionsAccountExisting);
        Debug.Log("onLoginFail=" + res.parsedResponse());
    }
    
    /// saveFileToServer
    
    void saveFileToServer()
    {
        // Uploads the first queued file. Its summary from Unity's PlayerPrefs is split on the
        // comma: "12-340,5000" sends level "12-340" and xp "5000". The file's whole text goes
        // along with the lowercased email.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showPopUpNeedNetworkReachability();
            return;
        }
        
        string keyName = filesToSave[0].ToString();
        if (keyName != string.Empty)
        {
            string storedValues = PlayerPrefs.GetString(keyName);
            if (storedValues != string.Empty)
            {
                string[] splitValues = storedValues.Split(',');
                string level = splitValues[0];
                string xp = splitValues[1];
                string filePath = Application.persistentDataPath + "/" + keyName;
                string file = File.ReadAllText(filePath);
                
                Dictionary<string,object> dicValues = new Dictionary<string,object>();
                
                dicValues["email"] = dataUser.email.ToLower();
                dicValues["file"] = file;
                dicValues["level"] = level;
                dicValues["xp"] = xp;
                MFAPI.GetInstance().Post("saveGame",
                                         dicValues,
                                         new MFAPI.ResponseDelegate(onSaveFileToServerOk),
                                         new MFAPI.ResponseDelegate(onSaveFileToServerFail));
            }
        }
    }
    
    /// <summary>
    /// After a successful upload the local file is deleted, the queue is rebuilt from the directory
    /// and savingGame is cleared, which lets renderOptionsSave send the next file or shows "Save
    /// Finish" when none remain.
    /// </summary>
    void onSaveFileToServerOk(IResponse res)
    {
        Dictionary<string,object> dicResponse = res.parsedBody();
        if(dicResponse.ContainsKey("errcode"))
        {
            PopupDialog.Open(dicResponse["errmsg"].ToString(), PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.options);
        }
        else
        {
            try
            {
                string keyName = filesToSave[0].ToString();
                string filePath = Application.persistentDataPath + "/" + keyName;
                File.Delete(filePath);
                
                enterOptionSave();
                savingGame = false;
            }
            catch (Exception e)
            {
                MonoBehaviour.print("error=" + e);
            }
        }
    }
    
    /// <summary>
    /// Transport failure on upload; the stored return state is the main menu.
    /// </summary>
    void onSaveFileToServerFail(IResponse res)
    {
        PopupDialog.Open("Server Error", PopupDialog.Types.OK, this);
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.mainMenu);
        Debug.Log("onSaveFileToServerFail=" + res.parsedResponse());
    }
    
    /// restore saveGames
    void OnRestoreSaveGames(string email)
    {
        // Requests the list of the user's server saves; the answer fills dataGamesRestore.
        loging=true;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showPopUpNeedNetworkReachability();
            return;
        }
        Dictionary<string,object> dicValues = new Dictionary<string,object>();
        
        dicValues["email"] = email.ToLower();
        MFAPI.GetInstance().Post("getSaveGames",
                                 dicValues,
                                 new MFAPI.ResponseDelegate(onRestoreSaveGamesOk),
                                 new MFAPI.ResponseDelegate(onRestoreSaveGamesFail));
    }
    
    /// <summary>
    /// Turns each server entry into a summary: the id from _id.$oid, the date from milliseconds
    /// since the Unix epoch, and xp and level as strings. Any malformed entry sends the screen back
    /// to options with a server error.
    /// </summary>
    void onRestoreSaveGamesOk(IResponse res)
    {
        Dictionary<string,object> dicResponse = res.parsedBody();
        if(dicResponse.ContainsKey("errcode"))
        {
            PopupDialog.Open(dicResponse["errmsg"].ToString(), PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.options);
        }
        else
        {
            try
            {
                List<object> games = (List<object>)dicResponse["games"];
                dataGamesRestore = new ArrayList();
                for (int i = 0; i < games.Count; i++)
                {
                    Dictionary<string,object> dataItem = (Dictionary<string,object>)games[i];
                    Dictionary<string,object> dataIdLike = (Dictionary<string,object>)dataItem["_id"];
                    var dataAux = new Dictionary<string, object>();
                    dataAux.Add("idSaveGame",dataIdLike["$oid"].ToString());
                            
                    DateTime d = Clock.FromMillisecondsSinceUnixEpoch(long.Parse(dataItem["date"].ToString()));
                    dataAux.Add("date",d);                                   
                    dataAux.Add("xp",dataItem["xp"].ToString());
                    dataAux.Add("level",dataItem["level"].ToString());
                    dataGamesRestore.Add(dataAux);
                }
            }
            catch (Exception e)
            {
                MonoBehaviour.print("error=" + e);
                changeState(gameStates.options);
                PopupDialog.Open("Server Error", PopupDialog.Types.OK, this);
            }
        }
    }
    
    
    void onRestoreSaveGamesFail(IResponse res)
    {
        PopupDialog.Open("Server Error", PopupDialog.Types.OK, this);
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.mainMenu);
        Debug.Log("onRestoreSaveGamesFail=" + res.parsedResponse());
        
    }
    
    /// <summary>
    /// Requests one save by its id; onRestoreSaveGameOk installs it.
    /// </summary>
    void OnRestoreSaveGame(string email,string idSaveGame)
    {        
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showPopUpNeedNetworkReachability();
            return;
        }
        Dictionary<string,object> dicValues = new Dictionary<string,object>();
        
        dicValues["email"] = email.ToLower();
        dicValues["idSaveGame"] = idSaveGame;
        MFAPI.GetInstance().Post("getSaveGame",
                                 dicValues,
                                 new MFAPI.ResponseDelegate(onRestoreSaveGameOk),
                                 new MFAPI.ResponseDelegate(onRestoreSaveGameFail));
    }        
    
    /// <summary>
    /// Installs the downloaded file and moves to the finished sub-state; the popup's OK in
    /// PopupResult returns to the main menu.
    /// </summary>
    void onRestoreSaveGameOk(IResponse res)
    {
        Dictionary<string,object> dicResponse = res.parsedBody();
        if(dicResponse.ContainsKey("errcode"))
        {
            PopupDialog.Open(dicResponse["errmsg"].ToString(), PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.options);
        }
        else
        {
            try
            {                
                UnityEngine.Debug.Log("onRestoreSaveGameOk");
                Dictionary<string,object> dataGame = (Dictionary<string, object>)dicResponse["game"];
                UnityEngine.Debug.Log("dataGame: " + dicResponse["game"].ToString());
                setGameWithDataGameLoaded(dataGame["file"].ToString());
                currentRestoreOptionStates = RestoreOptionStates.restoreOptionReplacingFileOk;                
                PopupDialog.Open("Restored OK", PopupDialog.Types.OK, this);
            }
            catch (Exception e)
            {
                MonoBehaviour.print("error=" + e);
                changeState(gameStates.options);
                PopupDialog.Open("Server Error", PopupDialog.Types.OK, this);
            }
        }
    }
    
    /// <summary>
    /// Transport failure while fetching a save; the stored return state is the main menu.
    /// </summary>
    void onRestoreSaveGameFail(IResponse res)
    {
        PopupDialog.Open("Server Error", PopupDialog.Types.OK, this);
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.mainMenu);
        Debug.Log("onRestoreSaveGamesFail=" + res.parsedResponse());
        
    }
    
    /// <summary>
    /// Overwrites the PreviewLabs prefs file and its backup with the downloaded text, so that text
    /// must already be in that store's file format. A blank SaveData is set before the store is
    /// reset, reopened and loaded. The files are written before the reset so the reopened store
    /// reads the new contents.
    /// </summary>
    void setGameWithDataGameLoaded(string file)
    {
        UnityEngine.Debug.Log("setGameWithDataGameLoaded");
        UnityEngine.Debug.Log("file: " + file);
        UnityEngine.Debug.Log("fileName:" + PreviewLabs.PlayerPrefs.fileName);
        UnityEngine.Debug.Log("fileNameBackup: " + PreviewLabs.PlayerPrefs.fileNameBackup);
        File.WriteAllText(PreviewLabs.PlayerPrefs.fileName,file);
        File.WriteAllText(PreviewLabs.PlayerPrefs.fileNameBackup,file);
        UnityEngine.Debug.Log("setGameWithDataGameLoaded: endAppend");
        m_SaveData = new SaveData();
        PreviewLabs.PlayerPrefs.reset();
        PreviewLabs.PlayerPrefs.OpenSaveData();
        Load();
    }
    
    
    /// redeemPassword
    void OnRedeemPassword(string email)
    {
        // Requests a recovery email; the form hides from here on, including when offline.
        redeemingPassword=true;
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            showPopUpNeedNetworkReachability();
            return;
        }
        
        Dictionary<string,object> dicValues = new Dictionary<string,object>();
        
        dicValues["email"] = email.ToLower();
        MFAPI.GetInstance().Post("sendPasswordRecoveryEmail",
                                 dicValues,
                                 new MFAPI.ResponseDelegate(onRedeemPasswordOk),
                                 new MFAPI.ResponseDelegate(onRedeemPasswordFail));
    }
    
    /// <summary>
    /// Shows the server's error text with options as the return state, or confirms the email was
    /// sent with the main menu as the return state.
    /// </summary>
    void onRedeemPasswordOk(IResponse res)
    {
        Dictionary<string,object> dicResponse = res.parsedBody();
        if(dicResponse.ContainsKey("errcode"))
        {
            PopupDialog.Open(dicResponse["errmsg"].ToString(), PopupDialog.Types.OK, this);
            PopupDialog.data.Clear();
            PopupDialog.data.Add("state", gameStates.options);
        }
        else
        {
            try
            {
                PopupDialog.Open("An email has been sent with your password, check your inbox.", PopupDialog.Types.OK, this);
                PopupDialog.data.Clear();
                PopupDialog.data.Add("state", gameStates.mainMenu);
            }
            catch (Exception e)
            {
                MonoBehaviour.print("error=" + e);
            }
        }
    }
    
    /// <summary>
    /// Transport failure; back to the main menu after the popup.
    /// </summary>
    void onRedeemPasswordFail(IResponse res)
    {
        PopupDialog.Open("Server Error", PopupDialog.Types.OK, this);
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.mainMenu);
        Debug.Log("onRestoreSaveGamesFail=" + res.parsedResponse());
        
    }
    
    /// <summary>
    /// Shared offline popup; options is the return state used by PopupResult on the screens that
    /// read it.
    /// </summary>
    void showPopUpNeedNetworkReachability()
    {
        PopupDialog.Open("You must be online", PopupDialog.Types.OK, this);
        PopupDialog.data.Clear();
        PopupDialog.data.Add("state", gameStates.options);
    }
    /// <summary>
    /// Progress notes from the loading code, logged when loading fails. Many steps assign rather
    /// than append, so it usually holds only the latest step.
    /// </summary>
    string crashlog = string.Empty;
    /// <summary>
    /// Seconds left before the featured screen may close on its own; set to 2 on entry and zeroed
    /// when the app resumes.
    /// </summary>
    private float FeatureAppCountdown = 0.0f;
    //--------------------------------------------------------------------------------------

    [HideInInspector]
    public int currentLevel;
    [HideInInspector]
    public GameObject soundContainer;
    public GenericEditor m_GameData;
    public GameObject m_Levelup_Prefab;
    public GameObject m_Popup_Prefab;
    public GameObject TutorialPrefab;
    [HideInInspector]
    public string m_LastMinigameResult;
    [HideInInspector]
    public bool ShowLevelUp;
    public bool IsRealGame;

    /// <summary>
    /// Replaced as a whole by ClearVillageSaveData, the JSON Load and setGameWithDataGameLoaded, so
    /// other scripts should read it through GameScript.i() each time rather than keep their own
    /// reference.
    /// </summary>
    public SaveData m_SaveData = new SaveData();

    [HideInInspector]
    public bool bigScreen = true;
    /// <summary>
    /// Interface scale set by SetScalars, from 1.0 to 1.4, used for fonts, button sizes and restore
    /// list rows.
    /// </summary>
    [HideInInspector]
    public float butScale = 1.0f;

    public MainMenuAssets MainMenuAssetsScript;

    /// <summary>
    /// Village reset confirmation step: 0 idle, 2 first prompt open, 3 done popup open. The options
    /// page is disabled while it is above 0.
    /// </summary>
    private int ConfirmDialogState;
    /// <summary>
    /// Delay before the sound volume preview plays, counted down in renderOptions.
    /// </summary>
    float clickTimer;
}
