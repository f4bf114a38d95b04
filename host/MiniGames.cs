// The start: the mini-game scenes (4 Coco Chaos, 5 Naughty or Nice, 6 Red's Flight School).
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterMiniGames()
        {
        }
    }
}
