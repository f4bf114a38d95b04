// The start: scene 2, the village, and the prefabs it loads from Resources (TownParts, Characters, ShopItems,
// ToyIcons, ExploreCollect, the loading screen and the tutorial popups). Sizes and fields follow the game data.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>A child of a template object: parented before its components are added, so they stay asleep.</summary>
        static GameObject Child(GameObject parent, string name)
        {
            // Passing false for worldPositionStays leaves the new object's local position,
            // rotation and scale at their defaults, so it sits at the parent's origin.
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Builds one placeable map piece and registers it under TownParts/&lt;prefab&gt;. The
        /// defaults are set first and the optional set callback runs after them, so a callback can
        /// override them, as road and Bridge do with walkable. Registration comes last, so the
        /// registered object already carries the callback's changes.
        /// </summary>
        static GameObject Building(string prefab, int width, int length, int height, Action<GridMapObject> set = null)
        {
            var go = Engine.Prefab(prefab);
            go.tag = "mapObj";
            go.AddComponent<MeshRenderer>().material = new Material();
            var box = go.AddComponent<BoxCollider>();
            // The collider is never flatter than one unit: road, with height 0, gets a box one
            // unit tall, while its GridMapObject height stays 0.
            box.size = new Vector3(width, Math.Max(height, 1), length);
            // Raising the centre by half the height puts the bottom of the box on the object's
            // origin: height 3 gives centre y 1.5 and a box spanning y 0 to 3.
            box.center = new Vector3(0, box.size.y / 2, 0);
            var g = go.AddComponent<GridMapObject>();
            g.width = width;
            g.length = length;
            g.height = height;
            g.walkable = false;
            g.BuildingStoreInfo = new StoreItem();
            if (set != null) set(g);
            Engine.RegisterResource("TownParts/" + prefab, go);
            return go;
        }

        static void Tappable(GridMapObject g, int ranks)
        {
            // Tappable is called from Building's set callback, so the tappable child and the rank
            // prefabs exist before the building is registered.
            g.Tappable_Object = Child(g.gameObject, "tappable").transform;
            g.tappableRankPrefabs = new GameObject[ranks];
            // One prefab is loaded per rank, named from the object's name: ranks 4 loads
            // <name>-rank0 through <name>-rank3. grand-tree uses 4 ranks and mailbox 1.
            for (int i = 0; i < ranks; i++)
                g.tappableRankPrefabs[i] = Engine.Prefab(g.name + "-rank" + i);
        }

        static GameObject Character(string prefab, string id, bool elf, bool grumpkin = false)
        {
            var go = Engine.Prefab(prefab);
            go.tag = elf ? "elfworker" : "npc";
            go.AddComponent<SphereCollider>().radius = 0.5f;
            var npc = go.AddComponent<villageNPC>();
            npc.characterID = id;
            npc.type_elf = elf;
            npc.type_grumpkin = grumpkin;
            npc.questIcon = Child(go, "questIcon");
            // The grumpkin is kept out of Characters. RegisterVillage holds the returned object
            // and hands it straight to VillageScript.grumpkin.
            if (!grumpkin) Engine.RegisterResource("Characters/" + prefab, go);
            return go;
        }

        /// <summary>
        /// Registers what the village looks up by path. The scene callback later loads the present
        /// by the path registered here.
        /// </summary>
        static void RegisterVillagePrefabs()
        {
            // The callbacks give house-4x4, cottage and lodge 1, 2 and 3 elves. Santa, ice castle,
            // snowball and the three minigame buildings set elves_awarded to 0 explicitly, and the
            // minigame buildings also get miniGame_level 3, 4 or 5. The other buildings leave
            // elves_awarded unset.
            Building("house-4x4", 4, 4, 3, g => g.elves_awarded = 1);
            Building("house-4x4-cottage", 4, 4, 3, g => g.elves_awarded = 2);
            Building("house-4x4-lodge", 4, 4, 4, g => g.elves_awarded = 3);
            Building("toyWorkshop", 4, 4, 3, g => g.workShop = true);
            Building("house-santa", 6, 6, 4, g => g.elves_awarded = 0);
            Building("house-ice-castle", 6, 6, 5, g => g.elves_awarded = 0);
            Building("snowball_house", 4, 4, 3, g => g.elves_awarded = 0);
            Building("minigame-coco-chaos", 4, 4, 3, g => { g.elves_awarded = 0; g.miniGame_level = 3; });
            Building("minigame-naughty-or-nice", 4, 4, 3, g => { g.elves_awarded = 0; g.miniGame_level = 4; });
            Building("minigame-flight-school", 4, 4, 3, g => { g.elves_awarded = 0; g.miniGame_level = 5; });
            Building("grand-tree", 4, 4, 4, g => Tappable(g, 4));
            Building("mailbox", 1, 1, 1, g => Tappable(g, 1));
            Building("deco-candy-cane", 1, 1, 1);
            Building("deco-snowman", 2, 2, 2);
            Building("deco-elf-swing", 2, 2, 2);
            Building("deco-ice-sculpture", 2, 2, 2);
            // Road has height 0, so it is flat on the grid but still gets the one-unit collider.
            // Its callback marks it as a road path and overrides the walkable default.
            Building("road", 1, 1, 0, g => { g.roadpath = true; g.walkable = true; });
            // Bridge is 6 wide and 3 long, walkable and a road path like road, and also gets
            // bridgeLock 2.
            Building("Bridge", 6, 3, 1, g => { g.bridgeLock = 2; g.roadpath = true; g.walkable = true; });

            Character("knuknu questgiver", "97647444-67f6-4055-b8de-fb9cfeeaa9e2", false);
            Character("santa", "03aee4dd-47c9-431c-89e7-87c227c296be", false);
            Character("Santas_List", "f29c20b8-9817-4824-aa59-98eb6496230c", false);
            Character("santa-ice-castle", "3be924ca-de30-45c2-b871-ffdf43d0ca75", false);
            Character("elf-normal", "", true);

            // Shop icons are textures, not prefabs. The list includes names with no Building above
            // (snowshovel, stars and bells), and each is registered under ShopItems/<name>.
            foreach (var icon in new[] { "house-4x4", "house-santa", "toyWorkshop", "house-ice-castle", "house-4x4-cottage",
                "house-4x4-lodge", "snowball_house", "minigame-coco-chaos", "minigame-naughty-or-nice", "minigame-flight-school",
                "deco-candy-cane", "deco-snowman", "deco-elf-swing", "road", "Bridge", "mailbox", "snowshovel",
                "deco-ice-sculpture", "stars-small", "stars-large", "bells-small", "bells-large" })
                Engine.RegisterResource("ShopItems/" + icon, Art.Texture(icon));
            foreach (var icon in new[] { "toy-blocks", "teddy-bear", "toy-train" })
                Engine.RegisterResource("ToyIcons/" + icon, Art.Texture(icon));

            var present = Engine.Prefab("present");
            present.layer = LayerMask.NameToLayer("collectable");
            // The present goes on the collectable layer with a 0.7 sphere collider, a little
            // larger than a character's 0.5.
            present.AddComponent<SphereCollider>().radius = 0.7f;
            Engine.RegisterResource("ExploreCollect/present", present);

            var loading = Engine.Prefab("LoadingScreen_Prefab");
            loading.AddComponent<LoadingScreen>();
            Engine.RegisterResource("LoadingScreen_Prefab", loading);

            // The folder is registered with TutorialLayout itself, a function from a popup's name
            // to its layout, rather than with a fixed set of objects.
            Engine.RegisterResourceFolder("Tutorial Popups", TutorialLayout);
        }

        /// <summary>The store: tabs along the top, the item carousel centred at (512, 375) in the drag band y 300..500
        /// (an item 150 px square with its cost and notice below it), the selected tab, frame and star-cost images.</summary>
        static GameObject StoreLayout()
        {
            // Starts from the StoreMenu Controls layout and rewrites its positions in place by
            // control name. Controls that neither branch matches keep their art positions.
            var layout = Art.Layout(Nested(typeof(StoreMenu), "Controls"), "StoreControls");
            foreach (var p in layout.GetComponent<GUIPositions>().m_Positions)
            {
                int tab = Array.IndexOf(new[] { "TabHouse", "TabTree", "TabStar" }, p.Name);
                // Tabs are 100 wide and placed 110 apart from x 360: TabHouse at 360, TabTree at
                // 470 and TabStar at 580, leaving 10 px between them.
                if (tab >= 0) { p.x = 360 + tab * 110; p.y = 20; p.width = 100; p.images = new[] { Art.Texture(p.Name + "On") }; }
                // The tabs stop here and skip the rest, because their names start with Tab.
                if (!p.Name.StartsWith("StoreItem") && p.Name != "LevelRequired") continue;
                // x 437 plus half of 150 gives the carousel centre x 512, and y 300 plus 75 gives
                // 375.
                p.x = 437; p.y = 300; p.width = p.height = 150; p.scaleCentered = true;
                if (p.Name == "StoreItem") p.images = new[] { Art.Texture("StoreItemSelected") };
                if (p.Name == "StoreItemCost") { p.image = Art.Texture("iconBell"); p.images = new[] { Art.Texture("iconStar") }; }
                if (p.Name == "StoreItemCost" || p.Name == "StoreItemText" || p.Name == "LevelRequired")
                {
                    p.type = GameUtil.ControlType.Label;
                    // The labels overwrite the y 300 set above, so this step must come after it.
                    // Cost and item text go at 455, 5 px below the item's bottom edge at 450, and
                    // LevelRequired goes at 490.
                    p.y = p.Name == "LevelRequired" ? 490 : 455;
                    p.height = 30;
                }
            }
            return layout;
        }

        /// <summary>A tutorial popup: its text and pictures (the dialog draws them and takes no taps).</summary>
        static GameObject TutorialLayout(string name)
        {
            var go = Art.Layout(Nested(typeof(TutorialDialog), "Controls"), name);
            // Only Button controls change: QuestText becomes a Label and every other button
            // becomes an Image. Controls of other types are left as they are.
            foreach (var p in go.GetComponent<GUIPositions>().m_Positions)
                if (p.type == GameUtil.ControlType.Button)
                    p.type = p.Name == "QuestText" ? GameUtil.ControlType.Label : GameUtil.ControlType.Image;
            return go;
        }

        static void RegisterVillage()
        {
            RegisterVillagePrefabs();
            // Makes five popup layouts, Tutorial Controls 0 to 4. The same array goes to both
            // StoreMenu and VillageScript.
            var tutorialControls = new GameObject[5];
            for (int i = 0; i < tutorialControls.Length; i++)
                tutorialControls[i] = TutorialLayout("Tutorial Controls " + i);
            var grumpkin = Character("grumpkin", "", false, true);   // tagged "npc": a tap reaches its OnTapMe
            var construction = Engine.Prefab("construction");
            construction.AddComponent<MeshRenderer>().material = new Material();
            // Like Building, construction gets an empty StoreItem, but it gets no collider, tag or
            // registration.
            construction.AddComponent<GridMapObject>().BuildingStoreInfo = new StoreItem();
            var grid = Engine.Prefab("grid");
            grid.AddComponent<MeshRenderer>().material = new Material();
            var store = Engine.Prefab("StoreMenu");
            var storeMenu = store.AddComponent<StoreMenu>();
            // One layout object fills both the large and the small layout fields.
            storeMenu.m_GUIPositionsPrefab_large = storeMenu.m_GUIPositionsPrefab_small = StoreLayout();
            // Only the vertical band is given: y 300 with height 200 spans y 300 to 500, the
            // carousel's drag band. x and width are zero.
            storeMenu.m_DragStartRect = new Rect(0, 300, 0, 200);
            storeMenu.m_MoveScale = 1;       // a swipe across the screen turns the carousel about two items
            storeMenu.m_Deceleration = 100;
            storeMenu.m_GUISkin = new GUISkin { name = "StoreSkin" };
            storeMenu.TutorialControls = tutorialControls;
            Art.Fill(storeMenu, 3);
            var quest = Engine.Prefab("QuestMenu");
            var questMenu = quest.AddComponent<QuestMenu>();
            questMenu.m_GUIControlsPrefab = Art.Layout(Nested(typeof(QuestMenu), "controls"), "QuestControls");
            questMenu.m_GUISkin = new GUISkin { name = "QuestSkin" };
            var promo = Engine.Prefab("GarraRo");
            var garraRo = promo.AddComponent<GarraRo>();
            garraRo.Controls = Art.Layout(typeof(GarraRo.ControlsEnum), "GarraRoControls");
            foreach (var p in garraRo.Controls.GetComponent<GUIPositions>().m_Positions)
            {
                // The picture in the middle, sized to itself; its close button at its corner.
                p.alignXCentered = p.alignYCentered = true;
                p.x = p.y = 0;
                p.width = p.height = p.Name == "BackButton" ? 60 : 0;
            }
            garraRo.Skin = new GUISkin { name = "GarraRoSkin" };
            var puff = Engine.Prefab("puff");

            // The templates above are built once, when RegisterVillage runs. This callback builds
            // only the per-scene objects and hands them those same shared templates on every build
            // of the scene.
            Engine.RegisterScene(2, "village", () =>
            {
                var cam = new GameObject("Main Camera");
                cam.tag = "MainCamera";
                var camera = cam.AddComponent<Camera>();
                camera.orthographic = true;
                // Orthographic size 10 shows 20 world units from the top to the bottom of the
                // screen, whatever the distance. The camera sits at (20, 20, 20) looking along
                // (-1, -1, -1), straight at the origin.
                camera.orthographicSize = 10;
                cam.transform.position = new Vector3(20, 20, 20);
                cam.transform.forward = new Vector3(-1, -1, -1);

                var terrain = new GameObject("terrain");
                terrain.layer = LayerMask.NameToLayer("terrain");
                var ground = terrain.AddComponent<BoxCollider>();
                // A 120 by 120 slab one unit thick, centred half a unit down, so its top face lies
                // at y 0 and it spans -60 to 60 in x and z.
                ground.size = new Vector3(120, 1, 120);
                ground.center = new Vector3(0, -0.5f, 0);

                new GameObject("grumpkin_cave").transform.position = new Vector3(-16, 0, 16);
                var empty = new GameObject("TheEmptyVillage");
                // The unlock objects are parented under TheEmptyVillage with levels 1 and 2. The
                // lock areas below are separate, unparented objects for areas 1 and 2.
                Unlock(empty, "snowbank", 1, new Vector3(28, 0, 0));
                Unlock(empty, "river", 2, new Vector3(-22, 0, 0));
                LockArea("lock-area1", 1, new Vector3(28, 0, 0));
                LockArea("lock-area2", 2, new Vector3(-27, 0, 0));

                var go = new GameObject("VillageScript");
                var village = go.AddComponent<VillageScript>();
                var menu = go.AddComponent<menuRight>();
                var defaults = go.AddComponent<DefaultVillage>();
                // DefaultVillage sits on the same object as VillageScript and menuRight, and
                // VillageScript reaches it through m_DefaultVillage.
                defaults.Default_Map = DefaultMap();
                village.m_DefaultVillage = defaults;
                village.gridPrefab = grid;
                village.grumpkin = grumpkin;
                village.constructionPrefab = construction;
                // The present is looked up by the path RegisterVillagePrefabs registered it under,
                // not held as a local.
                village.presentPrefab = present();
                // One puff prefab serves as both purple_puff and collectFX.
                village.purple_puff = village.collectFX = puff;
                village.StoreMenuPrefab = store.transform;
                village.m_QuestMenuPrefab = quest;
                village.TutorialControls = tutorialControls;
                village.LanriTraADPrefab = promo;
                Art.Fill(village);
                // The right-hand panel is drawn from its art's sizes: a column about 350 wide, as its text expects.
                menu.menuRightBack = Art.Texture("menuRightBack", 360, 64);
                menu.menuRightHeader = Art.Texture("menuRightHeader", 360, 64);
                menu.menuRightContentSmall = Art.Texture("menuRightContentSmall", 300, 150);
                menu.menuRightContentBox = Art.Texture("menuRightContentBox", 300, 300);
                menu.buttonUse = Art.Texture("buttonUse", 200, 60);
                menu.buttonBuy = Art.Texture("buttonBuy", 200, 60);
                Art.Fill(menu);
            });
        }

        static GameObject present()
        {
            // Resources.Load gives null when nothing is at the path, and the as cast also gives
            // null for an asset that is not a GameObject.
            return Resources.Load("ExploreCollect/present") as GameObject;
        }

        static void Unlock(GameObject parent, string name, int level, Vector3 pos)
        {
            var go = new GameObject(name);
            go.transform.position = pos;
            // Assigning transform.parent keeps the world position, so the object stays at pos
            // after it is parented.
            go.transform.parent = parent.transform;
            go.AddComponent<unlockObject>().unlockLevel = level;
        }

        static void LockArea(string name, int area, Vector3 pos)
        {
            // A blocked 14 by 69 footprint for the given lock area. It is left in the scene
            // unparented and is not registered.
            var go = new GameObject(name);
            go.transform.position = pos;
            var g = go.AddComponent<GridMapObject>();
            g.lockArea = area;
            g.width = 14;
            g.length = 69;
            g.walkable = false;
            g.BuildingStoreInfo = new StoreItem();
        }

        static List<SaveData.MiniBuildInfo> DefaultMap()
        {
            var map = new List<SaveData.MiniBuildInfo>();
            // Each entry sits on the ground at y 0 with the given tool id and state.
            Action<string, float, float, int> add = (id, x, z, state) =>
            {
                var b = new SaveData.MiniBuildInfo();
                b.toolID = id;
                b.pos = new Vector3(x, 0, z);
                b.state = state;
                b.GUID = string.Empty;
                map.Add(b);
            };
            add("37b7b775-03d7-4fbe-9128-53f13e78b749", 0, 8, 1);
            add("e62dfed2-ff04-42ed-a385-b0b3491745e2", 0, -8, 12);
            // Sets the rank on the entry just added, the second one. MiniBuildInfo must be a
            // reference type for this assignment and the loop below to compile, so both change the
            // entries stored in the list.
            map[map.Count - 1].tappableRank = 1;
            add("0d01a3b7-ab48-46bf-8d56-b46559b9957d", 4, 6, 12);
            add("44dc7fce-40a4-4f19-a22d-ec7b8f453ab9", -12, -8, 1);
            add("34bdf8ba-026c-4c88-9954-75d27fa1fd27", -12, 2, 1);
            add("ebc8adb7-eb98-4c67-94a7-b79a52e9f67c", 12, -8, 1);
            // Six entries share one tool id, at z -5 through 0 along x 0.
            for (int z = -5; z <= 0; z++)
                add("bef6329f-6657-4d58-a3b7-a2c6b11116e6", 0, z, 1);
            add("f09a573a-f512-4bc2-97d6-2c4256ca439a", 6, 0, 1);
            add("a050a53f-4ce8-4f8e-bcfd-a648fb0688b9", -4, 4, 1);
            // This pass runs after all the adds, so each state-12 entry gets tappableTime 5 and
            // tappableFailure -5. Here those are the second and third entries.
            foreach (var b in map)
                if (b.state == 12)
                {
                    b.tappableTime = 5;
                    b.tappableFailure = -5;
                }
            // The map holds 14 entries: eight single placements and the six-entry column.
            return map;
        }
    }
}
