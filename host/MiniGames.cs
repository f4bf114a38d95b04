// The start: the mini-game scenes (4 Coco Chaos, 5 Naughty or Nice, 6 Red's Flight School) and their prefabs, the
// shared mini-game skin and layouts in Resources, the difficulty store and the results screen.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The how-to-play page's own text lines (each game's HowToPlayPositionsPrefab).</summary>
        enum HowToPlayLines { TextHowToPlay }

        /// <summary>
        /// Builds the resources and prefabs the three mini-games share once, then hands the same
        /// store, results and how-to objects to each game's registration, so all three scenes point
        /// at one instance of each.
        /// </summary>
        static void RegisterMiniGames()
        {
            Engine.RegisterResource("Minigame Shared Skin", new GUISkin { name = "Minigame Shared Skin" });
            // Art.Layout gives every member of MiniGameShared's nested Controls enum a control
            // whose kind is guessed from its name; the loop below overrides that guess for names
            // the guess gets wrong for this screen.
            var shared = Art.Layout(Nested(typeof(MiniGameShared), "Controls"), "Minigame Shared Controls");
            foreach (var p in shared.GetComponent<GUIPositions>().m_Positions)
            {
                // Contains is case-sensitive, so only a capital "Text" in a name turns its control
                // into a label; because of the else, a name that matches both rules stays a label
                // rather than an image.
                if (p.Name.Contains("Text") || p.Name == "TimeLeft") p.type = GameUtil.ControlType.Label;
                else if (p.Name.Contains("BKGRND") || p.Name == "BackBoard" || p.Name == "UseStarsButtonStar") p.type = GameUtil.ControlType.Image;
                // Layout sets no image, so without this the progress bar would have no texture to
                // draw.
                if (p.Name == "ProgressBar") p.image = Art.Texture("ProgressBar");
            }
            Engine.RegisterResource("Minigame Shared Controls", shared);
            Engine.RegisterResource("Minigame HowToPlay Controls", Art.Layout(Nested(typeof(MiniGameShared), "HowToPlayControls"), "Minigame HowToPlay Controls"));

            // One store prefab serves all three games, so any change made to it here shows in
            // every mini-game.
            var store = Engine.Prefab("DifficultyStore");
            var storeMenu = store.AddComponent<StoreMenu>();
            // The large and small layouts are the same object, so the store draws one layout at
            // either size.
            storeMenu.m_GUIPositionsPrefab_large = storeMenu.m_GUIPositionsPrefab_small = StoreLayout();
            // The drag start rectangle is x 0, y 300, width 0, height 200.
            storeMenu.m_DragStartRect = new Rect(0, 300, 0, 200);
            storeMenu.TutorialControls = new[] { TutorialLayout("Minigame Tutorial Controls") };
            // Fill runs after the assignments above and only touches fields that are still null or
            // hold a destroyed object, so the layouts and tutorial array are kept; any unset art
            // array gets three placeholders.
            Art.Fill(storeMenu, 3);
            var results = Engine.Prefab("MiniGameResults");
            results.AddComponent<MiniGameResultsMenu>();
            // HowToPlayLines has one member, "TextHowToPlay", which Kind makes a label because its
            // lower-case name starts with "text".
            var howTo = Art.Layout(typeof(HowToPlayLines), "HowToPlayLines");
            // Moves that single label from the layout's default y of 20 down to y 400.
            howTo.GetComponent<GUIPositions>().m_Positions[0].y = 400;

            RegisterCocoChaos(store, results, howTo);
            RegisterNaughtyOrNice(store, results, howTo);
            RegisterFlightSchool(store, results, howTo);
        }

        /// <summary>
        /// A blank material with a name, used for the renderers of the mini-game props.
        /// </summary>
        static Material Mat(string name)
        {
            var m = new Material();
            m.name = name;
            return m;
        }

        /// <summary>
        /// Tagged MainCamera so Camera.main finds it, which is how Game.World maps colliders to
        /// screen points; every mini-game scene also gets a MiniGameHelper object from this call.
        /// </summary>
        static GameObject MiniGameCamera(Vector3 position, float size)
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            var camera = cam.AddComponent<Camera>();
            camera.orthographic = true;
            // An orthographic size is half the visible height in world units, so a size of 5 shows
            // 10 units top to bottom.
            camera.orthographicSize = size;
            cam.transform.position = position;
            new GameObject("MiniGameHelper").AddComponent<MiniGameHelper>();
            return cam;
        }

        /// <summary>
        /// A box collider at a world position, a trigger unless told otherwise, so other bodies
        /// pass through it and only raise trigger events.
        /// </summary>
        static GameObject Area(string name, Vector3 position, Vector3 size, bool trigger = true)
        {
            var go = new GameObject(name);
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }

        /// <summary>
        /// A kinematic body is moved by scripts rather than by physics; with gravity off it stays
        /// where it is placed.
        /// </summary>
        static Rigidbody Kinematic(GameObject go)
        {
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            return rb;
        }

        static void Particles(GameObject go)
        {
            go.AddComponent<ParticleEmitter>();
            go.AddComponent<ParticleAnimator>();
        }

        /// <summary>
        /// Each clip is empty and is added under its own name; anim.clip is null only until the
        /// first clip is set, so the first name given becomes the default clip.
        /// </summary>
        static Animation Clips(GameObject go, params string[] names)
        {
            var anim = go.AddComponent<Animation>();
            foreach (var n in names)
            {
                var clip = new AnimationClip();
                clip.name = n;
                anim.AddClip(clip, n);
                if (anim.clip == null) anim.clip = clip;
            }
            return anim;
        }

        /// <summary>Scene 4, Coco Chaos: three rows (bar end at x 0, table end at x 10) at y 0, 3, 6, seen by a camera
        /// whose screen shows each row at its own height, so a tap picks the row.</summary>
        static void RegisterCocoChaos(GameObject store, GameObject results, GameObject howTo)
        {
            // The splat effect the mug spawns, which lasts for a die timer of 1.
            var splat = Engine.Prefab("HE_Splat");
            splat.AddComponent<MeshRenderer>().material = Mat("Splat");
            var effect = splat.AddComponent<HE_Dodged_Effect>();
            effect.m_DieTimer = 1;
            effect.m_Color = Color.white;

            var mug = Engine.Prefab("HE_Mug");
            var trail = Child(mug, "Trail");
            Particles(trail);
            mug.AddComponent<MeshRenderer>().material = Mat("Mug");
            // A 0.5-unit trigger box plus a kinematic body lets the mug raise trigger events with
            // customers while its movement stays under script control.
            var mugBox = mug.AddComponent<BoxCollider>();
            mugBox.size = new Vector3(0.5f, 0.5f, 0.5f);
            mugBox.isTrigger = true;
            Kinematic(mug);
            var food = mug.AddComponent<HE_Food>();
            food.m_TrailParticles = trail.transform;
            food.m_Effect_Splat_Prefab = splat;

            var customer = Engine.Prefab("HE_Customer");
            var touch = Child(customer, "TouchCollision").AddComponent<BoxCollider>();
            touch.size = new Vector3(1, 2, 1);
            touch.isTrigger = true;
            var spawn = Child(customer, "ReturnFoodSpawn");
            spawn.transform.localPosition = new Vector3(0, 0, 1);   // facing -x (LeftRotation), local forward is the bar side
            Kinematic(customer);
            // SF_ElfIdle comes first, so it is the customer's default clip.
            Clips(customer, "SF_ElfIdle", "SF_ElfHit", "SF_ElfDodge", "SF_ElfFlinch", "SF_ElfThrow");
            var c = customer.AddComponent<HE_Customer>();
            c.m_Shadow = Child(customer, "Shadow");
            c.m_ElfModel = Child(customer, "ElfModel");
            c.m_MugModel = Child(customer, "Mug").transform;
            c.m_MugLeavePosition = Child(customer, "MugLeavePosition").transform;
            c.m_ReturnFoodSpawn = spawn.transform;

            // Built once at registration, outside the scene builder, so every build of scene 4
            // reuses this layout object.
            var controls = Art.Layout(Nested(typeof(HE_GameLogic), "Controls"), "HE Controls");
            Engine.RegisterScene(4, "CocoChaos", () =>
            {
                // Centred at x 5, y 3 with size 5, the view spans y -2 to 8, which holds the rows
                // at y 0, 3 and 6.
                MiniGameCamera(new Vector3(5, 3, -10), 5);
                var rows = new Transform[3];
                var ends = new Transform[3];
                for (int i = 0; i < 3; i++)
                {
                    // Rows sit 3 units apart: i 0, 1, 2 give y 0, 3, 6.
                    float y = 3 * i;
                    rows[i] = new GameObject("Row" + i).transform;
                    rows[i].position = new Vector3(0, y, 0);
                    ends[i] = new GameObject("TableEnd" + i).transform;
                    ends[i].position = new Vector3(10, y, 0);
                    // The return area sits 1 unit past the bar end (x -1) and the table-end area
                    // 1.5 units past the table end (x 11.5), each 1 wide and 2 high and deep.
                    Area("ReturnArea", new Vector3(-1, y, 0), new Vector3(1, 2, 2));
                    Area("TableEndArea", new Vector3(11.5f, y, 0), new Vector3(1, 2, 2));
                }
                var server = new GameObject("Server").AddComponent<HE_Server>();
                var logic = new GameObject("CocoChaos").AddComponent<HE_GameLogic>();
                logic.m_Prefix = "HE";
                logic.m_GameLockedMinutes = 60;
                logic.m_GUIPositionsPrefab = controls;
                logic.HowToPlayPositionsPrefab = howTo;
                logic.m_StoreMenuPrefab = store;
                logic.m_ResultsMenuPrefab = results;
                logic.m_Server = server;
                logic.m_Rows = rows;
                logic.m_TableEnds = ends;
                logic.m_CustomerPrefab = customer;
                logic.m_ServeMugPrefab = mug;
                // The first table keeps HE_DifficultyTable's own defaults; the other two set speed
                // range, spawn interval and customers per round, and only the third sets a chance
                // to return a glass.
                logic.m_DifficultyTables = new[]
                {
                    new HE_DifficultyTable(),
                    new HE_DifficultyTable { m_SpeedRange = new[] { 0.8f, 1.3f }, m_SpawnInterval = new[] { 1.2f, 2.5f }, m_CustomersPerRound = 5 },
                    new HE_DifficultyTable { m_SpeedRange = new[] { 1f, 1.6f }, m_SpawnInterval = new[] { 1f, 2f }, m_CustomersPerRound = 6, m_ChanceToReturnGlass = 40 },
                };
                // Fill with its default length of 8 fills any art fields still unset after the
                // assignments above.
                Art.Fill(logic);
            });
        }

        /// <summary>
        /// A named prefab whose renderer carries a material of the same name.
        /// </summary>
        static GameObject Prop(string name)
        {
            var go = Engine.Prefab(name);
            go.AddComponent<MeshRenderer>().material = Mat(name);
            return go;
        }

        /// <summary>Scene 5, Naughty or Nice: funnels drop toys from y 18 onto the sack (x -12..12, bottom at y 0.5).</summary>
        static void RegisterNaughtyOrNice(GameObject store, GameObject results, GameObject howTo)
        {
            // The funnel, toy, coal and bonus prefabs are built once and shared by every build of
            // scene 5 through these lists.
            var funnels = new List<GameObject> { Prop("Funnel") };
            var good = new List<GameObject> { Prop("toy-blocks"), Prop("teddy-bear"), Prop("toy-train") };
            var bad = new List<GameObject> { Prop("coal") };
            var bonus = new List<GameObject> { Prop("bonus-star") };
            var miss = Prop("vfx-miss");
            var caughtBonus = Prop("vfx-caught-bonus");
            var caughtGood = Prop("vfx-caught-good");
            var caughtBad = Prop("vfx-caught-bad");
            var controls = Art.Layout(Nested(typeof(NaughtyOrNiceScene), "Controls"), "NN Controls");
            Engine.RegisterScene(5, "NaughtyOrNice", () =>
            {
                // Centred at y 9 with size 11, the view spans y -2 to 20, wide enough to show the
                // sack at y 0.5 and the funnels above it.
                MiniGameCamera(new Vector3(0, 9, -20), 11);
                var bag = new GameObject("toysack");
                bag.transform.position = new Vector3(0, 0.5f, 0);
                Child(bag, "Outside");
                bag.AddComponent<BagController>();
                var nn = new GameObject("SceneNaughtyOrNice").AddComponent<NaughtyOrNiceScene>();
                nn.m_Prefix = "NN";
                nn.m_GameLockedMinutes = 60;
                nn.m_GUIPositionsPrefab = controls;
                nn.HowToPlayPositionsPrefab = howTo;
                nn.m_StoreMenuPrefab = store;
                nn.m_ResultsMenuPrefab = results;
                nn.m_VFXMissPrefab = miss;
                nn.m_VFXCoughtBonusPrefab = caughtBonus;
                nn.m_VFXCoughtGoodPrefab = caughtGood;
                nn.m_VFXCoughtBadPrefab = caughtBad;
                nn._toyBag = bag;
                nn.funnelList = funnels;
                nn.goodToyList = good;
                nn.badToyList = bad;
                nn.bonusRewardList = bonus;
                Art.Fill(nn);
            });
        }

        /// <summary>A flight-school course: flat ground from x -10 to its end, the start high above x 0, presents at the
        /// given points and the end zone at the end.</summary>
        static void Course(string name, float length, params Vector2[] presents)
        {
            var level = new GameObject(name);
            // The spawn point sits 30 units above the course's origin.
            Child(level, "0Spawn").transform.localPosition = new Vector3(0, 30, 0);
            var ground = Child(level, "Ground");
            var box = ground.AddComponent<BoxCollider>();
            // The box is length + 40 wide and centred at length / 2, so it reaches 20 units past
            // each end; for length 80 it spans x -20 to 100. Its height of 1 with a centre at y
            // -0.5 puts the top face at y 0.
            box.size = new Vector3(length + 40, 1, 10);
            box.center = new Vector3(length / 2, -0.5f, 0);
            foreach (var at in presents)
            {
                var present = Child(level, "Present");
                // At y 0.8 a present sits just above the ground's top face.
                present.transform.localPosition = new Vector3(at.x, at.y, 0);
                Particles(Child(present, "Sparkle"));
                // The trigger sphere keeps the default radius and picks up the present without
                // blocking the player.
                present.AddComponent<SphereCollider>().isTrigger = true;
                present.AddComponent<Present>();
            }
            var end = Child(level, "EndZone");
            // The end zone is placed at x = length on the ground line; no collider is added to it
            // here.
            end.transform.localPosition = new Vector3(length, 0, 0);
            end.AddComponent<EndZone>();
        }

        /// <summary>Scene 6, Red's Flight School: the player starts high, falls to the ground and runs right; holding
        /// dives. The first present of each course lies short of where an undived fall lands.</summary>
        static void RegisterFlightSchool(GameObject store, GameObject results, GameObject howTo)
        {
            var controls = Art.Layout(Nested(typeof(RFS_GameLogic), "Controls"), "RFS Controls");
            Engine.RegisterScene(6, "RedsFlightSchool", () =>
            {
                // Centred at y -10 with size 10, the view spans y -20 to 0.
                var cam = MiniGameCamera(new Vector3(0, -10, -30), 10);
                var player = new GameObject("Player");
                player.tag = "Player";
                var model = Child(player, "Model");
                Clips(model, "run", "fly01", "fly02");
                Particles(Child(player, "Low Trail"));
                Particles(Child(player, "High Trail"));
                player.AddComponent<SphereCollider>().radius = 0.5f;
                // This body is not made kinematic, so physics moves the player, and ConstantForce
                // adds a steady force on top of it.
                player.AddComponent<Rigidbody>();
                player.AddComponent<ConstantForce>();
                var p = player.AddComponent<Player>();
                p.Model = model.transform;
                p.PitchClamp = 45;

                // Each course is a new object at the world origin, so all three lie over one
                // another; each puts its first present at x 9.
                Course("Level - Easy", 80, new Vector2(9, 0.8f), new Vector2(30, 0.8f), new Vector2(50, 0.8f), new Vector2(70, 0.8f));
                Course("Level - Medium", 120, new Vector2(9, 0.8f), new Vector2(30, 0.8f), new Vector2(60, 0.8f), new Vector2(90, 0.8f), new Vector2(110, 0.8f));
                Course("Level - Hard", 160, new Vector2(9, 0.8f), new Vector2(40, 0.8f), new Vector2(80, 0.8f), new Vector2(120, 0.8f), new Vector2(150, 0.8f));

                var logic = new GameObject("RedsFlightSchool").AddComponent<RFS_GameLogic>();
                logic.m_Prefix = "RFS";
                logic.m_GameLockedMinutes = 60;
                logic.TheCamera = cam.transform;
                logic.m_GUIPositionsPrefab = controls;
                logic.HowToPlayPositionsPrefab = howTo;
                logic.m_StoreMenuPrefab = store;
                logic.m_ResultsMenuPrefab = results;
                // BestTime and WorstTime both grow from one table to the next: 12 to 30, 16 to 40,
                // then 20 to 50.
                logic.m_ScoreTables = new[]
                {
                    new RFS_ScoreTable { BestTime = 12, WorstTime = 30 },
                    new RFS_ScoreTable { BestTime = 16, WorstTime = 40 },
                    new RFS_ScoreTable { BestTime = 20, WorstTime = 50 },
                };
                // A length of 3 here means any art arrays still unset get three placeholders each.
                Art.Fill(logic, 3);
            });
        }
    }
}
