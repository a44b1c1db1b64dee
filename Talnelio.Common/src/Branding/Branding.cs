using System.Drawing;
using System.Reflection;

namespace Talnelio.Common.Branding
{
    /// <summary>
    /// The product line a licence key is issued for.
    /// </summary>
    public enum EProductBranding
    {
        Talnelio
    }

    /// <summary>
    /// Names and art the programs show: captions, folders under the common application data folder,
    /// service names. The icon is a plain placeholder.
    /// </summary>
    public static class Branding
    {
        public static EProductBranding ProductBranding = EProductBranding.Talnelio;

        public static string CompanyName
        {
            get { return "Talnelio"; }
        }

        public static string CompanySupportEmail
        {
            get { return " support@talnelio.example"; }
        }

        public static string ProductName
        {
            get { return "Deployer"; }
        }

        public static string ShortProductName
        {
            get { return ProductName; }
        }

        public static string FullProductName
        {
            get { return CompanyName + " " + ProductName; }
        }

        public static string ProductLabel
        {
            get { return FullProductName; }
        }

        public static string ProductVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static Icon WindowsIcon
        {
            get { return SystemIcons.Application; }
        }

        public static string ServiceStartAttempt
        {
            get { return ProductLabel + " service is starting."; }
        }

        public static string ServiceCanNotBeStarted
        {
            get { return ProductLabel + " service can not be started."; }
        }

        public static string ServiceStopped
        {
            get { return ProductLabel + " service stopped."; }
        }

        public static string ServiceCanNotBeStopped
        {
            get { return ProductLabel + " service can not be stopped."; }
        }
    }
}
