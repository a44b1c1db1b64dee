/*
 * Turns off item event firing while an instance exists and turns it back on when it is disposed,
 * so a using block bounds the suppression.
 */
using System;
using Microsoft.SharePoint;

internal class EventFiringGuard : SPItemEventReceiver, IDisposable
{
    public EventFiringGuard()
    {
        base.DisableEventFiring();
    }

    public void Dispose()
    {
        base.EnableEventFiring();
    }
}
