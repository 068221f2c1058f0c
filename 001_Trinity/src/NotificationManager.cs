/*
 * Provides static add and remove calls for local iOS notifications keyed by a string; both method
 * bodies are empty.
 */
using UnityEngine;

public class NotificationManager
{
    public static void AddNewLocalIOSNotification(string NotificationKey, string NotificationValue, float SecondsToSendNotification, string AlertMessage, string BodyMessage)
    {

    }

    public static void RemoveLocalIOSNotification(string NotificationKey)
    {
     
    }
}
