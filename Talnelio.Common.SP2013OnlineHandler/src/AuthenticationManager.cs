/*
 * Probes a site's authentication web service with the given credentials to choose how
 * CheckPermissions signs in. A forms site that accepts them yields FBA, and a forms site that
 * rejects them yields Forms. Any other answer, and any failure, yields Windows.
 */
using Talnelio.Common;
using Talnelio.Common.OnlineCommonUtils.AuthenticationWs;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public class AuthenticationManager
    {
        public static SPAuthenticationMode GetAuthenticationMode(string url, string userName, string password)
        {
            Talnelio.Common.SPWebServicesHelper.SPS2007AuthenticationWs.Authentication au = new Talnelio.Common.SPWebServicesHelper.SPS2007AuthenticationWs.Authentication(url.TrimEnd(StringSplits.Slash) + "/_vti_bin/authentication.asmx");
            try
            {
                Talnelio.Common.SPWebServicesHelper.SPS2007AuthenticationWs.LoginResult lr = au.Login(userName, password);
                if (au.Mode() == Talnelio.Common.SPWebServicesHelper.SPS2007AuthenticationWs.AuthenticationMode.Forms)
                {
                    if (lr.ErrorCode == Talnelio.Common.SPWebServicesHelper.SPS2007AuthenticationWs.LoginErrorCode.NoError)
                        return SPAuthenticationMode.FBA;
                    else
                        return SPAuthenticationMode.Forms;
                }
                else
                    throw new TalnelioException("Unsupported Authentication Type");
            }
            catch
            {
                // The unsupported-type exception thrown above lands here too, as does any
                // connection or SOAP failure, so every outcome other than forms is reported as
                // Windows.
                return SPAuthenticationMode.Windows;
            }
        }
    }
}
