/*
 * Sends topic-tagged messages to debug output and to any subscribers of a static event. The info
 * and warning helpers supply fixed topics.
 */
using FantasticMesh.Modeling.Meshing;
using System;

namespace FantasticMesh
{
    public class LoggerArgs : EventArgs
    {
        public string Topic;
        public string Message;
    }
    public static class GraphicalLogger
    {
        public static event EventHandler<LoggerArgs> LogEvent;
        public static void LogInfo(string message)
        {
            Log("Info", message);
        }

        public static void LogWarning(string message)
        {
            Log("Warning", message);
        }

        public static void Log(string topic, string message)
        {
            System.Diagnostics.Debug.WriteLine(topic+": "+message);

            // The sender is null because the class is static. With no subscribers, only the debug
            // line is written.
            LogEvent?.Invoke(null, new LoggerArgs { Topic = topic, Message = message });
        }
    }
}
