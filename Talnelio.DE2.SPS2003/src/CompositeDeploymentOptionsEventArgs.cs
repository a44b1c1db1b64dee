/*
 * Wraps a CompositeDeploymentOptions value as event data; the public field stays assignable after
 * construction.
 */
using System;

namespace Talnelio.DE2.SPS2003
{
    public class CompositeDeploymentOptionsEventArgs : EventArgs
    {
        public CompositeDeploymentOptions Options;

        public CompositeDeploymentOptionsEventArgs(CompositeDeploymentOptions options)
        {
            Options = options;
        }
    }
}
