/*
 * Exposes four push-notification callbacks, for a received push, an opened push, a token failure
 * and a received token; each has an empty body, so these events are ignored.
 */
using System.Collections.Generic;
using DevToDev;
using UnityEngine;

public class CustomDevToDev : MonoBehaviour
{
    public void PushReceived(IDictionary<string, string> pushAdditionalData)
    {
    }

    public void PushOpened(PushMessage pushMessage, ActionButton actionButton)
    {
    }

    public void PushTokenFailed(string error)
    {
    }

    public void PushTokenReceived(string pushToken)
    {
    }
}
