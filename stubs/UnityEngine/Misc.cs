// Stand-in for the Unity engine: attributes, enums and the cursor state.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public enum LogType
    {
        Error, Assert, Warning, Log, Exception
    }

    public enum ThreadPriority
    {
        Low = 0, BelowNormal = 1, Normal = 2, High = 4
    }

    public enum NetworkReachability
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork
    }

    public enum PrimitiveType
    {
        Cube = 3
    }

    public enum CursorLockMode
    {
        None, Locked, Confined
    }

    public static class Cursor
    {
        /// <summary>
        /// Only stores the value; Unity also locks or confines the cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; }
    }
}
