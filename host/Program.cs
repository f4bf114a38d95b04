// The start: a console program that does the Unity player's part and no more. It builds the scenes (Scenes.cs),
// runs the frame loop on commands read from standard input or a file, feeds input and prints the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".village-game");
            string script = null;
            bool server = true;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--no-server") server = false;
                else script = args[i];
            }
            Engine.Output += Console.WriteLine;
            var game = new Game(data, server ? 8080 : -1);
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
            {
                try
                {
                    if (!game.Command(line)) break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            game.Stop();
            return 0;
        }
    }

    /// <summary>The running game: the engine with the scenes registered, the server stand-in, and the commands.</summary>
    public class Game
    {
        GameServerStandIn.GameServer server;

        /// <summary>Starts the game with its save in dataPath, and the server stand-in on serverPort (0: a free port,
        /// -1: none; the game then points at port 8080 as its localhost_URL says).</summary>
        public Game(string dataPath, int serverPort)
        {
            Engine.Reset();
            GLOBAL.GAMESCRIPT = GLOBAL.METRIC = false;
            Engine.PersistentDataPath = dataPath;
            Directory.CreateDirectory(dataPath);
            if (serverPort >= 0)
            {
                server = new GameServerStandIn.GameServer(serverPort, GameServerStandIn.GameServer.DefaultPath);
                server.Start();
                Scenes.ServerUrl = "http://localhost:" + server.Port + GameServerStandIn.GameServer.DefaultPath;
            }
            Scenes.Register();
            Engine.LoadScene(0);
            Application.LoadLevelAsync(1);
            Engine.Step();
        }

        public GameServerStandIn.GameServer Server { get { return server; } }

        public void Stop()
        {
            if (server != null) server.Stop();
        }

        /// <summary>Runs frames until the injected input is played out.</summary>
        public void Settle()
        {
            do Engine.Step(); while (Input.HasPendingInput);
            Engine.Step();
        }

        public void Tap(float x, float y)
        {
            Input.InjectTap(x, y);
            Settle();
        }

        /// <summary>Taps the centre of the last drawn element whose text (or texture name) is the given text, else the
        /// place on the screen of the world object of that name.</summary>
        public bool Tap(string text)
        {
            var r = GUI.LastFrame.LastOrDefault(g => g.Text == text || g.Texture == text);
            if (r != null)
            {
                Tap(r.Rect.x + r.Rect.width / 2, r.Rect.y + r.Rect.height / 2);
                return true;
            }
            var w = World().FirstOrDefault(o => o.name == text);
            if (w.name == null)
                return false;
            Tap(w.at.x, w.at.y);
            return true;
        }

        /// <summary>The world objects a tap can reach (those with a collider), where the camera shows them on the
        /// screen, in GUI coordinates: the picture a renderer would give, as a list.</summary>
        public (string name, Vector2 at)[] World()
        {
            var cam = Camera.main;
            if (cam == null) return new (string, Vector2)[0];
            return UnityEngine.Object.FindObjectsOfType(typeof(Collider)).Cast<Collider>()
                .Where(c => c.gameObject.layer == 0)
                .Select(c => (c.gameObject.name, (Vector2)cam.WorldToScreenPoint(c.transform.position)))
                .Where(w => w.Item2.x >= 0 && w.Item2.x < Engine.ScreenWidth && w.Item2.y >= 0 && w.Item2.y < Engine.ScreenHeight)
                .Select(w => (w.Item1, new Vector2(w.Item2.x, Engine.ScreenHeight - w.Item2.y))).ToArray();
        }

        public string Screen()
        {
            var sb = new System.Text.StringBuilder();
            foreach (var g in GUI.LastFrame)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0,-13} {1,5:0} {2,5:0} {3,5:0} {4,5:0}  {5}{6}\n", g.Kind,
                    g.Rect.x, g.Rect.y, g.Rect.width, g.Rect.height, g.Text,
                    string.IsNullOrEmpty(g.Texture) ? "" : " [" + g.Texture + "]");
            }
            foreach (var w in World())
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0,-13} {1,5:0} {2,5:0}  {3}\n", "World", w.at.x, w.at.y, w.name);
            return sb.ToString();
        }

        static readonly Regex Quoted = new Regex("^\"(.*)\"$");

        public bool Command(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            var m = Quoted.Match(rest);
            float[] n = m.Success || cmd == "key" || cmd == "page" ? new float[0] : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            switch (cmd)
            {
                case "wait":
                    Engine.Run(n[0]);
                    break;
                case "tap":
                    if (m.Success)
                    {
                        if (!Tap(m.Groups[1].Value)) Console.WriteLine("no element \"" + m.Groups[1].Value + "\" on the screen");
                    }
                    else Tap(n[0], n[1]);
                    break;
                case "drag":
                    Input.InjectDrag(n[0], n[1], n[2], n[3]);
                    Settle();
                    break;
                case "pinch":
                    Input.InjectPinch(n[0], n[1], n[2], n[3]);
                    Settle();
                    break;
                case "rotate":
                    Input.InjectRotate(n[0], n[1], n[2], n[3]);
                    Settle();
                    break;
                case "type":
                    Input.InjectText(m.Groups[1].Value);
                    Settle();
                    break;
                case "key":
                    Input.InjectKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                    Settle();
                    break;
                case "page": // the web page calling the MFAPI object (SendMessage), as a browser build's page does
                    var pm = Regex.Match(rest, "^(\\w+)(?: \"(.*)\")?$");
                    GameObject.Find("MFAPI").SendMessage(pm.Groups[1].Value, pm.Groups[2].Success ? pm.Groups[2].Value : null);
                    Settle();
                    break;
                case "screen":
                    Console.Write(Screen());
                    break;
                case "quit":
                    Application.Quit();
                    return false;
                default:
                    Console.WriteLine("unknown command: " + cmd);
                    break;
            }
            return true;
        }
    }
}
