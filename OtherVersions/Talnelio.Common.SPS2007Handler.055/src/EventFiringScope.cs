using System;
using Microsoft.SharePoint;

// Disables item event firing for as long as the instance is alive (use in a using block)
internal class EventFiringScope : SPItemEventReceiver, IDisposable
{
    /// <summary>
    /// Event firing stays off from construction until Dispose, so callers should wrap it in a using
    /// block.
    /// </summary>
    public EventFiringScope()
    {
        base.DisableEventFiring();
    }

    public void Dispose()
    {
        base.EnableEventFiring();
    }
}
