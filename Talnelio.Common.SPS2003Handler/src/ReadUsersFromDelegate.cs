using Talnelio.Common.Security;

namespace Talnelio.Common.SPS2003Handler {
    /// <summary>
    /// Reads users and groups from a file into the shared collection (run on a ThreadHelper thread).
    /// </summary>
    public delegate void ReadUsersFromDelegate(string xmlPath, ADSecurityEntityCollectionSync globalUsers);

    /// <summary>
    /// Tests the Active Directory of the server at that address (run on a ThreadHelper thread).
    /// </summary>
    public delegate void ReadADUsersHandler(string ip);
}
