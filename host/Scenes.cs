// The start: the scenes and prefabs that Unity would load, built in code in their plainest working form
// (names, tags, layers, components and the field values the scripts read; blank placeholder art).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The game server the MFAPI prefab points at (its localhost_URL).</summary>
        public static string ServerUrl = "http://localhost:8080/santaapi/api/json/v2";

        public static void Register()
        {
            LayerMask.Register("terrain", 8);
            LayerMask.Register("collectable", 9);
            Engine.RegisterResource("GameManager", GameManager());
            Engine.RegisterResource("Extras/MFAPI", MFAPIPrefab());
            Engine.RegisterScene(0, "loader", () => UnityEngine.Object.Instantiate(Resources.Load("GameManager")));
            Engine.RegisterScene(1, "mainmenu", MainMenu);
            Engine.RegisterScene(8, "storybook", StoryPage);
            Engine.RegisterScene(9, "ComicScreens", StoryPage);
            RegisterVillage();
            RegisterMiniGames();
        }

        static Type Nested(Type t, string name)
        {
            return t.GetNestedType(name, BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>The GameManager prefab: GameScript with its data, audio sources and the service objects.</summary>
        static GameObject GameManager()
        {
            var go = Engine.Prefab("GameManager");
            go.tag = "manager";
            var data = go.AddComponent<GenericEditor>();
            data.GameDataXmlFile = Resources.Load("GameData") as TextAsset;
            var gs = go.AddComponent<GameScript>();
            gs.PublicVersion = "1";
            gs.Version = "0";
            gs.Audio = go.AddComponent<AudioSource>();
            gs.audioMenu = go.AddComponent<AudioSource>();
            Art.Fill(gs, 1);
            gs.m_Levelup_Prefab = LevelUpPrefab();
            gs.TutorialPrefab = TutorialPrefab();
            Child(go, "Metrics").AddComponent<Metrics>().URL = ServerUrl;
            Child(go, "AATKitController").AddComponent<AATKitController>();
            return go;
        }

        static GameObject LevelUpPrefab()
        {
            var go = Engine.Prefab("LevelUp");
            go.AddComponent<spinMe>().rotateBy = new Vector3(0, 90, 0);
            return go;
        }

        static GameObject TutorialPrefab()
        {
            var go = Engine.Prefab("TutorialDialog");
            go.AddComponent<TutorialDialog>().GUISkin = new GUISkin { name = "TutorialSkin" };
            return go;
        }

        static GameObject MFAPIPrefab()
        {
            var go = Engine.Prefab("MFAPI");
            var api = go.AddComponent<MFAPI>();
            api.serverToUse = MFAPI.serverType.localhost;
            api.localhost_URL = api.url = ServerUrl;
            return go;
        }

        /// <summary>Scene 1: the main menu's assets (options skin and layout, the help page prefab).</summary>
        static void MainMenu()
        {
            var go = new GameObject("MainMenuAssets");
            var mm = go.AddComponent<MainMenuAssets>();
            mm.OptionsSkin = Skin("OptionsSkin", "Slider CheckBox", "Slider CheckBox2");
            mm.OptionsControls = Art.Layout(Nested(typeof(GameScript), "OptionsControlIDs"), "OptionsControls");
            // The options page as one column of wide rows (Music and Sound labelled): renderOptions puts the on/off box 150 px into the Music and
            // Sound rows and the slider over their right 60 %, and draws the rows 120 px below their place (Back 25 px up).
            var opt = mm.OptionsControls.GetComponent<GUIPositions>().m_Positions;
            string[] rows = { "Music", "Sound", "ClearVillage2", "Account", "Save", "Restore" };
            foreach (var p in opt)
            {
                int row = Array.IndexOf(rows, p.Name);
                if (row >= 0) { p.x = 262; p.y = 100 + row * 70; p.width = 500; }
                if (row == 0 || row == 1) p.type = GameUtil.ControlType.Label;
                if (p.Name == "BackButton") { p.x = 20; p.y = 700; }
            }
            var help = Engine.Prefab("HowToPlayMenu");
            var h = help.AddComponent<HowToPlayMenu>();
            h.m_GUIControlsPrefab = Art.Layout(Nested(typeof(HowToPlayMenu), "controls"), "HowToPlayControls");
            h.GUISkin = Skin("HowToPlaySkin", "Normal", "Bold");
            h.TextColor = Color.white;
            h.BorderSpacing = new float[] { 40, 40, 120, 40 };
            mm.HowToPlayMenu = help;
        }

        /// <summary>A skin with the named custom styles its page asks for.</summary>
        static GUISkin Skin(string name, params string[] styles)
        {
            return new GUISkin { name = name, customStyles = Array.ConvertAll(styles, n => new GUIStyle { name = n }) };
        }

        /// <summary>Scenes 8 and "ComicScreens": story pages whose script the source lacks; a blank page that goes on to
        /// the village the way the mini-games' GoBack does.</summary>
        static void StoryPage()
        {
            new GameObject("StoryPage").AddComponent<StoryPage>();
        }
    }

    /// <summary>The blank story page: after a tap or a few seconds it loads the village as GoBack does.</summary>
    public class StoryPage : MonoBehaviour
    {
        float shown;

        void Update()
        {
            shown += Time.deltaTime;
            if (shown > 3f || Input.GetMouseButtonDown(0))
            {
                enabled = false;
                GameScript game = FindObjectOfType(typeof(GameScript)) as GameScript;
                game.loadLevel = 1;
                game.changeState(GameScript.gameStates.loadLevel);
            }
        }

        void OnGUI()
        {
            GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Story");
        }
    }
}
