/*
 * Declares a parameterless delegate type that returns a health-check Status.
 */
using Shell.SharePoint.SAEF.HealthCheck;

namespace Shell.SharePoint.SIS
{
    internal delegate Status HealthCheckRule();
}
