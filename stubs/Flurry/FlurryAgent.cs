// Stand-in for the Flurry analytics SDK: logs the session calls and events and records them for the host.
using System.Collections.Generic;
using UnityEngine;

public class FlurryAgent
{
    // Non-readonly: tests reset statics by reflection.
    static FlurryAgent instance;
    static List<string> events = new List<string>();

    public static FlurryAgent Instance
    {
        get
        {
            if (instance == null)
                instance = new FlurryAgent();
            return instance;
        }
    }

    /// <summary>Host side: names of the logged events, in order.</summary>
    public static List<string> Events
    {
        get
        {
            if (events == null)
                events = new List<string>();
            return events;
        }
    }

    /// <summary>Host side: whether a session is running.</summary>
    public bool SessionActive { get; private set; }

    public void setLogEnabled(bool enabled)
    {
    }

    public void setReportLocation(bool report)
    {
    }

    public void setContinueSessionMillis(long millis)
    {
    }

    public void onStartSession(string apiKey)
    {
        SessionActive = true;
        Debug.Log("[analytics] start session, key " + apiKey);
    }

    public void onEndSession()
    {
        SessionActive = false;
        Debug.Log("[analytics] end session");
    }

    public void logEvent(string eventName)
    {
        logEvent(eventName, null);
    }

    public void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        Events.Add(eventName);
        List<string> pairs = new List<string>();
        foreach (KeyValuePair<string, string> p in parameters ?? new Dictionary<string, string>())
            pairs.Add(p.Key + "=" + p.Value);
        Debug.Log("[analytics] event " + eventName + (pairs.Count > 0 ? " {" + string.Join(", ", pairs) + "}" : ""));
    }
}
