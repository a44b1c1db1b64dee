/*
 * Delegate type for a reading-completed event; it passes only the sender and plain EventArgs.
 */
using System;

namespace Talnelio.Common.ActiveDirectory
{
    public delegate void ADReadingCompletedEventHandler(object sender, EventArgs e);
}
