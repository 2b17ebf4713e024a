// Stand-in for the OneSignal push-notification SDK: logs what it is asked and records the tags for the host.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class OneSignal
{
    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
    public delegate void IdsAvailable(string playerID, string pushToken);

    /// <summary>Called on the main loop with the device's ids once GetIdsAvailable asks for them.</summary>
    public static IdsAvailable idsAvailableDelegate;

    // Non-readonly: tests reset statics by reflection.
    static Dictionary<string, string> tags = new Dictionary<string, string>();
    static bool registered;
    static string playerId;

    /// <summary>Host side: the tags the game sent, by key.</summary>
    public static Dictionary<string, string> Tags { get { return tags; } }
    /// <summary>Host side: whether RegisterForPushNotifications was called.</summary>
    public static bool Registered { get { return registered; } }
    /// <summary>Host side: the id this device reports (made up once per run).</summary>
    public static string PlayerId
    {
        get
        {
            if (playerId == null)
                playerId = Guid.NewGuid().ToString();
            return playerId;
        }
    }

    public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate)
    {
        Debug.Log("[push] Init app " + appId + " project " + googleProjectNumber);
    }

    public static void GetIdsAvailable(IdsAvailable inIdsAvailableDelegate)
    {
        idsAvailableDelegate = inIdsAvailableDelegate;
        string id = PlayerId;
        string token = "push-token-" + id;
        EngineHost.RunOnMainThread(() =>
        {
            if (idsAvailableDelegate != null)
                idsAvailableDelegate(id, token);
        });
    }

    public static void RegisterForPushNotifications()
    {
        registered = true;
        Debug.Log("[push] RegisterForPushNotifications");
    }

    public static void SendTag(string key, string value)
    {
        Tags[key] = value;
        Debug.Log("[push] tag " + key + " = " + value);
    }
}
