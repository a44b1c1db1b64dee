using System;
using System.Text.RegularExpressions;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Values the handler's data classes and the Deployer share.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Id given to a site or list the remote deployer could not read; the same value the
        /// SharePoint-side handler writes.
        /// </summary>
        public static readonly Guid BadItemId = Talnelio.Common.SPS2007Handler.Constants.BadItemId;

        /// <summary>
        /// Id of the pseudo list that holds an area's listings.
        /// </summary>
        public static readonly Guid AreaListingTypeId = new Guid("7F2A1C3E-4B5D-4E6F-8A9B-0C1D2E3F4A5B");

        /// <summary>
        /// Urls (and template names) of lists the handler never reads; none is known from the files.
        /// </summary>
        public static readonly string[] ListsWeIgnore = new string[0];

        /// <summary>
        /// Name of the client endpoint configuration of the remote deployer service (net.tcp).
        /// </summary>
        public const string RemoteDeployerNetTcpBinding = "RemoteDeployerNetTcpBinding";

        /// <summary>
        /// A value that starts with a lookup id: "12;#text".
        /// </summary>
        public static readonly Regex ValueStartingWithIdRegex = new Regex(@"^\d+;#", RegexOptions.Compiled);
    }
}
