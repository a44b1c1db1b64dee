/*
 * Declares an event handler signature taking a sender and EventArgs.
 */
using System;

namespace Talnelio.Common.EcmExporterWizard
{
    public delegate void CustomOptionPanelCloseExporterEventHandler( object sender, EventArgs e );
}
