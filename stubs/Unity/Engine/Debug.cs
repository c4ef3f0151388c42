// Stand-in for Unity (UnityEngine.Debug), written from its callers: writes to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;

        public static void Log(object message) => Console.WriteLine("[Unity] " + message);

        public static void LogWarning(object message) => Console.WriteLine("[Unity warning] " + message);

        public static void LogError(object message) => Console.WriteLine("[Unity error] " + message);

        /// <summary>
        /// Unlike Unity, also stores the exception in StandIn.Exceptions for the host.
        /// </summary>
        public static void LogException(Exception exception)
        {
            lock (StandIn.Exceptions)
            {
                StandIn.Exceptions.Add(exception);
            }
            Console.WriteLine("[Unity exception] " + exception);
        }
    }
}
