// Stand-in for UnityEngine.Debug (Unity 4 engine): log lines to the console and to Application's log callbacks.
using System;

namespace UnityEngine
{
    public sealed class Debug
    {

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        static readonly object s_Lock = new object();

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string stack = message is Exception e ? e.StackTrace ?? "" : "";
            if (message is Exception ex) text = ex.GetType().Name + ": " + ex.Message;
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            lock (s_Lock) Console.WriteLine(prefix + text + (stack.Length > 0 ? "\n" + stack : ""));
            Application.RaiseLog(text, stack, type);
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
}
