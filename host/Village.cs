// The start: scene 2, the village, with the prefabs it loads from Resources.
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterVillage()
        {
        }
    }
}
