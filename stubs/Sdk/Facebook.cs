// Stand-in of the analytics SDK (Facebook.Unity): each app event is recorded and printed.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        public class AppEvent
        {
            public string name;
            public float? valueToSum;
            public Dictionary<string, object> parameters;
        }

        /// <summary>The events logged since the app started.</summary>
        public static List<AppEvent> events = new List<AppEvent>();

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            events.Add(new AppEvent { name = logEvent, valueToSum = valueToSum, parameters = parameters });
            string values = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            UnityEngine.Debug.Log("FB.LogAppEvent " + logEvent + " " + values);
        }
    }
}
