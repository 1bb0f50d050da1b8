// Stand-in of the haptics plug-in (a device feature): it is supported, and each impact is recorded.
using System.Collections.Generic;

namespace TapticPlugin
{
    public enum ImpactFeedback { Light, Medium, Heavy }

    public static class TapticManager
    {
        /// <summary>The impacts given since the app started.</summary>
        public static List<ImpactFeedback> impacts = new List<ImpactFeedback>();

        public static bool IsSupport() { return true; }

        public static void Impact(ImpactFeedback feedback) { impacts.Add(feedback); }
    }
}
