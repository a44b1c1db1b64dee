using System;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Event arguments that are used in arguments of the network configuration events.
    /// The sender of the event is the network configuration wrapper.
    /// </summary>
    public class NetworkConfigurationEventArgs : EventArgs
    {
        /// <summary>
        /// Wrapper whose configuration changed. It is also the event sender.
        /// </summary>
        public readonly SPS2003NetworkConfigurationWrapper NetworkConfigurationWrapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkConfigurationEventArgs"/> class.
        /// </summary>
        /// <param name="networkConfigurationWrapper">The network configuration wrapper.</param>
        public NetworkConfigurationEventArgs(SPS2003NetworkConfigurationWrapper networkConfigurationWrapper)
        {
            NetworkConfigurationWrapper = networkConfigurationWrapper;
        }
    }
}
