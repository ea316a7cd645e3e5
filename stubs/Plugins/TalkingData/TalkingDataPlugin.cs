// Stand-in for the TalkingData analytics plug-in (TalkingDataPlugin; called members only): events are only logged.
using UnityEngine;

public static class TalkingDataPlugin
{
    public static void TrackEventWithLabel(string eventId, string label)
    {
        Debug.Log("TalkingData: " + eventId + " / " + label);
    }
}
