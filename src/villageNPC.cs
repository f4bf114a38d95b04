using UnityEngine;
using System;
using System.Collections.Generic;
/// <summary>
/// A villager walking the village grid: elves wander until a building employs them, then find a
/// path to it and build or make toys; characters stand by their building and give quests;
/// grumpkins steal finished toys until tapped away.
/// </summary>
public class villageNPC : MonoBehaviour
{
    public enum MyState
    {
        idle,
        findPath_to_point,
        move_to_point,
        building,
        makingToy,
        stealing,
    }

    // Set on the prefab
    public bool type_elf = false;
    public bool type_grumpkin = false;
    public string characterID = "";          //UniqueID of this character's record in Group_Characters
    public GameObject questIcon;             //optional child shown while a quest waits here
    public float myHeight = 1.5f;            //eye height for the camera focus
    public float speed = 3.0f;               //walk speed in units per second

    [HideInInspector] public SubCategory m_Character;
    [HideInInspector] public GameObject employerBuilding;
    [HideInInspector] public GameObject parentBuilding;
    [HideInInspector] public GridMapObject gmo;
    [HideInInspector] public Vector3 finalTarget;
    [HideInInspector] public Vector3 target;
    [HideInInspector] public Vector3 targetFace = Vector3.zero;
    [HideInInspector] public bool employed = false;
    [HideInInspector] public bool gotPath = false;
    [HideInInspector] public bool panic = false;
    [HideInInspector] public int targetIgnoreBID = -2;     //building id whose cells may be walked for this path
    [HideInInspector] public MyState nextState = MyState.idle;
    MyState state = MyState.idle;

    const string SANTA_ID = "03aee4dd-47c9-431c-89e7-87c227c296be";
    const string LIST_ID = "f29c20b8-9817-4824-aa59-98eb6496230c";
    const int GRID = 120;       //VillageScript's grid is 120x120 cells, world origin at cell 60
    const int MID = 60;

    VillageScript village;
    GameScript gs;
    List<Vector3> path = new List<Vector3>();
    int pathIndex = 0;
    float idleTimer = 0;
    bool gridAllocated = false;
    Vector3 allocatedPos;
    Vector3 home;               //elves and grumpkins stroll around where they came in

    void Awake()
    {
        // May find nothing; Start then logs it, and Update does nothing while village is null.
        village = FindObjectOfType(typeof(VillageScript)) as VillageScript;
        if (village != null)
        {
            gs = village.gs;
        }
        if (!String.IsNullOrEmpty(characterID))
        {
            // A missing record only warns. m_Character stays null, so GetNextQuestAvailable
            // returns null and taps do nothing.
            m_Character = GenericEditor.GetSingleItem("Group_Characters:UniqueID:" + characterID);
            if (m_Character == null)
            {
                Debug.LogWarning("villageNPC: no character " + characterID + " in Group_Characters");
            }
        }
    }

    void Start()
    {
        if (village == null)
        {
            Debug.Log("ERROR, villageNPC couldnt find VillageScript");
            return;
        }
        // Elves and grumpkins wander around this start point.
        home = transform.position;
        // A character keeps the cell it stands on, so nothing is built over it, unless a building
        // or a locked area already holds that cell.
        if (!type_elf && !type_grumpkin && village.readNodeBid(village.getSnapPos(transform.position)) < 0
            && village.GridMap_checkWalk(transform.position))
        {
            allocatedPos = transform.position;
            village.GridMap_writeOccupied(allocatedPos, true);
            gridAllocated = true;
        }
        UpdateOverheadIcons();
    }

    public void changeMyState(MyState s)
    {
        switch (s)
        {
            case MyState.move_to_point:
                // Callers send a plain walk: straight to target.
                gotPath = false;
                break;
            case MyState.building:
            case MyState.makingToy:
                // Building and toy work need the employer's GridMapObject; gmo is refreshed on
                // every entry.
                gmo = employerBuilding != null ? employerBuilding.GetComponent<GridMapObject>() : null;
                if (gmo == null)
                {
                    // The employer is gone: free this elf.
                    if (employed && village != null)
                    {
                        village.elfRedundant(gameObject);
                        // Returns before state is set, so the current state stays as it was.
                        return;
                    }
                    s = MyState.idle;
                    break;
                }
                // Toy work faces targetFace; building faces the building itself.
                Face(s == MyState.makingToy ? targetFace : employerBuilding.transform.position - transform.position);
                // Changes only from the approaching states, so entering again does not restart
                // work already under way.
                if (s == MyState.building && gmo.state == GridMapObject.buildingState.approaching_builder)
                {
                    gmo.ChangeState(GridMapObject.buildingState.under_construction);
                }
                else if (s == MyState.makingToy && gmo.state == GridMapObject.buildingState.toy_worker_approaching)
                {
                    gmo.ChangeState(GridMapObject.buildingState.toy_worker_creating);
                }
                break;
            case MyState.stealing:
                // The toy is taken only if it is still completed on arrival; either way the
                // grumpkin goes idle with gmo cleared.
                if (gmo != null && gmo.state == GridMapObject.buildingState.toy_completed)
                {
                    gmo.timerCreate = 0.0f;
                    gmo.timerCollect = 0.0f;
                    gmo.ChangeState(GridMapObject.buildingState.toy_stolen);
                }
                gmo = null;
                s = MyState.idle;
                break;
        }
        if (s == MyState.idle)
        {
            gotPath = false;
            // Panicking idlers pause 0.2–1 s, calm ones 1–5 s.
            idleTimer = panic ? UnityEngine.Random.Range(0.2f, 1.0f) : UnityEngine.Random.Range(1.0f, 5.0f);
        }
        state = s;
    }

    void Update()
    {
        if (village == null || gs == null)
        {
            return;
        }
        switch (state)
        {
            case MyState.idle:
                if (type_elf)
                {
                    // Free elves panic while grumpkins are about, and take no work meanwhile.
                    panic = !employed && gs.m_SaveData.m_grumpNumber > 0;
                }
                else if (!type_grumpkin)
                {
                    break;      // characters stay by their building
                }
                idleTimer -= Time.deltaTime;
                if (idleTimer > 0.0f)
                {
                    break;
                }
                // A grumpkin tries to steal first and wanders only when no toy is completed.
                if (!type_grumpkin || !GoStealToy())
                {
                    Wander();
                }
                break;
            case MyState.findPath_to_point:
                // The search runs once, and the state moves on within the same frame.
                gotPath = FindPath(transform.position, finalTarget);
                if (gotPath)
                {
                    pathIndex = 0;
                    target = path[0];
                }
                else if (nextState == MyState.idle && !employed)
                {
                    // A stroll with no way there is dropped.
                    changeMyState(MyState.idle);
                    break;
                }
                else
                {
                    // No way found: go straight so the job never stalls.
                    target = finalTarget;
                }
                state = MyState.move_to_point;
                break;
            case MyState.move_to_point:
                Vector3 pos = transform.position;
                Vector3 to = target - pos;
                // Horizontal only; the walker keeps its own height.
                to.y = 0;
                // Panic doubles the pace: 3 becomes 6 units per second.
                float step = (panic ? speed * 2.0f : speed) * Time.deltaTime;
                // Snapping once within one step stops it overshooting and jittering around the
                // point.
                if (to.magnitude <= step)
                {
                    transform.position = new Vector3(target.x, pos.y, target.z);
                    if (gotPath && pathIndex < path.Count - 1)
                    {
                        pathIndex++;
                        target = path[pathIndex];
                    }
                    else
                    {
                        gotPath = false;
                        changeMyState(nextState);
                    }
                }
                else
                {
                    to.Normalize();
                    transform.position = pos + to * step;
                    Face(to);
                }
                break;
            case MyState.building:
            case MyState.makingToy:
                // Works in place until the building releases this elf.
                break;
        }
    }

    void Face(Vector3 dir)
    {
        dir.y = 0;
        // A near-zero direction leaves the facing unchanged instead of normalising it.
        if (dir.sqrMagnitude > 0.0001f)
        {
            transform.forward = dir.normalized;
        }
    }

    void Wander()
    {
        // Picks a point in a square around home: ±5 units, or ±8 while panicking.
        float r = panic ? 8.0f : 5.0f;
        Vector3 p = home + new Vector3(UnityEngine.Random.Range(-r, r), 0, UnityEngine.Random.Range(-r, r));
        if (!village.GridMap_checkWalk(p))
        {
            // A blocked point makes it try again after half a second.
            idleTimer = 0.5f;
            return;
        }
        // A stroll opens no building's cells.
        targetIgnoreBID = -2;
        target = finalTarget = p;
        nextState = MyState.idle;
        changeMyState(MyState.findPath_to_point);
    }

    bool GoStealToy()
    {
        List<GridMapObject> ready = new List<GridMapObject>();
        foreach (Transform child in village.mapContainer.transform)
        {
            GridMapObject b = child.GetComponent<GridMapObject>();
            if (b != null && b.state == GridMapObject.buildingState.toy_completed)
            {
                ready.Add(b);
            }
        }
        if (ready.Count == 0)
        {
            return false;
        }
        gmo = ready[UnityEngine.Random.Range(0, ready.Count)];
        // Opens the target building's own cells, so the path can end inside its footprint.
        targetIgnoreBID = gmo.myID;
        target = finalTarget = gmo.transform.position;
        nextState = MyState.stealing;
        changeMyState(MyState.findPath_to_point);
        return true;
    }

    // A* over the grid cells. A cell is open when GridMap_checkWalk allows it (with the cells of
    // targetIgnoreBID open too), when it belongs to the building the walker starts in, or when it
    // is the goal. Roads cost less through GridMap_pathCostMul; diagonals may not cut corners.
    bool FindPath(Vector3 from, Vector3 to)
    {
        path.Clear();
        Vector3 s = village.getSnapPos(from);
        Vector3 g = village.getSnapPos(to);
        // An out-of-bounds end returns before village.ignoreBID is touched.
        if (!village.nodeInBounds(s) || !village.nodeInBounds(g))
        {
            return false;
        }
        int startBid = village.readNodeBid(s);
        int oldIgnore = village.ignoreBID;
        // ignoreBID belongs to the village and is shared. Every path past this line reaches the
        // restore below.
        village.ignoreBID = targetIgnoreBID >= 0 ? targetIgnoreBID : -2;

        // Index = (x+60)*120 + (z+60); for example, cell (0,0) gives 60*120+60 = 7260.
        int start = ((int)s.x + MID) * GRID + (int)s.z + MID;
        int goal = ((int)g.x + MID) * GRID + (int)g.z + MID;
        float[] cost = new float[GRID * GRID];
        int[] came = new int[GRID * GRID];
        bool[] closed = new bool[GRID * GRID];
        for (int i = 0; i < cost.Length; i++)
        {
            cost[i] = float.MaxValue;
        }
        // Entries are never updated in place; a better cost is queued again, and the closed check
        // skips the stale copy.
        PriorityQueue<int, float> open = new PriorityQueue<int, float>();
        cost[start] = 0;
        open.Enqueue(start, 0);
        bool found = false;
        int cur;
        float pri;
        while (open.TryDequeue(out cur, out pri))
        {
            // The goal is tested when dequeued, not when queued, so its cost is final.
            if (cur == goal)
            {
                found = true;
                break;
            }
            if (closed[cur])
            {
                continue;
            }
            closed[cur] = true;
            int cx = cur / GRID, cz = cur % GRID;
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dz = -1; dz <= 1; dz++)
                {
                    int nx = cx + dx, nz = cz + dz;
                    if ((dx == 0 && dz == 0) || nx < 0 || nx >= GRID || nz < 0 || nz >= GRID)
                    {
                        continue;
                    }
                    int n = nx * GRID + nz;
                    // The goal is always open, even when a building or locked area holds it.
                    if (closed[n] || !Open(nx, nz, n == goal, startBid))
                    {
                        continue;
                    }
                    bool diag = dx != 0 && dz != 0;
                    // A diagonal needs both side cells open, so it cannot cut a corner.
                    if (diag && (!Open(cx + dx, cz, false, startBid) || !Open(cx, cz + dz, false, startBid)))
                    {
                        continue;
                    }
                    float c = cost[cur] + (diag ? 1.414f : 1.0f) * village.GridMap_pathCostMul(Cell(cx, cz), Cell(nx, nz), dx, dz, 0);
                    if (c < cost[n])
                    {
                        cost[n] = c;
                        came[n] = cur;
                        // Heuristic scaled by the cheapest step (road to road) so it never overestimates.
                        int hx = Mathf.Abs(nx - goal / GRID), hz = Mathf.Abs(nz - goal % GRID);
                        // Octile distance times 0.36; for example, hx 3 and hz 1 give
                        // 0.36*(3+0.414) ≈ 1.23.
                        open.Enqueue(n, c + 0.36f * (Mathf.Max(hx, hz) + 0.414f * Mathf.Min(hx, hz)));
                    }
                }
            }
        }
        village.ignoreBID = oldIgnore;
        if (!found)
        {
            return false;
        }
        // Walk through cell centres (a cell spans (x-1, x] as getSnapPos rounds up) and end on the
        // exact target.
        for (int n = goal; n != start; n = came[n])
        {
            // The start cell is left out. Cell 7260 becomes (-0.5, 0, -0.5).
            path.Insert(0, new Vector3(n / GRID - MID - 0.5f, 0, n % GRID - MID - 0.5f));
        }
        // Start and goal are the same cell, so the path is just the exact target.
        if (path.Count == 0)
        {
            path.Add(to);
        }
        else
        {
            path[path.Count - 1] = to;
        }
        return true;
    }

    Vector3 Cell(int x, int z)
    {
        return new Vector3(x - MID, 0, z - MID);
    }

    bool Open(int x, int z, bool isGoal, int startBid)
    {
        Vector3 p = Cell(x, z);
        // The building under the start cell stays open, so a walker can leave it.
        return isGoal || village.GridMap_checkWalk(p) || (startBid >= 0 && village.readNodeBid(p) == startBid);
    }

    /// <summary>
    /// The quest this character speaks about next: a started quest that sends the player to talk
    /// to it, else the first of its own quests (data order) that is not Rewarded. A repeatable
    /// quest comes back a day after its reward (GameScript.GetQuestStatus resets it); until then
    /// the Rewarded repeatable quest that unlocks soonest is returned. Santa and the List go on
    /// from the quest last rewarded.
    /// </summary>
    public SubCategory GetNextQuestAvailable()
    {
        if (m_Character == null || gs == null)
        {
            return null;
        }
        foreach (QuestStatus qs in gs.m_SaveData.m_QuestStatusList)
        {
            if (qs.Status == QuestStatus.status.Started && qs.TargetNPC == m_Character.UniqueID)
            {
                SubCategory talk = GenericEditor.GetSingleItem("Group_Quests:UniqueID:" + qs.QuestID);
                if (talk)
                {
                    return talk;
                }
            }
        }
        List<SubCategory> quests = GenericEditor.GetGroup("Group_Quests:Quest Giver:" + m_Character.UniqueID);
        string last = m_Character.UniqueID == SANTA_ID ? gs.m_SaveData.LastSantaQuest
                    : m_Character.UniqueID == LIST_ID ? gs.m_SaveData.LastListQuest : null;
        // Santa and the List resume right after the last rewarded quest; a last id not in the list
        // gives index -1+1 = 0. For example, last at index 2 of 5 gives the order 3, 4, 0, 1, 2.
        int first = String.IsNullOrEmpty(last) ? 0 : quests.FindIndex(q => q.UniqueID == last) + 1;
        SubCategory waiting = null;
        TimeSpan waited = TimeSpan.MinValue;
        // With no quests the loop never runs, so there is no modulo by zero and the result is
        // null.
        for (int i = 0; i < quests.Count; i++)
        {
            SubCategory quest = quests[(first + i) % quests.Count];
            if (gs.GetQuestStatus(quest.UniqueID) != QuestStatus.status.Rewarded)
            {
                return quest;
            }
            QuestStatus qs = gs.GetQuestStatusReference(quest.UniqueID);
            // Among the rewarded repeatable quests, the one completed longest ago wins.
            if (qs.Repeatable && qs.GetTimeSinceCompleted() > waited)
            {
                waited = qs.GetTimeSinceCompleted();
                waiting = quest;
            }
        }
        return waiting;
    }

    public void OnTapMe()
    {
        if (village == null || gs == null)
        {
            return;
        }
        if (type_grumpkin)
        {
            Chased();
            return;
        }
        SubCategory quest = GetNextQuestAvailable();
        if (quest == null)
        {
            return;     // elves, and characters with nothing to offer
        }
        QuestStatus qs = gs.GetQuestStatusReference(quest.UniqueID);
        if (qs != null && qs.Status == QuestStatus.status.Rewarded)
        {
            // All done here: the panel shows how long until the next quest unlocks.
            village.menuRt.CurrentNPC = this;
            village.changeVillageState(VillageScript.villageStates.menuRight);
            village.menuRt.changeMenuStateExternal2(menuRight.menuState.questUnlock);
        }
        else if (village.m_QuestMenuPrefab == null)
        {
            Debug.LogError("ERROR, VillageScript.m_QuestMenuPrefab not assigned");
            return;
        }
        else
        {
            GameObject menu = Instantiate(village.m_QuestMenuPrefab) as GameObject;
            // Setup receives the quest, the character record and this NPC.
            menu.SendMessage("Setup", new object[] { quest, m_Character, this });
        }
        village.camFocusOnNPC(gameObject);
    }

    // A tapped grumpkin runs off, paying the attack reward; the last one ends the attack.
    void Chased()
    {
        int bells = gs.getGrumpBellsBonus();
        int xp = gs.getGrumpXPBonus();
        gs.m_SaveData.m_bells += bells;
        gs.grantXP(xp);
        village.createFloatIcon(true, null, transform.position, village.menuRt.iconBell, 1.0f, "+ " + bells, 0.0f, 5.0f);
        village.createFloatIcon(true, null, transform.position, null, 1.0f, "XP + " + xp, 0.75f, 5.0f);
        if (village.purple_puff != null)
        {
            Instantiate(village.purple_puff, transform.position, Quaternion.identity);
        }
        gs.PlaySound(village.sfx_grumpkin, transform.position, 1.0f, 1.0f, false, null, 5);
        // Never drops below zero.
        gs.m_SaveData.m_grumpNumber = Mathf.Max(0, gs.m_SaveData.m_grumpNumber - 1);
        // The last grumpkin gone brings back the village music.
        if (gs.m_SaveData.m_grumpNumber == 0 && gs.musicForVillage != null)
        {
            gs.playMusic(gs.musicForVillage, 1.0f);
        }
        Destroy(gameObject);
    }

    public void UpdateOverheadIcons()
    {
        if (questIcon == null)
        {
            return;
        }
        bool show = false;
        // Hidden while the camera is focused on this NPC; OnExitCamFocus refreshes it.
        if (village != null && village.camFocusNPC != gameObject)
        {
            SubCategory quest = GetNextQuestAvailable();
            if (quest != null)
            {
                QuestStatus qs = gs.GetQuestStatusReference(quest.UniqueID);
                // Shown for a quest not started or finished, or one started that sends the player
                // to this character.
                show = qs == null || qs.Status == QuestStatus.status.NotStarted || qs.Status == QuestStatus.status.Finished
                       || (qs.Status == QuestStatus.status.Started && qs.TargetNPC == m_Character.UniqueID);
            }
        }
        questIcon.SetActive(show);
    }

    void DeallocateGridSpace()
    {
        if (gridAllocated)
        {
            // Frees the cell Start took.
            village.GridMap_writeOccupied(allocatedPos, false);
            gridAllocated = false;
        }
    }

    void OnExitCamFocus()
    {
        UpdateOverheadIcons();
    }
}
