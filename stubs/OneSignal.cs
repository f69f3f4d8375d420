// Stand-in for the OneSignal push service: keeps the handler and tags; the host delivers pushes as a device would.
using System;
using System.Collections.Generic;

public static class OneSignal
{
    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
    public delegate void IdsAvailable(string playerID, string pushToken);

    static readonly string id = Guid.NewGuid().ToString();
    static NotificationReceived handler;
    public static Dictionary<string, string> Tags = new Dictionary<string, string>();

    public static void Init(string appId, string googleProjectNumber, NotificationReceived onReceived) { handler = onReceived; }
    /// <summary>
    /// Calls back at once with an id made here, not one given by the OneSignal service.
    /// </summary>
    public static void GetIdsAvailable(IdsAvailable cb) { cb(id, "push-" + id); }
    public static void SendTag(string key, string value) { Tags[key] = value; }

    public static void Deliver(string message, Dictionary<string, object> data, bool isActive)
    {
        if (handler != null) handler(message, data ?? new Dictionary<string, object>(), isActive);
    }
}
