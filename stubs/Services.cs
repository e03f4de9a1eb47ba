// Plain stand-ins for services and devices that are not rebuilt here: each logs what it is asked.
// GameAnalytics (analytics SDK), the engine's Analytics events, iOSHapticFeedback (the phone's
// vibration) and ADMETHODS (the ad helper).
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK {
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }

    public static class GameAnalytics {
        public static void Initialize() => Debug.Log("[GameAnalytics] Initialize");
        public static void NewDesignEvent(string eventName) => Debug.Log("[GameAnalytics] design " + eventName);
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) =>
            Debug.Log("[GameAnalytics] progression " + progressionStatus + " " + progression01);
    }
}

namespace UnityEngine.Analytics {
    public static class Analytics {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
            Debug.Log("[Analytics] " + customEventName + " " + string.Join(",", eventData));
    }
}

public class iOSHapticFeedback {
    public enum iOSFeedbackType { SelectionChange, ImpactLight, ImpactMedium, ImpactHeavy }
    public static iOSHapticFeedback Instance { get; } = new iOSHapticFeedback();
    public void Trigger(iOSFeedbackType feedbackType) => Debug.Log("[Haptic] " + feedbackType);
}

public static class ADMETHODS {
    public static void adlog() => Debug.Log("[Ads] adlog");
}
