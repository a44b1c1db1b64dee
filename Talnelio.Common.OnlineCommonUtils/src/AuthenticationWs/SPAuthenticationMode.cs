/*
 * Lists the authentication modes a stored credential can carry, each with a fixed numeric value.
 */
using System.Runtime.CompilerServices;

namespace Talnelio.Common.OnlineCommonUtils.AuthenticationWs
{
    public enum SPAuthenticationMode
    {
        None = 0,
        Windows = 1,
        Passport = 2,
        Forms = 3,
        FBA = 4,
        WBA = 5,
        Token = 6,
        Federated = 7
    }
}
