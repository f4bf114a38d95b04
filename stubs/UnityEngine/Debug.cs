// Stand-in for the Unity engine: Debug logging to the host output and Application.logMessageReceived.
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("[log] ", message, "", LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write("[warning] ", message, "", LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write("[error] ", message, "", LogType.Error);
        }

        // A script exception, as Unity logs it: "Type: message" and the stack trace, printed as an error.
        internal static void LogException(Exception e)
        {
            string condition = e.GetType().Name + ": " + e.Message;
            Engine.Print("[error] " + condition + "\n" + e.StackTrace);
            Application.RaiseLog(condition, e.StackTrace ?? "", LogType.Exception);
        }

        static void Write(string prefix, object message, string stackTrace, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Engine.Print(prefix + text);
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
