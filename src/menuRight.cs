/*
 * Draws and runs the village's right-hand side panel with Unity's immediate-mode GUI: a scrolling
 * toy picker, status views for toys, buildings and tappable objects with star, video and store
 * shortcuts, a town summary, a mini-game prompt and a quest-unlock countdown. Other scripts open
 * it through changeMenuStateExternal or changeMenuStateExternal2; the first also stores the target
 * GridMapObject in buildScr. Update handles fling scrolling and tap-outside-to-close, and OnGUI
 * dispatches on state on every GUI pass. Each status case first fills the shared status fields and
 * then hands off to a common drawer, whose integer result picks what happens next: finish now,
 * open the star shop, start a video or stay. Start must run first, because it finds VillageScript
 * and GameScript and builds the styles and parallel toy tables that every drawer reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class menuRight : MonoBehaviour
{
    /// <summary>
    /// Title drawn in the panel header. changeMenuState sets it for most states, and OnGUI
    /// overwrites it on every pass while in tappableStatusMenu with the mailbox or tree title.
    /// </summary>
    public string headerText = "title";
    /// <summary>
    /// Panel states. changeMenuState has no case for undefined, tappableStatusMenu,
    /// tappableStolenMenu or tappableMailbox, so they get the "Undefined" header from its default.
    /// In OnGUI, tappableMailbox and undefined fall to the default case and draw only the backdrop
    /// and header, while menuOff draws nothing at all.
    /// </summary>
    public enum menuState
    {
        menuOff,
        undefined,
        buildToyMenu,
        toyStatusMenu,
        buildingStatusMenu,
        townStatusMenu,
        launchMiniGame,
        toyStolenMenu,
        questUnlock,
        tappableStatusMenu,
        tappableStolenMenu,
        tappableMailbox,
    }

    /// <summary>
    /// Localized strings fetched once through L, so the drawers read plain fields on each GUI pass.
    /// Setup must run before any drawer uses them; Start does this as its last step.
    /// </summary>
    public class LocalizedText
    {
        public string UseStarForQuest;
        public string UseStarForToy;
        public string UseStarForBld;
        public string Use1;
        public string UnlockQuest;
        /// <summary>
        /// Each field is looked up by its localization key; the drawers use UseStarForToy,
        /// UseStarForBld, Use1 and UnlockQuest.
        /// </summary>
        public void Setup()
        {
            UseStarForQuest = L("Village_UseStarForQuest");
            UseStarForToy = L("Village_UseStarForToy");
            UseStarForBld = L("Village_UseStarForBld");
            Use1 = L("Village_Use1");
            UnlockQuest = L("Village_UnlockQuest");
        }
    }
    /// <summary>
    /// Art assigned in the Inspector. The drawers size and place almost everything from these
    /// textures' pixel sizes times gs.butScale, so a replacement texture of a different size moves
    /// the whole layout.
    /// </summary>
    public Texture menuRightBack;
    public Texture menuRightHeader;
    public Texture menuRightBarEmpty;
    public Texture menuRightBarFull;
    public Texture menuRightContentBox;
    public Texture menuRightContentSmall;
    public Texture buttonExit;
    public Texture buttonExitOn;
    public Texture buttonUse;
    public Texture buttonUseOn;
    public Texture buttonBuy;
    public Texture buttonBuyOn;
    public Texture iconBell;
    public Texture iconStar;
    public Texture iconHammer;
    public Texture iconGrumpkin;
    public Texture iconQuest;
    public Texture2D icon_xmas;
    public Texture2D icon_rank;
    /// <summary>
    /// Fallback icon that getStoreTex returns when no store item matches a prefab name.
    /// </summary>
    public Texture2D icon_loading;
    /// <summary>
    /// toyImages and the arrays below are parallel tables indexed by a toy's position in the toy
    /// data group. Start replaces whatever the Inspector held with arrays of exactly that group's
    /// size. drawToySelect, OnGUI and drawToyStatus index several of them with the same number, so
    /// every array must keep that shared length.
    /// </summary>
    public Texture[] toyImages;

    public string[] toyNames;
    public int[] toyBuildTime;
    public int[] toyBuildCost;
    public int[] toyAwardBell;
    public int[] toyAwardXP;
    public int[] toyQuickBuildCost;
    /// <summary>
    /// Holds each toy's UniqueID; it is passed to OnBuildToy and compared against a fixed ID by the
    /// tutorial filter in drawToySelect.
    /// </summary>
    public string[] toyToolID;
    public int[] toyLevelRequired;

    [HideInInspector]
    public int currentItemID = 0;
    /// <summary>
    /// Current panel state. changeMenuState stores the new value only after running that state's
    /// entry steps, so code inside those steps still sees the old state.
    /// </summary>
    [HideInInspector]
    public menuState state = menuState.menuOff;
    VillageScript village = null;
    public GameScript gs = null;
    /// <summary>
    /// Screen width and height captured once in Start. Most layouts use these cached values and so
    /// follow the screen size at startup, while a few labels read Screen.width directly.
    /// </summary>
    int sw, sh;
    private GUIStyle textStyle = GUIStyle.none;
    private GUIStyle toyNameStyle = GUIStyle.none;
    private GUIStyle textStyleWhite = GUIStyle.none;
    /// <summary>
    /// Scroll offset of the toy list in pixels; Update keeps it between 0 and ToyDragLimit.
    /// </summary>
    float yScrollOff = 0;
    /// <summary>
    /// Map object the open menu refers to, set by changeMenuStateExternal. The toy, building,
    /// tappable and mini-game views read its timers and state and change them when an item is
    /// finished early.
    /// </summary>
    public GridMapObject buildScr;

    /// <summary>
    /// Sampled only when entering buildToyMenu; while it is true every toy row is drawn locked and
    /// cannot be picked.
    /// </summary>
    bool NoElvesAvailable = false;
    /// <summary>
    /// Close request for the current OnGUI pass. OnGUI clears it at the start, each case assigns it
    /// from the header button and CloseMenuNow, and drawers or completeQuest may set it later in
    /// the same pass. If it is still set at the end, OnGUI closes the menu.
    /// </summary>
    bool quit = false;
    /// <summary>
    /// NPC that the questUnlock view and completeQuest work on. It must be set before switching to
    /// questUnlock, because changeMenuState reads its character name for the header.
    /// </summary>
    public villageNPC CurrentNPC;
    public Texture2D GrandTreeTexture;
    public Texture2D MailboxTexture;

    // drag physics
    public float toyAcceleration = 0.0f;
    /// <summary>
    /// Fraction of scroll speed lost per second: Update multiplies the speed by 1 - DecayRate *
    /// deltaTime, so 0.5 at a deltaTime of 0.02 keeps 99 percent each frame. TopSpeed caps the
    /// speed in both directions, and DragMultiplier scales the raw drag value.
    /// </summary>
    public float DecayRate = 0.5f;
    public float TopSpeed = 15f;
    public float DragMultiplier = 1.0f;
	/// <summary>
	/// Largest allowed scroll offset. drawToySelect recomputes it on every pass from the list
	/// height, so the starting 400 only applies until the list is first drawn.
	/// </summary>
	private float ToyDragLimit = 400f;

    /// <summary>
    /// Built at the end of Start. Drawers read strings such as Local.UseStarForToy, so they depend
    /// on Start having run to completion.
    /// </summary>
    LocalizedText Local = null;

    /// <summary>
    /// Scratch values that a status view fills just before calling a shared drawer such as
    /// drawStatus, drawStolen or drawTappableWait, which reads them in the same pass. statusTimer01
    /// is the 0 to 1 value of the progress bar, and statusTimer is the number of seconds left.
    /// </summary>
    string statusItemName = string.Empty;
    Texture statusItemTex = null;
    float statusTimer01 = 0;
    float statusTimer = 0;
    string statusFinishMsg = "Use Stars to finish this item now";
    bool statusStolen = false;
    /// <summary>
    /// In the editor this is true only in the frame Space is pressed, which makes getCanUseStar
    /// return true. changeMenuState also clears it.
    /// </summary>
    bool HackFinishBuilding = false;
    /// <summary>
    /// Left edge of the panel, written by drawMenuBackdrop. Update treats taps to the left of it as
    /// outside the menu. Its value is 0 until the first draw, so no tap counts as outside before
    /// then.
    /// </summary>
    float RightMenuStartX = 0;
    /// <summary>
    /// Set by a tap outside the panel in Update or by reclaimToys, and read by OnGUI as a close
    /// request. changeMenuState clears it, so a leftover request cannot close the next menu that
    /// opens.
    /// </summary>
    bool CloseMenuNow = false;
    /// <summary>
    /// Blocks toy selection while the list is still moving quickly after a fling.
    /// </summary>
    bool DenyClickToy = false;

    // Use this for initialization
    void Start()
    {
        currentItemID = 0;

        // The village is found by object name. If the object or its component is missing, Start
        // returns early and the styles, toy tables and Local are never built.
        GameObject vis = GameObject.Find("VillageScript");
        if (vis == null)
        {
            Debug.Log("ERROR, couldnt find VillageScript object");
            return;
        }

        village = vis.GetComponent(typeof(VillageScript)) as VillageScript;
        if (village == null)
        {
            Debug.Log("ERROR, couldnt find VillageScript.cs");
            return;
        }

        {
            // The game manager is found by tag. If it is missing, gs stays null and only a warning
            // is logged.
            GameObject gameManager = GameObject.FindGameObjectWithTag("manager");
            if (gameManager != null)
            {
                gs = gameManager.GetComponent(typeof(GameScript)) as GameScript;
                if (gs == null) { Debug.LogError("ERROR! Couldn't find GameScript on gameManager"); }
            }
            else
            {
                Debug.Log("WARNING! Couldn't find game manager");
            }
        }

        sw = Screen.width;
        sh = Screen.height;

        // Entering menuOff runs its entry steps, which call into gs and village, so this call has
        // to come after both lookups.
        changeMenuState(menuState.menuOff);


        // Picks the large or small HUD and toy-name fonts from the village according to the device
        // size flag.
        if( GameUtil.m_MobilePhoneBig )
        {
            textStyle = village.fontHudLarge;
            toyNameStyle = village.toyNameLarge;
        }
        else
        {
            textStyle = village.fontHudSmall;
            toyNameStyle = village.toyNameSmall;
        }

        // A separate style with the same font settings but white text. Drawers can change its
        // color without touching the village's shared styles.
        textStyleWhite = new GUIStyle();
        textStyleWhite.font = textStyle.font;
        textStyleWhite.fontSize = textStyle.fontSize;
        textStyleWhite.fontStyle = textStyle.fontStyle;
		textStyleWhite.wordWrap = textStyle.wordWrap;
        textStyleWhite.normal.textColor = Color.white;

        // Fills the parallel toy tables from the data group in list order. A field that fails to
        // parse leaves its entry at 0. For example, a build time of "01:30:00" becomes 5400
        // seconds, while an unreadable time becomes 0.
        List<SubCategory> toyList = GenericEditor.GetGroup("Group_Items:Type:Toy");
        toyNames = new string[toyList.Count];
        toyBuildTime = new int[toyList.Count];
        toyAwardXP = new int[toyList.Count];
        toyAwardBell = new int[toyList.Count];
        toyImages = new Texture[toyList.Count];
        toyBuildCost = new int[toyList.Count];
        toyToolID = new string[toyList.Count];
        toyLevelRequired = new int[toyList.Count];
        for (int i = 0; i < toyList.Count; i++)
        {
            SubCategory toy = toyList[i];
            toyNames[i] = toy.GetProp("Display Name");

            // Convert build time to integer seconds
            string buildTime = toy.GetProp("Build time (HH:MM:SS)");
            TimeSpan buildTimeSpan;
            TimeSpan.TryParse(buildTime, out buildTimeSpan);
            toyBuildTime[i] = (int)buildTimeSpan.TotalSeconds;
            // Convert award to integer
            string awardXP = toy.GetProp("XP Given");
            int.TryParse(awardXP, out toyAwardXP[i]);

            // Convert award to integer
            string awardBell = toy.GetProp("Bells Given");
            int.TryParse(awardBell, out toyAwardBell[i]);

            // Convert build cost to integer
            string buildCost = toy.GetProp("Bell Cost");
            int.TryParse(buildCost, out toyBuildCost[i]);

            // Convert level to integer
            string minLevel = toy.GetProp("Level Required for Unlock");
            int.TryParse(minLevel, out toyLevelRequired[i]);

			// Icons load from Resources/ToyIcons by the name in the toy's icon field. A missing
			// file leaves null, and drawToySelect then skips drawing that row's details.
			toyImages[i] = Resources.Load("ToyIcons/" + toy.GetProp("Toy Icon")) as Texture;

			toyToolID[i] = toy.UniqueID;
        }

		Local = new LocalizedText();
		Local.Setup();
	}

    /// <summary>
    /// Entry point for map objects. It stores mapObjScr as buildScr and then changes state. Null
    /// arguments are logged but do not stop the change, so views that read buildScr need a non-null
    /// mapObjScr.
    /// </summary>
    public void changeMenuStateExternal( menuState newState, GameObject build, GridMapObject mapObjScr, int toy, float toyTimer)
    {
        buildScr = mapObjScr;

        if( build == null )
        {
            Debug.LogError("ERROR mising build gameobject in changeMenuStateExternal()" );
        }

        if( mapObjScr == null )
        {
            Debug.LogError("ERROR mising mapObjScr in changeMenuStateExternal()" );
        }

        changeMenuState(newState);
    }

    /// <summary>
    /// Changes state without touching buildScr, so views that read buildScr keep using the object
    /// that was set last.
    /// </summary>
    public void changeMenuStateExternal2( menuState newState)
    {
        changeMenuState(newState);
    }

    /// <summary>
    /// Runs newState's entry steps and only then stores it. Both HackFinishBuilding and
    /// CloseMenuNow are cleared first, so a tap that closed the previous view cannot also close the
    /// new one.
    /// </summary>
    void changeMenuState(menuState newState)
    {
        HackFinishBuilding = false;
        CloseMenuNow = false;

        switch (newState)
        {
            // Resets the scroll speed, shows a tutorial hint while the quest with this ID is in
            // progress, and samples the free elf count once for this opening.
            case menuState.buildToyMenu:
                {
                    headerText = "Build a Toy";
                    TutorialDialog.Close();
                    toyAcceleration = 0f;
                    // While that quest is Started, the toy-blocks tutorial dialog opens and the 3D
                    // tutorial arrow is hidden.
                    if(gs.GetQuestStatus("81dcb971-e36f-474d-ade5-c184e1ea269b") == QuestStatus.status.Started)
                    {
                        TutorialDialog.Open(VillageScript.L("TUTORIAL_Build_ToyBlocks"), village.TutorialControls[3]);
                        village.Tutorial3DArrowActive = false;
                    }
                    UpdateElfCount();
                }
                break;

            case menuState.toyStatusMenu:
                {
                    headerText = "Toy Status";
                }
                break;

            case menuState.toyStolenMenu:
                {
                    headerText = "Stolen Toys!";
                }
                break;

            // Hides the tutorial arrow and reopens the star tutorial dialog if any of the listed
            // quests is in progress.
            case menuState.buildingStatusMenu:
                {
                    headerText = "Build Status";
                    village.Tutorial3DArrowActive = false;
                    TutorialDialog.Close();
                    if(gs.GetQuestStatus("b4bc0925-33c9-440b-8a72-983a65a62466") == QuestStatus.status.Started ||
                       gs.GetQuestStatus("b4bc0925-33c9-440b-8a72-983a65a62466") == QuestStatus.status.Started||
                       gs.GetQuestStatus("404c5f25-77c4-4346-9073-c2714adea6a1") == QuestStatus.status.Started ||
                       gs.GetQuestStatus("32ece0ef-8116-4ffb-b0b6-fe0813d86cd9") == QuestStatus.status.Started)
                    {
                        TutorialDialog.Open(VillageScript.L("TUTORIAL_Use_Star"), village.TutorialControls[2]);
                    }
                }
                break;

            case menuState.townStatusMenu:
                {
                    headerText = "Town Status";
                    // Asks the village to refresh its grid statistics before the town summary is
                    // drawn.
                    village.GridMap_stats();
                }
                break;

            case menuState.menuOff:
                {
                    // Closing the menu calls gs.delayTouch, closes any tutorial dialog and asks
                    // the village to show its tutorial screens.
                    gs.delayTouch();
                    TutorialDialog.Close();
                    village.ShowTutorialScreens();
                }
                break;

            case menuState.launchMiniGame:
                {
                    headerText = "Mini-game";
                }
                break;

            case menuState.questUnlock:
                {
                    // Reads CurrentNPC, so it must be set before this state is entered.
                    headerText = CurrentNPC.m_Character.Name;
                }
                break;

            default:
                {
                    // undefined, the tappable states and tappableMailbox land here. OnGUI later
                    // replaces the header for tappableStatusMenu.
                    headerText = "Undefined";
                }
                break;
        }

        state = newState;
    }

    /// <summary>
    /// Runs every frame. It handles the editor shortcut, a tap outside any open menu, and, only in
    /// buildToyMenu, the fling scrolling of the toy list.
    /// </summary>
    void Update()
    {
        if (UnityEngine.Application.isEditor)
        {
            HackFinishBuilding = UnityEngine.Input.GetKeyDown(KeyCode.Space); // Editor hack
        }

        if (state != menuState.menuOff)
        {
            // A tap left of the panel's edge asks OnGUI to close the menu on its next pass.
            if (gs.touchTap && gs.touchTapPos.x < RightMenuStartX)
            {
                CloseMenuNow = true;
            }
        }

        switch (state)
        {
            case menuState.buildToyMenu:
                {
                    // While a touch is active and the list moves at 2 or more pixels per frame,
                    // toy taps are ignored, so the touch that stops a fling does not also pick a
                    // toy. The block lifts only once no touch is active.
                    if (gs.touchDrag || gs.touchTap)
                    {
                        if (Mathf.Abs(toyAcceleration) >= 2f)
                        {
                            DenyClickToy = true;
                        }
                    }
                    else
                    {
                        DenyClickToy = false;
                    }

                    // A drag sets the speed directly from the raw vertical drag. A tap without a
                    // drag stops the list at once.
                    if (gs.touchDrag)
                    {
                        toyAcceleration = gs.dragRaw.y * DragMultiplier;
                    }
                    else
                    {
                        if (gs.touchTap)
                        {
                            toyAcceleration = 0;
                        }
                    }


                    // Moves the list, clamps it to the range 0 to ToyDragLimit, then decays and
                    // caps the speed. For example, a speed of 10 with DecayRate 0.5 and deltaTime
                    // 0.02 becomes 10 × 0.99 = 9.9. Once the speed drops below 1 it snaps to 0, so
                    // the list stops instead of creeping.
                    yScrollOff += toyAcceleration;
                    yScrollOff = Mathf.Clamp(yScrollOff, 0, ToyDragLimit);
                    toyAcceleration = Mathf.Clamp(toyAcceleration * (1.0f - DecayRate * Time.deltaTime), -TopSpeed, TopSpeed);

                    if (Mathf.Abs(toyAcceleration) < 1.0f)
                    {
                        toyAcceleration = 0.0f;
                    }
                }
                break;
        }
    }

    void UpdateElfCount()
    {
        // Zero or fewer free elves counts as none available.
        NoElvesAvailable = (village.elfNumFree <= 0);
    }

    /// <summary>
    /// Tiles the background texture down the right edge and records the panel's left edge. With sh
    /// 768 and a tile 300 pixels high, ny = 1 + 768 / 300 = 3 tiles covering 900 pixels; the added
    /// 1 covers the remainder left by integer division.
    /// </summary>
    void drawMenuBackdrop()
    {
        float s = 1.0f;
        float bw = (menuRightBack.width * s) * gs.butScale;
        float bh = (menuRightBack.height * s) * gs.butScale;

        int ny = 1 + (sh / (int)bh);
        int x, y;

        x = (sw - (int)bw);
        RightMenuStartX = x;
        y = 0;

        for (int i = 0; i < ny; i++)
        {
            GUI.DrawTexture(new Rect(x, y, ((int)bw), ((int)bh)), menuRightBack);
            y += (int)bh;
        }
    }

    // Draw header with exit button
    bool drawHeaderExit()
    {
        float s = 1.0f;
        int ret = 0;
        float hw = (menuRightHeader.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        int x, y;

        x = (sw - ((int)hw));
        y = 0;

        GUI.DrawTexture(new Rect(x, y, (int)hw, (int)hh), menuRightHeader);

        // The title's x position is measured from the live screen width rather than from the
        // cached sw.
        float textPosX = (Screen.width - 350.0f * gs.butScale);
        float textPosY = (1 * s) + y + 4;
        GUI.Label(new Rect((int)textPosX, (int)textPosY, (int)(220 * s * gs.butScale), (int)(35 * gs.butScale)), headerText, toyNameStyle);

        // Only bit 4 of quickButHold's result triggers the exit here, while the other buttons in
        // this class need bits 4 and 8 together. Returning true plays the back sound; each OnGUI
        // case ORs this result into quit.
        ret = gs.quickButHold(buttonExit, buttonExitOn, (x + 15), y, s, s, true, true, true);

        if ((ret & 4) == 4)
        {
            gs.PlaySound(gs.sfx_menuBack, village.listener.transform.position, 1f, 1f, false, null, 5);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds a store icon by prefab name, searching buildings before decorations and returning the
    /// first match. With no match it returns icon_loading, so the town summary always has a texture
    /// to draw.
    /// </summary>
    Texture2D getStoreTex(String resourceName)
    {
        foreach (StoreItem i in village.m_StoreItems_Buildings)
        {
            if (i.PrefabName == resourceName)
            {
                return i.icon;
            }
        }

        foreach (StoreItem i in village.m_StoreItems_Decorations)
        {
            if (i.PrefabName == resourceName)
            {
                return i.icon;
            }
        }

        return icon_loading;
    }

    /// <summary>
    /// Days until the next December 25, by local date. Dec 20 gives 359 - 354 = 5 in a non-leap
    /// year, and Dec 25 gives 0. Dec 26 gives a negative difference, so the count switches to next
    /// year's Christmas measured from today's date, which is 364 when next year is not a leap year.
    /// </summary>
    int xmasDays()
    {
        DateTime christmas = new DateTime(DateTime.Now.Year, 12, 25);
        int days = christmas.DayOfYear - DateTime.Now.DayOfYear;

        if (days < 0)
        {
            christmas = new DateTime(DateTime.Now.Year + 1, 12, 25);
            days = (int)(christmas - DateTime.Now.Date).TotalDays;
        }

        return days;
    }

    /// <summary>
    /// Lists the town summary in rows one-ninth of the screen high, each row with an icon to the
    /// left of its text. With sh 720: fh = 80, icons 80 high and 120 wide, iconOffS = 60, and the
    /// first row sits at y = 720 / 7 = 102.
    /// </summary>
    void drawTownStatusMenu()
    {
        float s = 1.0f;

        string show = "null";
        textStyleWhite.normal.textColor = Color.white;

        float rx = (menuRightHeader.width * s) * gs.butScale;
        float ry = sh;

        Texture2D icon;

        int fh = (int)ry / 9;
        int iconH = fh;
        int iconW = fh * 3 / 2;
        int iconOffS = iconW * 2 / 4;

        int x, y;
        y = (int)ry / 7;
        x = sw - ((int)rx) + ((int)rx / 6);
        x += iconW;

        // Rank caps are loaded on demand when the first house cap is not yet positive.
        if (gs.rankNumHouse[0] <= 0)
        {
            gs.getRankInfo();
        }

        int days = xmasDays();

        icon = icon_xmas;
        GUI.DrawTexture(new Rect(x - (iconOffS + (iconH / 2)), y - (iconH / 3), iconH, iconH), icon);

        // A result of 0 means today is December 25.
        if (days == 0)
        {
            show = "Merry Christmas !";

        }
        else
        {
            show = "Days Till Christmas: " + days;
        }

        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;

        icon = getStoreTex("present_sack_red");
        GUI.DrawTexture(new Rect(x - (iconOffS + (iconW / 2)), y - (iconH / 3), iconW, iconH), icon);
        show = "Toys Built: " + gs.m_SaveData.m_toysBuilt;
        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;

        // Divider lines reuse the button texture tinted black, first 3 pixels high and then 1
        // pixel high. The color is reset to white right after each line.
        GUI.color = Color.black;
        GUI.DrawTexture(new Rect(sw - (rx * 17.0f / 20.0f), y - fh / 3, rx, 3), buttonUse);
        GUI.color = Color.white;

        icon = icon_rank;
        int rankSize = iconH * 7 / 8;
        GUI.DrawTexture(new Rect(x - (iconOffS + (rankSize / 2)), y - (rankSize / 3), rankSize, rankSize), icon);
        show = village.getRankText(true);
        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;

        GUI.color = Color.black;
        GUI.DrawTexture(new Rect(sw - (rx * 17.0f / 20.0f), y - fh / 3, rx, 1), buttonUse);
        GUI.color = Color.white;

        // Rank groups levels by five: levels 1 to 5 give 0 and levels 6 to 10 give 1. It indexes
        // every rankNum cap array below.
        int rank = (gs.m_SaveData.m_Level - 1) / 5;

        icon = getStoreTex("house-4x4");
        GUI.DrawTexture(new Rect(x - (iconOffS + (iconW / 2)), y - (iconH / 3), iconW, iconH), icon);
        show = "Elf Houses: " + village.elfHouses + "/" + gs.rankNumHouse[rank];
        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;

        icon = getStoreTex("toyWorkshop");
        GUI.DrawTexture(new Rect(x - (iconOffS + (iconW / 2)), y - (iconH / 3), iconW, iconH), icon);
        show = "WorkShops: " + village.workshops + "/" + gs.rankNumShop[rank];
        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;

        icon = getStoreTex("house-santa");
        GUI.DrawTexture(new Rect(x - (iconOffS + (iconW / 2)), y - (iconH / 3), iconW, iconH), icon);
        show = "Special Buildings: " + village.specialBuildings + "/" + gs.rankNumSpecial[rank];
        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;

        icon = getStoreTex("road-cobble-straight");
        GUI.DrawTexture(new Rect(x - (iconOffS + (iconW / 2)), y - (iconH / 3), iconW, iconH), icon);
        show = "Roads: " + village.roads + "/" + gs.rankNumRoads[rank];
        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;

        icon = getStoreTex("santa_sled");
        GUI.DrawTexture(new Rect(x - (iconOffS + (iconW / 2)), y - (iconH / 3), iconW, iconH), icon);
        show = "Decorations: " + village.decorations + "/" + gs.rankNumDeco[rank];
        GUI.Label(new Rect(x, y, (int)rx, fh), show, textStyleWhite);
        y += fh;
    }

    // returns true is menu needs close
    bool drawToyStatus(bool stolen)
    {
        // Fills the status fields from buildScr's toy, using toyID as an index into the toy
        // tables, then hands off to drawStolen or drawStatus. A result of 2 finishes the toy now;
        // 1 returns true, so OnGUI opens the star shop; 0 and the video result 3 return false.
        int current = buildScr.toyID;

        if (toyNames[current] != null)
        {
            statusItemName = toyNames[current];
        }
        else
        {
            statusItemName = "Toy";
        }

        statusItemTex = toyImages[current];
        statusStolen = stolen;

        // Progress is elapsed time over total time. For example, 150 seconds left of 600 gives
        // (600 - 150) / 600 = 0.75.
        statusTimer01 = ((buildScr.timerCreateTotal - buildScr.timerCreate) / buildScr.timerCreateTotal);
        statusTimer01 = Mathf.Clamp01(statusTimer01);
        statusTimer = buildScr.timerCreate;
        // The seconds left are clamped to the range 0 to the total, so the time text never shows a
        // negative value or more than the full build time.
        statusTimer = Mathf.Clamp(buildScr.timerCreate, 0, buildScr.timerCreateTotal);
        statusFinishMsg = Local.UseStarForToy;

        int ret = 0;
        if (statusStolen)
        {
            ret = drawStolen();
        }
        else
        {
            ret = drawStatus();
        }

        if (ret == 2)
        {
            finishTask();
        }

        if (ret == 1)
        {
            return true;
        }

        return false;
    } // drawToyStatus

    /// <summary>
    /// Fast-tracks buildScr's toy. It logs a metric, cancels the local notification keyed by the
    /// object's GUID, then sets the timer to 0.01 with finishNow for the map object to complete. It
    /// does nothing when buildScr is null.
    /// </summary>
    public void finishTask()
    {
        if (buildScr != null)
        {
            METRIC.SEND("toy|fast_track|" + buildScr.GUID);
			PUSH.unscheduleLocalNotification(buildScr.GUID);
            buildScr.timerCreate = 0.01f;
            buildScr.finishNow = true;
        }
    } // finish task

    /// <summary>
    /// Mailbox view. It shows the mailbox icon and the time left with no finish message, and
    /// returns nothing, so no star or shop action follows.
    /// </summary>
    void drawTappableMailbox()
    {
        statusItemTex = MailboxTexture;
        statusTimer = buildScr.tappableTime;
        statusFinishMsg = String.Empty;
        drawTappableMailboxWait();
    }

    /// <summary>
    /// Grand tree view. Progress is experience toward the next rank, so 30 of 120 gives 0.25. When
    /// tappableExpNext is 0 the bar is empty, and at rank tappableRankPrefabs.Length - 2 it is
    /// full, matching the "MAX" label drawn by drawTappableWait.
    /// </summary>
    bool drawTappableStatus(bool stolen)
    {
        statusItemTex = GrandTreeTexture;

        // Update EXP info here
        if (buildScr.tappableExpNext == 0)
        {
            statusTimer01 = 0;
        }
        else if (buildScr.tappableRank == buildScr.tappableRankPrefabs.Length-2)
        {
            statusTimer01 = 1.0f;
        }
        else
        {
            statusTimer01 = (float)buildScr.tappableExp / (float)buildScr.tappableExpNext;
            statusTimer01 = Mathf.Clamp01(statusTimer01);
        }

        statusTimer = buildScr.tappableTime;
        statusFinishMsg = "Use a star to water this tree now.";

        int ret = 0;

        // A result of 2 waters the tree now, and 1 returns true for the star shop. The stolen view
        // only ever returns 0 or 1.
        ret = stolen ? drawTappableStolen() : drawTappableWait();

        if (ret == 2)
        {
            finishTappableStatus();
        }

        if (ret == 1)
        {
            return true;
        }

        return false;
    } // tappable status

    /// <summary>
    /// Logs a metric, cancels the tree's notification, clears its wait time and calls Tapped(true,
    /// true). It is skipped when buildScr is null.
    /// </summary>
    public void finishTappableStatus()
    {
        if (buildScr != null)
        {
            METRIC.SEND("tree|fast_track|" + buildScr.GUID);
            PUSH.unscheduleLocalNotification(buildScr.GUID);
            buildScr.tappableTime = 0;
            buildScr.Tapped(true, true);
        }
    } // finish tappable items

    /// <summary>
    /// Construction progress uses the same elapsed-over-total formula as toys.
    /// </summary>
    bool drawBuildingStatus()
    {
        statusItemName = "Building";
        statusItemTex = iconHammer;

        statusTimer01 = ((buildScr.constructTimeTotal - buildScr.timerConstruct) / buildScr.constructTimeTotal);
        statusTimer01 = Mathf.Clamp01(statusTimer01);
        statusTimer = buildScr.timerConstruct;
        statusTimer = Mathf.Clamp(buildScr.timerConstruct, 0, buildScr.constructTimeTotal);
        statusFinishMsg = Local.UseStarForBld;

        int ret = drawStatus();
        // Result 3 (a video was started) returns false at once. Result 2 finishes construction in
        // place the same way finishTask does for toys, but on timerConstruct. Result 1 returns
        // true for the star shop.
        if (ret == 3)
        {
            return false;
        }
        else if (ret == 2)
        {
            if (buildScr != null)
            {
                METRIC.SEND("building|fast_track|" + buildScr.GUID);
                PUSH.unscheduleLocalNotification(buildScr.GUID);
                buildScr.timerConstruct = 0.01f;
                buildScr.finishNow = true;
            }
        }

        if (ret == 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Offers the mini-game stored on buildScr, but only for levels above 1. Levels 2 to 6 have
    /// titles, and any other value shows a fallback text.
    /// </summary>
    void drawMiniGameSelect()
    {
        float s = 1.0f;
        int ret = 0;
        float bw = (menuRightBack.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        int x, y;

        y = (int)hh / 2;

        string text = "Unspecified Game";

        if (buildScr != null && buildScr.miniGame_level > 1)
        {
            switch (buildScr.miniGame_level)
            {
                case 2: text = "Snowball Frenzy"; break;
                case 3: text = "Coco Chaos"; break;
                case 4: text = "Naughty or Nice"; break;
                case 5: text = "Red's Flight School"; break;
                case 6: text = "Cookie Bake"; break;
                default: text = "bad minigame text"; break;
            }

            text = "Do you want to play " + text + "?";
            x = (sw - (int)(bw * 0.8f));
            y = (int)(hh * 1.2f);
            GUI.Label(new Rect(x, y, (int)(bw * 0.7f), 120), text, textStyleWhite);

            x = (sw - (int)(bw * 0.47f));
            y = (int)(hh * 2.2f);
            ret = gs.quickButHold(village.button_play, village.button_play_on, x, y, 0.75f, 0.75f, true, true, true);

            int offX = (int)(-bw * 0.07f);
            int offY = (int)(-hh * 0.1f);
            GUI.Label(new Rect((x + offX), (y + offY), 120, 35), "Play", this.textStyle);

            // Pressing Play closes the menu, stores the level in gs.loadLevel, switches the game
            // to loading and sets the village to exiting.
            if ((ret & (4 | 8)) == (4 | 8))
            {
                gs.PlaySound(gs.sfx_menuMove, village.listener.transform.position, 1f, 1f, false, null, 5);
                changeMenuState(menuState.menuOff);
                gs.loadLevel = buildScr.miniGame_level;
                gs.changeState(GameScript.gameStates.loadLevel);
                village.changeVillageState(VillageScript.villageStates.exiting);
            }
        }
    }

    /// <summary>
    /// Decides whether star buttons are active. The result is true once the quest with the listed
    /// ID is Started or later in QuestStatus order, or in the frame the editor key is pressed. The
    /// star count itself is checked by each caller when the button is pressed, where zero stars
    /// leads to the shop instead.
    /// </summary>
    bool getCanUseStar()
    {
        bool ret = false;

        if (gs.m_SaveData.m_stars <= 0)
        {
            ret = false;
        }

        if (gs.GetQuestStatus("b4bc0925-33c9-440b-8a72-983a65a62466") >= QuestStatus.status.Started)
        {
            ret = true;
        }

        if (HackFinishBuilding)
        {
            ret = true;
        }

        return ret;
    }

    int drawTappableStolen()
    {
        // Options:
        // return 0 - sameMenu
        // return 1 - open store, wait for returnfrom store

        float s = 1.0f;
        int ret = 0;

        float bw = (menuRightBack.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        float width, height;

        int x, y;

        y = (int)hh;
        x = sw - (int)(bw * 0.5f);

        width = (menuRightContentSmall.width * s) * gs.butScale * 0.8f;
        height = (menuRightContentSmall.height * s) * gs.butScale * 0.8f;

        x = x - (int)(width * 0.5f);

        width = (menuRightContentSmall.width * s) * gs.butScale;
        height = (menuRightContentSmall.height * s) * gs.butScale;

        // Text and buttons line up on a box 85 percent of the panel wide, starting 7/16 of that
        // width to the left of the panel's center.
        int boxW = (int)(bw * 0.85f);
        x = sw - (int)(bw * 0.5f) - (7 * boxW) / 16;

        // Spending a star recovers the tree with Tapped(true, true), and letting it shrink calls
        // Tapped(true, false). Both set quit, which closes the menu at the end of this OnGUI pass
        // because OnGUI assigns quit before it calls this view.
        string text = "Your tree has shrunk. Would you like to help it recover? Use 1 Star to recover!";
        GUI.Label(new Rect(x, y, boxW, boxW / 2), text, this.textStyleWhite);

        // Use Star
        y += -5 + (boxW * 3 / 8);
        // When stars cannot be used, the gray tint set below covers the star button and its icon.
        bool canUseStar = getCanUseStar();

        if (!canUseStar)
        {
            GUI.color = Color.gray;
        }

        s = 0.5f;
        width = (buttonUse.width * s) * gs.butScale;
        height = (buttonUse.height * s) * gs.butScale;

        ret = gs.quickButHold(buttonUse, buttonUseOn, x, y, s, s, false, true, true);

        int xOff, yOff;
        xOff = (int)(width * 0.3f);
        yOff = (int)(height * 0.1f);
        int iconWidth = (int)(height * 0.7f);

        GUI.DrawTexture(new Rect(x + xOff, y + yOff, iconWidth, iconWidth), iconStar);

        // A press with stars available spends one. With none, it returns 1 for the shop only when
        // billing works; otherwise it falls through and the rest of the view is still drawn.
        if ((ret & (4 | 8)) == (4 | 8) && canUseStar)
        {
            gs.delayTouch();
            if (gs.m_SaveData.m_stars > 0)
            {
                Debug.Log("spent 1 Star, to recover a withered tree!");
                gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);
                gs.m_SaveData.m_stars--;
                buildScr.Tapped(true, true);
                quit = true;

                return 0;	// keep menu open, re-load color.
            }
            else
            {
                if (OpenIAB_Store.i().billingSupported)
                {
                    gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
                    return 1;
                }
            }
        }

        // Leave tree in shrunk state
        GUI.color = Color.white;
        // Color is reset to white first, so the second option is drawn normally even when the star
        // option was grayed.
        y += (iconWidth * 2);
        text = "Let your tree shrink.";
        GUI.Label(new Rect(x, y, boxW, boxW / 3), text, this.textStyleWhite);
        y += 3 + (boxW / 10);
        ret = gs.quickButHold(buttonUse, buttonUseOn, x, y, s, s, false, true, true);

        xOff = (int)(width * 0.3f);
        yOff = (int)(height * 0.1f);
        iconWidth = (int)(height * 0.7f);

        GUI.DrawTexture(new Rect(x + xOff, y + yOff, iconWidth, iconWidth), iconGrumpkin);

        if ((ret & (4 | 8)) == (4 | 8))
        {
            gs.delayTouch();
            gs.PlaySound(village.sfx_grumpkin, transform.position, 1, 1, false, null, 5);
            buildScr.Tapped(true, false);
            quit = true;

            return 0;	// keep menu open, re-load color.
        }

        // BUY Stuff
        s = 0.6f;

        // The buy button is placed from the screen's bottom-right corner. It returns 1 only when
        // billing is supported.
        ret = gs.quickButHold(buttonBuy, buttonBuyOn, (sw), (sh), s, s, false, true, true);
        if ((ret & (4 | 8)) == (4 | 8) && OpenIAB_Store.i().billingSupported)
        {
            gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Draws the content box, the mailbox icon, and either the time left as HH:MM:SS or "You've got
    /// mail!" once 0.05 seconds or less remain. The icon height is taken from the texture's width,
    /// so the icon is drawn square.
    /// </summary>
    void drawTappableMailboxWait()
    {
        float s = 1.0f;

        float bw = (menuRightBack.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        float width, height;

        int x, y;

        y = (int)hh / 2;
        x = sw - (int)(bw * 0.5f);

        Texture tex = menuRightContentSmall; // bg
        width = (menuRightContentSmall.width * s) * gs.butScale * 0.8f;
        height = width;
        x = x - (int)(width * 0.5f);
        GUI.DrawTexture(new Rect(x, y, (int)width, (int)height), tex);

        tex = statusItemTex; // center icon
        if (tex != null)
        {
            float texW = (tex.width * s) * gs.butScale;
            float texH = (tex.width * s) * gs.butScale;
            int offY = (int)(texH * 0.1f);

            int texX = sw - (int)(bw * 0.5f);
            int texX2 = (texX - ((int)(texW * 0.5f)));

            GUI.DrawTexture(new Rect(texX2, y + offY, (int)texW, (int)texH), tex);
        }

        width = (menuRightContentSmall.width * s) * gs.butScale;
        height = (menuRightContentSmall.height * s) * gs.butScale;

        height = 256 * s * gs.butScale;
        y += (int)(height * 0.9f);
        x = sw - (int)(bw * 0.5f);
        y = y + (int)(height * 0.075f);

        string text = "You've got mail!";
        bool noTime = false;

        float timeLeft = statusTimer;
        if (timeLeft > 0.05f)
        {
            text = getRoughTimeText(true, (int)statusTimer) + " left";
        }
        else
        {
             noTime = true;
             timeLeft = 0.0f;
        }

		int offX = (int)(-width * 0.30f);	
		GUI.Label(new Rect((x + offX), y, 250, 35), text, this.textStyleWhite);

        if (!noTime)
        {
            {
                y += (int)(hh * 0.4f);
                int boxW = (int)(bw * 0.75f);
                x = sw - (int)(bw * 0.5f) - (boxW * 7 / 16);

                if (timeLeft >= 0)
                {
                    GUI.Label(new Rect(x, y, boxW, boxW / 3), statusFinishMsg, this.textStyleWhite);

                    s = 0.75f;
                    width = (buttonUse.width * s) * gs.butScale;
                    height = (buttonUse.height * s) * gs.butScale;

                    y += (int)(hh * 0.55f);
                    x = sw - (int)(bw * 0.5f) - ((int)(width * 0.7f));
                }
            }
        }
    }

    /// <summary>
    /// Shared tree view. It returns 0 to stay, 1 to open the star shop, 2 when a star was spent and
    /// the caller should water now, or 3 when a rewarded video was started with
    /// FinishTappableStatus as its action. The star and video buttons appear only while more than
    /// 0.05 seconds remain.
    /// </summary>
    int drawTappableWait()
    {
        float s = 1.0f;
        int ret = 0;

        float bw = (menuRightBack.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        float width, height;

        int x, y;

        y = (int)hh / 2;
        x = sw - (int)(bw * 0.5f);

        Texture tex = menuRightContentSmall; // bg
        width = (menuRightContentSmall.width * s) * gs.butScale * 0.8f;
        height = width;
        x = x - (int)(width * 0.5f);
        GUI.DrawTexture(new Rect(x, y, (int)width, (int)height), tex);

        tex = statusItemTex; // center icon
        if (tex != null)
        {
            float texW = (tex.width * s) * gs.butScale;
            float texH = (tex.width * s) * gs.butScale;
            int offY = (int)(texH * 0.46f);

            int texX = sw - (int)(bw * 0.5f);
            int texX2 = (texX - ((int)(texW * 0.5f)));

            GUI.DrawTexture(new Rect(texX2, y + offY, (int)texW, (int)texH), tex);
        }

        width = (menuRightContentSmall.width * s) * gs.butScale;
        height = (menuRightContentSmall.height * s) * gs.butScale;

        height = 256 * s * gs.butScale;

        y += (int)(height * 0.9f);

        float timer01 = statusTimer01;
        timer01 = Mathf.Clamp01(timer01);
        x = sw - (int)(bw * 0.5f);

        GUI.Label(new Rect(x - (7 * (int)(bw * 0.75f) / 16), y - height * 0.05f, 250, 35), "EXP:", this.textStyleWhite);

        // The label shows MAX at rank Length - 2 and the rank number below that, the same test
        // drawTappableStatus uses to fill the bar.
        if (buildScr.tappableRank == buildScr.tappableRankPrefabs.Length-2)
        {
            GUI.Label(new Rect(x + (5 * (int)(bw * 0.75f) / 16), y - height * 0.05f, 250, 35), "MAX ", this.textStyleWhite);
        }
        else
        {
            GUI.Label(new Rect(x + (5 * (int)(bw * 0.75f) / 16), y - height * 0.05f, 250, 35), "LV " + buildScr.tappableRank + " ", this.textStyleWhite);
        }
        
        village.renderBar(x, y, s, true, timer01);

        // TICKING CLOCK
        y += (int)(height * 0.075f);

        string text = "Ready to Water";
        bool noTime = false;

        float timeLeft = statusTimer;
        // A remaining time of 0.05 seconds or less counts as done: the text reads "Ready to Water"
        // and the skip buttons are hidden.
        if (timeLeft > 0.05f)
        {
            text = getRoughTimeText(true, (int)statusTimer) + " left";
        }
        else
        {
            noTime = true;
            timeLeft = 0.0f;
        }

        int offX = (int)(-width * 0.30f);
        GUI.Label(new Rect((x + offX), y, 250, 35), text, this.textStyleWhite);

        if (!noTime)
        {
            {
                int boxW = (int)(bw * 0.75f);
                x = x - (7 * boxW / 16);

                if (timeLeft >= 0)
                {
                    y += (int)(40 * s * gs.butScale);
                    string msg = statusFinishMsg;
                    GUI.Label(new Rect(x, y, boxW, boxW / 3), msg, this.textStyleWhite);

                    y += (int)(30 * s * gs.butScale);
                    s = 0.75f;
                    width = (buttonUse.width * s) * gs.butScale;
                    height = (buttonUse.height * s) * gs.butScale;

                    bool canUseStar = getCanUseStar();

                    // A gray tint marks the star button as unusable. It stays set through the
                    // video button and is reset to white after it, unless an early return happens
                    // first.
                    if (!canUseStar)
                    {
                        GUI.color = Color.gray;
                    }

                    // A copy of textStyle, so changing its alignment leaves the shared style as it
                    // was.
                    GUIStyle txtStyle = new GUIStyle(textStyle);
                    txtStyle.alignment = TextAnchor.MiddleLeft;
                    ret = gs.quickButHoldWithText(buttonUse, buttonUseOn, x, y, s, s, false, true, true, Local.Use1, txtStyle);

                    {
                        int xOff, yOff;
                        xOff = (int)(width * 0.6125f);
                        yOff = (int)(height * 0.25f);
                        int iconWidth = (int)(height * 0.5f);

                        GUI.DrawTexture(new Rect(x + xOff, y + yOff, iconWidth, iconWidth), iconStar);
                    }

                    // The star is removed from the save data here, and the returned 2 makes the
                    // caller finish the tree.
                    if ((ret & (4 | 8)) == (4 | 8) && canUseStar)
                    {
                        gs.delayTouch();
                        if (gs.m_SaveData.m_stars > 0)
                        {
                            Debug.Log("spend 1 Star, to finish item early !");
                            gs.m_SaveData.m_stars--;

                            gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);
                            quit = true;

                            return 2;
                        }
                        else
                        {
                            if (OpenIAB_Store.i().billingSupported)
                            {
                                gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
                                return 1;
                            }
                        }
                    }

                    y += (int)(buttonUse.height * s * gs.butScale + 20 * s * gs.butScale);

                    msg = "Watch a video to finish this item now";
                    GUI.Label(new Rect(x, y, boxW, boxW / 3), msg, this.textStyleWhite);

                    width = (buttonUse.width * s) * gs.butScale;
                    height = (buttonUse.height * s) * gs.butScale;

                    // Video Display
                    y += (int)(40 * s * gs.butScale);

                    // The video button is grayed and does nothing unless a rewarded video is
                    // loaded and stars can be used. Pressing it sets the video action before
                    // showing the video and returns 3, without finishing anything now.
                    if (!AATKitController.i().isRewardedVideoLoaded || !canUseStar)
                    {
                        GUI.color = Color.gray;
                    }

                    txtStyle = new GUIStyle(textStyle);
                    txtStyle.alignment = TextAnchor.MiddleCenter;

                    int videoRet = gs.quickButHoldWithText(buttonUse, buttonUseOn, x, y, s, s, false, true, true, "Watch Video", txtStyle);
                    if ((videoRet & (4 | 8)) == (4 | 8))
                    {
                        if (AATKitController.i().isRewardedVideoLoaded && canUseStar)
                        {
                            gs.delayTouch();

                            Debug.Log("Watch Video, to finish item early !");
                            gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);

                            AATKitController.i().videoAction = AATKitController.Video_Actions.FinishTappableStatus;
                            AATKitController.i().showRewardVideo();

                            return 3;
                        }
                    }

                    GUI.color = Color.white;
                } // draw star skip
            }
        }

        s = 0.6f;
        // When billing is unsupported, the buy button is grayed, a log line is written on every
        // pass, and presses are ignored.
        if (!OpenIAB_Store.i().billingSupported)
        {
            GUI.color = Color.gray;
            Debug.Log("!billingSupported: 1");
        }

        ret = gs.quickButHold(buttonBuy, buttonBuyOn, (sw), (sh), s, s, false, true, true);
        if ((ret & (4 | 8)) == (4 | 8) && OpenIAB_Store.i().billingSupported)
        {
            gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
            return 1;
        }

        GUI.color = Color.white;

        return 0;
    }

    /// <summary>
    /// Stolen-toys choices. It returns 0 to stay, 1 to open the star shop, or 3 after starting a
    /// reward video with the ReclaimToy action, and it never returns 2. A star reclaims all toys
    /// and sets quit, so the menu closes in this pass. Abandoning calls reclaimToys(false), whose
    /// CloseMenuNow is read on the next pass.
    /// </summary>
    int drawStolen()
    {
        float s = 1.0f;
        int ret = 0;

        float bw = (menuRightBack.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        float width, height;

        int x, y;

        y = (int)(hh / 2 + 10.0f * s * gs.butScale);
		x = (int)(sw - (bw * 0.85));

        height = (menuRightHeader.height * s) * gs.butScale;
        int boxW = (int)(bw * 0.85f);

        int rectH = (int)height;

        string text = "Oh No!  Naughty Grumpkins came while you were gone and destroyed our toys. Next time come back sooner!";
        GUI.Label(new Rect(x, y, boxW, rectH / 3), text, this.textStyleWhite);

        // Use Star - Cost for Stolen Toys is always one star
        text = "Use 1 Star to Recover all of the Toys!";
        // The vertical gaps here combine pixels scaled by butScale with a quarter of the box
        // width.
        y += (int)(10.0f * s * gs.butScale + boxW / 4);
        GUI.Label(new Rect(x, y, boxW, rectH / 2), text, this.textStyle);

        bool canUseStar = getCanUseStar();

        if (!canUseStar)
        {
            GUI.color = Color.gray;
        }
        y += (int)(70 * s * gs.butScale);

        s = 0.5f;
        width = (buttonUse.width * s) * gs.butScale;
        height = (buttonUse.height * s) * gs.butScale;

        ret = gs.quickButHold(buttonUse, buttonUseOn, x, y, s, s, false, true, true);

        int xOff, yOff;
        xOff = (int)(width * 0.3f);
        yOff = (int)(height * 0.1f);
        int iconWidth = (int)(height * 0.7f);

        GUI.DrawTexture(new Rect(x + xOff, y + yOff, iconWidth, iconWidth), iconStar);

        if ((ret & (4 | 8)) == (4 | 8) && canUseStar)
        {
            gs.delayTouch();
            if (gs.m_SaveData.m_stars > 0)
            {
                Debug.Log("spent 1 Star, to reclaim stolen toy!");
                gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);
                gs.m_SaveData.m_stars--;
                village.reclaimAllToys(true);
                quit = true;

                return 0;	// keep menu open, re-load color.

            }
            else
            {
                if (OpenIAB_Store.i().billingSupported)
                {
                    gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
                    return 1;
                }
            }
        }

        // Leave toy in stolen state
        GUI.color = Color.white;
        y += (iconWidth * 2);
        text = "Abandon Stolen Toys";
        GUI.Label(new Rect(x, y, boxW, boxW / 3), text, this.textStyle);
        // A fixed 45-pixel step that, unlike the other gaps, is not scaled by butScale.
        y += 45;
        ret = gs.quickButHold(buttonUse, buttonUseOn, x, y, s, s, false, true, true);

        xOff = (int)(width * 0.3f);
        yOff = (int)(height * 0.1f);
        iconWidth = (int)(height * 0.7f);

        GUI.DrawTexture(new Rect(x + xOff, y + yOff, iconWidth, iconWidth), iconGrumpkin);

        if ((ret & (4 | 8)) == (4 | 8))
        {
            gs.delayTouch();
            gs.PlaySound(village.sfx_grumpkin, transform.position, 1, 1, false, null, 5);
            reclaimToys(false);
            return 0;	// keep menu open, re-load color.
        }

        // Video Display
        y += (iconWidth * 2);

        text = "Watch a video to finish this item now";
        GUI.Label(new Rect(x, y, boxW, boxW / 3), text, this.textStyle);

        s = 0.75f;
        width = (buttonUse.width * s) * gs.butScale;
        height = (buttonUse.height * s) * gs.butScale;

        y += (int)(hh * 0.55f);

        // Gray unless a rewarded video is loaded and stars can be used; a press under those same
        // conditions starts the video.
        if (!AATKitController.i().isRewardedVideoLoaded || !canUseStar)
        {
            GUI.color = Color.gray;
        }

        GUIStyle style = new GUIStyle(textStyle);
        style.alignment = TextAnchor.MiddleCenter;
        int videoRet = gs.quickButHoldWithText(buttonUse, buttonUseOn, x, y, s, s, false, true, true, "Watch Video", style);
        if ((videoRet & (4 | 8)) == (4 | 8))
        {
            if (AATKitController.i().isRewardedVideoLoaded && canUseStar)
            {
                gs.delayTouch();

                Debug.Log("Watch Video, to finish item early !");
                gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);

                AATKitController.i().videoAction = AATKitController.Video_Actions.ReclaimToy;
                AATKitController.i().showRewardVideo();

                return 3;
            }
        }

        s = 0.6f;
        if (!OpenIAB_Store.i().billingSupported)
        {
            GUI.color = Color.gray;
            Debug.Log("!billingSupported: 2");
        }

        ret = gs.quickButHold(buttonBuy, buttonBuyOn, (sw), (sh), s, s, false, true, true);
        if ((ret & (4 | 8)) == (4 | 8) && OpenIAB_Store.i().billingSupported)
        {
            gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
            return 1;
        }

        GUI.color = Color.white;

        return 0;
    }

    /// <summary>
    /// Reclaims or abandons every stolen toy in the village, then asks OnGUI to close the menu on
    /// its next pass through CloseMenuNow.
    /// </summary>
    public void reclaimToys( bool reclaim )
    {
        village.reclaimAllToys( reclaim );
        CloseMenuNow = true;
    }

    /// <summary>
    /// Shared status view for toys and buildings. It draws the icon box, name, progress bar and
    /// time left, followed by the star, video and buy buttons. It returns 0 to stay, 1 for the star
    /// shop, 2 when a star was taken from the save data and the caller should finish the item, or 3
    /// after starting a rewarded video with FinishTask as its action.
    /// </summary>
    int drawStatus()
    {
        float s = 1.0f;
        int ret = 0;

        float bw = (menuRightBack.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        float width, height;

        int x, y;

        // The box starts half a header height from the top and is centered on the panel: its left
        // edge sits half of its 0.8-scaled width to the left of the panel's center.
        y = (int)hh / 2;
        x = sw - (int)(bw * 0.5f);

        Texture tex = menuRightContentSmall; // bg
        width = (menuRightContentSmall.width * s) * gs.butScale * 0.8f;
        height = width;
        x = x - (int)(width * 0.5f);
        GUI.DrawTexture(new Rect(x, y, (int)width, (int)height), tex);

        tex = statusItemTex; // center icon
        if (tex != null)
        {
            float texW = (tex.width * s) * gs.butScale;
            float texH = (tex.width * s) * gs.butScale;
            int offY = (int)(texH * 0.46f);

            int texX = sw - (int)(bw * 0.5f);
            int texX2 = (texX - ((int)(texW * 0.5f)));

            GUI.DrawTexture(new Rect(texX2, y + offY, (int)texW, (int)texH), tex);
        }

        if (statusItemName != null)
        {
            int offY = (int)(height * 0.07f);

            GUI.Label(new Rect(x, y + offY, (int)width, (int)height), statusItemName, this.toyNameStyle);
        }

        float timer01 = statusTimer01;
        timer01 = Mathf.Clamp01(timer01);
        x = sw - (int)(bw * 0.5f);
        village.renderBar( x, y, s, true, timer01 );

        y += (int)(height + (int)(20 * s * gs.butScale));

        string text = "Finished";
        bool noTime = false;

        float timeLeft = statusTimer;
        // statusTimer is truncated to whole seconds, so 3725.6 shows as "01:02:05 left". At 0.05
        // seconds or less it reads "Finished" and the skip buttons are hidden.
        if (timeLeft > 0.05f)
        {
            text = getRoughTimeText(true, (int)statusTimer) + " left";
        }
        else
        {
            noTime = true;
            timeLeft = 0.0f;
        }

        int offX2 = (int)(-width * 0.30f);
        GUI.Label(new Rect((x + offX2), y, (int)(200 * s * gs.butScale), (int)(30 * s * gs.butScale)), text, this.textStyleWhite);

        if (!noTime)
        {
            {
                int boxW = (int)(bw * 0.75f);
                x = x - (7 * boxW / 16);

                if (timeLeft >= 0)
                {
                    y += (int)(40 * s * gs.butScale);
                    string msg = statusFinishMsg;
                    GUI.Label(new Rect(x, y, boxW, boxW / 3), msg, this.textStyleWhite);

                    y += (int)(30 * s * gs.butScale);
                    s = 0.75f;
                    width = (buttonUse.width * s) * gs.butScale;
                    height = (buttonUse.height * s) * gs.butScale;

                    bool canUseStar = getCanUseStar();

                    if (!canUseStar)
                    {
                        GUI.color = Color.gray;
                    }

                    GUIStyle txtStyle = new GUIStyle(textStyle);
                    txtStyle.alignment = TextAnchor.MiddleLeft;
                    ret = gs.quickButHoldWithText(buttonUse, buttonUseOn, x, y, s, s, false, true, true, Local.Use1, txtStyle);

                    {
                        int xOff, yOff;
                        xOff = (int)(width * 0.6125f);
                        yOff = (int)(height * 0.25f);
                        int iconWidth = (int)(height * 0.5f);

                        GUI.DrawTexture(new Rect(x + xOff, y + yOff, iconWidth, iconWidth), iconStar);
                    }

                    // A press needs bits 4 and 8 both set in quickButHold's result, as well as
                    // usable stars. With zero stars the press goes to the shop only if billing is
                    // supported.
                    if ((ret & (4 | 8)) == (4 | 8) && canUseStar)
                    {
                        gs.delayTouch();
                        if (gs.m_SaveData.m_stars > 0)
                        {
                            Debug.Log("spend 1 Star, to finish item early !");
                            gs.m_SaveData.m_stars--;

                            gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);

                            return 2;
                        }
                        else
                        {
                            if (OpenIAB_Store.i().billingSupported)
                            {
                                gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
                                return 1;
                            }
                        }
                    }

                    y += (int)(buttonUse.height * s * gs.butScale + 20 * s * gs.butScale);

                    msg = "Watch a video to finish this item now";
                    GUI.Label(new Rect(x, y, boxW, boxW / 3), msg, this.textStyleWhite);

                    width = (buttonUse.width * s) * gs.butScale;
                    height = (buttonUse.height * s) * gs.butScale;

                    // Video Display
                    y += (int)(40 * s * gs.butScale);

                    if (!AATKitController.i().isRewardedVideoLoaded || !canUseStar)
                    {
                        GUI.color = Color.gray;
                    }

                    txtStyle = new GUIStyle(textStyle);
                    txtStyle.alignment = TextAnchor.MiddleCenter;

                    int videoRet = gs.quickButHoldWithText(buttonUse, buttonUseOn, x, y, s, s, false, true, true, "Watch Video", txtStyle);
                    if ((videoRet & (4 | 8)) == (4 | 8))
                    {
                        if (AATKitController.i().isRewardedVideoLoaded && canUseStar)
                        {
                            gs.delayTouch();

                            Debug.Log("Watch Video, to finish item early !");
                            gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);

                            AATKitController.i().videoAction = AATKitController.Video_Actions.FinishTask;
                            AATKitController.i().showRewardVideo();

                            return 3;
                        }
                    }

                    GUI.color = Color.white;
                } // draw star skip
            }
        }

        s = 0.6f;
        if (!OpenIAB_Store.i().billingSupported)
        {
            GUI.color = Color.gray;
            Debug.Log("!billingSupported: 3");
        }

        ret = gs.quickButHold(buttonBuy, buttonBuyOn, (sw), (sh), s, s, false, true, true);
        if ((ret & (4 | 8)) == (4 | 8) && OpenIAB_Store.i().billingSupported)
        {
            gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
            return 1;
        }

        GUI.color = Color.white;

        return 0;
    }

    /// <summary>
    /// Quest cooldown view for CurrentNPC. It returns 2 when the NPC's next quest is not yet
    /// Rewarded, which makes OnGUI close the menu; 3 when a star is chosen and stars remain,
    /// leaving the deduction and completeQuest to OnGUI; 4 after starting a video with
    /// CompleteQuest as its action; 1 for the star shop; and 0 otherwise.
    /// </summary>
    int DrawQuestUnlock()
    {
        float s = 1.0f;
        int ret = 0;

        float bw = (menuRightBack.width * s) * gs.butScale;
        float hh = (menuRightHeader.height * s) * gs.butScale;

        float width, height;

        int x, y;

        y = (int)hh / 2;
        x = sw - (int)(bw * 0.5f);

        Texture tex = menuRightContentSmall; // bg
        width = (menuRightContentSmall.width * s) * gs.butScale * 0.8f;
        height = width;
        x = x - (int)(width * 0.5f);
        GUI.DrawTexture(new Rect(x, y, (int)width, (int)height), tex);

        tex = iconQuest; // center icon
        if (tex != null)
        {
            float texW = (tex.width * s) * gs.butScale;
            float texH = (tex.width * s) * gs.butScale;
            int offY = (int)(texH * 0.46f);

            int texX = sw - (int)(bw * 0.5f);
            int texX2 = (texX - ((int)(texW * 0.5f)));

            GUI.DrawTexture(new Rect(texX2, y + offY, (int)texW, (int)texH), tex);
        }

        // The progress bar, the name check and the finish message read status fields that this
        // view does not set itself.
        if (statusItemName != null)
        {
            int offY = (int)(height * 0.07f);

            GUI.Label(new Rect(x, y + offY, (int)width, (int)height), Local.UnlockQuest, this.toyNameStyle);
        }

        float timer01 = statusTimer01;
        timer01 = Mathf.Clamp01(timer01);
        x = sw - (int)(bw * 0.5f);
        village.renderBar(x, y, s, true, timer01);

        y += (int)(height + (int)(20 * s * gs.butScale));

        string text = "Finished";
        bool noTime = false;

        // Get the current quest status
        QuestStatus qs = gs.GetQuestStatusReference(CurrentNPC.GetNextQuestAvailable().UniqueID);
        // The status check runs after the box and bar are drawn, so they still appear in the pass
        // that returns 2.
        if( qs.Status != QuestStatus.status.Rewarded )
        {
            return 2;
        }

        // The next quest unlocks one day after the last one was completed; timeLeft is the seconds
        // still left. For example, if 20 hours have passed, that is 86400 - 72000 = 14400, shown
        // as 04:00:00.
        TimeSpan quiestsRetryTime = TimeSpan.FromDays(1);
        float timeLeft = (float)(quiestsRetryTime.TotalSeconds - qs.GetTimeSinceCompleted().TotalSeconds);
        if (timeLeft > 0.05f)
        {
            text = getRoughTimeText(true, (int)timeLeft) + " left";
        }
        else
        {
            noTime = true;
            timeLeft = 0.0f;
        }

        int offX2 = (int)(-width * 0.30f);
        GUI.Label(new Rect((x + offX2), y, 250, 35), text, this.textStyleWhite);
        GUI.Label(new Rect((x + offX2), y, 250, 35), text, this.textStyleWhite);

        if (!noTime)
        {
            {
                int boxW = (int)(bw * 0.75f);
                x = x - (7 * boxW / 16);

                if (timeLeft >= 0)
                {
                    y += (int)(40 * s * gs.butScale);
                    string msg = statusFinishMsg;
                    GUI.Label(new Rect(x, y, boxW, boxW / 3), msg, this.textStyleWhite);

                    y += (int)(30 * s * gs.butScale);
                    s = 0.75f;
                    width = (buttonUse.width * s) * gs.butScale;
                    height = (buttonUse.height * s) * gs.butScale;

                    bool canUseStar = getCanUseStar();

                    if (!canUseStar)
                    {
                        GUI.color = Color.gray;
                    }

                    GUIStyle txtStyle = new GUIStyle(textStyle);
                    txtStyle.alignment = TextAnchor.MiddleLeft;
                    ret = gs.quickButHoldWithText(buttonUse, buttonUseOn, x, y, s, s, false, true, true, Local.Use1, txtStyle);

                    {
                        int xOff, yOff;
                        xOff = (int)(width * 0.6125f);
                        yOff = (int)(height * 0.25f);
                        int iconWidth = (int)(height * 0.5f);

                        GUI.DrawTexture(new Rect(x + xOff, y + yOff, iconWidth, iconWidth), iconStar);
                    }

                    if ((ret & (4 | 8)) == (4 | 8) && canUseStar)
                    {
                        gs.delayTouch();
                        if (gs.m_SaveData.m_stars > 0)
                        {
                            Debug.Log("spend 1 Star, to finish item early !");

                            gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);

                            // Unlike drawStatus, no star is removed here; OnGUI removes it when it
                            // sees the result 3.
                            return 3;
                        }
                        else
                        {
                            if (OpenIAB_Store.i().billingSupported)
                            {
                                gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
                                return 1;
                            }
                        }
                    }

                    y += (int)(buttonUse.height * s * gs.butScale + 20 * s * gs.butScale);

                    msg = "Watch a video to finish this item now";
                    GUI.Label(new Rect(x, y, boxW, boxW / 3), msg, this.textStyleWhite);

                    width = (buttonUse.width * s) * gs.butScale;
                    height = (buttonUse.height * s) * gs.butScale;

                    // Video Display
                    y += (int)(40 * s * gs.butScale);

                    if (!AATKitController.i().isRewardedVideoLoaded || !canUseStar)
                    {
                        GUI.color = Color.gray;
                    }

                    txtStyle = new GUIStyle(textStyle);
                    txtStyle.alignment = TextAnchor.MiddleCenter;

                    int videoRet = gs.quickButHoldWithText(buttonUse, buttonUseOn, x, y, s, s, false, true, true, "Watch Video", txtStyle);
                    if ((videoRet & (4 | 8)) == (4 | 8))
                    {
                        if (AATKitController.i().isRewardedVideoLoaded && canUseStar)
                        {
                            gs.delayTouch();

                            Debug.Log("Watch Video, to finish item early !");
                            gs.PlaySound(gs.sfx_menuPurchase, transform.position, 1, 1, false, null, 5);
                            
                            AATKitController.i().videoAction = AATKitController.Video_Actions.CompleteQuest;
                            AATKitController.i().showRewardVideo();

                            return 4;
                        }
                    }

                    GUI.color = Color.white;
                } // draw star skip
            }
        }

        s = 0.6f;
        if (!OpenIAB_Store.i().billingSupported)
        {
            GUI.color = Color.gray;
            Debug.Log("!billingSupported: 4");
        }

        ret = gs.quickButHold(buttonBuy, buttonBuyOn, (sw), (sh), s, s, false, true, true);
        if ((ret & (4 | 8)) == (4 | 8) && OpenIAB_Store.i().billingSupported)
        {
            gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
            return 1;
        }

        GUI.color = Color.white;

        return 0;
    }

    // Draw Toy Selection List
    // Return -1 if none selected
    // Return >-1 if selected - itemID
    int drawToySelect()
    {
        // Draws only rows that overlap the screen. Rows start at half the header height minus the
        // scroll offset, rows entirely above the top are skipped, and the loop stops at the bottom
        // edge or at the last toy.
        float s = 1.0f;
        int ret = 0;

        float cw, ch;

        int x, y;

        int selected = -1;

        ch = (menuRightHeader.height * s) * gs.butScale;
        int headerOffY = (int)ch / 2;

        cw = (menuRightContentBox.width * s) * gs.butScale;
        ch = (menuRightContentBox.height * s) * gs.butScale;

        // Row pitch is the content box height plus one pixel.
        int sizeY = (int)ch + 1;

        int maxItems = toyImages.Length;

        x = (sw) - ((int)cw);

        y = headerOffY - (int)yScrollOff;

        for (int a = 0; y < sh && a < maxItems; a++)
        {
            if (y + ch > 0)
            {
                bool noWay = false;
                bool noBell = false;

				// Lock rules in order: a level that is too low locks the toy; the tutorial quest
				// then replaces that result, allowing only one toy ID; and having no free elves
				// locks every toy. Separately, a toy costing more bells than the player owns is
				// unaffordable. Either case tints the row gray and makes a press play the no-way
				// sound.
				if(gs.m_SaveData.m_Level < toyLevelRequired[a])
				{
					noWay = true;
				}

                if (gs.GetQuestStatus("81dcb971-e36f-474d-ade5-c184e1ea269b") == QuestStatus.status.Started)
                {
                    // Only allow blocks at tutorial
                    noWay = toyToolID[a] != "07504d2b-a1ad-4bef-9dee-2b9095b4d72a";
                }

                if (NoElvesAvailable)
                {
                    noWay = true;
                }

                if (toyBuildCost[a] > village.gs.m_SaveData.m_bells)
                {
                    noBell = true;
                }

                if (noWay || noBell)
                {
                    GUI.color = Color.grey;
                }

                GUI.DrawTexture(new Rect(x, y, (int)cw, (int)ch), menuRightContentBox);
                ret = gs.quickButHold(menuRightContentBox, menuRightContentBox, (x), (y), s, s, false, true, false);
                // A press counts only when the camera was not moved and the list is not moving
                // fast. If several rows report a press, the last one wins.
                if ((ret & (4 | 8)) == (4 | 8) && !gs.ManipulatedCamera && !DenyClickToy)
                {
                    if (noWay || noBell)
                    {
                        gs.PlaySound(gs.sfx_menuNoWay, village.listener.transform.position, 1f, 1f, false, null, 5);
                    }
                    else
                    {
                        gs.PlaySound(gs.sfx_menuMove, village.listener.transform.position, 1f, 1f, false, null, 5);
                        selected = a;
                    }
                }

                // Details are drawn only when both the icon and the name exist; the row background
                // is drawn regardless.
                if (toyImages[a] != null && toyNames[a] != null)
                {
                    int offX, offY;
                    offX = (int)(cw - (cw / 3.0f));
                    offY = (int)(ch / 4.0f);
                    int size = (int)(ch * 0.6f);
                    GUI.DrawTexture(new Rect(x + offX, y + offY, size, size), toyImages[a]);


                    offY = (int)(ch * 0.08f);
                    size = (int)(ch * 0.6f * 1.5f);

                    GUI.Label(new Rect(UnityEngine.Screen.width-size, y + offY, size, 65), toyNames[a], this.toyNameStyle);

					// The cost reads "Free" at 0 and the bell count otherwise. A level lock
					// replaces it with the required level and takes priority over the bell
					// message. Both messages drop the bell icon's offset and widen the label to
					// 250.
					string cost = "Free";

					if(toyBuildCost[a] > 0)
					{
						cost = toyBuildCost[a].ToString();
					}

                    offX = (int)(cw * 0.08f);
                    offY = (int)(ch * 0.1f);
                    int requirementOff = (int)(ch * 0.22f);
                    float badgeWid = 150;

                    if (!noWay && !noBell)
                    {
                        GUI.DrawTexture(new Rect(x + offX, y + offY, requirementOff, requirementOff), iconBell);
                    }

                    offY = (int)(ch * 0.12f);
                    // The label is drawn in white even on a grayed row, and the row's color is
                    // restored afterwards.
                    Color savedColor = GUI.color;
                    if (noWay)
                    {
                        cost = "Need Lvl " + toyLevelRequired[a];
                        requirementOff = 0;
                        GUI.color = Color.white;
                        badgeWid = 250;
                    }
                    else if (noBell)
                    {
                        cost = "Not Enough Bells";
                        requirementOff = 0;
                        GUI.color = Color.white;
                        badgeWid = 250;
                    }

                    GUI.Label(new Rect(x + offX + requirementOff + (int)(requirementOff * 0.5f), y + offY, badgeWid, 60), cost, this.textStyle);
                    GUI.color = savedColor;

                    offX = (int)(cw * 0.07f);
                    offY = (int)(ch * 0.33f);

                    // Build time uses the rough single-unit form, for example "90 Seconds" or "2
                    // Hours".
                    string duration = getRoughTimeText(false, toyBuildTime[a]);

                    GUI.Label(new Rect(x + offX, y + offY, 250, 35), duration, this.textStyle);

                    string award = "None";
                    if (toyAwardBell[a] > 0)
                    {
                        award = toyAwardBell[a].ToString();
                    }
                    offX = (int)(cw * 0.15f);
                    offY = (int)(ch * 0.52f);
                    int bellSize = (int)(ch * 0.18f);
                    GUI.DrawTexture(new Rect(x + offX, y + offY, bellSize, bellSize), iconBell);

                    offX = (int)(cw * 0.35f);
                    offY = (int)(ch * 0.52f);
                    GUI.Label(new Rect(x + offX, y + offY, 150, 35), award, this.textStyle);

                    award = "None";
                    if (toyAwardXP[a] > 0)
                    {
                        award = toyAwardXP[a].ToString();
                    }

                    offX = (int)(cw * 0.15f);
                    offY = (int)(ch * 0.7f);

                    GUI.Label(new Rect(x + offX, y + offY, 80, 35), "XP", this.textStyle);

                    offX = (int)(cw * 0.35f);
                    offY = (int)(ch * 0.7f);
                    GUI.Label(new Rect(x + offX, y + offY, 100, 35), award, this.textStyle);
                }
                GUI.color = Color.white;
            }

            y += sizeY;
        }

        // The scroll limit is how far the list overflows the screen. With headerOffY 50, 10 rows
        // of 151 pixels and sh 800 it is 50 + 1510 - 800 = 760; a list shorter than the screen
        // gives 0.
        int remainY = ((headerOffY + (maxItems * sizeY)) - sh);

        ToyDragLimit = Mathf.Max(remainY, 0);

        return selected;
    }

    // bool digits -> 99:99:99  else Seconds, Minutes or Hours
    string getRoughTimeText(bool digits, int seconds)
    {
        // With digits, hours do not wrap, so 3725 gives 01:02:05 and 90000 gives 25:00:00. Without
        // digits it shows one rough unit, truncated: under 120 seconds it shows seconds (90
        // Seconds), under 7200 it shows minutes (3725 gives 62 Minutes), and above that it shows
        // hours (7200 gives 2 Hours).
        if (digits)
        {
            int s, m, h;
            string text;
            s = seconds % 60;
            m = (seconds / 60) % 60;
            h = seconds / 3600;
            text = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);

            return text;
        }
        if (seconds < (2 * 60))
        {
            return seconds.ToString() + " Seconds";
        }
        else if (seconds < (2 * 3600))
        {
            return (seconds / 60).ToString() + " Minutes";
        }
        else
        {
            return (seconds / 3600).ToString() + " Hours";
        }
    }

    /// <summary>
    /// On each GUI pass, draws the view for the current state and acts on its result. gs.borderSize
    /// is 0 while the menu draws and 3 afterwards. Each case assigns quit from the header button
    /// and CloseMenuNow before calling its drawer, so a close request the drawer sets in the same
    /// pass survives to the check at the end.
    /// </summary>
    void OnGUI()
    {
        if (state == menuState.menuOff)
        {
            return;
        }

        gs.borderSize = 0.0f;
        quit = false;
        switch (state)
        {
            case menuState.buildToyMenu:
                {
                    drawMenuBackdrop();
                    int retVal = drawToySelect();
                    quit = drawHeaderExit() || CloseMenuNow;

                    if (retVal >= 0)
                    {
                        if (buildScr != null)
                        {
                            // Bells are checked again before charging. If the player is short, the
                            // no-way sound plays and the menu stays open.
                            if (village.gs.m_SaveData.m_bells >= toyBuildCost[retVal])
                            {
                                village.gs.m_SaveData.m_bells -= toyBuildCost[retVal];

                                string verb;

                                // The notification verb follows the name's last letter: a name
                                // ending in s, such as "Blocks", gives "Your Blocks are ready!".
                                if (toyNames[retVal].EndsWith("s"))
                                {
                                    verb = "are";
                                }
                                else
                                {
                                    verb = "is";
                                }

								METRIC.SEND("toy|start|" + buildScr.GUID + "|" + toyNames[retVal] );

								// A ready notification is scheduled only if at least 300 units of
								// PUSH's clock have passed since the last one. The toy is built
								// either way.
								if(PUSH.Last_Toy_Sent_Time + 300 <= PUSH.Get_Current_Time())
								{
									PUSH.SetLastToySentTime();
									PUSH.scheduleLocalNotification(buildScr.GUID, "Your " + toyNames[retVal] + " " + verb + " ready!", toyBuildTime[retVal]);
								}
								// OnBuildToy receives the toy's index along with its build time,
								// rewards and ID; the menu then closes and the grid is saved.
								buildScr.OnBuildToy(retVal, toyBuildTime[retVal], toyAwardBell[retVal], toyAwardXP[retVal],toyToolID[retVal]);
                                quit = true;
                                village.GridMap_save(false);
                            }
                            else
                            {
                                gs.PlaySound(gs.sfx_menuNoWay, transform.position, 1f, 1, false, null, 5);
                            }
                        }
                    }
                }
                break;

            case menuState.toyStatusMenu:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;

                    // A completed toy closes the view, but drawToyStatus still runs in this pass.
                    if (buildScr.state == GridMapObject.buildingState.toy_completed)
                    {
                        quit = true;
                    }

                    bool retVal = drawToyStatus(false);
                    if (retVal)
                    {
                        OpenStarShop();
                    }
                }
                break;

            case menuState.tappableStatusMenu:
                {
                    // A tappable with a single rank prefab is treated as a mailbox and gets the
                    // mailbox title and view; otherwise it is treated as a grand tree.
                    if (buildScr.tappableRankPrefabs.Length == 1)
                    {
                        headerText = "MailBox";
                    }
                    else
                    {
                        headerText = "Grand Tree";
                    }

                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;

                    // A shaken tappable closes the menu at the end of this pass.
                    if (buildScr.TAP_SHAKE)
                    {
                        quit = true;
                    }

					if (buildScr.tappableRankPrefabs.Length == 1)
					{
						drawTappableMailbox();
					}
					else
					{
						bool retVal = drawTappableStatus(false);
						if (retVal)
						{
							OpenStarShop();
						}
					}
                }
                break;

            case menuState.tappableStolenMenu:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;
                    bool retVal = drawTappableStatus(true);
                    if (retVal)
                    {
                        OpenStarShop();
                    }
                }
                break;

            case menuState.toyStolenMenu:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;
                    bool retVal = drawToyStatus(true);
                    if (retVal)
                    {
                        OpenStarShop();
                    }
                }
                break;

            case menuState.buildingStatusMenu:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;

                    // Completed construction closes the view, but drawBuildingStatus still runs in
                    // this pass.
                    if (buildScr.state == GridMapObject.buildingState.construction_completed)
                    {
                        quit = true;
                    }

                    bool retVal = drawBuildingStatus();
                    if (retVal)
                    {
                        OpenStarShop();
                        // OpenStarShop has already closed the menu and put the village in shop
                        // state. Clearing quit stops the end-of-pass block from switching the
                        // village back to playing.
                        quit = false;
                    }
                }
                break;

            case menuState.townStatusMenu:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;
                    drawTownStatusMenu();
                }
                break;

            case menuState.launchMiniGame:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;
                    drawMiniGameSelect();
                }
                break;

            case menuState.questUnlock:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;
                    int retVal = DrawQuestUnlock();
                    // Result 4 leaves everything to the video's action. Result 3 spends the star
                    // here and completes the quest, which also sets quit. Result 2 closes the
                    // menu, and result 1 opens the star shop.
                    if (retVal == 4)
                    {
                    }
                    else
                    if (retVal == 3)
                    {
                        gs.m_SaveData.m_stars--;
                        completeQuest();
                    }
                    else
                    if (retVal == 2)
                    {
                        quit = true;
                    }
                    else
                    if (retVal == 1)
                    {
                        OpenStarShop();
                    }
                }
                break;

            case menuState.menuOff:
                {
                }
                break;

            default:
                {
                    drawMenuBackdrop();
                    quit = drawHeaderExit() || CloseMenuNow;
                }
                break;
        }
        // Closing runs the menuOff entry steps and returns the village to playing.
        if (quit)
        {
            changeMenuState(menuState.menuOff);
            village.changeVillageState(VillageScript.villageStates.playing);

        }
        gs.borderSize = 3.0f;
    }


    /// <summary>
    /// Resets every quest given by CurrentNPC that is in Rewarded status, skipping null status
    /// entries, then saves the grid. It also sets quit, which closes the menu only when called
    /// inside OnGUI's questUnlock case, because OnGUI clears quit at the start of each pass.
    /// </summary>
    public void completeQuest()
    {
        List<SubCategory> questList = GenericEditor.GetGroup("Group_Quests:Quest Giver:" + CurrentNPC.m_Character.UniqueID);
        foreach (SubCategory quest in questList)
        {
            QuestStatus status = gs.GetQuestStatusReference(quest.UniqueID);
            if (status != null && status.Status == QuestStatus.status.Rewarded)
            {
                status.ResetQuest();
            }
        }

        village.GridMap_save(false);

        quit = true;
    }

    /// <summary>
    /// Without billing support, only a popup appears and the menu state stays the same. Otherwise
    /// the menu closes, the store prefab is instantiated, the first StoreMenu found is told to open
    /// the star shop, and the village switches to shop state.
    /// </summary>
    void OpenStarShop()
    {
        Debug.LogWarning("OpenStarShop ");
        if (!OpenIAB_Store.i().billingSupported)
        {
            PopupDialog.Open("Billing is not supported at this moment!", PopupDialog.Types.OK, this);
        }
        else
        {
            changeMenuState(menuState.menuOff);

            Instantiate(village.StoreMenuPrefab);
            StoreMenu gui = (StoreMenu)FindObjectOfType(typeof(StoreMenu));
            gui.OpenStarShopNow = true;

            village.changeVillageState(VillageScript.villageStates.shop);

            gs.delayTouch();
            gs.PlaySound(gs.sfx_menuMove, transform.position, 1f, 1, false, null, 5);
        }
    }

	/// <summary>
	/// Looks up a localized string by key through GameUtil.GetString; LocalizedText.Setup uses it
	/// for its fields.
	/// </summary>
	static string L(string identifier)
	{
		return GameUtil.GetString(identifier);
	}
}
